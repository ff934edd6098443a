/*
 * Starts the console as a Caliburn.Micro WPF application whose services come from an Autofac
 * container. Bootstrapper hands the non-UI work to ConsoleStartup. During Configure,
 * BuildContainer chooses one of three modes (security setup, user enrollment or the normal
 * console) from the command line, registry values and the user's rights. It registers that mode's
 * module and plug-ins plus a single ShellViewModel that opens on the chosen start page. When setup
 * needs elevation, no container is built, NeedExit is set and the process relaunches itself
 * elevated on exit. On startup the shell is shown and an optional -extension: argument navigates
 * to a page.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using NorteNor.OBVIZA.Console.SecuritySetup;
using NorteNor.OBVIZA.Framework;
using Microsoft.Win32;
using Autofac;
using System.Runtime.InteropServices;
using System.Diagnostics;
using NorteNor.Interop.OBVIZA;
using NorteNor.Interop.Core;
using NorteNor.Interop;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using Caliburn.Micro;
using NorteNor.OBVIZA.SecurityFeatures;
namespace NorteNor.OBVIZA.Console
{
    // Inside the namespace, so that Trace is this assembly's DP.Trace, not System.Diagnostics.Trace.
    using static NorteNor.DP;

    public sealed class Bootstrapper : BootstrapperBase, IDisposable
    {
        // The mode and the container, apart from the WPF part so that they load where WPF is absent.
        private readonly ConsoleStartup startup;

        internal IContainer Container => startup.Container; // BootstrapperBase.IoC is not sutable for used versions of Caliburn
        internal bool NeedExit => startup.NeedExit;

        /// <summary>
        /// Reads the enrollment mode from the process command line and passes no user operation, so
        /// BuildContainer creates one for the current user unless it ends in security setup mode.
        /// </summary>
        public Bootstrapper() : this(ConsoleStartup.IsUserEnrollmentMode(Environment.GetCommandLineArgs()), null)
        {
        }

        /// <summary>
        /// Passing false keeps the base class from attaching to the WPF application here; Configure
        /// attaches it later, and only when an application exists.
        /// </summary>
        public Bootstrapper(bool isUserEnrollmentMode, IUserOperation userOperation) : base(false)
        {
            startup = new ConsoleStartup(isUserEnrollmentMode, userOperation);
        }

        protected override void Configure()
        {
            startup.BuildContainer();
            // Container is still null when BuildContainer returned early for an elevated restart;
            // the rest of the UI setup is then skipped and the caller is expected to check
            // NeedExit.
            if (Container == null)
            {
                return;
            }

            using (Trace.Hdr(this))
            {
                // This must run after the container is built, because the window manager is
                // resolved from it.
                ExceptionHandlingExtensions.WindowManager = Container.Resolve<IWindowManager>();
                CaliburnExtensions.EnableActionMessageExtensions();
                ViewModelBinder.ApplyConventionsByDefault = false;
                SimpleViewLocator.Enable();

                // Without a running WPF application, only the container and the Caliburn
                // conventions are set up; the startup, unhandled-exception and exit handlers are
                // not attached.
                if (System.Windows.Application.Current != null)
                {
                    Application = System.Windows.Application.Current;
                    PrepareApplication();
                }
            }
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            // Assemblies already listed in AssemblySource.Instance are excluded, so the base class
            // does not add them a second time.
            return base.SelectAssemblies().Except(AssemblySource.Instance);
        }

        /// <summary>
        /// An empty or whitespace key resolves by type only; any other key resolves the named
        /// registration. A failed lookup throws rather than returning null.
        /// </summary>
        protected override object GetInstance(Type service, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                if (Container.TryResolve(service, out var instance))
                {
                    return instance;
                }
            }
            else
            {
                if (Container.TryResolveNamed(key, service, out var instance))
                {
                    return instance;
                }
            }

            throw new InvalidOperationException($"Could not locate any instances of contract {key ?? service.Name}.");
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            // Asks Autofac for IEnumerable of the service type, which yields every registration of
            // that service; the result is then viewed as a sequence of objects.
            return Container.Resolve(typeof(IEnumerable<>).MakeGenericType(service)) as IEnumerable<object>;
        }

        protected override void OnStartup(object sender, System.Windows.StartupEventArgs e)
        {
            // In enrollment mode the settings hold Width 800 and Height 600; in the other modes
            // they are empty and the window keeps its own size.
            DisplayRootViewFor<ShellViewModel>(startup.MainWindowSettings);
            NavigateToCmdArgsPage(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// Logs the exception and each line of its stack trace, then passes it to the shared
        /// exception handler, which uses the window manager set in Configure. It marks the
        /// exception handled so WPF does not raise it further, and shuts down with the exception's
        /// HResult as the exit code.
        /// </summary>
        protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            using (Trace.Hdr(this))
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                Trace.Error(e.Exception);
                foreach (var line in e.Exception.StackTrace.Split('\n'))
                {
                    Trace.Message(line);
                }

                e.Exception.HandleException();

                e.Handled = true;
                System.Windows.Application.Current.Shutdown(e.Exception.HResult);
            }
        }

        /// <summary>
        /// Detaches the three handlers that PrepareApplication attached, then disposes the
        /// container. A second call finds both Application and Container null and does nothing
        /// more.
        /// </summary>
        public void Dispose()
        {
            if (Application != null)
            {
                Application.Startup -= OnStartup;
                Application.DispatcherUnhandledException -= OnUnhandledException;
                Application.Exit -= OnExit;
                Application = null;
            }

            startup.Dispose();
        }

        public void NavigateToCmdArgsPage(string[] args)
        {
            startup.NavigateToCmdArgsPage(args);
        }
    }

    /// <summary>
    /// The bootstrapper's non-UI part: the mode (security setup, user enrollment or the normal
    /// console) and the Autofac container with only that mode's module and plug-ins.
    /// </summary>
    internal sealed class ConsoleStartup : IDisposable
    {
        /// <summary>
        /// Id of the enrollment page, which is the start page until a mode chooses another.
        /// </summary>
        private const string EnrollmentExtensionId = "E8DB6B0A-D1E1-451E-9C49-743417F98E18";
        /// <summary>
        /// Subkey read for the setup flags under both HKLM and HKCU.
        /// </summary>
        private const string SetupSettingsPath = "SOFTWARE\\NorteNor\\Applications\\OTAppSettings";

        private bool isSecuritySetupMode;
        private bool isUserEnrollmentMode;
        private readonly IUserOperation userOperation;
        private readonly IDictionary<string, object> mainWindowSettings;
        /// <summary>
        /// ShellViewModel reads this field when it is first activated, so whatever value
        /// BuildContainer last assigns is the page the shell opens.
        /// </summary>
        private string startupPage;

        internal IContainer Container { get; private set; }
        internal bool NeedExit { get; private set; } = false;
        internal IDictionary<string, object> MainWindowSettings => mainWindowSettings;

        public ConsoleStartup(bool isUserEnrollmentMode, IUserOperation userOperation)
        {
            mainWindowSettings = new Dictionary<string, object>();
            startupPage = EnrollmentExtensionId;

            this.isUserEnrollmentMode = isUserEnrollmentMode;
            this.userOperation = userOperation;
        }

        /// <summary>-mode:UserEnrollment and -mode:UserReset both open the enrollment window.</summary>
        internal static bool IsUserEnrollmentMode(string[] args)
        {
            // Matches a whole argument at any position, ignoring case, so "-MODE:userreset" also
            // counts.
            return args.Any(p => p.Equals("-mode:UserEnrollment", StringComparison.OrdinalIgnoreCase) ||
                                 p.Equals("-mode:UserReset", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The non-UI part of Configure: the mode and the container. Container stays null when
        /// setup needs an elevated restart (NeedExit).
        /// </summary>
        internal void BuildContainer()
        {
            using (Trace.Hdr(this))
            {
                // The flag stays true only if it was loaded as true and the policy check also
                // succeeds.
                SynoVex.LoadIsIntelAuthenticateEnabled();
                if (SynoVex.IsIntelAuthenticateEnabled)
                {
                    SynoVex.IsIntelAuthenticateEnabled = IntelApiCore.CheckPolicyIsInstalled();
                }
                Trace.Message($"IsIntelAuthenticateEnabled: {SynoVex.IsIntelAuthenticateEnabled}");

                // Defaults are filled in only when unset, so values assigned earlier by a host are
                // kept.
                if (DPEnvironment.DPApiCore == null)
                {
                    DPEnvironment.DPApiCore = new IntelApiCore();
                }

                if (DPEnvironment.UserOperationFactory == null)
                {
                    DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
                }

                // Security setup detection runs only for the normal console and only while the
                // flag checked above is off.
                if (!isUserEnrollmentMode && !SynoVex.IsIntelAuthenticateEnabled)
                {
                    isSecuritySetupMode = DetectSecuritySetup(out bool needRestart);

                    Trace.Message($"isSecuritySetupMode: {isSecuritySetupMode}");
                    Trace.Message($"needRestart: {needRestart}");

                    // Returns before the container is built, leaving Container null. The elevated
                    // copy is started only when Program raises Exit, after this process has
                    // finished its work.
                    if (isSecuritySetupMode && needRestart)
                    {
                        NeedExit = true;
                        Program.Exit += (s, e) => RestartInElevatedMode();
                        return;
                    }
                }

                var userOperationFactory = DPEnvironment.UserOperationFactory;

                var applicationContext = new ApplicationContext
                {
                    UserOperation = userOperation
                };

                // A user operation is created only when the caller did not supply one and setup
                // mode is off; in setup mode the context keeps a null operation.
                if (!isSecuritySetupMode && applicationContext.UserOperation == null)
                {
                    try
                    {
                        applicationContext.UserOperation = userOperationFactory.Create(UserName.GetCurrent());
                        LoadEnrollmentCredentialTypes(applicationContext.UserOperation);

                        if(SynoVex.IsIntelAuthenticateEnabled)
                        {
                            SecuritySetupInformation.SetUserEnrollmentCompleted();
                        }
                    }
                    catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x80070525))
                    {
                        Trace.Error(ex);
                        Trace.Message("Cannot create user, entering into security setup mode");

                        // With the flag on, the normal console module is registered below, but the
                        // shell opens on the security setup welcome page. With the flag off, the
                        // full security setup mode is used instead.
                        if (SynoVex.IsIntelAuthenticateEnabled)
                        {
                            isUserEnrollmentMode = false;
                            isSecuritySetupMode = false;
                            startupPage = ExtensionAttribute.GetExtensionAttribute<SecuritySetup.WelcomeViewModel>().Id;
                        }
                        else
                        {
                            isUserEnrollmentMode = false;
                            isSecuritySetupMode = true;
                        }
                    }
                }

                var builder = new ContainerBuilder();

                builder.RegisterInstance(userOperationFactory)
                       .As<IUserOperationFactory>()
                       .SingleInstance();

                builder.RegisterInstance(applicationContext)
                       .As<IApplicationContext>()
                       .SingleInstance();

                // ApplicationModule is registered in every mode; the branches below add only the
                // mode-specific module and plug-ins.
                builder.RegisterModule<ApplicationModule>();

                // Setup mode takes precedence over enrollment mode when both flags are set.
                if(isSecuritySetupMode)
                {
                    startupPage = ExtensionAttribute.GetExtensionAttribute<SecuritySetup.WelcomeViewModel>().Id;

                    builder.RegisterModule<SecuritySetupModule>();
                    builder.RegisterPlugins(PluginIds.SecuritySetup);
                }
                else if (isUserEnrollmentMode)
                {
                    startupPage = EnrollmentExtensionId;
                    mainWindowSettings["Width"] = 800;
                    mainWindowSettings["Height"] = 600;

                    builder.RegisterModule<UserEnrollmentModule>();
                    builder.RegisterPlugins(PluginIds.UserEnrollment);
                }
                else
                {
                    builder.RegisterModule<ConsoleModule>();
                    builder.RegisterPlugins(PluginIds.Console);
                }

                // A single instance serves as the shell, an extension and the busy manager, so
                // resolving any of these three yields the same object.
                builder.RegisterType<ShellViewModel>()
                       .AsSelf()
                       .As<IExtension>()
                       .As<IBusyManager>()
                       .WithExtensionMetadata<ShellViewModel>()
                       .OnActivating(p => p.Instance.Configure(startupPage))
                       .SingleInstance();

                Container = builder.Build();
            }
        }

        /// <summary>
        /// Sets Container to null after disposing it, so repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if(Container != null)
            {
                Container.Dispose();
                Container = null;
            }
        }

        /// <summary>
        /// Worked cases: an administrator who is not elevated, on a machine neither configured nor
        /// read-only, gets true with needRestart true, so the caller exits and relaunches. The same
        /// user already elevated gets true without a restart. Any user whose enrollment flag is
        /// missing gets true without a restart. A user with enrollment complete, on a configured or
        /// read-only machine, gets false.
        /// </summary>
        private static bool DetectSecuritySetup(out bool needRestart)
        {
            needRestart = false;

            var isMachineConfigured = ReadSecuritySetupValue(RegistryHive.LocalMachine, "MachineConfigured");
            var isUserEnrollmentComplete = ReadSecuritySetupValue(RegistryHive.CurrentUser, "UserEnrollmentComplete");

            var isUserAdministrator = CurrentUserInformation.IsAdministrator();
            var isElevated = CurrentUserInformation.IsElevated();
            var isReadOnly = SecurityFeaturesOptions.IsReadOnly();

            Trace.Message($"{nameof(isMachineConfigured)}: {isMachineConfigured}");
            Trace.Message($"{nameof(isUserEnrollmentComplete)}: {isUserEnrollmentComplete}");

            Trace.Message($"{nameof(isUserAdministrator)}: {isUserAdministrator}");
            Trace.Message($"{nameof(isElevated)}: {isElevated}");

            if (isUserAdministrator && !(isMachineConfigured || isReadOnly))
            {
                if (!isElevated) // If admin and elavated - everything is done, remount disks. Else - restart in elevated mode.
                {
                    needRestart = true;
                }

                return true;
            }

            if (!isUserEnrollmentComplete) // If user enrollment is not completed - entering user enrollment mode
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing value reads as the default 0, and only a nonzero value counts as set. On a
        /// 64-bit OS the 32-bit registry view is checked as well, so a value of 0 in the default
        /// view and 1 in the 32-bit view still returns true.
        /// </summary>
        private static bool ReadSecuritySetupValue(RegistryHive hive, string name)
        {
            var value = RegistryHelper.GetValue<int>(name, SetupSettingsPath, 0, hive, RegistryView.Default);
            if (value != 0)
            {
                return true;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                value = RegistryHelper.GetValue<int>(name, SetupSettingsPath, 0, hive, RegistryView.Registry32);
                if (value != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts this assembly's file again with the "runas" verb, which asks Windows for
        /// elevation, in the same working directory. No command-line arguments are passed to the
        /// new process.
        /// </summary>
        private static void RestartInElevatedMode()
        {
            var proc = new Process();
            proc.StartInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
            proc.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
            proc.StartInfo.Verb = "runas";
            proc.EnableRaisingEvents = false;

            try
            {
                proc.Start();
            }
            catch (Exception)
            {// windows will show a message about elevation being disabled
            }
        }
        /// <summary>
        /// The cast and the policy call share one try block, so a user operation of another type,
        /// or a failed call, is only logged, and EnrollmentCredentialTypes keeps its previous
        /// value.
        /// </summary>
        private static void LoadEnrollmentCredentialTypes(IUserOperation userOperation)
        {
            using (Trace.Hdr<ConsoleStartup>())
            {
                try
                {
                    SynoVex.EnrollmentCredentialTypes = ((IIntelUserOperationCore)userOperation).GetEnrollmentPolicy();
                    // Logged in hexadecimal, which is easier to read for a set of credential type
                    // bits.
                    Trace.Message($"EnrollmentCredentialTypes: {SynoVex.EnrollmentCredentialTypes:X}");
                }
                catch (Exception ex)
                {
                    Trace.Error(ex);
                }
            }
        }

        public async void NavigateToCmdArgsPage(string[] args)
        {
            // Only the first matching argument is used, and the prefix match is case-sensitive.
            var entry = args.FirstOrDefault(p => p.StartsWith("-extension:"));
            if (entry == null)
            {
                return;
            }

            // Drops the 11 characters of "-extension:", so "-extension:Foo" gives "Foo". A bare
            // "-extension:" gives an empty target, and no navigation happens.
            var target = entry.Substring(11);
            if (!string.IsNullOrEmpty(target))
            {
                await Container.Resolve<INavigationManager>().NavigateToAsync(target);
            }
        }
    }
}
