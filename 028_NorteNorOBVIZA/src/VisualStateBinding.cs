/*
 * Defines an attached string property; each change to its value moves the element into the visual
 * state of that name through VisualStateManager, with transitions.
 */
using System.Windows;

namespace NorteNor.OBVIZA
{
    public class VisualStateBinding
    {
        /// <summary>
        /// The default is null, so the callback first runs when a non-null value is set.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached(
                "State",
                typeof(string),
                typeof(VisualStateBinding),
                new PropertyMetadata(null, StatePropertyChangedCallback));

        private static void StatePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast means the property only works on FrameworkElement targets; true asks for
            // animated transitions.
            VisualStateManager.GoToElementState((FrameworkElement)d, (string)e.NewValue, true);
        }

        public static string GetState(DependencyObject obj)
        {
            return (string)obj.GetValue(StateProperty);
        }

        public static void SetState(DependencyObject obj, string value)
        {
            obj.SetValue(StateProperty, value);
        }
    }
}
