/*
 * Adds two attached properties that let a PasswordBox password take part in data binding.
 * IsEnabled subscribes or unsubscribes the PasswordChanged handler, and Password binds two-way by
 * default. Typed text flows from the box into the attached Password. A bound value flows back into
 * the box only while IsEnabled is true. Each direction compares values before writing, so the two
 * updates do not echo each other endlessly.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.Toolkit.Wpf
{
    /// <summary>
    /// To be able to set binding on PasswordBox.Password property.
    /// http://www.codeproject.com/Articles/35769/Binding-Passwords
    /// </summary>
    public class PasswordBoxBinding
    {
        /// <summary>
        /// The default is false, so a box is neither listened to nor updated from bindings until
        /// this is set to true.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(PasswordBoxBinding),
            new PropertyMetadata(false, IsEnabledPropertyChangedCallback));

        private static void IsEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything other than a PasswordBox.
            var passwordBox = (PasswordBox)d;
            var isEnabled = (bool)e.NewValue;
            if (isEnabled)
            {
                passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            }
            else
            {
                passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            }

        }

        public static bool GetIsEnabled(PasswordBox obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(PasswordBox obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password",
            typeof(string),
            typeof(PasswordBoxBinding),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PasswordPropertyChangedCallback));

        private static void PasswordPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)d;
            // A value bound before IsEnabled becomes true is ignored and is not applied later;
            // only the next change reaches the box.
            if (!GetIsEnabled(passwordBox))
            {
                return;
            }
            var newPassword = (string)e.NewValue;
            // Skipping equal values avoids an assignment that would raise PasswordChanged and
            // write the same text back.
            if (passwordBox.Password != newPassword)
            {
                passwordBox.Password = newPassword;
            }
        }

        public static string GetPassword(PasswordBox obj)
        {
            return (string)obj.GetValue(PasswordProperty);
        }

        public static void SetPassword(PasswordBox obj, string value)
        {
            obj.SetValue(PasswordProperty, value);
        }

        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            // When the change came from PasswordPropertyChangedCallback, the values already match,
            // which ends the round trip here.
            if (!string.Equals(passwordBox.Password, GetPassword(passwordBox)))
            {
                SetPassword(passwordBox, passwordBox.Password);
            }
        }
    }
}
