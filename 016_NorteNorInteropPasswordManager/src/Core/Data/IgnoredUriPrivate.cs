/*
 * Holds an editable ignore-list entry and turns it back into its JSON descriptor. A new object
 * starts with an empty original value. Initialize records a loaded descriptor and copies its Uri.
 * ToNewJsonObject later clones that original and overwrites only Uri, so OriginalUri comes through
 * unchanged.
 */
using System;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class IgnoredUriPrivate : IgnoredUri, IPrivateObject<IgnoredUriJson>
    {
        public bool IsNew { get; set; }

        public IgnoredUriJson OriginalValue { get; set; }

        public IgnoredUriPrivate()
        {
            IsNew = true;
            OriginalValue = new IgnoredUriJson
            {
                Uri = string.Empty,
                OriginalUri = string.Empty
            };
        }

        public void Initialize(IgnoredUriJson originalValue)
        {
            if (originalValue == null)
                throw new ArgumentNullException("originalValue");
            IsNew = false;
            OriginalValue = originalValue;
            Uri = originalValue.Uri;
        }

        /// <summary>
        /// Creates a new IgnoredUriJson and copies user changes into.
        /// </summary>
        public IgnoredUriJson ToNewJsonObject()
        {
            // A blank or whitespace-only Uri cannot be turned into a descriptor, and this throws.
            if (string.IsNullOrWhiteSpace(Uri))
                throw new InvalidOperationException("Uri value should be non empty.");
            var result = OriginalValue.Clone();
            result.Uri = Uri;
            return result;
        }
    }
}
