/*
 * Builds an editable profile from its JSON descriptor and writes edits back into a copy of that
 * descriptor. Initialize copies the scalar settings, picks the user name and wraps each visible
 * field in a typed private field. FillGroup then attaches a group object taken from a shared
 * cache. ToNewJsonObject clones OriginalValue and lets the auto-submit field and each field apply
 * their changes to it. IsWebProfile decides from the location whether web auto-submit or button
 * fields apply, and IsNotify gates property change events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Private container for profile data.
    /// </summary>
    internal class ProfilePrivate : Profile, IPrivateObject<ProfileJson>
    {
        public bool IsNew { get; set; }
        public ProfileJson OriginalValue { get; set; }

        public bool IsNotify { get; set; }

        public string OriginalName { get; set; }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public ProfilePrivate()
        {
            IsNew = true;
            OriginalValue = new ProfileJson();
            IsNotify = true;
        }

        /// <summary>
        /// Copies values from model.
        /// </summary>
        public void Initialize(ProfileJson originalProfile)
        {
            if (originalProfile == null)
                throw new ArgumentNullException("originalProfile");
            IsNew = false;
            OriginalValue = originalProfile;
            CanLaunch = originalProfile.CanLogin;
            IsPasswordCompromised = originalProfile.IsPasswordCompromised;
            Name = originalProfile.Name;
            IsCreatedFromManaged = originalProfile.IsCreatedFromManaged;
            IsManaged = originalProfile.IsManaged;
            Location = originalProfile.Location;
            IsWeb = IsWebProfile(originalProfile.Location);
            UserHint = originalProfile.UserHint;
            if (!string.IsNullOrWhiteSpace(originalProfile.Policy))
                ExtendedAuthenticationPolicy = ulong.Parse(originalProfile.Policy, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // Hidden fields are dropped here, so they get no private field and cannot become the
            // user name.
            FieldJson[] visibleFields = originalProfile.Fields.Where(p => !p.IsHidden).ToArray();
            // For the user name lookup below, fields [Text "bob", Password, Text "x"] reversed
            // become [Text "x", Password, Text "bob"]. SkipWhile drops "x" because it comes after
            // the last password, and the first non-empty text, combo box or matching entry left is
            // "bob". With no password field, SkipWhile drops everything and the fallback takes the
            // first non-empty plain Text field.
            var result = new List<Field>();
            // Skips trailing password fields and returns it if it not empty. Otherwise, try to find a text field.
            var usernameField = visibleFields
                .Reverse()
                .SkipWhile(p => p.TypeInternal != FieldType.Password)
                .Where(p => !string.IsNullOrWhiteSpace(p.Value))
                .FirstOrDefault(p => p.TypeInternal == FieldType.Text
                    || p.TypeInternal == FieldType.ComboBox
                    || p.TypeInternal == FieldType.Matching);
            // Uses first non-empty text field as the username field if there is no matching field and if the username field is not a combo box.
            if (usernameField == null)
                usernameField = visibleFields.Where(p => !string.IsNullOrWhiteSpace(p.Value)).FirstOrDefault(p => p.TypeInternal == FieldType.Text);
            // Result order follows the visible descriptors; ComboBox and Button descriptors match
            // no case here and are handled after the loop.
            foreach (var fieldDescriptor in visibleFields)
            {
                switch (fieldDescriptor.TypeInternal)
                {
                    case FieldType.Text:
                    case FieldType.Matching:
                        // Store as TextFieldPrivate because we do not have InitialValue after copy constructor.
                        var textField = new TextFieldPrivate(fieldDescriptor, originalProfile.References, IsManaged || IsCreatedFromManaged);
                        result.Add(textField);
                        // Use first non-empty text field as the username
                        if (fieldDescriptor == usernameField)
                            UserName = textField.Value.ToString();
                        break;
                    case FieldType.Password:
                        result.Add(new PasswordFieldPrivate(fieldDescriptor,
                            originalProfile.References,
                            IsManaged || IsCreatedFromManaged,
                            allowViewValue: originalProfile.AllowViewPassword));
                        break;
                    case FieldType.CheckBox:
                        result.Add(new CheckBoxFieldPrivate(fieldDescriptor, IsManaged || IsCreatedFromManaged));
                        break;
                    case FieldType.ListBox:
                        result.Add(new ListBoxFieldPrivate(fieldDescriptor, IsManaged || IsCreatedFromManaged));
                        break;
                }
            }
            // Selector has no type assigned. Returns the first name value.
            var selectorDescriptors = visibleFields
                .Where(p => p.TypeInternal == FieldType.ComboBox)
                .ToList();
            // All visible combo boxes are merged into one selector appended after the other
            // fields. If the chosen user name field was a combo box, UserName becomes the
            // selector's SelectedValue.
            if (selectorDescriptors.Count > 0)
            {
                // Creates a newSelector with at least one member.
                var selector = new ComboBoxFieldPrivate(originalProfile, selectorDescriptors);
                result.Add(selector);
                if (usernameField != null && usernameField.TypeInternal == FieldType.ComboBox)
                    UserName = selector.SelectedValue;
            }
            // Web profiles get an AutoSubmitField when auto-submit is shown or on. Other profiles
            // get a ButtonsField only when visible Button fields exist.
            if (IsWeb)
            {
                // Auto submit mode
                if (originalProfile.ShowAutoSubmit || originalProfile.IsAutoSubmit)
                    AutoSubmit = new AutoSubmitField(originalProfile);
            }
            else
            {
                var autoSubmitFields = visibleFields
                    .Where(p => p.TypeInternal == FieldType.Button)
                    .ToList();
                if (autoSubmitFields.Count > 0)
                    AutoSubmit = new ButtonsField(originalProfile, autoSubmitFields);
            }
            // ToNewJsonObject throws while Fields is empty, so a profile with no visible text,
            // matching, password, check box, list box or combo box field cannot be written back.
            Fields = result.AsReadOnly();
        }

        /// <summary>
        /// Matches the descriptor's group name against each cached group's original name. A missing
        /// group is created and added to groupCache, so later profiles naming the same group share
        /// one GroupPrivate. groupCache must not be null when a group name is set.
        /// </summary>
        public void FillGroup(IList<GroupPrivate> groupCache)
        {
            if (string.IsNullOrEmpty(OriginalValue.Group))
            {
                // no group
                Group = null;
            }
            else
            {
                GroupPrivate group = groupCache.FirstOrDefault(p => p.OriginalValue.OriginalName == OriginalValue.Group);
                if (group == null)
                {
                    // group not found in cache
                    group = new GroupPrivate();
                    group.Initialize(new GroupJson
                    {
                        Name = OriginalValue.Group,
                        OriginalName = OriginalValue.Group
                    });
                    Group = group;
                    groupCache.Add(group);
                }
                else
                {
                    // group found in cache
                    Group = group;
                }
            }
        }

        public ProfileJson ToNewJsonObject()
        {
            if (Fields == null || Fields.Count == 0)
                throw new InvalidOperationException("Object not initializes.");
            // Group is written by its current Name, so renaming a shared group changes it for
            // every profile written afterwards; no group becomes an empty string.
            var result = OriginalValue.Clone();
            // set group
            if (Group == null)
                result.Group = string.Empty;
            else
                result.Group = Group.Name ?? string.Empty;
            result.Name = Name;
            result.Location = Location;
            result.IsPasswordCompromised = IsPasswordCompromised;
            // Special for proximity button field
            if (AutoSubmit is IPrivateField proximity)
                proximity.ApplyChanges(result);
            // Fields apply their changes after AutoSubmit does, so a field's write wins over an
            // earlier one. Cast throws InvalidCastException if a field does not implement
            // IPrivateField.
            foreach (IPrivateField descriptor in Fields.Cast<IPrivateField>())
                descriptor.ApplyChanges(result);
            return result;
        }

        /// <summary>
        /// Determines whether a URL is HTTP.
        /// </summary>
        static internal bool IsWebProfile(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
                return false;
            Uri uri;
            if (Uri.TryCreate(location, UriKind.Absolute, out uri))
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
            // file:// cannot be used.
            if (location.StartsWith("file", StringComparison.OrdinalIgnoreCase))
                return false;
            // Non-HTTP Local application
            if (location.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                return false;
            // HTTP protocol must not contain spaces.
            if (location.Contains(" "))
                return false;
            return true;
        }

        /// <summary>
        /// The copy is rebuilt from a clone of OriginalValue, not from current property values, so
        /// unsaved edits are not carried over. IsNew is set back to true after Initialize cleared
        /// it.
        /// </summary>
        public override Profile Clone()
        {
            var result = new ProfilePrivate();
            result.Initialize(OriginalValue.Clone());
            result.IsNew = true;
            return result;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (IsNotify)
                base.OnPropertyChanged(propertyName);
        }
    }
}
