/*
 * List-box field built from a FieldJson record, which it keeps as OriginalField so that
 * ApplyChanges can write the user's edits back into the matching field of a profile. Its edit
 * rights come from the record's read-only flag and from the managed flag.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ListBoxFieldPrivate : ListBoxField, IPrivateField
    {
        public ListBoxFieldPrivate(FieldJson fieldJson, bool isManaged)
        {
            Id = fieldJson.AccId;
            Name = fieldJson.Name;
            Ignore = fieldJson.Ignore;
            OriginalField = fieldJson;

            if (!fieldJson.IsReadOnly)
            {
                EditRights = FieldEditRights.CanRemove | FieldEditRights.CanRename | FieldEditRights.CanEdit | FieldEditRights.CanSave;
            }

            if (isManaged)
            {
                // A managed field keeps its other rights but can't be removed; for example, a
                // writable managed field ends with CanRename, CanEdit and CanSave. For a read-only
                // field only CanRemove is cleared from whatever rights it already had.
                EditRights &= ~FieldEditRights.CanRemove;
            }
            Values = (fieldJson.Values ?? new List<string>()).AsReadOnly();
            SelectedValue = fieldJson.Value;
        }

        public int Id { get; }

        public FieldJson OriginalField { get; set; }

        #region IPrivateField implementation

        public void ApplyChanges(ProfileJson profile)
        {
            // Single throws unless exactly one profile field has OriginalField's Id, which is a
            // different value from the AccId in Id. A null SelectedValue is stored as an empty
            // string.
            var pair = profile.Fields.Single(p => OriginalField.Id == p.Id);

            pair.Ignore = Ignore;
            pair.Name = Name;
            pair.Value = SelectedValue ?? string.Empty;
        }

        public bool ContainsId(string id)
        {
            return OriginalField.Id == id;
        }

        #endregion
    }
}
