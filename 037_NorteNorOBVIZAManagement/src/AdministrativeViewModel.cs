/*
 * Backs the administrative page. On navigation it obtains an elevated reset manager, which the two
 * reset commands use, and it releases that handle when the page deactivates. Each destructive
 * action first shows a danger-styled Yes/No dialog and goes ahead only when index 0 (Yes) comes
 * back. The IA enable and disable commands instead create a short-lived elevated policy saver and
 * save with a system reset. They then shut the application down and schedule a Windows restart.
 */
using Caliburn.Micro;
using NorteNor.OBVIZA.Management.Extensions;
using NorteNor.Interop;
using static NorteNor.DP;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace NorteNor.OBVIZA.Management
{
    [Extension("48E27B9C-6C9B-4B08-A49E-2B1BBC64C426", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class AdministrativeViewModel : Screen, IExtension, INavigationExtension
    {
        private readonly IApplicationContext applicationContext;
        private readonly IWindowManager windowManager;
        private readonly IBusyManager busyManager;
        /// <summary>
        /// Factory for the elevated reset manager: NavigateToAsync creates one per navigation, and
        /// OnDeactivate disposes it.
        /// </summary>
        private readonly IElevationMoniker<IResetElevatedManager> resetManagerMoniker;
        /// <summary>
        /// Factory for an elevated policy saver: EnableIA and DisableIA each create one and dispose
        /// it once saving is done.
        /// </summary>
        private readonly IElevationMoniker<IPolicySaver> policySaverMoniker;

        public AdministrativeViewModel(
            IApplicationContext applicationContext,
            IWindowManager windowManager,
            IBusyManager busyManager,
            IElevationMoniker<IResetElevatedManager> resetManagerMoniker,
            IElevationMoniker<IPolicySaver> policySaverMoniker)
        {
            this.applicationContext = applicationContext;
            this.windowManager = windowManager;
            this.busyManager = busyManager;
            this.resetManagerMoniker = resetManagerMoniker;
            this.policySaverMoniker = policySaverMoniker;
        }

        bool _isIaMode;
        /// <summary>
        /// A flag indicating if Identity Assurance mode is enabled.
        /// </summary>
        public bool IsIaMode
        {
            get { return _isIaMode; }
            internal set
            {
                // Caliburn's Set stores the value and raises PropertyChanged only when it differs,
                // so bound controls refresh. The internal setter leaves changes to this assembly,
                // for example through Configure.
                Set(ref _isIaMode, value);
            }
        }
        bool _isIaModeEditable;
        /// <summary>
        /// A flag indicating if IA mode can be changed in this instance of the console.
        /// </summary>
        public bool IsIaModeEditable
        {
            get { return _isIaModeEditable; }
            internal set
            {
                Set(ref _isIaModeEditable, value);
            }
        }

        /// <summary>
        /// Handle held between NavigateToAsync and OnDeactivate. Both reset commands call through
        /// its Instance, so they depend on navigation having created it first.
        /// </summary>
        IElevated<IResetElevatedManager> elevatedResetManager;
        public Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            // Returns true once the elevated manager exists. A cancelled creation returns false
            // silently, and any other failure is handled before false is returned.
            try
            {
                elevatedResetManager = resetManagerMoniker.Create();
                return Task.FromResult(true);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                ex.HandleException();
            }
            return Task.FromResult(false);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // The null check stops a second deactivation from disposing the handle twice. Clearing
            // the field makes the next navigation create a fresh handle.
            if (elevatedResetManager != null)
            {
                // release elevation handle
                elevatedResetManager.Dispose();
                elevatedResetManager = null;
            }
        }

        /// <summary>
        /// Configures the view model with new settings.
        /// </summary>
        /// <param name="isIaMode"></param>
        /// <param name="isIaModeEditable"></param>
        public void Configure(bool isIaMode, bool isIaModeEditable)
        {
            this.IsIaMode = isIaMode;
            this.IsIaModeEditable = isIaModeEditable;
        }

        public void ResetBypassCounters()
        {
            try
            {
                // Buttons are Yes at index 0 and No at index 1. Any result other than 0 returns
                // before anything is reset.
                var selection = new MessageBoxViewModel(windowManager)
                {
                    Content = Properties.Resources.Administrative_Message_ResetCountersConfirm,
                    Commands = { Properties.Resources.Button_Yes, Properties.Resources.Button_No },
                    CancelIndex = 1,
                    DefaultIndex = 0,
                    IsDanger = true
                }.ShowDialog();
                if (selection != 0)
                {
                    return;
                }
                // Runs on the calling thread, whereas ResetSystem moves its elevated call onto the
                // thread pool under a busy scope.
                elevatedResetManager.Instance.ResetBypassCounters();
                new MessageBoxViewModel(windowManager)
                {
                    Content = Properties.Resources.Administrative_Message_ResetCountersSuccess,
                    Commands = { Properties.Resources.Button_OK }
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                // The exception is logged, passed to HandleException and not rethrown, so the
                // command's caller never sees it.
                ex.Error();

                ex.HandleException();
            }
        }

        public async Task ResetSystem()
        {
            // The confirmation sits outside the try, so an exception from showing the dialog is
            // not caught by this method.
            var selection = new MessageBoxViewModel(windowManager)
            {
                Content = Properties.Resources.Administrative_Message_ResetIntelConfirm,
                Commands = { Properties.Resources.Button_Yes, Properties.Resources.Button_No },
                CancelIndex = 1,
                DefaultIndex = 0,
                IsDanger = true
            }.ShowDialog();
            if (selection != 0)
            {
                return;
            }
            try
            {
                // Disposing the busy scope when the block exits, including on an exception, clears
                // the busy state before the local enrollment cleanup runs.
                using (busyManager.GetBusyScope())
                {
                    await Task.Run(() =>
                    {
                        elevatedResetManager.Instance.ResetIntelAuthenticate();
                    });
                }

                SecuritySetupInformation.ResetUserEnrollmentCompleted();
                // ToArray snapshots the enrolled credentials, so changing their state does not
                // alter the sequence being enumerated. Password stays enrolled, and every other
                // type is marked not enrolled.
                foreach (var type in applicationContext.UserOperation.EnrolledCredentials.ToArray().Where(p => p != CredentialTypes.Password))
                {
                    applicationContext.UserOperation.SetCredentialEnrollmentState(type, false);
                }
                new MessageBoxViewModel(windowManager) {
                    Content = Properties.Resources.Administrative_Message_ResetIntelSuccess,
                    Commands = { Properties.Resources.Button_OK }
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                ex.Error();
                ex.HandleException();
            }
        }

        public async Task EnableIA()
        {
            using (this.Hdr())
            {
                var msgModel = new MessageBoxViewModel(windowManager)
                {
                    Content = Properties.Resources.AdministrativeViewModel_IA_EnableConfirm,
                    Commands = { Properties.Resources.Button_Yes, Properties.Resources.Button_No },
                    DefaultIndex = 0,
                    CancelIndex = 1,
                    IsDanger = true,
                };

                // Only index 0 (Yes) continues. No, or any other result, leaves policy untouched.
                var selection = msgModel.ShowDialog();

                if (selection != 0)
                {
                    return;
                }

                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        // The saver is disposed when this block ends, after the awaited Save has
                        // finished, so the elevated instance outlives the background call.
                        using (var policySaver = policySaverMoniker.Create())
                        {
                            policySaver.Instance.SetSavingOptions(resetSystem: true);
                            // The three login policies are set to null before saving. DisableIA
                            // saves with the reset option but leaves them untouched.
                            policySaver.Instance.SetPolicy("OSLogin", null);
                            policySaver.Instance.SetPolicy("SessLogin", null);
                            policySaver.Instance.SetPolicy("VPNLogin", null);

                            // Save runs on the thread pool, keeping the UI thread free while the
                            // busy scope is shown.
                            await Task.Run(() => policySaver.Instance.Save());
                        }
                    }

                    var endMsgModel = new MessageBoxViewModel(windowManager)
                    {
                        Content = Properties.Resources.AdministrativeViewModel_IA_EnableSuccess,
                        Commands = { Properties.Resources.Button_OK }
                    };

                    endMsgModel.ShowDialog();

                    // The handler is registered before Shutdown, so it runs as the process exits.
                    // shutdown.exe /g /t 10 restarts Windows after 10 seconds and restarts
                    // registered applications.
                    AppDomain.CurrentDomain.ProcessExit += (s, args) =>
                    {
                        Process.Start("shutdown.exe", "/g /t 10");
                    };

                    Application.Current.Shutdown();
                }
                catch(OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ex.Error();

                    ex.HandleException();
                }
            }
        }

        /// <summary>
        /// Follows the same confirm, save, restart sequence as EnableIA, but saves with the reset
        /// option only.
        /// </summary>
        public async Task DisableIA()
        {
            using (this.Hdr())
            {
                var msgModel = new MessageBoxViewModel(windowManager)
                {
                    Content = Properties.Resources.AdministrativeViewModel_IA_DisableConfirm,
                    Commands = { Properties.Resources.Button_Yes, Properties.Resources.Button_No },
                    DefaultIndex = 0,
                    CancelIndex = 1,
                    IsDanger = true
                };

                var selection = msgModel.ShowDialog();

                if (selection != 0)
                {
                    return;
                }

                try
                {
                    using (busyManager.GetBusyScope())
                    {
                        using (var policySaver = policySaverMoniker.Create())
                        {
                            policySaver.Instance.SetSavingOptions(resetSystem: true);
                            await Task.Run(() => policySaver.Instance.Save());
                        }
                    }
                    var endMsgModel = new MessageBoxViewModel(windowManager)
                    {
                        Content = Properties.Resources.AdministrativeViewModel_IA_DisableSuccess,
                        Commands = { Properties.Resources.Button_OK }
                    };

                    endMsgModel.ShowDialog();

                    AppDomain.CurrentDomain.ProcessExit += (s, args) =>
                    {
                        Process.Start("shutdown.exe", "/g /t 10");
                    };

                    Application.Current.Shutdown();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ex.Error();

                    ex.HandleException();
                }
            }
        }
    }
}
