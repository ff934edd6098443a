/*
 * Wraps a LansaTo.FingerprintAuth object and republishes its reader connection state, feedback
 * text and authentication outcome as change-notifying properties and events, each update passed
 * through synchronizationContext.InvokeAsync. The constructor starts the reader with operation
 * handle 0, and SetUserOperation later copies a user operation's handle onto it. The private
 * handlers first check the disposed flag inside disposingHelper's read scope, so none of them can
 * start while Dispose holds the write side. Dispose takes both helpers' dispose scopes, calls
 * Deactivate if activated, and then drops the reader and view references.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Fingerprint
{
	internal sealed partial class AuthenticationScope : IAuthenticationScope, INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Each setter returns early on an equal value, so PropertyChanged fires only on a real
		/// change; strings compare by content and UserOperation by reference.
		/// </summary>
		public string Message { get { return _message; } private set { if (_message == value) { return; } _message = value; OnPropertyChanged(); } } string _message;
		public bool IsConnected { get { return _isConnected; } private set { if (_isConnected == value) { return; } _isConnected = value; OnPropertyChanged(); } } bool _isConnected;
		public IUserOperation UserOperation { get { return _userOperation; } private set { if (_userOperation == value) { return; } _userOperation = value; OnPropertyChanged(); } } IUserOperation _userOperation;

		/// <summary>
		/// The empty delegates mean raising these events never needs a null check, even with no
		/// subscribers.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		public event EventHandler<EventArgs> AuthenticationSucceeded = delegate { };
		public event EventHandler<EventArgs> AuthenticationFailed = delegate { };

		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public AuthenticationScope(SynchronizationContext synchronizationContext)
		{
			if (synchronizationContext == null)
			{
				throw new ArgumentNullException("synchronizationContext");
			}
			this.synchronizationContext = synchronizationContext;
			fingerprintAuth = new LansaTo.FingerprintAuth();
			fingerprintAuthView = fingerprintAuth.CurrentView;
			// Handle 0 is the same value SetUserOperation writes for a null operation, so a new
			// scope starts in the "no operation" state.
			fingerprintAuth.OperationHandle = 0;
			this.activationHelper = new ReadWriteHelper();
			this.disposingHelper = new ReadWriteHelper();
		}

		public void SetUserOperation(IUserOperation userOperation)
		{
			using (DP.Trace.Hdr(this, "SetUserOperation"))
			{
				try
				{
					this.ValidateNotDisposed(disposed);
					// A null operation clears both the reader handle and UserOperation.
					if (userOperation == null)
					{
						fingerprintAuth.OperationHandle = 0;
						UserOperation = null;
					}
					else
					{
						// The core interface supplies the handle passed to the reader; the
						// operation itself goes into UserOperation, which raises PropertyChanged
						// only if it differs from the current one.
						IUserOperationCore userOperationCore = userOperation.ValidateUserOperationCore();
						fingerprintAuth.OperationHandle = userOperationCore.OperationHandle;
						UserOperation = userOperation;
					}
				}
				catch (Exception oops)
				{
					DP.Trace.Error(oops);
					throw;
				}
			}
		}

		#region Private Members

		/// <summary>
		/// The disposed check runs under the read lock, which is released before any await. If no
		/// operation was supplied, the factory creates one from the current handle on a worker
		/// thread and it is stored on the context. Otherwise the existing operation reports
		/// FingerPrint credentials. AuthenticationSucceeded is raised only after either branch
		/// completes.
		/// </summary>
		private async void FingerprintAuth_AuthenticationSucceeded()
		{
			using (disposingHelper.GetReadScope())
			{
				if (disposed)
				{
					return;
				}
			}

			// The UserOperation will be null if client did not supply one.
			// In this case, automatically create a default user operation.
			if (UserOperation == null)
			{
				var userOperationFactory = DPEnvironment.UserOperationFactory;
				if (userOperationFactory == null)
				{
					throw new InvalidOperationException(string.Format("{0}.{1} cannot be null.", typeof(DPEnvironment), "DPApiCore"));
				}
				await synchronizationContext.InvokeAsync<IUserOperation>(async () =>
				{
					IUserOperation userOperation = await Task.Run(() => userOperationFactory.Create(fingerprintAuth.OperationHandle));
					UserOperation = userOperation;
					return userOperation;
				});
			}
			else
			{
				// The cast throws InvalidCastException if the stored operation does not implement
				// IUserOperationCore.
				IUserOperationCore userOperationCore = (IUserOperationCore)UserOperation;
				await synchronizationContext.InvokeAsync(() => userOperationCore.RaiseVerifiedCredentialsChanged(CredentialTypes.FingerPrint));
			}

			await synchronizationContext.InvokeAsync(() => AuthenticationSucceeded(this, EventArgs.Empty));
		}

		private void FingerprintAuth_AuthenticationFailed()
		{
			using (disposingHelper.GetReadScope())
			{
				if (disposed)
				{
					return;
				}
			}
			// InvokeAsync is not awaited, so this handler returns without waiting for the event
			// subscribers.
			synchronizationContext.InvokeAsync(() => AuthenticationFailed(this, EventArgs.Empty));
		}

		private void FingerprintAuth_IsReaderConnectedChanged()
		{
			using (disposingHelper.GetReadScope())
			{
				if (disposed)
				{
					return;
				}
			}
			// IsReaderConnected is read inside the lambda, so the value used is whatever the
			// reader reports when the lambda runs, not when the change was signalled.
			synchronizationContext.InvokeAsync(() => IsConnected = fingerprintAuth.IsReaderConnected);
		}

		private void FingerprintAuthView_FeedbackTextChanged()
		{
			using (disposingHelper.GetReadScope())
			{
				if (disposed)
				{
					return;
				}
			}
			synchronizationContext.InvokeAsync(() => Message = fingerprintAuthView.FeedbackText);
		}

		#endregion

		#region Dispose support

		/// <summary>
		/// Both dispose scopes take their write locks with a three-second limit, waiting out any
		/// handler still inside a read scope. A second call receives no-op scopes and returns on
		/// the disposed flag.
		/// </summary>
		public void Dispose()
		{
			using (activationHelper.GetDisposeScope())
			using (disposingHelper.GetDisposeScope())
			{
				if (disposed)
				{
					return;
				}
				if (isActivated)
				{
					Deactivate();
				}
				disposed = true;
				fingerprintAuthView = null;
				fingerprintAuth = null;
			}
		}

		#endregion

		private LansaTo.FingerprintAuth fingerprintAuth;
		private LansaTo.FingerprintAuthenticationView fingerprintAuthView;

		private readonly SynchronizationContext synchronizationContext;

		private readonly ReadWriteHelper disposingHelper;
		private readonly ReadWriteHelper activationHelper;
		private volatile bool isActivated;

		private volatile bool disposed;
	}
}
