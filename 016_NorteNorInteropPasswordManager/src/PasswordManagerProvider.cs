using System;
using System.Security;
using System.Threading.Tasks;
using NorteNor.Interop.PasswordManager.Core;
using NorteNor.Interop.PasswordManager.Core.Operations;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Provides password manager storages collections.
	/// <inheritdoc cref="IPasswordManagerProvider"/>
	/// </summary>
	/// <version>2.0.0</version>
	public sealed class PasswordManagerProvider : IPasswordManagerProvider, IDisposable
	{
		private readonly IDashboard dashboard;
		private Task initializationTask;
		private uint kioskOperationHandle;
		private bool isDisposed;
		private readonly object synchronizationObject = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerProvider"/> class.
		/// </summary>
		public PasswordManagerProvider()
			: this(new Dashboard(new BackupRestoreService()), new DataObjectFactory())
		{
		}

		internal PasswordManagerProvider(IDashboard dashboard, IDataObjectFactory dataObjectFactory)
		{
			this.dashboard = dashboard;
			// These are process-wide statics, so a second provider replaces the first one's launch
			// action and factory, and disposing either provider clears them for both.
			ActionExtensions.SetLaunchAction(dashboard.Launch);
			DataObject.Factory = dataObjectFactory;
		}

		/// <summary>
		/// Gets the user groups.
		/// </summary>
		/// <value>
		/// The collection of <see cref="Group"/>.
		/// </value>
		public IPasswordManagerCollection<Group> Groups => ((IStorage<Group>)this.dashboard).Items;

		/// <summary>
		/// Gets the user profiles.
		/// </summary>
		/// <value>
		/// The user profiles.
		/// </value>
		public IPasswordManagerCollection<Profile> Profiles => ((IStorage<Profile>)this.dashboard).Items;

		/// <summary>
		/// Gets the ignored URIs collection.
		/// </summary>
		/// <value>
		/// The ignored URIs collection.
		/// </value>
		public IPasswordManagerCollection<IgnoredUri> IgnoredUris => ((IStorage<IgnoredUri>)this.dashboard).Items;

		/// <summary>
		/// Gets the browser integrations.
		/// </summary>
		/// <value>
		/// The browser integrations.
		/// </value>
		public IPasswordManagerCollection<BrowserIntegration> BrowserIntegrations => ((IStorage<BrowserIntegration>)this.dashboard).Items;

		/// <summary>
		/// Gets password manager settings.
		/// </summary>
		/// <value>
		/// The settings parameters.
		/// </value>
		public IPasswordManagerCollection<SettingsParameter> Settings => ((IStorage<SettingsParameter>)this.dashboard).Items;

		/// <summary>
		/// Sets the kiosk user.
		/// </summary>
		/// <param name="operationHandle">Operation handle.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown when operationHandle equals to 0.</exception>
		public void SetKioskUser(uint operationHandle)
		{
			// Zero means "no kiosk user" in InitializeCore, so it cannot be set explicitly.
			if (operationHandle == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(operationHandle));
			}

			this.CheckDisposed();
			// The kiosk handle is read only when InitializeCore starts, so it must be set before
			// Initialize is first called; afterwards this throws.
			this.CheckInitialized();

			this.kioskOperationHandle = operationHandle;
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <remarks>Method is running in async way. It should be called first.</remarks>
		public Task Initialize()
		{
			this.CheckDisposed();
			lock (this.synchronizationObject)
			{
				// if this.InitializationTask exists and has not faulted, return this.InitializationTask
				if (this.initializationTask != null && this.initializationTask.Exception == null)
				{
					return this.initializationTask;
				}

				// else (this.InitializationTask is null or faulted), run new instance:
				this.initializationTask = this.InitializeCore();
				return this.initializationTask;
			}
		}

		private async Task InitializeCore()
		{
			using (DP.Trace.HdrWithHash(this))
			{
				try
				{
					// User identification must run before the agent starts and before any storage
					// is loaded.
					if (kioskOperationHandle != 0)
					{
						await this.dashboard.EnsureUserIdentifiedAsync(this.kioskOperationHandle);
					}

					await this.dashboard.EnsureAgentStartedAsync();
					// Profiles are not loaded here; they load only through LoadProfiles or
					// Restore.
					await ((IStorage<Group>)this.dashboard).LoadItems();
					await ((IStorage<IgnoredUri>)this.dashboard).LoadItems();
					await ((IStorage<BrowserIntegration>)this.dashboard).LoadItems();
					await ((IStorage<SettingsParameter>)this.dashboard).LoadItems();
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Loads user profiles.
		/// </summary>
		/// <returns> asynchronous task.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		/// <remarks>Method is running in async way. It should be called after <see cref="PasswordManagerProvider.Initialize"/>.</remarks>
		public async Task LoadProfiles()
		{
			this.CheckDisposed();
			// Every public operation awaits Initialize, which returns the cached task, so calling
			// Initialize first yourself is optional.
			await this.Initialize();
			await ((IStorage<Profile>)this.dashboard).LoadItems();
		}

		/// <summary>
		/// Gets edit operation.
		/// </summary>
		/// <typeparam name="T"><see cref="DataObject"/> inherited type.</typeparam>
		/// <param name="item">Edited item.</param>
		/// <returns>Edit operation instance.</returns>
		public async Task<IPasswordManagerOperation> GetEditOperation<T>(T item) where T : DataObject
		{
			this.CheckDisposed();
			await this.Initialize();
			return await this.GetOperation(item, OperationType.Update);
		}

		/// <summary>
		/// Gets add operation.
		/// </summary>
		/// <typeparam name="T"><see cref="DataObject"/> inherited type.</typeparam>
		/// <param name="item">Added item.</param>
		/// <returns>Add operation instance.</returns>
		public async Task<IPasswordManagerOperation> GetAddOperation<T>(T item) where T : DataObject
		{
			this.CheckDisposed();
			await this.Initialize();
			return await this.GetOperation(item, OperationType.Add);
		}

		/// <summary>
		/// Gets remove operation.
		/// </summary>
		/// <typeparam name="T"><see cref="DataObject"/> inherited type.</typeparam>
		/// <param name="item">Removed item.</param>
		/// <returns>Remove operation instance.</returns>
		public async Task<IPasswordManagerOperation> GetRemoveOperation<T>(T item) where T : DataObject
		{
			this.CheckDisposed();
			await this.Initialize();
			return await this.GetOperation(item, OperationType.Remove);
		}

		private Task<IPasswordManagerOperation> GetOperation<T>(
			T editItem, OperationType operationType) where T : DataObject
		{
			this.CheckDisposed();

			using (DP.Trace.Hdr(this))
			{
				try
				{
					if (editItem == null)
					{
						throw new ArgumentNullException(nameof(editItem));
					}

					// Rejects undefined enum values, such as a cast from an out-of-range integer.
					if (!Enum.IsDefined(typeof(OperationType), operationType))
					{
						throw new ArgumentOutOfRangeException(nameof(operationType));
					}

					// The dashboard has to implement the factory for this exact T; otherwise the
					// type is not supported.
					var operationFactory = this.dashboard as IOperationFactory<T>;
					if (operationFactory == null)
					{
						throw new InvalidOperationException("Can not create operation for type: " + typeof(T));
					}

					return operationFactory.GetOperation(editItem, operationType);
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Ensures authenticated by ownership factor.
		/// </summary>
		/// <returns> asynchronous task.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		/// <remarks>Method is running in async way. It should be called after <see cref="PasswordManagerProvider.Initialize"/>.</remarks>
		public async Task EnsureAuthenticated()
		{
			this.CheckDisposed();
			await this.Initialize();
			await this.dashboard.EnsureAuthenticatedAsync();
		}

		/// <summary>
		/// Backup password manager data to file.
		/// </summary>
		/// <param name="operationHandle">Operation handle.</param>
		/// <param name="filePath">Backup file path.</param>
		/// <param name="filePassword">Backup file password.</param>
		/// <returns> asynchronous task.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		public Task Backup(uint operationHandle, string filePath, SecureString filePassword)
		{
			this.CheckDisposed();
			// Unlike the other operations, backup does not wait for initialization.
			return this.dashboard.Backup(operationHandle, filePath, filePassword);
		}

		/// <summary>
		/// Restore password manager data from file.
		/// </summary>
		/// <param name="operationHandle">Operation handle.</param>
		/// <param name="filePath">Backup file path.</param>
		/// <param name="filePassword">Backup file password.</param>
		/// <returns> asynchronous task.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		/// <remarks>Method is running in async way. It should be called after <see cref="PasswordManagerProvider.Initialize"/>.</remarks>
		public async Task Restore(uint operationHandle, string filePath, SecureString filePassword)
		{
			this.CheckDisposed();
			using (DP.Trace.Hdr(this))
			{
				await this.Initialize();
				await this.dashboard.Restore(operationHandle, filePath, filePassword);
				// After a restore, every storage including profiles is reloaded so that the
				// collections match the restored data.
				await ((IStorage<Group>)this.dashboard).LoadItems();
				await ((IStorage<Profile>)this.dashboard).LoadItems();
				await ((IStorage<IgnoredUri>)this.dashboard).LoadItems();
				await ((IStorage<BrowserIntegration>)this.dashboard).LoadItems();
				await ((IStorage<SettingsParameter>)this.dashboard).LoadItems();
			}
		}

		/// <summary>
		/// Gets count of compromised profiles.
		/// </summary>
		/// <returns>Count of compromised profiles.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		public async Task<int> GetCompromisedProfilesCount()
		{
			this.CheckDisposed();
			await this.Initialize();
			return await this.dashboard.GetCompromisedProfilesCount();
		}

		/// <summary>
		/// Determines whether profile collection is empty.
		/// </summary>
		/// <returns>True if collection is empty.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		public async Task<bool> IsProfilesEmpty()
		{
			this.CheckDisposed();
			await this.Initialize();

			var count = await this.dashboard.GetProfilesCount();
			return count == 0;
		}

		/// <summary>
		/// Installs the browser extension.
		/// </summary>
		/// <param name="browser">The browser type.</param>
		/// <returns>Asynchronous task.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown when current instance has been disposed.</exception>
		public async Task InstallExtension(BrowserType browser)
		{
			this.CheckDisposed();
			await this.Initialize();
			await this.dashboard.InstallExtension(browser);
		}

		private void CheckDisposed()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		private void CheckInitialized()
		{
			// This is the opposite of the usual check: it throws once initialization has been
			// started.
			if (this.initializationTask != null)
			{
				throw new InvalidOperationException(
					$"The instance of {GetType().FullName} has already initialized");
			}
		}

		#region Dispose pattern implementation

		private void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				if (disposing)
				{
					// The dashboard is disposed only through Dispose(true); there is no finalizer.
					this.dashboard.Dispose();
					ActionExtensions.SetLaunchAction(null);
					DataObject.Factory = null;
				}

				isDisposed = true;
			}
		}

		/// <summary>
		/// Releases the unmanaged and - optionally - managed resources.
		/// </summary>
		/// <version>2.0.0</version>
		public void Dispose()
		{
			this.Dispose(true);
		}

		#endregion
	}
}
