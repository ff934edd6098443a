using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Login profile: a site or application with the fields filled in to log in.
	/// </summary>
	/// <version>2.0.0</version>
	public abstract class Profile : DataObject
	{
		private string name;
		private string location;
		private string userHint;
		private string userName;
		private Group group;
		private bool canLaunch;
		private bool isPasswordCompromised;
		private bool isManaged;
		private bool isCreatedFromManaged;
		private bool isWeb;
		private ulong extendedAuthenticationPolicy;
		private IReadOnlyList<Field> fields = new List<Field>().AsReadOnly();
		private Field autoSubmit;

		public string Name { get { return name; } set { SetValue(ref name, value); } }

		public string Location { get { return location; } set { SetValue(ref location, value); } }

		public string UserHint { get { return userHint; } protected set { SetValue(ref userHint, value); } }

		public string UserName { get { return userName; } protected set { SetValue(ref userName, value); } }

		public Group Group { get { return group; } set { SetValue(ref group, value); } }

		public bool CanLaunch { get { return canLaunch; } protected set { SetValue(ref canLaunch, value); } }

		public bool IsPasswordCompromised { get { return isPasswordCompromised; } set { SetValue(ref isPasswordCompromised, value); } }

		public bool IsManaged { get { return isManaged; } protected set { SetValue(ref isManaged, value); } }

		public bool IsCreatedFromManaged { get { return isCreatedFromManaged; } protected set { SetValue(ref isCreatedFromManaged, value); } }

		public bool IsWeb { get { return isWeb; } protected set { SetValue(ref isWeb, value); } }

		public ulong ExtendedAuthenticationPolicy { get { return extendedAuthenticationPolicy; } protected set { SetValue(ref extendedAuthenticationPolicy, value); } }

		public IReadOnlyList<Field> Fields { get { return fields; } protected set { SetValue(ref fields, value); } }

		public Field AutoSubmit { get { return autoSubmit; } protected set { SetValue(ref autoSubmit, value); } }

		/// <summary>
		/// Creates a copy of this profile.
		/// </summary>
		public virtual Profile Clone()
		{
			return (Profile)MemberwiseClone();
		}
	}
}
