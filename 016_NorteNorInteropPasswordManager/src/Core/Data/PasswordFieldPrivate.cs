/*
 * Wraps one password FieldJson as an editable PasswordField whose value is either plain text or a
 * WindowsReferencePrivate found by name. The constructor resolves the stored value and history
 * against the supplied references and picks which references the user may choose. ApplyChanges
 * writes the name, the value kind and a cleared history back into the profile field with the same
 * Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class PasswordFieldPrivate : PasswordField, IPrivateField
    {
        public int Id { get; private set; }

        public FieldJson OriginalField { get; set; }

        public PasswordFieldPrivate(FieldJson field, IReadOnlyList<WindowsReferencePrivate> references
            , bool isManaged, bool allowViewValue)
        {
            Id = field.AccId;
            OriginalField = field;

            // Read-only fields keep the base EditRights, and managed fields lose CanSave either
            // way.
            if (!field.IsReadOnly)
            {
                EditRights = FieldEditRights.CanRemove
                             | FieldEditRights.CanRename
                             | FieldEditRights.CanEdit
                             | FieldEditRights.CanSave;
            }
            if (isManaged)
            {
                EditRights = EditRights & ~FieldEditRights.CanSave;
            }
            AllowViewValue = allowViewValue;

            Ignore = field.Ignore;
            Name = field.Name;
            var historyTemp = new List<object>();
            // History entries that name a reference become that reference, and the others stay
            // strings; SingleOrDefault throws if two references share a name.
            foreach (var item in field.History)
            {
                var reference = references.SingleOrDefault(p => p.Name == item);
                if (reference == null)
                {
                    historyTemp.Add(item);
                }
                else
                {
                    historyTemp.Add(reference);
                }
            }
            History = historyTemp;

            if (field.IsSpecial)
            {
                // A special field stores the reference name as its Value, so "X" must match a
                // reference named X or construction fails.
                var reference = references.SingleOrDefault(p => p.Name == field.Value);
                if (reference == null)
                {
                    throw new InvalidOperationException("Reference not specified in references list.");
                }
                Value = reference;
                if (field.IsReadOnly)
                {
                    // A read-only field offers only its current reference; editable fields offer
                    // the non-managed password references.
                    References = new List<WindowsReference> { reference }.AsReadOnly();
                }
                else
                {
                    References = references.Where(p => !p.IsManaged && p.IsPassword).ToList().AsReadOnly();
                }
            }
            else
            {
                // An empty or null stored value becomes null, which ApplyChanges writes back as an
                // empty string.
                Value = string.IsNullOrEmpty(field.Value) ? null : field.Value;
                if (field.IsReadOnly)
                {
                    References = new List<WindowsReferencePrivate>().AsReadOnly();
                }
                else
                {
                    References = references.Where(p => !p.IsManaged && p.IsPassword).ToList().AsReadOnly();
                }
            }
        }

        public void ApplyChanges(ProfileJson profile)
        {
            var field = profile.Fields.Single(p => OriginalField.Id == p.Id);

            field.Ignore = Ignore;
            field.Name = Name;

            // A reference value is stored by its name with IsSpecial set; anything else is stored
            // as text with IsSpecial cleared.
            var windowsReference = Value as WindowsReferencePrivate;
            if (windowsReference == null)
            {
                field.Value = Value == null ? string.Empty : Value.ToString();
                field.IsSpecial = false;
            }
            else
            {
                field.Value = windowsReference.Name;
                field.IsSpecial = true;
            }

            // The profile's history is cleared only when the local history was emptied, for
            // example by ClearHistory, while the stored one is not; other history edits are not
            // written back.
            if (History.Count != field.History.Count && History.Count == 0)
            {
                field.History.Clear();
            }
        }

        public override string GetDisplayName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Resources.PasswordField_DefaultName;
            }
            return name;
        }

        public bool ContainsId(string id)
        {
            return OriginalField.Id == id;
        }

        /// <summary>
        /// Relies on History still holding the List&lt;object&gt; built in the constructor.
        /// </summary>
        public override void ClearHistory()
        {
            ((IList<object>)History).Clear();
        }
    }
}
