using System.Windows;
using System.Windows.Controls;
using Brilerel.WirelessConfiguration.Services;
using System.Windows.Interop;
using Brilerel.Infrastructure.Interactivity;
using Atheros.Toolkit.Navigability;
using Atheros.Toolkit;
using Brilerel.Infrastructure.Interactivity.Modalities;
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
