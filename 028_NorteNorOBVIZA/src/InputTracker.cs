/*
 * Tracks which kind of input the user gave last, across every element flagged with the attached
 * IsInputHost property, and keeps it in static properties any code can read. Turning the flag on
 * subscribes preview handlers for keys, mouse buttons and the wheel, and turning it off
 * unsubscribes them. All hosts share the same static state, so the latest event from any host
 * wins.
 */
using NorteNor.OBVIZA;
using System;
using System.Windows;
using System.Windows.Input;

namespace NorteNor.OBVIZA
{
    public enum InputType
    {
        /// <summary>
        /// This is LastInputType's value until the first tracked event, being the enum's zero
        /// member.
        /// </summary>
        Unknown,
        MouseButton,
        MouseWheel,
        Keyboard,
    }

    public static class InputTracker
    {
        /// <summary>
        /// Defaults to false, and the callback runs only when the value changes, so setting true
        /// twice does not subscribe twice.
        /// </summary>
        public static readonly DependencyProperty IsInputHostProperty =
             DependencyProperty.RegisterAttached("IsInputHost",
                                                 typeof(bool),
                                                 typeof(InputTracker),
                                                 new PropertyMetadata(false, IsHostPropertyChangedCallback));

        public static InputType LastInputType { get; private set; }
        public static Key LastKey { get; private set; }
        public static DateTime LastKeyTime { get; private set; }

        /// <summary>
        /// Mouse input clears LastKey and sets LastKeyTime to MinValue, so readers can tell a
        /// keystroke is no longer the latest input.
        /// </summary>
        private static void Host_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            LastKey = Key.None;
            LastKeyTime = DateTime.MinValue;
            LastInputType = InputType.MouseWheel;
        }

        private static void Host_PreviewMouseButton(object sender, MouseButtonEventArgs e)
        {
            LastKey = Key.None;
            LastKeyTime = DateTime.MinValue;
            LastInputType = InputType.MouseButton;
        }

        /// <summary>
        /// Key down and key up both land here, so LastKey is the last key pressed or released,
        /// stamped with local time.
        /// </summary>
        private static void Host_PreviewKey(object sender, KeyEventArgs e)
        {
            LastKey = e.Key;
            LastKeyTime = DateTime.Now;
            LastInputType = InputType.Keyboard;
        }

        public static bool GetIsInputHost(FrameworkElement obj)
        {
            return (bool)obj.GetValue(IsInputHostProperty);
        }

        public static void SetIsInputHost(FrameworkElement obj, bool value)
        {
            obj.SetValue(IsInputHostProperty, value);
        }

        private static void IsHostPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast relies on the property being set on a FrameworkElement, as the accessors
            // require.
            FrameworkElement host = (FrameworkElement)d;
            if ((bool)e.NewValue)
            {
                // Passing true for handledEventsToo records input even after another handler
                // marked it handled.
                host.AddHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(Host_PreviewKey), true);
                host.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(Host_PreviewKey), true);
                host.AddHandler(UIElement.PreviewMouseUpEvent, new MouseButtonEventHandler(Host_PreviewMouseButton), true);
                host.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(Host_PreviewMouseButton), true);
                host.AddHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(Host_PreviewMouseWheel), true);
            }
            else
            {
                // A new delegate to the same static method compares equal, so these calls remove
                // the handlers added above.
                host.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(Host_PreviewKey));
                host.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(Host_PreviewKey));
                host.RemoveHandler(UIElement.PreviewMouseUpEvent, new MouseButtonEventHandler(Host_PreviewMouseButton));
                host.RemoveHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(Host_PreviewMouseButton));
                host.RemoveHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(Host_PreviewMouseWheel));
            }
        }
    }

}
