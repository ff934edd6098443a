using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace NorteNor.Toolkit.Wpf
{
    /// <summary>
    /// WPF extensions related to <see cref="Frame"/> control.
    /// </summary>
    public class FrameExtensions
    {
        /// <summary>
        /// Using a DependencyProperty as the backing store for PushTextStyles.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty PushTextStylesProperty =
            DependencyProperty.RegisterAttached(
                "PushTextStyles", typeof(bool), typeof(FrameExtensions),
                new PropertyMetadata(false, PushTextStylesPropertyChangedCallback));

        /// <summary>
        /// PushTextStylesProperty changed callback.
        /// </summary>
        /// <param name="d">DependencyObject.</param>
        /// <param name="e">Event data.</param>
        private static void PushTextStylesPropertyChangedCallback(DependencyObject  d, DependencyPropertyChangedEventArgs e)
        {
            // Only a Frame is handled. On any other element, setting the property does nothing.
            var frame = d as Frame;
            if (frame == null)
            {
                return;
            }

            bool pushStyles = (bool)e.NewValue;
            if (pushStyles)
            {
                // Register frame events that will push text styles
                frame.Loaded += PushTextStyles_FrameLoaded;
                // Both events are needed. Loaded covers content already present when the frame
                // enters the tree, and Navigated covers each page shown later.
                frame.Navigated += PushTextStyles_FrameNavigated;


            }
            else
            {
                // Deregister events
                frame.Loaded -= PushTextStyles_FrameLoaded;
                // Removing a handler that was never added does nothing, so turning the property
                // off is allowed at any time.
                frame.Navigated -= PushTextStyles_FrameNavigated;
            }
        }

        /// <summary>
        /// Occurs when a <see cref="Frame"/> control is loaded. Invokes styles push.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private static void PushTextStyles_FrameLoaded(object sender, RoutedEventArgs e)
        {
            var frame = sender as Frame;
            if (frame == null)
            {
                return;
            }

            // Content that is not a FrameworkElement, such as null or a plain string, gets no
            // styles.
            var content = frame.Content as FrameworkElement;
            if (content == null)
            {
                return;
            }

            ApplyTextStyles(frame, content);
        }

        /// <summary>
        /// Occurs when navigation to a content is completed. Invokes styles push.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private static void PushTextStyles_FrameNavigated(object sender, NavigationEventArgs e)
        {
            var frame = sender as Frame;
            if (frame == null)
            {
                return;
            }

            // The navigated content comes from the event data, not from frame.Content.
            var content = e.Content as FrameworkElement;
            if (content == null)
            {
                return;
            }

            ApplyTextStyles(frame, content);
        }

        /// <summary>
        /// Pushes all available text related styles down to content control being displayed.
        /// </summary>
        /// <param name="target">Style target.</param>
        /// <param name="source">Style source.</param>
        private static void ApplyTextStyles(FrameworkElement target, FrameworkElement source)
        {
            // Values are copied once as local values on the content. Later changes on the frame
            // reach it only at the next Loaded or Navigated, and a page's own local values for
            // these properties are overwritten.
            source.SetValue(TextElement.FontFamilyProperty, TextElement.GetFontFamily(target));
            source.SetValue(TextElement.FontSizeProperty, TextElement.GetFontSize(target));
            source.SetValue(TextElement.FontStretchProperty, TextElement.GetFontStretch(target));
            source.SetValue(TextElement.FontStyleProperty, TextElement.GetFontStyle(target));
            source.SetValue(TextElement.FontWeightProperty, TextElement.GetFontWeight(target));
            source.SetValue(TextElement.ForegroundProperty, TextElement.GetForeground(target));
        }

        /// <summary>
        /// Gets the PushTextStylesProperty. This needs to be declared when using with attached properties.
        /// </summary>
        /// <param name="obj">Control/element</param>
        /// <returns>
        /// True if text styles should be pushed down to the attached control/element when it is loaded.
        /// </returns>
        public static bool GetPushTextStyles(Frame obj)
        {
            return (bool)obj.GetValue(PushTextStylesProperty);
        }

        /// <summary>
        /// Sets the PushTextStylesProperty. This needs to be declared when using with attached properties.
        /// </summary>
        /// <param name="obj">Control/element</param>
        /// <param name="value">True if text styles should be pushed down to the attached control/element when it is loaded.</param>
        public static void SetPushTextStyles(Frame obj, bool value)
        {
            obj.SetValue(PushTextStylesProperty, value);
        }
    }
}
