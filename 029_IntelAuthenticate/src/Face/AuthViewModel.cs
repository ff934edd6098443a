/*
 * A Caliburn.Micro screen, exposed as an extension, that starts face authentication through the
 * user operation held by the shared authentication state. OnViewLoaded records the native handle
 * of the window hosting the view. Enter then passes that handle and a marshaled UI context block
 * to StartAuthentication, and reports CredentialType4 as verified. If either call throws, the
 * authentication is cancelled. Enter should follow OnViewLoaded, because until then the handle is
 * IntPtr.Zero.
 */
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA;
using NorteNor.Interop;
using Intel.Authenticate.Face.ExternalCalls;
using System;
using System.Windows;
using System.Windows.Interop;
using Action = System.Action;

namespace Intel.Authenticate.Face
{
    /// <summary>
    /// The first GUID is the same metadata key that FaceModule gives its order-9999
    /// AuthenticationTileViewModel registration.
    /// </summary>
    [Extension("EA01AEF4-DD2D-482E-BD8D-D0B8A4143FB0", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthViewModel : Screen, IExtension
    {
        private readonly IBusyManager _busyManager;
        private readonly IAuthenticationState _authenticationState;
        private IntPtr _windowHandle;
        private const Int32 VersionNum = 1;

        public AuthViewModel(IAuthenticationState authenticationState, IBusyManager busyManager)
        {
            _authenticationState = authenticationState;
            _busyManager = busyManager;
        }

        protected override void OnViewLoaded(object view)
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(Window.GetWindow((DependencyObject)view));
            // EnsureHandle creates the HWND if the window has none yet, so a usable handle exists
            // even before the window is shown.
            _windowHandle = windowInteropHelper.EnsureHandle();

        }
        
        public void Enter()
        {
			// The cast sits outside the try, so a user operation of another type throws here and
			// nothing is cancelled.
			IIntelUserOperation intelUserOperation = (IIntelUserOperation)_authenticationState.UserOperation;
			try
			{
                intelUserOperation.StartAuthentication(_windowHandle, GetCtx());
                // This line is reached only if StartAuthentication returned without throwing.
                intelUserOperation.RaiseVerifiedCredentialsChanged(CredentialTypes.CredentialType4);
            }
			catch (Exception)
			{
                intelUserOperation.CancelAuthentication();
            }
        }
        /// <summary>
        /// Builds the context in its native layout as bytes: the struct has no context, zero size,
        /// no parent window and version 1. It is marshaled into unmanaged memory and copied back
        /// out, and that memory is freed before return.
        /// </summary>
        private byte[] GetCtx()
        {
            InteropHelper.UiContext uiContext = new InteropHelper.UiContext
            {
                Ctx = IntPtr.Zero,
                CtxSize = 0,
                HwndParent = IntPtr.Zero,
                Version = VersionNum
            };

            int size = System.Runtime.InteropServices.Marshal.SizeOf(uiContext);
            byte[] uiCtx = new byte[size];

            IntPtr ptrUiContext = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.StructureToPtr(uiContext, ptrUiContext, false);
            System.Runtime.InteropServices.Marshal.Copy(ptrUiContext, uiCtx, 0, size);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrUiContext);
            return uiCtx;
        }
    }
}
