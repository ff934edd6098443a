using System;
using NorteNor.Interop.PasswordManager.Abstractions.Services.CredentialsManagement;
using Microsoft.Win32;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Wraps a loaded BrowserIntegrationJson as an editable BrowserIntegration. Initialize copies
    /// the JSON values in and marks the object as loaded. ToNewJsonObject then copies the edited
    /// flags onto a clone of the original, and it throws if Initialize has not run yet.
    /// </summary>
    internal class BrowserIntegrationPrivate : BrowserIntegration, IPrivateObject<BrowserIntegrationJson>
    {
        public bool IsNew { get; set; }

        public BrowserIntegrationJson OriginalValue { get; set; }

        public BrowserIntegrationPrivate()
        {
            IsNew = true;
            OriginalValue = new BrowserIntegrationJson();
        }

        public void Initialize(BrowserIntegrationJson originalBrowserIntegration)
        {
            if (originalBrowserIntegration == null)
            {
                throw new ArgumentNullException("originalBrowserIntegration");
            }

            IsNew = false;
            OriginalValue = originalBrowserIntegration;

            Browser = OriginalValue.Browser;
            BrowserPath = OriginalValue.BrowserPath;

            IsIntegrated = OriginalValue.IsIntegrated;
            IsNotificationsEnabled = OriginalValue.IsNotificationsEnabled;

            // Only Chrome, Firefox and Edge read the registry. InternetExplorer keeps whatever InstallationPath it
            // already had.
            if (Browser == BrowserType.Chrome || Browser == BrowserType.Firefox || Browser == BrowserType.Edge)
            {
                // Opens the current user's key read-only; a missing key leaves key null, and a
                // missing or non-string value leaves InstallationPath null.
                using (var key = Registry.CurrentUser.OpenSubKey("Software\\NorteNor\\Applications\\OTAppSettings", false))
                {
                    InstallationPath = key?.GetValue("BrowserIntegrationStatus") as string;
                }
            }
        }

        public BrowserIntegrationJson ToNewJsonObject()
        {
            if (IsNew)
            {
                throw new InvalidOperationException("Object not initialized.");
            }

            // Only the two flags are written onto the copy; Browser and BrowserPath stay as they
            // were loaded.
            var img = OriginalValue.Clone();

            img.IsNotificationsEnabled = IsNotificationsEnabled;
            img.IsIntegrated = IsIntegrated;

            return img;
        }
    }
}
