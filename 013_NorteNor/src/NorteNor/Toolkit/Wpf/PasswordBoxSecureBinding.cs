/*
 * Attached properties that mirror a PasswordBox's SecurePassword into a bindable Password
 * property. Turning IsEnabled on hooks PasswordChanged, and each change copies the box's
 * SecurePassword into Password and updates IsNullOrEmpty. While it does so, a private flag marks
 * the write as coming from the box. When Password changes any other way, such as from the binding
 * source, the flag is off and the box's text is cleared.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace NorteNor.Toolkit.Wpf
{
    public class PasswordBoxSecureBinding
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled",
                typeof (bool), typeof (PasswordBoxSecureBinding),
                new FrameworkPropertyMetadata(false, OnIsEnabledPropertyChanged));

        /// <summary>
        /// Binds two-way by default, so the copied SecureString reaches the binding source without
        /// Mode=TwoWay in markup.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                typeof (SecureString), typeof (PasswordBoxSecureBinding),
                new FrameworkPropertyMetadata(null, OnPasswordPropertyChanged) {BindsTwoWayByDefault = true});

        /// <summary>
        /// Set only while OnPasswordChanged writes Password, so OnPasswordPropertyChanged can tell
        /// a change from the box apart from one made elsewhere.
        /// </summary>
        private static readonly DependencyProperty IsPasswordChangingProperty =
            DependencyProperty.RegisterAttached("IsPasswordChangingProperty",
                typeof (bool), typeof (PasswordBoxSecureBinding), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Defaults to true, the state before any password change has been seen.
        /// </summary>
        private static readonly DependencyPropertyKey IsNullOrEmptyPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("IsNullOrEmpty",
                typeof (bool), typeof (PasswordBoxSecureBinding), new PropertyMetadata(true));

        private static readonly DependencyProperty IsNullOrEmptyProperty = IsNullOrEmptyPropertyKey.DependencyProperty;

        public static bool GetIsEnabled(PasswordBox obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(PasswordBox obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static SecureString GetPassword(DependencyObject obj)
        {
            return (SecureString)obj.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject obj, SecureString value)
        {
            obj.SetValue(PasswordProperty, value);
        }

        public static bool GetIsNullOrEmpty(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsNullOrEmptyProperty);
        }

        public static void SetIsNullOrEmpty(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNullOrEmptyProperty, value);
        }

        private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox) d;
            // The callback runs only when the value actually changes, so each switch to true adds
            // the handler once and each switch to false removes it.
            if ((bool) e.NewValue)
            {
                passwordBox.PasswordChanged += OnPasswordChanged;
            }
            else
            {
                passwordBox.PasswordChanged -= OnPasswordChanged;
            }
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox) sender;
            var password = passwordBox.SecurePassword;

            // This is a reference comparison: if Password already holds this same SecureString
            // instance, nothing is written.
            if (password == GetPassword(passwordBox))
                return;

            // The finally resets the flag even if a write throws, so later external Password
            // changes still clear the box.
            try
            {
                passwordBox.SetValue(IsPasswordChangingProperty, true);
                passwordBox.SetValue(PasswordProperty, password);
                passwordBox.SetValue(IsNullOrEmptyPropertyKey, (password == null) || (password.Length == 0));
            }
            finally
            {
                passwordBox.SetValue(IsPasswordChangingProperty, false);
            }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox) d;

            if (!(bool) passwordBox.GetValue(IsPasswordChangingProperty))
            {
                // Only the box's text is cleared; the newly set SecureString is not copied into
                // it.
                passwordBox.Password = string.Empty;
            }
        }
    }
}
