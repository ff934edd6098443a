/*
 * Moves keyboard focus from the associated element to the next element in tab order as soon as it
 * has loaded.
 */
namespace NorteNor.OBVIZA
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Threading;

    public class FocusNextOnLoadedBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += OnLoaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= OnLoaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var instance = (FrameworkElement)sender;
            // Queued at Input priority, so the move runs after the current Loaded handling
            // returns. The element is passed as the argument rather than captured, and traversal
            // starts from the element itself.
            instance.Dispatcher.BeginInvoke(new System.Action<FrameworkElement>(p =>
            {
                p.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }), DispatcherPriority.Input, instance);
        }
    }
}
