/*
 * Code-behind for the WCSynopsisView user control; it carries no registration attributes and its
 * constructor only loads the XAML-defined component.
 */
using System.Windows;
using System.Windows.Controls;
using Brilerel.WirelessConfiguration.Services;
using System.Windows.Interop;
using Atheros.Toolkit.Navigability;
using Atheros.Toolkit;
using Atheros.Remoting;

namespace Brilerel.WirelessConfiguration.Views
{
    /// <summary>
    /// WCSynopsisView.xaml 的交互逻辑
    /// </summary>
    public partial class WCSynopsisView : UserControl
    {
        public WCSynopsisView()
        {
            InitializeComponent();
        }
    }
}
