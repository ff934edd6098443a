/*
 * Shows any exception to the user as a message box with a single OK command, using a window
 * manager set once on the static WindowManager property.
 */
namespace NorteNor.OBVIZA
{
    using System;
    using Caliburn.Micro;
    using NorteNor.OBVIZA.Properties;

    public static class ExceptionHandlingExtensions
    {
        public static IWindowManager WindowManager { get; set; }

        public static void HandleException(this Exception ex)
        {
            if (ex == null) throw new ArgumentNullException(nameof(ex));
            // WindowManager must be assigned before the first call. A null exception or an unset
            // manager throws instead of showing anything.
            if (WindowManager == null) throw new System.InvalidOperationException($"The value of property '{nameof(ExceptionHandlingExtensions)}.{nameof(WindowManager)}' cannot be null.");

            // The message text comes from ExceptionFormatter and is placed into the localized
            // error template.
            var dialog = new MessageBoxViewModel(WindowManager)
            {
                Content = string.Format(Properties.Resources.Extensions_MessageBox_ErrorOccured, ExceptionFormatter.GetDisplayMessage(ex)),
                Commands = { Resources.Button_OK },
            };
            dialog.ShowDialog();
        }
    }
}
