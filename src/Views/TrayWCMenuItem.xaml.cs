/*
 * Supplies radio on and off commands to a tray context-menu item. The model takes the IWlanMonitor
 * from the service locator once at construction. While navigated to, it exposes that monitor's
 * RadioOnCommand and RadioOffCommand. On navigating away it sets both to null, so consumers see no
 * commands until the next OnNavigatedTo. The menu item is registered as TrayWCMenuItem with this
 * model, tagged TrayContextMenuItem, and carries a predicate naming OSVersion.GetIsNotGreater62.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Windows.Forms;

using Atheros.Toolkit;
using Atheros.Toolkit.Navigability;

using Brilerel.WirelessConfiguration.Services;
using Brilerel.Infrastructure;

using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using MessageBox = System.Windows.Forms.MessageBox;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Brilerel.WirelessConfiguration.Views
{
    public class TrayWCMenuItemModel : ObservableObject, INavigationAware
    {
        readonly IWlanMonitor _wlanMonitor;

        DelegateCommand<object> _radioOnCommand = null;
        DelegateCommand<object> _radioOffCommand = null;

        public TrayWCMenuItemModel()
        {
            _wlanMonitor = ServiceLocator.GetInstance<IWlanMonitor>();
        }

        #region ViewModel’s properties

        public DelegateCommand<object> RadioOnCommand
        {
            get { return _radioOnCommand; }
            set
            {
                // Compares references, so setting the same command again raises no
                // PropertyChanged; switching to null after navigation raises it once.
                if (_radioOnCommand != value)
                {
                    _radioOnCommand = value;
                    RaisePropertyChanged("RadioOnCommand");
                }
            }
        }

        public DelegateCommand<object> RadioOffCommand
        {
            get { return _radioOffCommand; }
            set
            {
                if (_radioOffCommand != value)
                {
                    _radioOffCommand = value;
                    RaisePropertyChanged("RadioOffCommand");
                }
            }
        }

        #endregion

        #region INavigationAware members

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RadioOnCommand = _wlanMonitor.RadioOnCommand;
            RadioOffCommand = _wlanMonitor.RadioOffCommand;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            RadioOnCommand = null;
            RadioOffCommand = null;
        }

        #endregion
    }

    [PredicateViewRegistration("TrayWCMenuItem", typeof(TrayWCMenuItemModel), ExpressionType = typeof(OSVersion), Expression = "GetIsNotGreater62")]
    [ViewTags("TrayContextMenuItem")]
    public partial class TrayWCMenuItem : MenuItem
    {
        public TrayWCMenuItem()
        {
            InitializeComponent();
        }
    }
}
