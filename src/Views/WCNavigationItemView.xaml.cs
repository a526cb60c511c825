/*
 * Code-behind for a view registered as WCNavigationItemView, tagged NavigationItem with sort hint
 * 1; the constructor only loads the XAML-defined component.
 */
using System.Windows.Controls;
using Atheros.Toolkit;
using Atheros.Toolkit.Navigability;
using Brilerel.Infrastructure;

namespace Brilerel.WirelessConfiguration.Views
{
    /// <summary>
    /// Interaction logic for WCNavigationItemView.xaml
    /// </summary>
    [ViewRegistration("WCNavigationItemView")]
    [ViewSortHint("1")]
    [ViewTags("NavigationItem")]
    public partial class WCNavigationItemView : UserControl
    {
        public WCNavigationItemView()
        {
            InitializeComponent();
        }
    }
}
