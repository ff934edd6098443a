/*
 * Selects all text in a TextBox or PasswordBox when it gains focus, or when it becomes visible
 * while already focused. Both events lead to SelectAll, which picks the control type, and
 * SelectAllCore posts the selection to the dispatcher. Other element types attach without error,
 * but nothing happens for them.
 */
namespace NorteNor.OBVIZA
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using System.Windows.Threading;

    public class SelectAllOnFocusBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.GotFocus += OnGotFocus;
            this.AssociatedObject.IsVisibleChanged += OnIsVisibleChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.GotFocus -= OnGotFocus;
            this.AssociatedObject.IsVisibleChanged -= OnIsVisibleChanged;
        }

        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible matters. An element shown again while holding focus gets
            // no new GotFocus, so its text is reselected here.
            if (((bool)e.NewValue) == false) return;

            var element = (FrameworkElement)sender;
            if (element.IsFocused) SelectAll(element);
        }

        private static void SelectAll(object sender)
        {
            // PasswordBox and TextBox are unrelated types, so the order of these two checks does
            // not change the outcome.
            if (sender is PasswordBox pwdBox)
            {
                SelectAllCore(pwdBox, (p) => { p.SelectAll(); });
                return;
            }

            if (sender is TextBox textBox)
            {
                SelectAllCore(textBox, (p) => { p.SelectAll(); });
                return;
            }
        }

        /// <summary>
        /// Both branches share this helper. The lambda takes the element as its argument, so one
        /// generic method serves either control type.
        /// </summary>
        private static void SelectAllCore<T>(T element, System.Action<T> selectAll) where T : FrameworkElement
        {
            // means, request goes passord box and some controler will change input focus.
            // we need wait until input focus change finished.
            element.Dispatcher.BeginInvoke(selectAll, DispatcherPriority.Input, element);
        }
    }
}
