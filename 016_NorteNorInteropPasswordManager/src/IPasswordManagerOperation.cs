using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Change made as one block: begun, then committed or rolled back.
	/// </summary>
	/// <version>2.0.0</version>
	public interface IPasswordManagerOperation : IDisposable
	{
		void Begin();

		Task Commit();

		void Rollback();
	}

	/// <summary>
	/// Choice of a profile asked for by the engine; a null selection asks for a new profile.
	/// </summary>
	public interface ISelectProfileScope : IPasswordManagerOperation
	{
		Profile SelectedProfile { get; set; }

		bool AllowNew { get; }

		IReadOnlyList<Profile> Profiles { get; }
	}

	public enum PasswordComplexity
	{
		Weak,
		Letters,
		Numbers,
		Complex
	}

	/// <summary>
	/// Change of a profile's password under a password policy.
	/// </summary>
	public interface IChangePasswordScope : IPasswordManagerOperation
	{
		Profile Profile { get; }

		int MinLength { get; }

		int MaxLength { get; }

		PasswordComplexity Complexity { get; }

		bool IsCustomPolicyAllowed { get; }

		IReadOnlyDictionary<Field, string> Validate();
	}

	/// <summary>
	/// Import of profiles from one import source.
	/// </summary>
	public interface IImportScope : IPasswordManagerOperation
	{
		IPasswordManagerCollection<ImportProfile> ImportProfiles { get; }

		bool IsPasswordRequired { get; }

		Task LoadImportProfiles(SecureString password = null);
	}

	/// <summary>
	/// Import of data from browsers.
	/// </summary>
	public interface IImportProvider
	{
		IPasswordManagerCollection<ImportSource> ImportSources { get; }

		Task Initialize();

		Task<IImportScope> GetImportScope(ImportSource importSource);
	}

	/// <summary>
	/// Password manager storages and the operations on them.
	/// </summary>
	public interface IPasswordManagerProvider
	{
		IPasswordManagerCollection<Group> Groups { get; }

		IPasswordManagerCollection<Profile> Profiles { get; }

		IPasswordManagerCollection<IgnoredUri> IgnoredUris { get; }

		IPasswordManagerCollection<BrowserIntegration> BrowserIntegrations { get; }

		IPasswordManagerCollection<SettingsParameter> Settings { get; }

		void SetKioskUser(uint operationHandle);

		Task Initialize();

		Task LoadProfiles();

		Task<IPasswordManagerOperation> GetEditOperation<T>(T item) where T : DataObject;

		Task<IPasswordManagerOperation> GetAddOperation<T>(T item) where T : DataObject;

		Task<IPasswordManagerOperation> GetRemoveOperation<T>(T item) where T : DataObject;

		Task EnsureAuthenticated();

		Task Backup(uint operationHandle, string filePath, SecureString filePassword);

		Task Restore(uint operationHandle, string filePath, SecureString filePassword);

		Task<int> GetCompromisedProfilesCount();

		Task<bool> IsProfilesEmpty();

		Task InstallExtension(BrowserType browser);
	}

	/// <summary>
	/// Common actions: the quick-launch list and the engine's profile requests.
	/// </summary>
	public interface IPasswordManagerActionsProvider
	{
		void Initialize<T>() where T : IPasswordManagerActionsHandler, new();

		void ShowProfiles();
	}

	/// <summary>
	/// Host side of <see cref="IPasswordManagerActionsProvider"/>: shows what it is asked to.
	/// </summary>
	public interface IPasswordManagerActionsHandler
	{
		void ShowProfiles(IReadOnlyList<Profile> profiles);

		void ShowError(Exception exception);

		void AddProfile(IPasswordManagerOperation operation, Profile profile);

		void EditProfile(IPasswordManagerOperation operation, Profile profile);
	}
}
