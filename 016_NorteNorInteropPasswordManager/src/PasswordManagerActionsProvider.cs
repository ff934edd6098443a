using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using NorteNor.Interop.PasswordManager.Core;
using NorteNor.Interop.PasswordManager.Core.Operations;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Provides common actions.
	/// </summary>
	/// <version>2.0.0</version>
	[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
	public class PasswordManagerActionsProvider : MarshalByRefObject, IPasswordManagerActionsProvider
	{
		private UserTrainingTool userTrainingTool;
		private IPasswordManagerActionsHandler handler;
		private bool isInitialized;
		private SynchronizationContextHelper synchronizationContextHelper;
		/// <summary>
		/// The lock is created with owner tracking turned off, so Exit does not check which thread
		/// holds it; this matters because the method resumes after await on another thread.
		/// </summary>
		private SpinLock showProfilesLock = new SpinLock(false);

		/// <summary>
		/// Creates the handler and routes the engine's profile requests to it, on the caller's
		/// synchronization context.
		/// </summary>
		/// <typeparam name="T">Handler type.</typeparam>
		public void Initialize<T>() where T : IPasswordManagerActionsHandler, new()
		{
			if (this.isInitialized)
			{
				return;
			}

			this.synchronizationContextHelper = new SynchronizationContextHelper();
			this.synchronizationContextHelper.CaptureContext();
			this.handler = new T();
			this.userTrainingTool = new UserTrainingTool(this.ShowError);
			this.userTrainingTool.ProfileAdding += this.AddProfile<T>;
			this.userTrainingTool.ProfileUpdating += this.EditProfile<T>;
			this.isInitialized = true;
		}

		public async void ShowProfiles()
		{
			using (DP.Trace.Hdr(this))
			{
				bool isTaken = false;
				// A call made while another one is still running waits up to 100 ms and is then
				// dropped without showing anything.
				this.showProfilesLock.TryEnter(TimeSpan.FromMilliseconds(100), ref isTaken);

				if (!isTaken)
				{
					return;
				}

				try
				{
					using (var miniDashboard = new MiniDashboard())
					{
						IReadOnlyList<Profile> profiles = await miniDashboard.GetProfiles();
						// The handler is invoked on the captured context, usually the UI thread.
						await this.synchronizationContextHelper.InvokeAsync(() => this.handler.ShowProfiles(profiles));
					}
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					this.ShowError(ex);
				}
				finally
				{
					this.showProfilesLock.Exit();
				}
			}
		}

		/// <summary>
		/// Obtains a lifetime service object to control the lifetime policy for this instance.
		/// </summary>
		/// <returns>Null.</returns>
		public override object InitializeLifetimeService()
		{
			// Returning null gives this remoted object an infinite lease, so it is not collected
			// while clients still reference it.
			return null;
		}

		private void ShowError(Exception exception)
		{
			DP.Trace.Error(exception);

			// With no current context the error is posted to the captured one; otherwise the
			// handler is called directly on the current thread.
			if (SynchronizationContext.Current == null)
			{
				this.synchronizationContextHelper.Invoke(() => this.handler.ShowError(exception));
			}
			else
			{
				this.handler.ShowError(exception);
			}
		}

		private void AddProfile<T>(DataObjectOperation<Profile> operation)
			where T : IPasswordManagerActionsHandler, new()
		{
			handler.AddProfile(operation, operation.Item);
		}

		private void EditProfile<T>(DataObjectOperation<Profile> operation) where T : IPasswordManagerActionsHandler, new()
		{
			this.handler.EditProfile(operation, operation.Item);
		}
	}
}
