/*
 * Wraps a loaded ImportSourceJson as an ImportSource. Initialize copies Browser, BrowserPath and
 * Name in, and ToNewJsonObject returns a copy of the original. Edits made through this object are
 * not copied into that result.
 */
using System;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class ImportSourcePrivate : ImportSource, IPrivateObject<ImportSourceJson>
    {
        public bool IsNew { get; set; }

        public ImportSourceJson OriginalValue { get; set; }

        public ImportSourcePrivate()
        {
            IsNew = true;
            // New sources start with Id "0", but ToNewJsonObject still throws until Initialize
            // runs.
            OriginalValue = new ImportSourceJson { Id = "0" };
        }

        public void Initialize(ImportSourceJson originalValue)
        {
            if (originalValue == null)
            {
                throw new ArgumentNullException("originalValue");
            }

            IsNew = false;
            OriginalValue = originalValue;

            Browser = originalValue.Browser;
            BrowserPath = originalValue.BrowserPath;
            Name = originalValue.Name;
        }

        public ImportSourceJson ToNewJsonObject()
        {
            if (IsNew)
            {
                throw new InvalidOperationException("Object not initialized.");
            }

            var img = OriginalValue.Clone();

            return img;
        }
    }
}
