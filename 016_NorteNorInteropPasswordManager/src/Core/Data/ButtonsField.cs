/*
 * Turns a group of button fields into one choice of which button submits the profile, with a final
 * "do not submit" option. ApplyChanges writes that choice back by un-ignoring only the chosen
 * button and setting the profile's auto-submit flag.
 */
using System.Linq;
using System.Collections.Generic;
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class ButtonsField : ComboBoxField, IPrivateField
    {
        #region Properties

        public int Id { get; private set; }

        public ProfileJson OriginalProfile { get; set; }

        public IReadOnlyList<FieldJson> Fields { get; set; }

        #endregion

        #region Constructors

        public ButtonsField(ProfileJson profile, IReadOnlyList<FieldJson> fields)
        {
            // First throws on an empty list, so at least one field is required; the Id is the
            // first field's AccId.
            Id = fields.First().AccId;
            OriginalProfile = profile;
            Fields = fields;
            Ignore = false;

            Name = Resources.ButtonsField_SubmitWith;
            // The last value is defined for the representation of "None"
            Values = fields.Select(p => p.Name).Union(new[] { Resources.ButtonsField_DoNotSubmit }).ToList();

            if (!profile.IsManaged && !profile.IsCreatedFromManaged)
            {
                EditRights = FieldEditRights.CanRemove;
            }
            // The first field that is not ignored is the selected button. For example, with OK
            // ignored and Send not ignored, Send is selected; if all are ignored the selection is
            // "do not submit".
            var selfField = fields.FirstOrDefault(p => !p.Ignore);
            if (selfField != null)
            {
                SelectedValue = selfField.Name;
            }
            else
            {
                SelectedValue = Resources.ButtonsField_DoNotSubmit;
            }
        }
        #endregion
        #region Public methods

        public void ApplyChanges(ProfileJson profile)
        {
            // if there is Ignore property is true in all Fields we should set value of None
            // Else we should set true for IsAutoSubmit property at ProfileJson
            profile.IsAutoSubmit = SelectedValue != Resources.ButtonsField_DoNotSubmit;
            // Each matching field is ignored unless its Name equals the selection: choosing Send
            // leaves Send active and OK ignored, while "do not submit" ignores them all.
            foreach (var field in profile.Fields.Where(p => Fields.Any(i => i.Id == p.Id)))
            {
                field.Ignore = SelectedValue != field.Name;
            }
        }

        public bool ContainsId(string id)
        {
            return Fields.Any(p => p.Id == id);
        }
        #endregion
    }
}
