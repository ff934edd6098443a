/*
 * Drives the screen that enrolls a Bluetooth device with the token provider or deletes that
 * enrollment. Navigation first stores the current user operation. Activation opens an enrollment
 * scope with it and checks enrollment on a worker thread, then shows either the Enrolled state or,
 * after listing devices, the Default state. Enroll pairs an unpaired device first, showing the
 * pairing code in a dialog, then enrolls it. Delete removes the enrollment and reloads the device
 * list. Every call shares one scope, which is disposed on deactivation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Bluetooth.IA.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Bluetooth.IA;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    using static NorteNor.DP;
    using Task = Task;

    [Extension("E3EF858C-57B4-43C3-97AD-EEEE604506DE", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class EnrollmentViewModel : Screen, IExtension, INavigationExtension
    {
        /// <summary>
        /// One of the three constants below: Load while activation queries the scope, then Enrolled
        /// or Default, and Enroll and Delete switch between those two.
        /// </summary>
        private string _state;
        public const string LoadState = "Load";
        public const string DefaultState = "Default";
        public const string EnrolledState = "Enrolled";

        /// <summary>
        /// Created on each activation, then disposed and cleared on deactivation. Enroll, Delete
        /// and UpdateDevices read it, so they assume the screen is active.
        /// </summary>
        private IEnrollmentScope enrollmentScope = null;
        /// <summary>
        /// Set by NavigateToAsync and handed to the provider in OnActivate; if activation ran
        /// before navigation it would still be null.
        /// </summary>
        private IUserOperation userOperation = null;

        private readonly IBluetoothTokenProvider bluetoothTokenProvider;
        private readonly IApplicationContext applicationContext;
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IAuthenticationManager authenticationManager;
        private readonly IBusyManager busyManager;
        private readonly IWindowManager windowManager;

        private ICollection<BluetoothDeviceViewModel> _devices = new ObservableCollection<BluetoothDeviceViewModel>();

        /// <summary>
        /// Captured once in OnInitialize and passed to every scope call that takes a window handle.
        /// </summary>
        private IntPtr windowHandle;

        public EnrollmentViewModel(
            IBluetoothTokenProvider bluetoothTokenProvider,
            IApplicationContext applicationContext,
            IUserOperationFactory userOperationFactory,
            IAuthenticationManager authenticationManager,
            IBusyManager busyManager,
            IWindowManager windowManager)
        {
            this.bluetoothTokenProvider = bluetoothTokenProvider;
            this.applicationContext = applicationContext;
            this.userOperationFactory = userOperationFactory;
            this.authenticationManager = authenticationManager;
            this.busyManager = busyManager;
            this.windowManager = windowManager;
        }

        public string State
        {
            get
            {
                return _state;
            }
            private set
            {
                if (_state == value) return;
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        public ICollection<BluetoothDeviceViewModel> Devices
        {
            get
            {
                return _devices;
            }
            internal set
            {
                if (_devices == value) return;
                _devices = value;
                NotifyOfPropertyChange(nameof(Devices));
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            windowHandle = GetWindowHandle();
        }

        protected override async void OnActivate()
        {
            using (Trace.Hdr(this, "OnActivate"))
            {
                base.OnActivate();

                // A fresh scope per activation; the previous one was disposed and cleared in
                // OnDeactivate.
                enrollmentScope = bluetoothTokenProvider.GetEnrollmentScope(userOperation);

                State = LoadState;
                // The field is copied so that after each await the code can tell whether
                // deactivation (which nulls the field) or a later activation replaced the scope.
                // In that case the stale result is dropped and State is left untouched. The lambda
                // also reads the copy, so it never sees a field nulled meanwhile.
                var localEnrollmentScope = enrollmentScope;
                var isEnrolled = await Task.Run(() => localEnrollmentScope.IsEnrolled());
                if (localEnrollmentScope != enrollmentScope) return;

                if (isEnrolled)
                {
                    State = EnrolledState;
                    return;
                }

                // Reached only when not enrolled, so the device list is filled before Default is
                // shown.
                await UpdateDevices();
                if (localEnrollmentScope != enrollmentScope) return;

                State = DefaultState;
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (enrollmentScope != null)
            {
                enrollmentScope.Dispose();
                enrollmentScope = null;
            }
        }

        public Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            // When unsupported, the message is shown and false is returned without storing the
            // user operation. Both outcomes are already completed tasks.
            if(!BluetoothTokenProvider.IsSupported())
            {

                var messageBoxViewModel = new MessageBoxViewModel(windowManager)
                {
                    Commands = { Resources.Button_OK },
                    Content = Resources.Enrollment_Message_NotSupported,
                };
                messageBoxViewModel.ShowDialog();

                return Task.FromResult(false);
            }
            userOperation = applicationContext.UserOperation;
            return Task.FromResult(true);
        }

        public async Task Enroll(BluetoothDeviceViewModel deviceViewModel)
        {
            using (Trace.Hdr(this, "Enroll"))
            {
                try
                {
                    // The busy scope covers only pairing and enrollment. It is disposed before the
                    // list is cleared and the popup appears.
                    using (busyManager.GetBusyScope())
                    {
                        if (!deviceViewModel.Device.IsPaired)
                        {
                            // The callback keeps the pairing code dialog in a field so it can be
                            // closed once Pair finishes, whether Pair succeeds or throws.
                            await enrollmentScope.Pair(windowHandle, deviceViewModel.Device, code => 
                            {
                                pairingCodeViewModel = new PairingCodeWindowViewModel(windowManager, code);
                                pairingCodeViewModel.ShowDialog();
                            });
                            EnsurePairingCodeClosed();
                        }

                        // Enrollment runs on a thread-pool thread. The await resumes on the
                        // captured context, where Devices and State are then updated.
                        await Task.Run(() =>
                        {
                            enrollmentScope.Enroll(windowHandle, deviceViewModel.Device);
                        });
                    }
                    // The enrolled state shows no device list, so the list is emptied.
                    Devices.Clear();
                    State = EnrolledState;
                    var popupViewModel = new PopupMessageViewModel(windowManager);
                    popupViewModel.ConductWith(this);
                    popupViewModel.Content = Resources.Enrollment_Message_Enrolled;
                    popupViewModel.Show();
                }
                catch (OperationCanceledException exc)
                {
                    // Cancellation is only logged and any pairing dialog closed. State stays as it
                    // was and HandleException is not called. C# requires this more specific catch
                    // to come before the general one.
                    Trace.Error(exc);
                    EnsurePairingCodeClosed();
                }
                catch (Exception exc)
                {
                    Trace.Error(exc);
                    EnsurePairingCodeClosed();

                    // Other failures also close a pairing dialog left open, and only then pass to
                    // the shared exception handling.
                    exc.HandleException();
                }
            }
        }

        public async Task Delete()
        {
            using (Trace.Hdr(this, "Delete"))
            {
                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        // Deletion runs on a worker thread. The list is then reloaded inside the
                        // busy scope, so it is ready by the time Default is shown.
                        await Task.Run(() =>
                        {
                            enrollmentScope.Delete(windowHandle);
                        });
                        await UpdateDevices();
                    }
                    State = DefaultState;
                    var popupViewModel = new PopupMessageViewModel(windowManager);
                    popupViewModel.ConductWith(this);
                    popupViewModel.Content = Resources.Enrollment_Message_Deleted;
                    popupViewModel.Show();
                } catch (Exception exc) when(exc.HResult == unchecked((int)0xA0000051))
                {
                    // Failures with this HResult show a dedicated message instead of going to the
                    // shared handling. State is unchanged and nothing is logged.
                    var messageBoxViewModel = new MessageBoxViewModel(windowManager)
                    {
                        Content = Resources.Enrollment_Message_DeviceIsNotPresented,
                        Commands = { Resources.Button_OK },
                    };
                    messageBoxViewModel.ShowDialog();
                }
                catch (Exception exc)
                {
                    Trace.Error(exc);
                    exc.HandleException();
                }
            }
        }

        public void Close()
        {
            TryClose();
        }

        private async Task UpdateDevices()
        {
            using (Trace.Hdr(this, "UpdateDevices"))
            {
                // Clearing first means a throwing GetDevices leaves the list empty rather than
                // stale, and the exception reaches the caller.
                Devices.Clear();
                var localEnrollmentScope = enrollmentScope;
                // The worker call uses the scope captured here even if deactivation nulls the
                // field meanwhile. The loop runs after the await on the captured context, so the
                // collection is filled there.
                var devices = await Task.Run(() => localEnrollmentScope.GetDevices());
                foreach (var device in devices)
                {
                    Devices.Add(new BluetoothDeviceViewModel
                    {
                        Device = device,
                        Name = device.Name,
                        MacAddress = device.MacAddress,
                    });
                }
                Trace.Message($"Devices.Count: {Devices.Count}");
            }
        }

        static private IntPtr GetWindowHandle()
        {
            // The owner handle comes from the application's main window, not from a window
            // belonging to this screen.
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow);
            return interopHelper.Handle;
        }

        /// <summary>
        /// Holds the dialog opened by the Pair callback; null when none is open.
        /// </summary>
        private PairingCodeWindowViewModel pairingCodeViewModel = null;
        private void EnsurePairingCodeClosed()
        {
            // Can be called more than once: it returns at once when no dialog is open and clears
            // the field after closing one.
            if (pairingCodeViewModel == null)
                return;
            pairingCodeViewModel.Close();
            pairingCodeViewModel = null;
        }

        /// <summary>
        /// Row model for the device list. Name and MacAddress are copied from the device for
        /// display, while Device is kept so Enroll can hand the same object back to the scope.
        /// </summary>
        public class BluetoothDeviceViewModel
        {
            public string Name { get; internal set; }
            public string MacAddress { get; internal set; }

            internal IBluetoothDevice Device { get; set; }
        }
    }
}
