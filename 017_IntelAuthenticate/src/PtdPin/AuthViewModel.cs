/*
 * Runs the sign-in step for the Intel credential. When the view loads, it stores the native handle
 * of the hosting window. Enter then passes that handle, together with a serialized UI context, to
 * the current user operation's authentication. It reports the credential as verified if that call
 * returns, and cancels authentication on any exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Caliburn.Micro;
using NorteNor.OBVIZA;
using NorteNor.Interop;
using Intel.Authenticate.PtdPin.ExternalCalls;
using Window = System.Windows.Window;

namespace Intel.Authenticate.PtdPin
{
    [Extension("EA01AEF4-DD2D-482E-BD8D-D0B8A4143FB0", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthViewModel : Screen, IExtension
    {
        private readonly IAuthenticationState _authenticationState;
        private readonly IBusyManager _busyManager;
        private IntPtr _windowHandle;
        private const int VersionNum = 1;

        public AuthViewModel(IAuthenticationState authenticationState, IBusyManager busyManager)
        {
            _authenticationState = authenticationState;
            _busyManager = busyManager;
        }

        protected override void OnViewLoaded(object view)
        {
            var helper = new WindowInteropHelper(Window.GetWindow((DependencyObject)view));
            // EnsureHandle creates the Win32 handle if the window has none yet, so Enter has a
            // parent handle even before the window is shown.
            _windowHandle = helper.EnsureHandle();
        }

        public void Enter()
        {
            var userOperation = (IIntelUserOperation)_authenticationState.UserOperation;

            try
            {
                // RaiseVerifiedCredentialsChanged runs only when StartAuthentication returns
                // without throwing; an exception from either call ends in CancelAuthentication.
                userOperation.StartAuthentication(_windowHandle, GetCtx());
                userOperation.RaiseVerifiedCredentialsChanged(CredentialTypes.Intel);
            }
            catch (Exception e)
            {
                userOperation.CancelAuthentication();
            }
        }

        /// <summary>
        /// Packs a UiContext into a byte array: no extra context, the stored window as parent,
        /// version 1. The struct is marshalled into unmanaged memory, copied out into the managed
        /// array and the buffer freed.
        /// </summary>
        private byte[] GetCtx()
        {
            InteropHelper.UiContext UiCtx = new InteropHelper.UiContext()
            {
                Ctx = IntPtr.Zero,
                CtxSize = (uint)0,
                HwndParent = _windowHandle,
                Version = VersionNum,
            };

            // marshal the structure to a pointer to a block of memory
            int dwCtxSize = Marshal.SizeOf(UiCtx);
            byte[] dwCtx = new byte[dwCtxSize];
            IntPtr pBuffer = Marshal.AllocHGlobal(dwCtxSize);
            Marshal.StructureToPtr(UiCtx, pBuffer, true);
            Marshal.Copy(pBuffer, dwCtx, 0, dwCtxSize);

            //free the pointer to the buffer created
            Marshal.FreeHGlobal(pBuffer);

            return dwCtx;
        }
    }
}
