/*
 * Code-behind for the settings screen. Once loaded, it queues at input priority a move of keyboard
 * focus to the first focusable element inside the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();

            this.Loaded += (sender, e) => this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (System.Action)(() => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
        }
    }
}
