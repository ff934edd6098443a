using System;
using System.Collections.Generic;
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// What the user may do with a profile field.
	/// </summary>
	[Flags]
	public enum FieldEditRights
	{
		CanRemove = 1,
		CanRename = 2,
		CanEdit = 4,
		CanSave = 8
	}

	/// <summary>
	/// Direction of a field in a field chain.
	/// </summary>
	public enum FieldDirection
	{
		None,
		Up,
		Down,
		Out
	}

	/// <summary>
	/// Field of a profile.
	/// </summary>
	/// <version>2.0.0</version>
	public abstract class Field : DataObject
	{
		private string name;
		private bool ignore;

		public string Name { get { return name; } set { SetValue(ref name, value); } }

		/// <summary>
		/// Gets or sets whether the field is left out of the log in.
		/// </summary>
		public bool Ignore { get { return ignore; } set { SetValue(ref ignore, value); } }

		public FieldEditRights EditRights { get; protected set; }

		/// <summary>
		/// Gets the name to show for the given name: a default one when it is blank.
		/// </summary>
		public virtual string GetDisplayName(string name)
		{
			return string.IsNullOrWhiteSpace(name) ? Resources.Field_DefaultName : name;
		}

		public string GetDisplayName()
		{
			return GetDisplayName(Name);
		}
	}

	/// <summary>
	/// Text field; its value is a text or a <see cref="WindowsReference"/>.
	/// </summary>
	public abstract class TextField : Field
	{
		private object value;

		public object Value { get { return value; } set { SetValue(ref this.value, value); } }

		public IReadOnlyList<WindowsReference> References { get; protected set; }
	}

	/// <summary>
	/// Password field with the history of its values.
	/// </summary>
	public abstract class PasswordField : TextField
	{
		public IReadOnlyList<object> History { get; protected set; }

		public bool AllowViewValue { get; protected set; }

		public abstract void ClearHistory();
	}

	public abstract class CheckBoxField : Field
	{
		private bool isChecked;

		public bool IsChecked { get { return isChecked; } set { SetValue(ref isChecked, value); } }
	}

	/// <summary>
	/// Field with one value chosen from a list.
	/// </summary>
	public abstract class ComboBoxField : Field
	{
		private string selectedValue;

		public IReadOnlyList<string> Values { get; protected set; }

		public string SelectedValue { get { return selectedValue; } set { SetValue(ref selectedValue, value); } }
	}

	public abstract class ListBoxField : ComboBoxField
	{
	}

	/// <summary>
	/// A Windows account or secret that a field's value may refer to.
	/// </summary>
	public abstract class WindowsReference
	{
		public virtual string DisplayName { get; protected set; }

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
