/*
 * A lookless control that, while IsBusy is true, swallows key presses reaching HostElement during
 * the preview phase and plays the system beep instead. Changing IsBusy goes through the dependency
 * property callback to OnIsBusyChanged, which attaches or detaches the static key handler on the
 * host. The handler is wired only to the host set at the moment IsBusy changes, and with no host
 * the change does nothing.
 */
namespace NorteNor.OBVIZA
{
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class BusyIndicator : Control
    {
        /// <summary>
        /// Defaults to false. Every change of value is routed through
        /// IsBusyPropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator),
                         new PropertyMetadata(false, IsBusyPropertyChangedCallback));

        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        /// <summary>
        /// The property metadata requires a static callback, so this one casts the owner and hands
        /// off to the instance method.
        /// </summary>
        private static void IsBusyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var busyIndicator = (BusyIndicator)d;
            busyIndicator.OnIsBusyChanged();
        }

        public static readonly DependencyProperty HostElementProperty =
            DependencyProperty.Register("HostElement", typeof(FrameworkElement), typeof(BusyIndicator),
                         new PropertyMetadata(null));

        public FrameworkElement HostElement
        {
            get
            {
                return (FrameworkElement)GetValue(HostElementProperty);
            }
            set
            {
                SetValue(HostElementProperty, value);
            }
        }


        /// <summary>
        /// Points the default style key at this type, so the control takes its template from a
        /// theme style keyed by BusyIndicator.
        /// </summary>
        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }


        private void OnIsBusyChanged()
        {
            if (this.HostElement == null) return;

            // For an unchanged host, true subscribes and false unsubscribes. The property system
            // calls back only on real value changes, so the handler is not added twice in a row.
            if (this.IsBusy) this.HostElement.PreviewKeyDown += HostElement_PreviewKeyDown;
            else this.HostElement.PreviewKeyDown -= HostElement_PreviewKeyDown;
        }

        /// <summary>
        /// Marking the event handled stops the key from being delivered to handlers further along
        /// the route while busy.
        /// </summary>
        private static void HostElement_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            SystemSounds.Beep.Play();
        }
    }
}
