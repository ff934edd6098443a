using System.Collections.Generic;
using System.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Choice list built from several JSON fields, one per option. The option that is not ignored
    /// is the selected one.
    /// </summary>
    internal class ComboBoxFieldPrivate : ComboBoxField, IPrivateField
    {
        #region Properties

        public int Id { get; private set; }

        public ProfileJson OriginalProfile { get; set; }

        public IReadOnlyList<FieldJson> Fields { get; set; }

        #endregion

        #region Constructors

        public ComboBoxFieldPrivate(ProfileJson profileJson, IReadOnlyList<FieldJson> fields)
        {
            Ignore = false;
            OriginalProfile = profileJson;
            Fields = fields;
            // Throws if fields is empty.
            Id = fields.First().AccId;
            if (!profileJson.IsManaged)
            {
                EditRights = FieldEditRights.CanRemove
                             | FieldEditRights.CanRename
                             | FieldEditRights.CanEdit;
            }

            // The options are the fields' values, and SelectedValue is set from a field's Value
            // below.
            Values = fields.Select(p => p.Value).ToList().AsReadOnly();
            // "&&" is shown as a single "&".
            Name = fields[0].Name.Replace("&&", "&");
            var selfField = fields.FirstOrDefault(p => !p.Ignore);
            if (selfField != null)
            {
                SelectedValue = selfField.Value;
            }
        }

        #endregion

        #region Public methods

        public void ApplyChanges(ProfileJson profile)
        {
            // now we should find fields with the same Ids as in Fields and set Ignore property
            // for them in accordance with SelectedValue
            // if all of them are ignored the first one takes SelectedValue
            var fieldsForModifying = profile.Fields.Where(p => Fields.Any(i => i.Id == p.Id)).ToArray();
            foreach (var field in fieldsForModifying)
            {
                field.Ignore = SelectedValue != field.Value;
            }
            // If no field value matches, the first field is rewritten to hold the selection, so
            // one option always stays active. First throws if none of the group's Ids are left in
            // the profile.
            if (fieldsForModifying.All(p => p.Ignore))
            {
                fieldsForModifying.First().Value = SelectedValue;
                fieldsForModifying.First().Ignore = false;
            }
            fieldsForModifying.First().Name = Name;
        }

        public bool ContainsId(string id)
        {
            return Fields.Any(p => p.Id == id);
        }
        #endregion
    }
}
