namespace NorteNor.Toolkit.Wpf
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// WPF extensions related to keyboard focus.
    /// </summary>
    public class FocusExtensions
    {
        /// <summary>
        /// Using a DependencyProperty as the backing store for FocusOnLoaded.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty FocusOnLoadedProperty =
            DependencyProperty.RegisterAttached(
                "FocusOnLoaded", typeof(bool), typeof(FocusExtensions),
                new PropertyMetadata(false, FocusOnLoadedPropertyChangedCallback));

        /// <summary>
        /// Using a DependencyProperty as the backing store for FocusOnError.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty FocusOnErrorProperty =
            DependencyProperty.RegisterAttached(
                "FocusOnError", typeof(bool), typeof(FocusExtensions),
                new PropertyMetadata(false, FocusOnErrorPropertyChangedCallback));

        /// <summary>
        /// Changed callback for the FocusOnLoadedProperty.
        /// </summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event args.</param>
        private static void FocusOnLoadedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Loaded can fire more than once, for example when the element is re-added to the
            // tree, and focus is taken each time.
            if ((bool)e.NewValue)
            {
                ((FrameworkElement)d).Loaded += Control_Loaded; ;
            }
            else
            {
                ((FrameworkElement)d).Loaded -= Control_Loaded;
            }
        }

        /// <summary>
        /// Occurs when the control/element has loaded. Sets focus to the element that has initiated the event.
        /// </summary>
        /// <param name="sender">FrameworkElement.</param>
        /// <param name="e">Event info.</param>
        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus(sender);
        }

        /// <summary>
        /// Gets the FocusOnLoadedProperty.
        /// </summary>
        /// <param name="obj">Control/element.</param>
        /// <returns>
        /// True if the attached control/element should receive focus when it is loaded.
        /// </returns>
        public static bool GetFocusOnLoaded(FrameworkElement obj)
        {
            return (bool)obj.GetValue(FocusOnLoadedProperty);
        }

        /// <summary>
        /// Sets the FocusOnLoadedProperty.
        /// </summary>
        /// <param name="obj">Control/element.</param>
        /// <param name="value">True to focus the control/element when it is loaded.</param>
        public static void SetFocusOnLoaded(FrameworkElement obj, bool value)
        {
            obj.SetValue(FocusOnLoadedProperty, value);
        }

        /// <summary>
        /// Changed callback for the FocusOnErrorProperty.
        /// </summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event args.</param>
        private static void FocusOnErrorPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Validation.Error is raised only for bindings with NotifyOnValidationError set.
                // It bubbles, and the handler's sender is the element this property is set on.
                Validation.AddErrorHandler(d, TextBox_Error);
            }
            else
            {
                Validation.RemoveErrorHandler(d, TextBox_Error);
            }
        }
        
        /// <summary>
        /// Text box error.
        /// </summary>
        /// <param name="sender">FrameworkElement.</param>
        /// <param name="e">Event args.</param>
        private static void TextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // If the focused element already has an error, don't move the focus
            if (Keyboard.FocusedElement is DependencyObject && Validation.GetHasError(Keyboard.FocusedElement as DependencyObject))
            {
                // Focus stays where the user is already fixing an error, so a later error on
                // another field doesn't pull it away.
                return;
            }

            // Throw an exception if our sender object is not a FrameworkElement
            var frameworkElement = (FrameworkElement)sender;
            if (frameworkElement == null)
            {
                return;
            }
            
            // Don't focus the element if it doesn't have an error.
            if (!Validation.GetHasError(frameworkElement))
            {
                // Validation.Error is also raised when an error is removed. This check skips that
                // case and any element that is now valid.
                return;
            }

            SetFocus(frameworkElement);
        }
        
        /// <summary>
        /// Gets the FocusOnErrorProperty.
        /// </summary>
        /// <param name="obj">Control/element.</param>
        /// <returns>
        /// True if the attached control/element should receive focus when it has an error.
        /// </returns>
        public static bool GetFocusOnError(FrameworkElement obj)
        {
            return (bool)obj.GetValue(FocusOnErrorProperty);
        }

        /// <summary>
        /// Sets the FocusOnErrorProperty.
        /// </summary>
        /// <param name="obj">Control/element.</param>
        /// <param name="value">True to focus the control/element when it has an error.</param>
        public static void SetFocusOnError(FrameworkElement obj, bool value)
        {
            obj.SetValue(FocusOnErrorProperty, value);
        }

        /// <summary>
        /// Sets focus to the sent object.
        /// </summary>
        /// <param name="sender">Dependency object.</param>
        private static void SetFocus(object sender)
        {
            // A sender that is not a FrameworkElement throws InvalidCastException here. Only a
            // null sender returns quietly.
            var frameworkElement = (FrameworkElement)sender;
            if (frameworkElement == null)
            {
                return;
            }

            // Special handling for text boxes
            var textBox = frameworkElement as TextBox;
            if (textBox != null)
            {
                // Puts the caret at the end with nothing selected, so typing appends to the text
                // instead of replacing it.
                textBox.Select(textBox.Text.Length, 0);
            }

            frameworkElement.Focus();
        }
    }
}
