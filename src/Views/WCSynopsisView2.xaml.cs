/*
 * Code-behind for a user control registered for navigation as "WCSynopsisView" with
 * WCSynopsisViewModel2 as its view model; it only loads its XAML content.
 */
namespace Brilerel.WirelessConfiguration.Views
{
    using Atheros.Toolkit.Navigability;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WCSynopsisView2.xaml
    /// </summary>
    [ViewRegistration("WCSynopsisView", typeof(WCSynopsisViewModel2))]
    public partial class WCSynopsisView2 : UserControl
    {
        #region Initialization

        //
        // c'tor
        //
        public WCSynopsisView2()
        {
            InitializeComponent();
        }

        #endregion // Initialization
    }
}
