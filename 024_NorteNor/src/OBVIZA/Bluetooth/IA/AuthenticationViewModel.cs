/*
 * Caliburn.Micro screen that shows whether the current user operation has a verified Bluetooth
 * credential and lets the user run Bluetooth authentication. On activation it subscribes to
 * StateChanged when the operation implements IIntelUserOperationCore, and every state change
 * re-evaluates Message on the UI thread. Deactivation removes the handler and clears the
 * reference. Authenticate runs the provider's blocking call on the thread pool inside a busy scope
 * and then refreshes Message. It does nothing unless the screen is active and its operation
 * implements that interface.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Bluetooth.IA;
using NorteNor.Interop.OBVIZA;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    [Extension("53FAE1C8-B586-4AF7-A023-2361D8E407DB", "31183B31-37D0-4AFA-B581-FDAC3E3A239D")]
    public class AuthenticationViewModel : Screen, IExtension
    {
        readonly IAuthenticationState authenticationState;
        readonly IBusyManager busyManager;
        readonly IBluetoothTokenProvider bluetoothTokenProvider;
        readonly IPlatformProvider platformProvider;
        string _message;

        public AuthenticationViewModel(IAuthenticationState authenticationState, IBusyManager busyManager,
            IBluetoothTokenProvider bluetoothTokenProvider, IPlatformProvider platformProvider)
        {
            this.authenticationState = authenticationState;
            this.busyManager = busyManager;
            this.bluetoothTokenProvider = bluetoothTokenProvider;
            this.platformProvider = platformProvider;
        }

        /// <summary>
        /// Text the view binds to; the setter raises a change notification only when the value
        /// actually changes.
        /// </summary>
        public string Message
        {
            get { return _message; }
            private set
            {
                if (_message == value)
                    return;
                _message = value;
                NotifyOfPropertyChange();
            }
        }

        #region Activation

        IIntelUserOperationCore intelUserOperationCore;

        protected override void OnActivate()
        {
            base.OnActivate();

            // The as-cast leaves the field null for operations that lack state events, which also
            // makes Authenticate return early.
            intelUserOperationCore = authenticationState.UserOperation as IIntelUserOperationCore;
            if (intelUserOperationCore != null)
                intelUserOperationCore.StateChanged += IntelUserOperationCore_StateChanged;

            // Set once on activation so the text is correct before any state change arrives.
            UpdateMessage();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            if (intelUserOperationCore != null)
                intelUserOperationCore.StateChanged -= IntelUserOperationCore_StateChanged;
            // Cleared so that a later Authenticate call on the inactive screen returns
            // immediately.
            intelUserOperationCore = null;
        }

        void UpdateMessage()
        {
            var userOperation = authenticationState.UserOperation;
            // A null operation makes the comparison null rather than true, so it falls through to
            // the not-authenticated message.
            if (userOperation?.VerifiedCredentials.HasFlag(CredentialTypes.Bluetooth) == true)
            {
                Message = Properties.Resources.Authentication_Message_Authenticated;
            }
            else
            {
                Message = Properties.Resources.Authentication_Message_NotAuthenticated;
            }
        }

        void IntelUserOperationCore_StateChanged(object sender, StateChangedArgs e)
        {
            // Routed through OnUIThread so that Message, which the view binds to, is set on the UI
            // thread whatever thread raises the event.
            platformProvider.OnUIThread(UpdateMessage);
        }

        #endregion

        public async Task Authenticate()
        {
            using (DP.Trace.Hdr(this))
            {
                if (intelUserOperationCore == null)
                    return;
                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        // Task.Run keeps the blocking COM authentication off the UI thread, and
                        // the busy scope stays open until it finishes.
                        await Task.Run(() =>
                        {
                            bluetoothTokenProvider.Authenticate(authenticationState.UserOperation);
                        });
                    }

                    // Runs after the busy scope is disposed, and only when authentication did not
                    // throw.
                    UpdateMessage();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    // Exceptions are traced and handed to HandleException instead of escaping the
                    // async method to its caller.
                    ex.HandleException();
                }
            }
        }

        struct ContextData
        {
            public uint Version;
            public IntPtr HwndParent;
            public IntPtr Ctx;
            public uint CtxSize;
        }

        static byte[] GetContextData()
        {
            var contextData = new ContextData { Ctx = IntPtr.Zero, CtxSize = 0, HwndParent = IntPtr.Zero, Version = 1 };
            int size = Marshal.SizeOf(contextData);
            var pair = new byte[size];
            var pointer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(contextData, pointer, true);
            Marshal.Copy(pointer, pair, 0, size);
            Marshal.FreeHGlobal(pointer);
            return pair;
        }
    }
}
