/*
 * Wraps one text FieldJson as an editable TextField whose value is either plain text or a
 * non-password WindowsReferencePrivate found by name. The constructor resolves that value and the
 * selectable references. ApplyChanges writes the name, ignore flag and value back into the profile
 * field with the same Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class TextFieldPrivate : TextField, IPrivateField
    {
        public int Id { get; private set; }

        public FieldJson OriginalField { get; set; }

        public TextFieldPrivate(FieldJson field, IReadOnlyList<WindowsReferencePrivate> references, bool isManaged)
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

            Ignore = field.Ignore;
            Name = field.Name;
            if (field.IsSpecial)
            {
                // The stored Value names the reference; a missing reference throws, and two
                // references with that name make SingleOrDefault throw.
                var reference = references.SingleOrDefault(p => p.Name == field.Value);
                if (reference == null)
                {
                    throw new InvalidOperationException("Reference not specified in references list.");
                }
                Value = reference;
                // Read-only special fields offer only their current reference; editable fields
                // offer the non-managed, non-password references.
                if (field.IsReadOnly)
                {
                    References = new List<WindowsReference> { reference }.AsReadOnly();
                }
                else
                {
                    References = references.Where(p => !p.IsManaged && !p.IsPassword).ToList().AsReadOnly();
                }
            }
            else
            {
                // Empty or null text becomes null, which ApplyChanges writes back as an empty
                // string.
                Value = string.IsNullOrEmpty(field.Value) ? null : field.Value;
                if (field.IsReadOnly)
                {
                    References = new List<WindowsReferencePrivate>().AsReadOnly();
                }
                else
                {
                    References = references.Where(p => !p.IsManaged && !p.IsPassword).ToList().AsReadOnly();
                }
            }
        }

        public void ApplyChanges(ProfileJson profile)
        {
            // Single throws unless exactly one profile field has the loaded Id.
            var field = profile.Fields.Single(p => OriginalField.Id == p.Id);

            field.Ignore = Ignore;
            field.Name = Name;

            // A reference is stored by its name with IsSpecial set, while plain text clears
            // IsSpecial.
            var windowsReference = Value as WindowsReferencePrivate;
            if (windowsReference == null)
            {
                field.Value = Value == null ? string.Empty : Value.ToString();
                field.IsSpecial = false;
                return;
            }
            field.Value = windowsReference.Name;
            field.IsSpecial = true;
        }

        public override string GetDisplayName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Resources.TextField_DefaultName;
            }
            return name;
        }

        public bool ContainsId(string id)
        {
            // Matches the FieldJson string Id rather than the numeric Id.
            return OriginalField.Id == id;
        }
    }
}
