/*
 * Presents the profile's auto-submit flag as a checkbox field and writes the checkbox state back
 * into a profile's IsAutoSubmit, so it is tied to the profile rather than to any single FieldJson.
 */
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class AutoSubmitField : CheckBoxField, IPrivateField
    {
        #region Properties

        public int Id { get; private set; }

        public ProfileJson ProfileJson { get; set; }

        #endregion

        #region Constructors

        public AutoSubmitField(ProfileJson profileJson)
        {
            // Set to -1 here, and ContainsId below matches no field Id either.
            Id = -1;
            ProfileJson = profileJson;

            // Only profiles that are neither managed nor created from a managed one get CanRemove;
            // others keep the base class's EditRights.
            if (!profileJson.IsManaged && !profileJson.IsCreatedFromManaged)
            {
                EditRights = FieldEditRights.CanRemove;
            }

            Name = Resources.AutoSubmitField_AutoSubmit;
            IsChecked = profileJson.IsAutoSubmit;
        }

        #endregion

        #region Public methods

        public void ApplyChanges(ProfileJson profile)
        {
            profile.IsAutoSubmit = IsChecked;
        }

        public bool ContainsId(string id)
        {
            return false;
        }
        #endregion
    }
}
