/*
 * Wraps one checkbox FieldJson as an editable field, reading its text value as a boolean and
 * writing the edits back into the matching field of a profile.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class CheckBoxFieldPrivate : CheckBoxField, IPrivateField
    {
        public int Id { get; private set; }

        public FieldJson OriginalField { get; set; }

        public CheckBoxFieldPrivate(FieldJson fieldJson, bool isManaged)
        {
            Id = fieldJson.AccId;
            Ignore = fieldJson.Ignore;

            // Read-only fields keep the base EditRights, and managed fields lose CanSave either
            // way.
            if (!fieldJson.IsReadOnly)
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
            Name = fieldJson.Name;
            OriginalField = fieldJson;
            // Only "no" and "false", in any case, read as unchecked; "yes", "" or null read as
            // checked.
            IsChecked = string.Compare(fieldJson.Value, "no", StringComparison.OrdinalIgnoreCase) != 0 &&
                        string.Compare(fieldJson.Value, "false", StringComparison.OrdinalIgnoreCase) != 0;
        }

        public void ApplyChanges(ProfileJson profile)
        {
            // Single throws unless exactly one profile field has the loaded Id.
            var field = profile.Fields.Single(p => OriginalField.Id == p.Id);

            field.Ignore = Ignore;
            field.Name = Name;
            // Stores "True" or "False", which the constructor's case-insensitive comparison reads
            // back correctly.
            field.Value = IsChecked.ToString();
        }

        public override string GetDisplayName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Resources.CheckBoxField_DefaultName;
            }
            return name;
        }

        public bool ContainsId(string id)
        {
            // Matches the FieldJson string Id, not the numeric Id property.
            return OriginalField.Id == id;
        }
    }
}
