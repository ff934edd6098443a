/*
 * COM-visible entry point that shows the user enrollment UI inside a parent window and reports
 * whether the user's enrolled credentials meet the logon policy. EnrollUser creates a separate
 * AppDomain once, configured from the assembly's own .config file, creates an instance there
 * through MarshalByRefObject and runs EnrollUserInDomain in it. That method prepares the shared
 * environment services and a user operation, optionally authenticates a password, bootstraps the
 * application and shows the shell as a modal dialog. An AssemblyResolve handler, registered per
 * domain by the static constructor, loads dependencies from the assembly's directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using NorteNor;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;

namespace NorteNor.OBVIZA.Console.UserEnrollment
{
    [ComVisible(true)]
    [Guid("DC3FFE3D-15D7-4591-BCE5-9748F27CA13F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUserEnrollment
    {
        bool EnrollUser(uint hwndParent, uint operationHandle, string password);
    }

    [ComVisible(true)]
    [Guid("B3D8C878-DE79-4589-990D-DCA3039F16E6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("DPMvvmUserManagement.UserEnrollment")]
    public class UserEnrollment : MarshalByRefObject, IUserEnrollment
    {
        public bool EnrollUser(uint hwndParent, uint operationHandle, string password)
        {
            using (DP.Trace.Hdr<UserEnrollment>(this, nameof(EnrollUser)))
            {
                try
                {
                    var thisType = typeof(UserEnrollment);
                    var setup = new AppDomainSetup
                    {
                        ConfigurationFile = thisType.Assembly.Location + ".config",
                        ApplicationBase = Path.GetDirectoryName(thisType.Assembly.Location)
                    };

                    // The domain is cached in a static field, so later calls from the same host
                    // domain reuse it instead of creating another.
                    if (domain == null)
                    {
                        domain = AppDomain.CreateDomain("UserEnrollment", null, setup);
                    }

                    // The returned object is a proxy to an instance living in the separate domain,
                    // so the enrollment call below runs there.
                    var instance = (UserEnrollment)domain.CreateInstanceAndUnwrap(
                        thisType.Assembly.FullName,
                        thisType.FullName
                    );

                    return instance.EnrollUserInDomain(hwndParent, operationHandle, password);
                }
                catch (Exception x)
                {
                    // Errors from domain setup or the cross-domain call are logged and rethrown to
                    // the caller; errors inside the enrollment itself are caught below and become
                    // false.
                    DP.Trace.Error(x);
                    throw;
                }
            }
        }

        private bool EnrollUserInDomain(uint hwndParent, uint operationHandle, string password)
        {
            using (DP.Trace.Hdr<UserEnrollment>(this, nameof(EnrollUserInDomain)))
            {
                SynoVex.LoadIsIntelAuthenticateEnabled();

                // Environment services are created only when unset, so repeated calls in the same
                // domain reuse the existing ones.
                if (DPEnvironment.DPApiCore == null)
                {
                    DPEnvironment.DPApiCore = new IntelApiCore();
                }

                if (DPEnvironment.UserOperationFactory == null)
                {
                    DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
                }

                DP.Trace.Message($"hwndParent: {hwndParent}");
                DP.Trace.Message($"operationHandle: {operationHandle}");

                IUserOperation userOperation = null;
                Bootstrapper bootstrapper = null;
                try
                {
                    var userOperationFactory = DPEnvironment.UserOperationFactory;
                    // A zero handle means no operation was passed in, so one is created for the
                    // current user's name instead.
                    userOperation = operationHandle == 0
                        ? userOperationFactory.Create(UserName.GetCurrent())
                        : userOperationFactory.Create(operationHandle);

                    if (!string.IsNullOrEmpty(password))
                    {
                        var securePassword = new SecureString();
                        foreach (var c in password)
                        {
                            securePassword.AppendChar(c);
                        }

                        // A failed password check is only logged; the dialog is still shown.
                        try
                        {
                            userOperation.AuthenticatePassword(securePassword);
                        }
                        catch (Exception exception)
                        {
                            DP.Trace.Error(exception);
                        }
                    }

                    // The dialog needs a WPF Application; explicit shutdown keeps it alive after
                    // the window closes so later calls in this domain can reuse it.
                    if (Application.Current == null)
                    {
                        new App
                        {
                            ShutdownMode = ShutdownMode.OnExplicitShutdown
                        };
                    }

                    bootstrapper = new Bootstrapper(true, userOperation);
                    bootstrapper.Initialize();

                    var settings = new System.Collections.Generic.Dictionary<string, object>();
                    settings["Width"] = 800;
                    settings["Height"] = 600;
                    settings["ResizeMode"] = ResizeMode.NoResize;

                    // The dialog is parented to the caller's window handle and opened at 800x600
                    // with no resizing; ShowDialog blocks until the user closes it.
                    var windowManager = new ComWindowManager
                    {
                        ParentHwnd = new IntPtr(hwndParent)
                    };

                    windowManager.ShowDialog(bootstrapper.Container.Resolve<ShellViewModel>(), null, settings);

                    var logonPolicy = userOperation.GetLogOnPolicy();
                    var enrolledCredentials = userOperation.EnrolledCredentials;
                    // True if any policy entry is set in the enrolled credential flags: with a
                    // policy of A and B and only A enrolled the result is true, and an empty
                    // policy gives false.
                    var result = logonPolicy.Any(p => enrolledCredentials.HasFlag(p));

                    DP.Trace.Message($"logonPolicy: {string.Join("; ", logonPolicy)}");
                    DP.Trace.Message($"enrolledCredentials: {enrolledCredentials}");
                    DP.Trace.Message($"isUserMeetLogonPolicy: {result}");

                    return result;
                }
                catch (Exception exception)
                {
                    DP.Trace.Error(exception);
                    // The stack trace is logged one frame per line, then the failure is reported
                    // as false instead of throwing.
                    foreach (var frame in exception.StackTrace.Split('\n'))
                    {
                        DP.Trace.Message(frame.Trim());
                    }

                    return false;
                }
                finally
                {
                    // Runs on both success and failure so the operation and the bootstrapper's
                    // container are released.
                    userOperation?.Dispose();
                    bootstrapper?.Dispose();
                }
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // An assembly already loaded in this domain under the exact requested full name is
            // returned first.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName == args.Name);
            if (assembly != null)
            {
                return assembly;
            }

            var executingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var name = new AssemblyName(args.Name);
            // Otherwise only "<simple name>.dll" next to the executing assembly is tried;
            // returning null lets resolution fail normally.
            var file = Path.Combine(executingDirectory, name.Name + ".dll");
            if (!File.Exists(file))
            {
                return null;
            }

            try
            {
                return Assembly.LoadFrom(file);
            }
            catch
            {
                return null;
            }
        }

        private static class DP
        {
            /// <summary>
            /// The source name includes the AppDomain id, and statics are per domain, so the host
            /// domain and the enrollment domain log under different names.
            /// </summary>
            public static readonly DPTraceSource Trace = new DPTraceSource($"{typeof(UserEnrollment).Assembly.ManifestModule.Name}.{nameof(UserEnrollment)}.{AppDomain.CurrentDomain.Id}");
        }

        private static AppDomain domain;

        static UserEnrollment()
        {
            // Static constructors run once in each AppDomain that uses the type, so the resolver
            // is registered in both the host and the enrollment domain.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }
    }
}
