using System;
using System.Security;
using System.Threading.Tasks;
using NorteNor.Interop.PasswordManager.Abstractions.Data;

namespace NorteNor.Interop.PasswordManager.Core
{
    /// <summary>
    /// The single facade the dashboard uses for editing, storing and creating operations on each
    /// data type.
    /// </summary>
    internal interface IDashboard : IEditor<Group>, IEditor<IgnoredUri>, IEditor<BrowserIntegration>, 
        IEditor<Profile>, IEditor<SettingsParameter>, IStorage<Group>, IStorage<IgnoredUri>, 
        IStorage<BrowserIntegration>, IStorage<Profile>, IStorage<SettingsParameter>, 
        IOperationFactory<Group>, IOperationFactory<IgnoredUri>, 
        IOperationFactory<BrowserIntegration>, IOperationFactory<Profile>, IOperationFactory<SettingsParameter>,
        IDisposable
    {
        /// <summary>
        /// Starts the agent process.
        /// </summary>
        /// <exception cref="OperationCanceledException">Agent start has failed.</exception>
        Task EnsureAgentStartedAsync();

        /// <summary>
        /// Checks whether there is a need to authenticate a user in order to create the profile.
        /// </summary>
        Task EnsureAuthenticatedAsync();

        /// <summary>
        /// Authenticates the current user on the server.
        /// </summary>
        /// <exception cref="OperationCanceledException">Authentication was cancelled by the authenticated user.</exception>
        Task EnsureUserIdentifiedAsync(uint operationHandle);
        
        /// <summary>
        /// Launches a profile.
        /// </summary>
        Task Launch(Profile profile);

        /// <summary>
        /// Writes a backup to filePath protected by filePassword, tied to the operation handle.
        /// </summary>
        Task Backup(uint operationHandle, string filePath, SecureString filePassword);

        /// <summary>
        /// Restores from a backup file using the password it was saved with.
        /// </summary>
        Task Restore(uint operationHandle, string filePath, SecureString filePassword);

        /// <summary>
        /// Gets a number of compromised profiles.
        /// </summary>
        Task<int> GetCompromisedProfilesCount();

        /// <summary>
        /// Gets a number of profiles. 
        /// </summary>
        Task<int> GetProfilesCount();

        /// <summary>
        /// Installs the browser extension for the given browser.
        /// </summary>
        Task InstallExtension(BrowserType browser);

    }
}
