/*
 * Turns a Profile and its fields into an ordered list of editable view models. The list holds a
 * name row, a group chooser, one row per recognised field type, the auto-submit option and,
 * outside the browser, a compromised-password checkbox. Most values are read and written straight
 * through to the underlying Field or Profile, and the setters raise change notifications so
 * bindings refresh. Single-value models also listen to their Field's PropertyChanged to keep Name
 * and IsVisible in step. Text fields remember the value they held at construction, so the user can
 * restore it by picking the previous-value entry.
 */
using System.Collections.Generic;
using NorteNor.Interop.PasswordManager;
using NorteNor.Toolkit;
using Caliburn.Micro;
using System;
using System.Linq;
using NorteNor.OBVIZA.PasswordManager.Properties;

namespace NorteNor.OBVIZA.PasswordManager
{
    public abstract class FieldViewModelBase : PropertyChangedBase
    {
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Setters in these classes return early on an equal value, so a no-op assignment
                // raises no notification.
                if (_name == value)
                {
                    return;
                }

                _name = value;
                this.NotifyOfPropertyChange(() => Name);
            }
        }

        bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                this.NotifyOfPropertyChange("IsVisible");
            }
        }

        /// <summary>
        /// The result order is fixed: the name row, the group row, the profile's fields in their
        /// own order, the auto-submit control, then the compromised flag. An AutoSubmit that is a
        /// checkbox gets the auto-submit resource label, while a combo box keeps the field's own
        /// name. If AutoSubmit is neither type, or is null, no auto-submit row is added.
        /// </summary>
        public static IEnumerable<FieldViewModelBase> CreateFieldViewModels(Profile profile, IEnumerable<Group> groups, IWindowManager windowManger, bool runningFromBrowser = false)
        {
            var result = new List<FieldViewModelBase> {
                {new NameFieldViewModel(profile)},
            };

            DP.Trace.Message("Loading groups");
            result.Add(new GroupFieldViewModel(profile, groups));
            DP.Trace.Message("Groups loaded.");

            result.AddRange(CreateFieldViewModels(profile.Fields, windowManger, runningFromBrowser));

            var fieldAutoSubmit = profile.AutoSubmit as CheckBoxField;
            if (fieldAutoSubmit != null)
            {
                var fieldViewModelCheckbox = new CheckboxFieldViewModel(fieldAutoSubmit);
                fieldViewModelCheckbox.Name = Resources.ProfileEdit_AutoSubmit;
                result.Add(fieldViewModelCheckbox);
            }

            var fieldAutoSubmitCombo = profile.AutoSubmit as ComboBoxField;
            if (fieldAutoSubmitCombo != null)
            {
                result.Add(new ListFieldViewModel(fieldAutoSubmitCombo));
            }
            // When runningFromBrowser is true the compromised-password row is left out.
            if (!runningFromBrowser)
            {
                result.Add(new CompromisedFieldViewModel(profile));
            }

            return result;
        }

        /// <summary>
        /// Maps each field to a view model by its runtime type. Fields of any other type are
        /// skipped silently, so the result can be shorter than the input.
        /// </summary>
        public static IList<FieldViewModelBase> CreateFieldViewModels(IReadOnlyList<Field> fields, IWindowManager windowManger, bool runningFromBrowser = false)
        {
            var models = new List<FieldViewModelBase>();

            foreach (var field in fields)
            {
                // PasswordFieldViewModel hands the field to the TextFieldViewModel constructor, so
                // a PasswordField is also a TextField. Testing it first keeps it from being caught
                // by the TextField branch below.
                var sPasswordField = field as PasswordField;
                if (sPasswordField != null)
                {
                    var fieldViewModelText = new PasswordFieldViewModel(sPasswordField, windowManger);
                    models.Add(fieldViewModelText);
                    continue;
                }

                var sTextField = field as TextField;
                if (sTextField != null)
                {
                    var fieldViewModelText = new TextFieldViewModel(sTextField);
                    models.Add(fieldViewModelText);
                    continue;
                }

                var sCheckboxField = field as CheckBoxField;
                if (sCheckboxField != null)
                {
                    var fieldViewModelCheckbox = new CheckboxFieldViewModel(sCheckboxField);
                    models.Add(fieldViewModelCheckbox);
                    continue;
                }

                var sComboBoxField = field as ComboBoxField;
                if (sComboBoxField != null)
                {
                    var fieldViewModelCombo = new ListFieldViewModel(sComboBoxField);
                    models.Add(fieldViewModelCombo);
                    continue;
                }
            }

            return models;
        }
    }

    /// <summary>
    /// Wraps a ComboBoxField. SelectedValue reads and writes the field directly, while Values is
    /// taken once at construction and does not follow later changes to the field's list.
    /// </summary>
    public abstract class MultiValueFieldViewModel : FieldViewModelBase
    {
        private readonly ComboBoxField field;

        public IReadOnlyList<string> Values { get; private set; }

        public string SelectedValue
        {
            get
            {
                return this.field.SelectedValue;
            }
            set
            {
                if (value == this.field.SelectedValue)
                {
                    return;
                }

                this.field.SelectedValue = value;
                this.NotifyOfPropertyChange(() => SelectedValue);
            }
        }

        protected MultiValueFieldViewModel(ComboBoxField field)
        {
            this.field = field;
            this.Values = field.Values;
            this.Name = field.Name;
            this.SelectedValue = field.SelectedValue;
            this.IsVisible = true;
        }
    }

    /// <summary>
    /// Base for rows backed by one Field. It shows the field's Name, or a fallback display name
    /// when that is empty, and it is visible unless the field is marked Ignore.
    /// </summary>
    public abstract class SingleValueFieldViewModel : FieldViewModelBase
    {
        public Field Field { get; private set; }

        // If there is no text in the input box, the default text will be the displayname for the field.
        private readonly string defaultName = Resources.ProfileEdit_FieldUndetectedTitle;

        public bool IsReadOnly { get; protected set; }

        protected SingleValueFieldViewModel()
        {

        }

        /// <summary>
        /// An explicit defaultName argument wins over field.GetDisplayName(). The parameterless
        /// constructor leaves Field null and keeps the resource title, for subclasses that set up
        /// their own state.
        /// </summary>
        protected SingleValueFieldViewModel(Field field, string defaultName = null)
        {
            this.Field = field;
            if (defaultName != null)
            {
                this.defaultName = defaultName;
            }
            else
            {
                this.defaultName = field.GetDisplayName();
            }

            this.Name = string.IsNullOrEmpty(this.Field.Name) ? this.defaultName : this.Field.Name;
            this.IsVisible = !field.Ignore;
            // This subscription keeps later field changes flowing into Name and IsVisible, and it
            // gives the field a reference to this view model through the handler.
            field.PropertyChanged += FieldPropertyChanged;
        }

        /// <summary>
        /// Exceptions from Highlight are caught here, so a failed highlight never reaches the
        /// caller.
        /// </summary>
        public void HighlightField()
        {
            try
            {
                this.Field.Highlight(true);
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
            }
        }

        private void FieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to Ignore toggles visibility, and a change to Name re-applies the
            // constructor's fallback rule. Any other property name is ignored.
            if (e.PropertyName == nameof(Field.Ignore))
            {
                this.IsVisible = !this.Field.Ignore;
                return;
            }

            if (e.PropertyName == nameof(Field.Name))
            {
                this.Name = string.IsNullOrEmpty(this.Field.Name) ? this.defaultName : this.Field.Name;
            }
        }
    }

    public class CheckboxFieldViewModel : SingleValueFieldViewModel
    {
        private readonly CheckBoxField field;

        /// <summary>
        /// Virtual so that a subclass can bind the same IsChecked property to a different source.
        /// </summary>
        public virtual bool IsChecked
        {
            get
            {
                return this.field.IsChecked;
            }
            set
            {
                if (value == this.field.IsChecked)
                {
                    return;
                }

                this.field.IsChecked = value;
                this.NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Leaves field and Field null. CompromisedFieldViewModel uses it and overrides IsChecked,
        /// so the null field is not read through that property.
        /// </summary>
        protected CheckboxFieldViewModel()
        {

        }

        public CheckboxFieldViewModel(CheckBoxField field) : base(field)
        {
            this.field = field;
        }
    }

    /// <summary>
    /// A checkbox row bound to Profile.IsPasswordCompromised rather than to a field. The base
    /// constructor it uses leaves Field null.
    /// </summary>
    public class CompromisedFieldViewModel : CheckboxFieldViewModel
    {
        private readonly Profile profile;

        public override bool IsChecked
        {
            get
            {
                return this.profile.IsPasswordCompromised;
            }
            set
            {
                if (value == profile.IsPasswordCompromised)
                {
                    return;
                }

                profile.IsPasswordCompromised = value;
                NotifyOfPropertyChange("IsChecked");
            }
        }

        public CompromisedFieldViewModel(Profile profile)
        {
            this.profile = profile;
            this.Name = Resources.ProfileEdit_PasswordCompromised;
            this.IsReadOnly = false;
            this.IsVisible = true;
        }
    }

    /// <summary>
    /// Offers the placeholder EmptyGroup followed by the given groups, and maps the chosen name
    /// onto profile.Group.
    /// </summary>
    public class GroupFieldViewModel : FieldViewModelBase
    {
        private readonly Profile profile;

        public List<Group> Categories { get; private set; }
        public string SelectedCategory
        {
            get
            {
                // A profile with no group reports the placeholder's name, so the selection shows
                // the "no group" entry instead of nothing.
                return (this.profile.Group ?? EmptyGroup.Empty).Name;
            }
            set
            {
                // Lookup is by name and the first match wins, with three outcomes. An unknown name
                // creates a new group with that name; for example "Work" when no such group
                // exists. The placeholder's name sets profile.Group to null, and any other match
                // assigns the existing group object. The placeholder is itself in Categories, so
                // its name is always found here.
                var category = this.Categories.FirstOrDefault(p => p.Name == value);
                if (category == null)
                {
                    profile.Group = Group.CreateNew();
                    profile.Group.Name = value;
                }
                else
                {
                    if (EmptyGroup.Empty.Name == value)
                    {
                        profile.Group = null;
                    }
                    else
                    {
                        profile.Group = category;
                    }
                }
                NotifyOfPropertyChange("SelectedCategory");
            }
        }

        /// <summary>
        /// Single shared placeholder instance, created by the static constructor. The private
        /// constructor stops any other instance from being made, and ToString returns the label so
        /// a list displays it.
        /// </summary>
        public class EmptyGroup : Group
        {
            public static EmptyGroup Empty { get; private set; }

            static EmptyGroup()
            {
                Empty = new EmptyGroup();
            }

            private EmptyGroup()
            {
                this.Name = Resources.ProfileEdit_EmptyGroup;
            }

            public override string ToString()
            {
                return this.Name;
            }
        }

        public GroupFieldViewModel(Profile profile, IEnumerable<Group> categories)
        {
            this.Name = Resources.ProfileEdit_GroupName;
            this.Categories = new List<Group>();
            // The placeholder goes first, so the empty choice leads the list ahead of the caller's
            // groups.
            Categories.Add(EmptyGroup.Empty); // no category
            Categories.AddRange(categories);
            this.profile = profile;
            this.IsVisible = true;
        }
    }

    public class ListFieldViewModel : MultiValueFieldViewModel
    {
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Read-only defaults to false. The three-argument overload replaces the name taken from
        /// the field with the caller's name.
        /// </summary>
        public ListFieldViewModel(ComboBoxField field, bool isReadOnly = false)
            : base(field)
        {
            this.IsReadOnly = isReadOnly;
        }

        public ListFieldViewModel(ComboBoxField field, bool isReadOnly, string name)
            : this(field, isReadOnly)
        {
            this.Name = name;
        }
    }

    public class NameFieldViewModel : FieldViewModelBase
    {
        private readonly Profile Profile;
        public bool IsReadOnly { get; private set; }

        public NameFieldViewModel(Profile profile)
        {
            this.Profile = profile;
            this.Name = Resources.ProfileEdit_ProfileName;
            this.IsVisible = true;
            this.IsReadOnly = false;
        }

        public string Value
        {
            get
            {
                return this.Profile.Name;
            }
            // Writes Profile.Name directly and notifies even when the value is unchanged.
            set
            {
                this.Profile.Name = value;
                NotifyOfPropertyChange("Value");
            }
        }
    }

    public class PasswordFieldViewModel : TextFieldViewModel
    {
        private bool _showPaswordHistory;

        private readonly PasswordField field;
        private readonly IWindowManager windowManager;

        public bool ShowPaswordHistory
        {
            get
            {
                return _showPaswordHistory;
            }
            set
            {
                if (_showPaswordHistory == value)
                {
                    return;
                }

                _showPaswordHistory = value;
                this.NotifyOfPropertyChange("ShowPaswordHistory");
            }
        }

        public PasswordFieldViewModel(PasswordField field, IWindowManager windowManager)
            : base(field)
        {
            this.field = field;
            this.windowManager = windowManager;
            // The history button shows only when the history holds more than one entry; with a
            // count of 1 it stays hidden.
            this.ShowPaswordHistory = field.History.Count > 1;
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes. A chosen entry becomes Value through
        /// TextFieldViewModel's setter, so it goes through the same item matching. If nothing is
        /// chosen, the button's visibility is recomputed as "any entry at all".
        /// </summary>
        public void ShowPasswordHistory()
        {
            var viewModel = new PasswordHistoryViewModel();
            viewModel.Values = field.History;
            this.windowManager.ShowDialog(viewModel);

            if (viewModel.SelectedValue != null)
            {
                this.Value = viewModel.SelectedValue.ToString();
            }
            else
            {
                this.ShowPaswordHistory = field.History.Any();
            }
        }
    }

    public class TextFieldViewModel : SingleValueFieldViewModel
    {
        private bool _isSpecial;
        public List<object> Items { get; private set; }
        private readonly object originalFieldValue;
        private readonly TextField field;

        public virtual string Value
        {
            get
            {
                // field.Value is an object, such as a string or a WindowsReference. The getter
                // shows its ToString, or an empty string for null.
                return (field.Value ?? string.Empty).ToString();
            }
            set
            {
                // The previous-value label restores the value captured at construction. Text equal
                // to an item's ToString stores that item object itself, for example a reference
                // rather than its text. Anything else is stored as a plain string. IsSpecial is
                // notified too because it depends on the stored type.
                if (value == Resources.ProfileEdit_PreviousValue)
                {
                    this.field.Value = this.originalFieldValue;
                }
                else
                {
                    var item = this.Items.FirstOrDefault(p => p.ToString() == value);
                    if (item != null)
                    {
                        field.Value = item;
                    }
                    else
                    {
                        field.Value = value;
                    }
                }
                NotifyOfPropertyChange(() => Value);
                NotifyOfPropertyChange(() => IsSpecial);
            }
        }

        public bool IsSpecial
        {
            get
            {
                return field.Value is WindowsReference;
            }
        }

        protected TextFieldViewModel()
        {

        }

        public TextFieldViewModel(TextField field)
            : base(field)
        {
            this.field = field;

            // Items holds the field's references. The previous-value label is appended last, and
            // only when the starting value was a non-empty string or a WindowsReference.
            Items = new List<object>();
            Items.AddRange(field.References);

            this.originalFieldValue = field.Value;

            if (!string.IsNullOrEmpty(field.Value as string) || field.Value is WindowsReference)
            {
                Items.Add(Resources.ProfileEdit_PreviousValue);
            }
        }

        /// <summary>
        /// The property name is computed once from the lambda, so it can be compared against
        /// PropertyChanged names without a string literal.
        /// </summary>
        public static readonly string ValuePropertyName = NameOf<TextFieldViewModel>.Property(p => p.Value);
    }
}
