/*
 * Advances keyboard focus to the next element after a selector's selection changes, except when
 * the change came from keys or the mouse wheel. The focus move is posted to the dispatcher rather
 * than done inside the SelectionChanged handler.
 */
namespace NorteNor.OBVIZA
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Threading;

    public class FocusNextOnSelectionBehavior : Behavior<Selector>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no recorded input event, the check is skipped and focus moves on.
            if (FocusManager.MostRecentInputEventArgs != null)
            {
                // Key up, key down and wheel changes are ignored, so stepping through items with
                // arrows or scrolling keeps focus on the selector. A mouse click, for example,
                // still moves focus on.
                if (FocusManager.MostRecentInputEventArgs.RoutedEvent == Keyboard.PreviewKeyUpEvent
                    || FocusManager.MostRecentInputEventArgs.RoutedEvent == Keyboard.PreviewKeyDownEvent
                    || FocusManager.MostRecentInputEventArgs.RoutedEvent == Mouse.PreviewMouseWheelEvent) return;
            }

            var element = (FrameworkElement)sender;

            // Input priority defers the move until the selection change has finished processing.
            element.Dispatcher.BeginInvoke(new System.Action<FrameworkElement>(p =>
            {
                p.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }), DispatcherPriority.Input, element);
        }
    }
}
