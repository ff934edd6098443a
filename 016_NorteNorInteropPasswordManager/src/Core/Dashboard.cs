/*
 * Adapts a native password-manager engine (the DSDashboard object, which reports errors as
 * COMException HRESULTs) into typed editors, storages and operation factories for groups, ignored
 * URIs, browser integrations, profiles and settings parameters. Each edit validates the item,
 * serializes its JSON form with the shared serializer settings and calls the engine under
 * PasswordManagerLocker. It then waits through an UpdateWaiter for one of the engine's change
 * events before storing the returned object as the item's new original value. The same change
 * events drive reload handlers that merge fresh engine data into five cached collections on the
 * captured synchronization context. Operation factories check the item's state against the
 * requested operation, make sure the user is authenticated where required, and begin a
 * DataObjectOperation that calls back into the matching editor.
 */
using NorteNor.Interop.PasswordManager.Core.Data;
using NorteNor.Interop.PasswordManager.Core.Operations;
using NorteNor.Trace;
using EvdaTo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager.Core
{
	
	sealed internal partial class Dashboard : IDashboard, IEditor<Group>, IEditor<IgnoredUri>, IEditor<BrowserIntegration>, IEditor<Profile>, IEditor<SettingsParameter>, IStorage<Group>, IStorage<IgnoredUri>, IStorage<BrowserIntegration>, IStorage<Profile>, IStorage<SettingsParameter>, IOperationFactory<Group>, IOperationFactory<IgnoredUri>, IOperationFactory<BrowserIntegration>, IOperationFactory<Profile>, IOperationFactory<SettingsParameter>, IDisposable
	{
		/// <summary>
		/// Browser integrations can only be updated; the explicit Add and Remove below throw
		/// InvalidOperationException.
		/// </summary>
		OperationType IEditor<BrowserIntegration>.AllowedOperations
		{
			get
			{
				return OperationType.Update;
			}
		}

		Task IEditor<BrowserIntegration>.Add(BrowserIntegration item)
		{
			throw new InvalidOperationException("Can not add notification.");
		}

		/// <summary>
		/// Sends the edited integration to the engine as a notification action and commits the
		/// single object it returns. The waiter is created before the lock and the call so that a
		/// change event raised during the call still completes its task; the lock is then held
		/// until such an event arrives, and no timeout is applied to that wait.
		/// </summary>
		public async Task Update(BrowserIntegration item)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Update"))
			{
				try
				{
					CheckDisposed();
					var operationResult = default(BrowserIntegrationJson);

					// Throws before any engine call if the item is null or is not one of the
					// private implementations.
					IPrivateObject<BrowserIntegrationJson> editedObject = Validate<BrowserIntegrationJson>(item);

					using (var updateWaiter = new UpdateWaiter(dashboardCore))
					using (await PasswordManagerLocker.Instance.LockAsync())
					{
						try
						{
							// ResultList parses the engine's reply into a list; Single throws
							// unless that list holds exactly one element, which becomes the
							// committed value.
							operationResult = (await dashboardCore.PerformNotificationAction(JsonConvert.SerializeObject(editedObject.ToNewJsonObject(), serializerSettings))
								.ResultList<BrowserIntegrationJson>(serializerSettings))
								.Single();
						}
						catch (COMException ex) when (ex.HResult == -2147217149)
						{
						}
						// A COMException with exactly that HRESULT is swallowed just above, so
						// execution still reaches this wait and operationResult keeps its default;
						// any other exception skips the wait and leaves through the outer catch.
						await updateWaiter.Task;
					}

					// Clears IsNew and stores the engine's object as OriginalValue, which later
					// Reset and Remove calls read.
					OnUpdated(item, operationResult);
				}
				catch (Exception ex)
				{
					// Every failure is traced and then rethrown unchanged; the same pattern
					// repeats throughout the class.
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		Task IEditor<BrowserIntegration>.Remove(BrowserIntegration item)
		{
			throw new InvalidOperationException("Can not remove notification.");
		}

		/// <summary>
		/// Discards local edits by reinitializing the item from its last committed OriginalValue.
		/// </summary>
		public void Reset(BrowserIntegration browserIntegration)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Reset"))
			{
				ResetCore<BrowserIntegrationJson>(browserIntegration);
			}
		}

		/// <summary>
		/// Returns the live cached collection itself, so LoadItems and the change handler both
		/// alter what callers already hold.
		/// </summary>
		IPasswordManagerCollection<BrowserIntegration> IStorage<BrowserIntegration>.Items
		{
			get
			{
				return browserIntegrations;
			}
		}

		async Task IStorage<BrowserIntegration>.LoadItems()
		{
			using (DP.Trace.Hdr<Dashboard>(this, "LoadItems"))
			{
				try
				{
					CheckDisposed();
					// The fetch completes before Clear, so a failed fetch leaves the old items in
					// place; this explicit load replaces the whole collection, whereas the
					// OnBrIntegrationUpdate handler merges into it.
					var notifications = await dashboardCore.GetNotifications().ResultList<BrowserIntegrationJson>(serializerSettings);
					browserIntegrations.Clear();
					// Each JSON object is wrapped as a BrowserIntegrationPrivate, the kind of
					// object Validate later requires.
					browserIntegrations.AddRange(notifications.ToPrivateObject<BrowserIntegrationPrivate, BrowserIntegrationJson>());
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Uses the shared factory path, which refuses Add for an existing item and every other
		/// operation for a new one.
		/// </summary>
		Task<IPasswordManagerOperation> IOperationFactory<BrowserIntegration>.GetOperation(
			BrowserIntegration editItem, OperationType operationType)
		{
			return GetDefaultOperation<BrowserIntegration, BrowserIntegrationJson>(editItem, operationType);
		}

		/// <summary>
		/// Maps each BrowserType to the token placed in the engine's install request; only these
		/// four values have entries.
		/// </summary>
		private readonly EnumMapCollection<BrowserType> mapping =
			new EnumMapCollection<BrowserType>
			{
				{ BrowserType.Chrome, "chrome"},
				{ BrowserType.Firefox, "firefox" },
				{ BrowserType.InternetExplorer, "IE" },
				{ BrowserType.Edge, "me" }
			};

		public async Task InstallExtension(BrowserType browser)
		{
			// Rejects values outside the enum, such as an integer cast to BrowserType, before the
			// mapping lookup.
			if (!Enum.IsDefined(typeof(BrowserType), browser)) throw new InvalidEnumArgumentException(nameof(browser), (Int32)browser, typeof(BrowserType));
			// Doubled braces in the interpolated string are literal braces, so BrowserType.Chrome
			// yields the object with installExtenstion set to "chrome".
			var json = $"{{ \"installExtenstion\": \"{mapping[browser]}\"}}";
			DP.Json(DP.Trace, json);
			// This call takes no lock, uses no UpdateWaiter and does not check disposal.
			await dashboardCore.PerformNotificationAction(json).Result();
		}

		/// <summary>
		/// SpinLock is a mutable struct, so this field must stay non-readonly or each call would
		/// operate on a copy; owner tracking is off, which lets Exit run on whatever thread resumes
		/// after the awaits below.
		/// </summary>
		private System.Threading.SpinLock agentStartedLock = new System.Threading.SpinLock(false);

		public async Task EnsureAgentStartedAsync()
		{
			using (DP.Trace.Hdr<Dashboard>(this, "EnsureAgentStartedAsync"))
			{
				CheckDisposed();

				bool lockTaken = false;

				// Waits at most 100 ms; a caller that cannot take the lock in that time returns at
				// once without having confirmed the agent itself.
				agentStartedLock.TryEnter(TimeSpan.FromMilliseconds(100), ref lockTaken);
				if (!lockTaken)
				{
					return;
				}

				try
				{
					// Worked example: each failed probe is followed by a 3000 ms delay, so six
					// failures mean six probes and 18 seconds of delay before the
					// TimeoutException.
					const int retryCount = 6;
					int retryNumber = 0;
					do
					{
						try
						{
							// The groups query serves only as a probe: its result is discarded and
							// a successful return ends the method.
							await dashboardCore.GetUnusedGroups().Result();
							return;
						}
						catch (COMException ex)
						{
							DP.Trace.Error(ex);
							// Only this one HRESULT is retried; any other COM error, and any
							// non-COM exception, propagates at once.
							if (ex.HResult != unchecked((int) 0x80004005))
							{
								throw;
							}
						}

						++retryNumber;

						await Task.Delay(3000);
					}
					while (retryNumber < retryCount);

					throw new TimeoutException("Agent not started.");
				}
				finally
				{
					// Released on every exit path, including success, the TimeoutException and
					// rethrown errors.
					agentStartedLock.Exit();
				}
			}
		}

		/// <summary>
		/// Double-checked: the flag is read without the lock as a fast path, then read again under
		/// it so concurrent callers make the engine call only once.
		/// </summary>
		public async Task EnsureAuthenticatedAsync()
		{
			using (DP.Trace.Hdr<Dashboard>(this, "EnsureAuthenticatedAsync"))
			{
				try
				{
					CheckDisposed();

					if (userAuthenticated)
					{
						return;
					}

					using (await PasswordManagerLocker.Instance.LockAsync())
					{
						if (userAuthenticated)
						{
							return;
						}
						// The flag is set only after the engine call succeeds, so a failure leaves
						// it false and the next caller tries again.
						await dashboardCore.OnFirstShowPmPage().Result();

						userAuthenticated = true;
					}
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Uses the same flag and the same once-only pattern as EnsureAuthenticatedAsync, so
		/// whichever of the two succeeds first makes the other return immediately.
		/// </summary>
		public async Task EnsureUserIdentifiedAsync(uint operationHandle)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "EnsureUserIdentifiedAsync"))
			{
				try
				{
					CheckDisposed();

					if (userAuthenticated)
					{
						return;
					}

					using (await PasswordManagerLocker.Instance.LockAsync())
					{
						if (userAuthenticated)
						{
							return;
						}
						await dashboardCore.KioskUserIdentified2(operationHandle).Result();

						userAuthenticated = true;
					}
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		// Factories

		async Task<IPasswordManagerOperation> GetDefaultOperation<T, TJsonObject>(T editItem, OperationType operationType)
			where T : DataObject
		{
			// Shared factory for groups, ignored URIs, browser integrations and settings: it
			// checks the arguments and the item's state, then begins an operation whose editor is
			// this instance.
			using (DP.Trace.Hdr<Dashboard>(this, "GetDefaultOperation"))
			{
				try
				{
					CheckDisposed();
					if (editItem == null)
					{
						throw new ArgumentNullException(nameof(editItem));
					}
					// Rejects integers cast to OperationType that match no named member.
					if (!Enum.IsDefined(typeof(OperationType), operationType))
					{
						throw new ArgumentOutOfRangeException(nameof(operationType));
					}

					var item = Validate<TJsonObject>(editItem);

					// State rule: a new item may only be added, and an existing item may undergo
					// anything except Add. Example: a freshly created group requested with Update
					// throws here.
					if (item.IsNew && operationType != OperationType.Add)
					{
						throw new InvalidOperationException("Can not process new item in operation " + operationType + ".");
					}
					if (!item.IsNew && operationType == OperationType.Add)
					{
						throw new InvalidOperationException("Object already exists.");
					}

					// Settings parameters are the only type on this path that skips
					// authentication.
					if (!(editItem is SettingsParameter))
					{
						await EnsureAuthenticatedAsync();
					}

					DP.Trace.Message("Operation " + operationType);

					// The cast through object is required because the compiler cannot prove
					// Dashboard implements IEditor<T> for an open T; at run time it succeeds for
					// the five types this class implements and throws InvalidCastException for any
					// other DataObject.
					var operation = new DataObjectOperation<T>(editItem, operationType, (IEditor<T>)(object)this);
					operation.Begin();
					return operation;
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		// Backup-Restore

		public Task Backup(uint operationHandle, string filePath, SecureString filePassword)
		{
			// The service's task is returned without awaiting, so the trace scope closes once the
			// backup has started; unlike Restore, no lock, waiter or disposal check is used.
			using (DP.Trace.Hdr<Dashboard>(this, "Backup"))
			{
				return backupRestoreService.Backup(operationHandle, filePath, filePassword);
			}
		}

		public async Task Restore(uint operationHandle, string filePath, SecureString filePassword)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Restore"))
			{
				try
				{
					CheckDisposed();
					// Follows the editors' waiter-then-lock pattern and returns only after the
					// engine raises a change event.
					using (var updateWaiter = new UpdateWaiter(dashboardCore))
					using (await PasswordManagerLocker.Instance.LockAsync())
					{
						try
						{
							await backupRestoreService.Restore(operationHandle, filePath, filePassword);
						}
						catch (COMException ex) when (ex.HResult == -2147217149)
						{
						}
						await updateWaiter.Task;
					}

				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		// Private Assistants

		private T GetAddingJsonObject<T>(object item)
		{
			// Adding requires a new item; the JSON is built from its current edited state.
			var editedObject = Validate<T>(item);
			if (!editedObject.IsNew)
			{
				throw new InvalidOperationException("Object already added.");
			}
			return editedObject.ToNewJsonObject();
		}

		/// <summary>
		/// Marks the item as stored and makes the engine's returned object its baseline for later
		/// Reset and Remove.
		/// </summary>
		private static void OnAdded<T>(object item, T newValue)
		{
			var profile = (IPrivateObject<T>)item;
			profile.IsNew = false;
			profile.OriginalValue = newValue;
		}

		/// <summary>
		/// Has the same effect as OnAdded and is called after updates.
		/// </summary>
		private static void OnUpdated<T>(object item, T newValue)
		{
			var profile = (IPrivateObject<T>)item;
			profile.IsNew = false;
			profile.OriginalValue = newValue;
		}

		/// <summary>
		/// Updates require an item that already exists in the engine.
		/// </summary>
		private T GetUpdateJsonObject<T>(object item)
		{
			var editedObject = Validate<T>(item);
			if (editedObject.IsNew)
			{
				throw new InvalidOperationException("Object does not exist.");
			}
			return editedObject.ToNewJsonObject();
		}

		/// <summary>
		/// Removal sends the last committed value instead of the edited state, so unsaved edits do
		/// not change which record is removed.
		/// </summary>
		private T GetRemoveJsonObject<T>(object item)
		{
			var editedObject = Validate<T>(item);
			if (editedObject.IsNew)
			{
				throw new InvalidOperationException("Object does not exist.");
			}
			return editedObject.OriginalValue;
		}

		/// <summary>
		/// Common gate for every edit path: it checks disposal and null, then requires
		/// IPrivateObject&lt;T&gt;, so objects of any other class, such as a caller's own Profile
		/// implementation, are refused.
		/// </summary>
		private IPrivateObject<T> Validate<T>(object item)
		{
			CheckDisposed();
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			var editedObject = item as IPrivateObject<T>;
			if (!(item is IPrivateObject<T>))
			{
				throw new InvalidOperationException("Can not process custom instances. Use CreateNew method.");
			}
			return editedObject;
		}

		private void ResetCore<T>(object item)
		{
			var editedObject = Validate<T>(item);

			// Reinitializing from OriginalValue rolls all local edits back to the last committed
			// state.
			editedObject.Initialize(editedObject.OriginalValue);
		}

		/// <summary>
		/// Set by either Ensure method after a successful engine call; nothing in this class clears
		/// it, so it holds for the life of the instance.
		/// </summary>
		bool userAuthenticated;

		/// <summary>
		/// One cached collection per item type, shared by LoadItems, the change handlers and the
		/// editors.
		/// </summary>
		readonly PasswordManagerCollection<GroupPrivate> groups;
		readonly PasswordManagerCollection<IgnoredUriPrivate> ignoredUris;
		readonly PasswordManagerCollection<BrowserIntegrationPrivate> browserIntegrations;
		readonly PasswordManagerCollection<ProfilePrivate> profiles;
		readonly PasswordManagerCollection<SettingsParameterPrivate> settingsParameters;

		/// <summary>
		/// One settings object carries all the custom converters and is passed to the serialize and
		/// ResultList calls, so engine JSON is read and written the same way at each of those
		/// calls.
		/// </summary>
		readonly JsonSerializerSettings serializerSettings;
		readonly DSDashboard dashboardCore;
		readonly SynchronizationContextHelper synchronizationContextHelper;
		readonly IBackupRestoreService backupRestoreService;

		/// <summary>
		/// The parameterless and single-argument constructors create a new engine object and chain
		/// to the main constructor.
		/// </summary>
		public Dashboard()
			: this(
			new DSDashboard(),
			new BackupRestoreService())
		{
		}

		public Dashboard(IBackupRestoreService backupRestoreService)
			: this(
			new DSDashboard(),
			backupRestoreService)
		{
		}

		public Dashboard(DSDashboard dashboardCore, IBackupRestoreService backupRestoreService)
		{
			// Both dependencies are mandatory; null is rejected before any field is set or any
			// event is subscribed.
			if (dashboardCore == null)
			{
				throw new ArgumentNullException(nameof(dashboardCore));
			}
			if (backupRestoreService == null)
			{
				throw new ArgumentNullException(nameof(backupRestoreService));
			}
			this.dashboardCore = dashboardCore;

			profiles = new PasswordManagerCollection<ProfilePrivate>();
			groups = new PasswordManagerCollection<GroupPrivate>();
			ignoredUris = new PasswordManagerCollection<IgnoredUriPrivate>();
			browserIntegrations = new PasswordManagerCollection<BrowserIntegrationPrivate>();
			settingsParameters = new PasswordManagerCollection<SettingsParameterPrivate>();

			serializerSettings = new JsonSerializerSettings();
			serializerSettings.Converters.Add(new BrowserIntegrationCollectionConverter());
			serializerSettings.Converters.Add(new IgnoredUriCollectionConverter());
			serializerSettings.Converters.Add(new ProfileCollectionConverter());
			serializerSettings.Converters.Add(new WindowReferenceConverter());
			serializerSettings.Converters.Add(new GroupCollectionConverter());
			serializerSettings.Converters.Add(new SettingsParameterCollectionConverter());
			serializerSettings.Converters.Add(new BrowserIntegrationConverter());
			serializerSettings.Converters.Add(new ProfileConverter());
			serializerSettings.Converters.Add(new SettingsParameterConverter());
			serializerSettings.Converters.Add(new SettingsParameterCollectionConverter());
			this.backupRestoreService = backupRestoreService;
			// Registers the engine with the service operation manager; Dispose unregisters it.
			ServiceOperationManager.Instance.Subscribe(dashboardCore);
			synchronizationContextHelper = new SynchronizationContextHelper();
			// Captures the context current on the constructing thread; the change handlers later
			// post their reload work to it through InvokeAsync.
			synchronizationContextHelper.CaptureContext();
			// Subscriptions are made last, after the collections and settings exist, and Dispose
			// removes them.
			dashboardCore.ProfilesChanged += DashboardCore_ProfilesChanged;
			dashboardCore.OnSettingsChanged += DashboardCore_OnSettingsChanged;
			dashboardCore.OnBrIntegrationUpdate += DashboardCore_OnBrIntegrationUpdate;
		}

		#region class UpdateWaiter

		private partial class UpdateWaiter : IDisposable
		{
			/// <summary>
			/// Completes once the engine raises any of its three change events after this waiter
			/// was created.
			/// </summary>
			public Task Task
			{
				get { return taskCompletionSource.Task; }
			}

			public UpdateWaiter(DSDashboard dashboardCore)
			{
				this.dashboardCore = dashboardCore;

				// The int result is never read; only the task's completion matters.
				taskCompletionSource = new TaskCompletionSource<int>();
				// Any of the engine's change events completes the wait.
				profilesChangedHandler = Changed;
				settingsChangedHandler = Changed;
				browserIntegrationChangedHandler = Changed;
				// The delegates are kept in fields so that Dispose removes the same instances that
				// were added.
				dashboardCore.ProfilesChanged += profilesChangedHandler;
				dashboardCore.OnSettingsChanged += settingsChangedHandler;
				dashboardCore.OnBrIntegrationUpdate += browserIntegrationChangedHandler;
                DP.Trace.Message("Update waiter start");
            }

			/// <summary>
			/// Detaches the handlers so the engine stops referring to this waiter; it does not
			/// cancel or complete a pending Task.
			/// </summary>
			public void Dispose()
			{
				dashboardCore.ProfilesChanged -= profilesChangedHandler;
				dashboardCore.OnSettingsChanged -= settingsChangedHandler;
				dashboardCore.OnBrIntegrationUpdate -= browserIntegrationChangedHandler;
			}

			void Changed()
			{
				using (DP.Trace.Hdr<UpdateWaiter>(this, "Changed"))
				{
					try
					{
						// TrySetResult makes repeated events harmless: the first completes the
						// task and later ones are ignored.
						taskCompletionSource.TrySetResult(0);
					}
					catch (Exception ex)
					{
						DP.Trace.Error(ex);
						taskCompletionSource.TrySetException(ex);
					}
				}
			}

			private readonly DSDashboard dashboardCore;
            private readonly EvdaTo._IRalbeNiaEvents_OnBrIntegrationUpdateEventHandler browserIntegrationChangedHandler;
            private readonly EvdaTo._IRalbeNiaEvents_OnSettingsChangedEventHandler settingsChangedHandler;
            private readonly EvdaTo._IRalbeNiaEvents_ProfilesChangedEventHandler profilesChangedHandler;
            private readonly TaskCompletionSource<int> taskCompletionSource;
		}

		#endregion


		#region Events Handlers

		/// <summary>
		/// Runs on the engine's event; the reload is handed to the captured context and merged
		/// under the password-manager lock, the same lock the editors hold while they wait.
		/// </summary>
		private void DashboardCore_OnBrIntegrationUpdate()
		{
            synchronizationContextHelper.InvokeAsync(async () =>
            {
                using (DP.Trace.HdrWithHash<Dashboard>(this, "DashboardCore_OnBrIntegrationUpdate"))
                {
                    using (await PasswordManagerLocker.Instance.LockAsync())
                    {
                        try
                        {
                            var notifications = await dashboardCore.GetNotifications().ResultList<BrowserIntegrationJson>(serializerSettings);
                            // Merging with an equality comparer updates the existing collection in
                            // place instead of replacing it as LoadItems does.
                            browserIntegrations.Merge(notifications, BrowserIntegrationEqualityComparer.Instance);
                        }
                        catch (Exception ex)
                        {
                            DP.Trace.Error(ex);
                            throw;
                        }
                    }
                }
            });
		}

		#endregion

		#region IStorage<Profile> Members

		IPasswordManagerCollection<Profile> IStorage<Profile>.Items
		{
			get
			{
				return profiles;
			}
		}

		/// <summary>
		/// Profiles are loaded before settings; if loading profiles throws, the settings load is
		/// skipped.
		/// </summary>
		async Task IStorage<Profile>.LoadItems()
		{
			using (DP.Trace.Hdr<Dashboard>(this, "LoadItems"))
			{
				try
				{
					CheckDisposed();
					await LoadProfiles();
					await LoadSettings();
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		#endregion

		#region IOperationFactory<Profile> Members

		/// <summary>
		/// Profile operations do not use the shared factory: they always authenticate and refresh
		/// the profile from the engine before the operation begins.
		/// </summary>
		async Task<IPasswordManagerOperation> IOperationFactory<Profile>.GetOperation(Profile editItem, OperationType operationType)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "GetOperation"))
			{
				try
				{
					// Validate runs before the enum check, so a null or foreign item reports that
					// problem first.
					Validate<ProfileJson>(editItem);

					if (!Enum.IsDefined(typeof(OperationType), operationType))
					{
						throw new ArgumentOutOfRangeException(nameof(operationType));
					}

					// Set user identity. Need for any operation.
					await EnsureAuthenticatedAsync();

					var profile = (ProfilePrivate)editItem;


                    DP.Trace.Message("Profile id: " + profile.OriginalValue.Id);

					if (profile.IsNew && operationType != OperationType.Add)
					{
						throw new InvalidOperationException(string.Format("Can not process new item in operation {0}.", operationType));
					}
					if (!profile.IsNew && operationType == OperationType.Add)
					{
						throw new InvalidOperationException("Object already exists.");
					}

					uint operationHandle = 0;

					// Saves the current name so Reset can restore it after the refresh below
					// replaces the profile's state.
					profile.OriginalName = profile.Name;

					if (operationType == OperationType.Update)
					{
						// Notifications are turned off while an update operation is open; Reset
						// turns them back on.
						profile.IsNotify = false;

						// The engine's current copy replaces the local state, so edits made before
						// the operation was requested are overwritten.
						var refreshedProfile = (await dashboardCore.GetProfile(profile.OriginalValue.Id)
							.ResultList<ProfileJson>(serializerSettings)).Single();

						// Update the current profile state and selected groups
						refreshedProfile.Id = profile.OriginalValue.Id;

						// Initialize receives the refreshed object carrying the original Id, and
						// the group link is then rebuilt from the cached groups.
						profile.Initialize(refreshedProfile);
						profile.FillGroup(groups);

						// Only Update passes an engine handle to the operation; for Add and Remove
						// it stays zero.
						operationHandle = refreshedProfile.OperationHandle;
					}
					else if (operationType == OperationType.Add)
					{
						var refreshedProfile = (await dashboardCore.GetNewProfile(profile.OriginalValue.Id)
							.ResultList<ProfileJson>(serializerSettings)).Single();

						profile.Initialize(refreshedProfile);
						profile.FillGroup(groups);
						// IsNew is set again after Initialize so that the Add state rule still
						// holds for the new item.
						profile.IsNew = true;
					}

					var operation = new DataObjectOperation<Profile>(editItem, operationType, this)
					{
						OperationHandle = operationHandle
					};

					operation.Begin();
					return operation;
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		#endregion

		#region IEditor<Profile> Members

		OperationType IEditor<Profile>.AllowedOperations
		{
			get
			{
				return OperationType.All;
			}
		}

		/// <summary>
		/// Disposal is checked only through Validate inside GetAddingJsonObject, which runs under
		/// the lock; its errors are not COMExceptions, so the HRESULT filter does not swallow them.
		/// </summary>
		public async Task Add(Profile profile)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Add"))
			{
				try
				{
					var operationResult = default(ProfileJson);

					using (var updateWaiter = new UpdateWaiter(dashboardCore))
					using (await PasswordManagerLocker.Instance.LockAsync())
					{
						try
						{
							operationResult = (await dashboardCore.Add(JsonConvert.SerializeObject(GetAddingJsonObject<ProfileJson>(profile), serializerSettings))
								.ResultList<ProfileJson>(serializerSettings))
								.Single();
						}
						catch (COMException ex) when (ex.HResult == -2147217149)
						{
						}
						await updateWaiter.Task;
					}

					OnAdded(profile, operationResult);
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		public async Task Update(Profile profile)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Update"))
			{
				var operationResult = default(ProfileJson);

				try
				{
					// This is the only editor whose lock wait is limited to seven seconds; what
					// happens when that limit is reached is up to the locker.
					using (var updateWaiter = new UpdateWaiter(dashboardCore))
					using (await PasswordManagerLocker.Instance.LockAsync(TimeSpan.FromSeconds(7)))
					{
						try
						{
							var p = GetUpdateJsonObject<ProfileJson>(profile);
							var operationResultCol = await dashboardCore.Update(JsonConvert.SerializeObject(p, serializerSettings))
								.ResultList<ProfileJson>(serializerSettings);

							operationResult = operationResultCol.Single();
						}
						catch (COMException ex) when (ex.HResult == -2147217149)
						{
						}
						await updateWaiter.Task;
					}

					OnUpdated(profile, operationResult);
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		public async Task Remove(Profile profile)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Remove"))
			{
				try
				{
					using (var updateWaiter = new UpdateWaiter(dashboardCore))
					using (await PasswordManagerLocker.Instance.LockAsync())
					{
						try
						{
							// Serialize, for possible exception.
							var serializedProfile = JsonConvert.SerializeObject(GetRemoveJsonObject<ProfileJson>(profile));
							
							await dashboardCore.Remove(serializedProfile).Result();
						}
						catch (COMException ex) when (ex.HResult == -2147217149)
						{
						}
						await updateWaiter.Task;

					}
					// After removal the cached profile stays in the collection but is flagged as
					// new, so it can only be added again; Single throws unless exactly one cached
					// profile has that Id.
					ProfilePrivate originalProfile = profiles.Single(p => p.Id == profile.Id);
					originalProfile.IsNew = true;
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Besides rolling back to OriginalValue, this restores the saved name, rebuilds the group
		/// link and re-enables the notifications that an Update operation turned off.
		/// </summary>
		public void Reset(Profile profile)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Reset"))
			{
				ResetCore<ProfileJson>(profile);

				var profilePrivate = (ProfilePrivate)profile;
				profilePrivate.FillGroup(groups);
				profilePrivate.Name = profilePrivate.OriginalName;
				profilePrivate.IsNotify = true;
			}
		}

		public async Task Launch(Profile profile)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "Launch"))
			{
				try
				{
					CheckDisposed();

					var editedObject = Validate<ProfileJson>(profile);

					if (editedObject.IsNew)
					{
						throw new InvalidOperationException("Can not run new profile.");
					}
					// CanLaunch is read from the public Profile after the private state checks
					// have passed.
					if (!profile.CanLaunch)
					{
						throw new InvalidOperationException("Can not launch this profile. See CanLaunch property.");
					}

					// The launch uses the committed Id, not any edited value.
					await dashboardCore.LaunchQL(editedObject.OriginalValue.Id).Result();
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Loads all profiles, merges them into the cache, then relinks every cached profile to its
		/// group; with withTimeout set, a load taking more than five seconds throws
		/// TimeoutException.
		/// </summary>
		async Task LoadProfiles(bool withTimeout = false)
		{
			using (DP.Trace.Hdr<Dashboard>(this, "LoadProfiles"))
			{
				// The engine call starts here, before the timeout race, so it keeps running even
				// if the delay finishes first.
				var getProfilesTask = dashboardCore.GetAllProfilesInfo().ResultList<ProfileJson>(serializerSettings);

				if (withTimeout)
				{
					var delay = Task.Delay(TimeSpan.FromSeconds(5));

					// wait until some task finish
					if (delay == await Task.WhenAny(delay, getProfilesTask))
					{
						var ex = new TimeoutException("Profile loading failed. Timeout.");
						DP.Trace.Error(ex);
						throw ex;
					}
				}

				var profiles = await getProfilesTask;
				DP.Trace.Message("Profiles loaded. " + profiles.Count);

				// The local list shadows the field, hence this.profiles for the cache.
				this.profiles.Merge(profiles, ProfileEqualityComparer.Instance);

				// Every cached profile is relinked, not only the merged ones, so group references
				// follow the current groups collection.
				foreach (var profile in this.profiles)
				{
					profile.FillGroup(groups);
				}
            }
		}

		/// <summary>
		/// A profile change triggers a refresh of profiles, ignored URIs and groups on the captured
		/// context, under the lock with a seven-second wait.
		/// </summary>
		void DashboardCore_ProfilesChanged()
		{
			DP.Trace.Message("Profiles changed native.");

			synchronizationContextHelper.InvokeAsync(async () =>
			{
				using (DP.Trace.HdrWithHash<Dashboard>(this, "DashboardCore_ProfilesChanged"))
				using (await PasswordManagerLocker.Instance.LockAsync(TimeSpan.FromSeconds(7)))
				{
					try
					{
						// The five-second limit applies only to this handler's profile load, not
						// to the two queries after it.
						await LoadProfiles(true);

						var ignoredUrls = await dashboardCore.GetIgnoredUrls().ResultList<IgnoredUriJson>(serializerSettings);
						ignoredUris.Merge(ignoredUrls, new IgnoredUriJsonEqualityComparer());

						var groups = await dashboardCore.GetUnusedGroups().ResultList<GroupJson>(serializerSettings);
						this.groups.Merge(groups, new GroupJsonEqualityComparer());
					}
					catch (TimeoutException ex)
					{
						// A timeout is traced and swallowed, leaving ignored URIs and groups
						// unrefreshed this time; other errors are rethrown from the posted work.
						DP.Trace.Error(ex);
					}
					catch (Exception ex)
					{
						DP.Trace.Error(ex);
						throw;
					}
				}
			});
		}

		/// <summary>
		/// Reads the profile headers straight from the engine and counts those flagged as
		/// compromised; the cache is neither used nor changed.
		/// </summary>
		public async Task<Int32> GetCompromisedProfilesCount()
		{
			using (DP.Trace.Hdr<Dashboard>(this, "GetCompromisedProfilesCount"))
			{
				try
				{
					var profileHeaders = await dashboardCore.GetAllProfileHeaders().ResultList<ProfileJson>(serializerSettings);
					return profileHeaders.Count(p => p.IsPasswordCompromised);
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Reads the same header list and counts every entry; no lock is taken.
		/// </summary>
		public async Task<Int32> GetProfilesCount()
		{
			using (DP.Trace.Hdr<Dashboard>(this, "GetProfilesCount"))
			{
				try
				{
					var profileHeaders = await dashboardCore.GetAllProfileHeaders().ResultList<ProfileJson>(serializerSettings);
					return profileHeaders.Count;
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}


		#endregion

        #region IEditor<SettingsParameter> Members

        /// <summary>
        /// Settings can only be updated; Add and Remove throw InvalidOperationException.
        /// </summary>
        OperationType IEditor<SettingsParameter>.AllowedOperations
        {
            get
            {
                return OperationType.Update;
            }
        }

        public Task Add(SettingsParameter item)
        {
            throw new InvalidOperationException("Can not add new settings.");
        }

        public async Task Update(SettingsParameter settingsParameter)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Update"))
            {
                string operationResult = "ok";

                try
                {
                    // Here the lock is taken before the waiter subscribes, the reverse of the
                    // other editors, so a change event raised while waiting for the lock does not
                    // complete this waiter.
                    using (await PasswordManagerLocker.Instance.LockAsync())
                    using (var updateWaiter = new UpdateWaiter(dashboardCore))
                    {
                        try
                        {
                            SettingsParameterJson p = GetUpdateJsonObject<SettingsParameterJson>(settingsParameter);
                            // SetSettings returns a plain string rather than a JSON list, and the
                            // method ends after the wait without calling OnUpdated.
                            operationResult = await dashboardCore.SetSettings(JsonConvert.SerializeObject(p, serializerSettings)).Result();
                        }
                        catch (COMException ex) when (ex.HResult == -2147217149)
                        {
                        }
                        await updateWaiter.Task;
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        public Task Remove(SettingsParameter item)
        {
            throw new InvalidOperationException("Can not remove settings.");
        }

        public void Reset(SettingsParameter settingsParameter)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Reset"))
            {
                ResetCore<SettingsParameterJson>(settingsParameter);
            }
        }

        #endregion

        #region IStorage<SettingsParameter> Members

        IPasswordManagerCollection<SettingsParameter> IStorage<SettingsParameter>.Items
        {
            get
            {
                return settingsParameters;
            }
        }

        async Task IStorage<SettingsParameter>.LoadItems()
        {
            using (DP.Trace.Hdr<Dashboard>(this, "LoadItems"))
            {
                try
                {
                    CheckDisposed();
                    await LoadSettings();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        #endregion

        #region IOperationFactory<SettingsParameter> Members

        Task<IPasswordManagerOperation> IOperationFactory<SettingsParameter>.GetOperation(SettingsParameter editItem, OperationType operationType)
        {
            return GetDefaultOperation<SettingsParameter, SettingsParameterJson>(editItem, operationType);
        }

        #endregion

        /// <summary>
        /// Requests a fixed set of six password-policy parameters: a private object is built for
        /// each name, and their OriginalValue forms make up the request list.
        /// </summary>
        private async Task LoadSettings()
        {
            using (DP.Trace.HdrWithHash<Dashboard>(this, "LoadSettings"))
            {
                try
                {
                    var inJson = JsonConvert.SerializeObject(new[] {
                        new SettingsParameterPrivate(SettingsParameterName.PwmPolicyCompromisedThresholdInDays),
                        new SettingsParameterPrivate(SettingsParameterName.PwmPolicyMinimumPasswordLength),
                        new SettingsParameterPrivate(SettingsParameterName.PwmPolicyRequireLowerCaseCharacters),
                        new SettingsParameterPrivate(SettingsParameterName.PwmPolicyRequireNumericCharacters),
                        new SettingsParameterPrivate(SettingsParameterName.PwmPolicyRequireSpecialCharacters),
                        new SettingsParameterPrivate(SettingsParameterName.PwmPolicyRequireUpperCaseCharacters) }.Select(p => p.OriginalValue), serializerSettings);
                    var settings = await dashboardCore.GetSettings(inJson).ResultList<SettingsParameterJson>(serializerSettings);
                    DP.Trace.Message("settings loaded. " + settings.Count);
                    // The result is merged into the cached parameters rather than replacing the
                    // collection.
                    this.settingsParameters.Merge(settings, SettingsParameterEqualityComparer.Instance);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        #region SettingsParameterHandlers

        /// <summary>
        /// Unlike the other change handlers, this reload runs without taking the password-manager
        /// lock.
        /// </summary>
        private void DashboardCore_OnSettingsChanged()
        {
            synchronizationContextHelper.InvokeAsync(async () =>
            {
                await LoadSettings();
            });
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Set by Dispose and checked by CheckDisposed.
        /// </summary>
        bool disposedValue;

		void CheckDisposed()
		{
			if (disposedValue)
			{
				// Dispose sets disposedValue, so this throws only once disposal has set it.
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		/// <summary>
		/// A second call returns early. It detaches this instance's handlers and unregisters the
		/// engine, but it does not dispose the engine object.
		/// </summary>
		public void Dispose()
		{
			if (disposedValue)
			{
				return;
			}

			dashboardCore.ProfilesChanged -= DashboardCore_ProfilesChanged;
			dashboardCore.OnSettingsChanged -= DashboardCore_OnSettingsChanged;
			dashboardCore.OnBrIntegrationUpdate -= DashboardCore_OnBrIntegrationUpdate;
			ServiceOperationManager.Instance.UnSubscribe(dashboardCore);
			disposedValue = true;
		}

		#endregion

        #region IEditor<Group> Members

        OperationType IEditor<Group>.AllowedOperations
        {
            get
            {
                return OperationType.All;
            }
        }

        /// <summary>
        /// Same flow as Add(Profile), using the group JSON form.
        /// </summary>
        public async Task Add(Group group)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Add"))
            {
                try
                {
                    var operationResult = default(GroupJson);

                    using (var updateWaiter = new UpdateWaiter(dashboardCore))
                    using (await PasswordManagerLocker.Instance.LockAsync())
                    {
                        try
                        {
                            operationResult = (await dashboardCore.Add(JsonConvert.SerializeObject(GetAddingJsonObject<GroupJson>(group), serializerSettings))
                                .ResultList<GroupJson>(serializerSettings))
                                .Single();
                        }
                        catch (COMException ex) when (ex.HResult == -2147217149)
                        {
                        }
                        await updateWaiter.Task;
                    }

                    OnAdded(group, operationResult);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// There is no try/catch here, so exceptions propagate without being traced by this method.
        /// </summary>
        public async Task Update(Group group)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Update"))
            {
                var operationResult = default(GroupJson);

                using (var updateWaiter = new UpdateWaiter(dashboardCore))
                using (await PasswordManagerLocker.Instance.LockAsync())
                {
                    try
                    {
                        var g = GetUpdateJsonObject<GroupJson>(group);
                        operationResult = (await dashboardCore.Update(JsonConvert.SerializeObject(g, serializerSettings))
                            .ResultList<GroupJson>(serializerSettings))
                            .Single();
                    }
                    catch (COMException ex) when (ex.HResult == -2147217149)
                    {
                    }
                    await updateWaiter.Task;
                }

                OnUpdated(group, operationResult);
            }
        }

        public async Task Remove(Group group)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Remove"))
            {
                using (var updateWaiter = new UpdateWaiter(dashboardCore))
                using (await PasswordManagerLocker.Instance.LockAsync())
                {
                    try
                    {
                        // Serialize, for possible exception.
                        var serializedProfile = JsonConvert.SerializeObject(GetRemoveJsonObject<GroupJson>(group));

                        await dashboardCore.Remove(serializedProfile).Result();
                    }
                    catch (COMException ex) when (ex.HResult == -2147217149)
                    {
                    }
                    await updateWaiter.Task;
                }

                // Single throws unless exactly one cached group has the removed Id; the group
                // object itself stays in the cache.
                var groupPrivate = groups.Single(g => g.Id == group.Id);

                //set null for all profile with group.
                var subprofiles = profiles.Where(p => p.Group == groupPrivate);
                // Profiles are matched by reference to the cached group object, so only profiles
                // linked to this exact instance are cleared.
                foreach(ProfilePrivate p in subprofiles)
                {
                    p.Group = null;
                }
            }
        }

        public void Reset(Group group)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Reset"))
            {
                ResetCore<GroupJson>(group);
            }
        }

        #endregion

        #region IStorage<Group> Members

        IPasswordManagerCollection<Group> IStorage<Group>.Items
        {
            get
            {
                return groups;
            }
        }

        async Task IStorage<Group>.LoadItems()
        {
            using (DP.Trace.Hdr<Dashboard>(this, "LoadItems"))
            {
                try
                {
                    CheckDisposed();
                    // Cleared before the fetch, so if GetUnusedGroups throws the collection is
                    // left empty.
                    groups.Clear();
                    var groupsJson = await dashboardCore.GetUnusedGroups().ResultList<GroupJson>(serializerSettings);
                    groups.AddRange(groupsJson.ToPrivateObject<GroupPrivate, GroupJson>());
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        #endregion

        #region IOperationFactory<Group> Members

        Task<IPasswordManagerOperation> IOperationFactory<Group>.GetOperation(Group editItem, OperationType operationType)
        {
            return GetDefaultOperation<Group, GroupJson>(editItem, operationType);
        }

        #endregion

        #region IEditor<IgnoredUri> Members

        OperationType IEditor<IgnoredUri>.AllowedOperations
        {
            get
            {
                return OperationType.All;
            }
        }

        public async Task Add(IgnoredUri ignoredUri)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Add"))
            {
                try
                {
                    var operationResult = default(IgnoredUriJson);

                    using (var updateWaiter = new UpdateWaiter(dashboardCore))
                    using (await PasswordManagerLocker.Instance.LockAsync())
                    {
                        try
                        {
                            operationResult = (await dashboardCore.Add(JsonConvert.SerializeObject(GetAddingJsonObject<IgnoredUriJson>(ignoredUri), serializerSettings))
                                .ResultList<IgnoredUriJson>(serializerSettings))
                                .Single();
                        }
                        catch (COMException ex) when (ex.HResult == -2147217149)
                        {
                        }
                        await updateWaiter.Task;
                    }

                    OnAdded(ignoredUri, operationResult);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        public async Task Update(IgnoredUri ignoredUri)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Update"))
            {
                var operationResult = default(IgnoredUriJson);

                // Both waiters subscribe to the same three events, so the first change event
                // completes both tasks and the second await returns at once.
                using (var updateProfileWaiter = new UpdateWaiter(dashboardCore))
                using (var updateWaiter = new UpdateWaiter(dashboardCore))
                using (await PasswordManagerLocker.Instance.LockAsync())
                {
                    try
                    {
                        var iu = GetUpdateJsonObject<IgnoredUriJson>(ignoredUri);
                        operationResult = (await dashboardCore.Update(JsonConvert.SerializeObject(iu, serializerSettings))
                            .ResultList<IgnoredUriJson>(serializerSettings))
                            .Single();
                    }
                    catch (COMException ex) when (ex.HResult == -2147217149)
                    {
                    }
                    await updateWaiter.Task;
                    await updateProfileWaiter.Task;
                }

                OnUpdated(ignoredUri, operationResult);
            }
        }

        /// <summary>
        /// After removal no change is made to the cached ignored URIs here.
        /// </summary>
        public async Task Remove(IgnoredUri ignoredUri)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Remove"))
            {
                using (var updateWaiter = new UpdateWaiter(dashboardCore))
                using (await PasswordManagerLocker.Instance.LockAsync())
                {
                    try
                    {
                        // Serialize, for possible exception.
                        var serializedProfile = JsonConvert.SerializeObject(GetRemoveJsonObject<IgnoredUriJson>(ignoredUri));
        
                        await dashboardCore.Remove(serializedProfile).Result();
                    }
                    catch (COMException ex) when (ex.HResult == -2147217149)
                    {
                    }
                    await updateWaiter.Task;
                }
            }
        }

        public void Reset(IgnoredUri ignoredUri)
        {
            using (DP.Trace.Hdr<Dashboard>(this, "Reset"))
            {
                ResetCore<IgnoredUriJson>(ignoredUri);
            }
        }
        #endregion

        #region IStorage<IgnoredUri> Members

        IPasswordManagerCollection<IgnoredUri> IStorage<IgnoredUri>.Items
        {
            get
            {
                return ignoredUris;
            }
        }

        async Task IStorage<IgnoredUri>.LoadItems()
        {
            using (DP.Trace.Hdr<Dashboard>(this, "LoadItems"))
            {
                try
                {
                    CheckDisposed();
                    // Cleared before the fetch, as for groups, so a failed fetch leaves the
                    // collection empty.
                    ignoredUris.Clear();
                    var ignoredUrls = await dashboardCore.GetIgnoredUrls().ResultList<IgnoredUriJson>(serializerSettings);
                    ignoredUris.AddRange(ignoredUrls.ToPrivateObject<IgnoredUriPrivate, IgnoredUriJson>());
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        #endregion

        #region IOperationFactory<IgnoredUri> Members

        /// <summary>
        /// Uses the shared factory path, which authenticates first because the item is not a
        /// settings parameter.
        /// </summary>
        Task<IPasswordManagerOperation> IOperationFactory<IgnoredUri>.GetOperation(IgnoredUri editItem, OperationType operationType)
        {
            return GetDefaultOperation<IgnoredUri, IgnoredUriJson>(editItem, operationType);
        }

        #endregion

    }
}
