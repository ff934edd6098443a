namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Group (category) of profiles.
	/// </summary>
	/// <version>2.0.0</version>
	public class Group : DataObject
	{
		private string name;

		public string Name { get { return name; } set { SetValue(ref name, value); } }

		/// <summary>
		/// Creates a new group through <see cref="DataObject.Factory"/>.
		/// </summary>
		public static Group CreateNew()
		{
			return Factory.CreateNew<Group>();
		}
	}

	/// <summary>
	/// Site the password manager leaves alone.
	/// </summary>
	public class IgnoredUri : DataObject
	{
		private string uri;

		public string Uri { get { return uri; } set { SetValue(ref uri, value); } }
	}

	public enum BrowserType
	{
		Chrome,
		Firefox,
		InternetExplorer,
		Edge
	}

	/// <summary>
	/// Password manager extension state of a browser.
	/// </summary>
	public class BrowserIntegration : DataObject
	{
		private bool isIntegrated;
		private bool isNotificationsEnabled;

		public BrowserType Browser { get; protected set; }

		public string BrowserPath { get; protected set; }

		public bool IsIntegrated { get { return isIntegrated; } set { SetValue(ref isIntegrated, value); } }

		public bool IsNotificationsEnabled { get { return isNotificationsEnabled; } set { SetValue(ref isNotificationsEnabled, value); } }

		public string InstallationPath { get; protected set; }
	}

	/// <summary>
	/// Browser that profiles can be imported from.
	/// </summary>
	public class ImportSource : DataObject
	{
		public BrowserType Browser { get; protected set; }

		public string BrowserPath { get; protected set; }

		public string Name { get; protected set; }
	}

	/// <summary>
	/// Profile offered by an import; the selected ones are imported.
	/// </summary>
	public class ImportProfile : DataObject
	{
		private bool isSelected;

		public Profile Profile { get; protected set; }

		public bool IsSelected { get { return isSelected; } set { SetValue(ref isSelected, value); } }
	}
}
