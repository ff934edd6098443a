/*
 * Exposes identity verification to COM callers and does the actual work inside a separate
 * AppDomain that is created on first use. Each COM call creates a VerifyIdentityWrapper in that
 * domain through CreateInstanceAndUnwrap and copies its own properties onto it. The caller's
 * dynamic policy is wrapped in a MarshalByRefObject so the other domain can call back into it.
 * After the wrapper is invoked, both remoting objects are disconnected. The wrapper runs each
 * request on a new STA thread with its own WPF dispatcher and builds a child Autofac scope from a
 * Bootstrapper shared within its domain. Policy arrays come from the dynamic policy when it
 * returns a non-empty array, and from a fallback otherwise.
 */
using Autofac;
using NorteNor.Interop;
using LanmeRel;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace NorteNor.OBVIZA.Authentication.Com
{
    [ComVisible(true)]
    [Guid("DA62BA85-AA4A-4B7B-8E5F-0E61B78B4695")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VerifyIdentity : IVerifyIdentity, IVerifyIdentityInitializer
    {
        /// <summary>
        /// The friendly name also serves as the marker that CreateInstanceAndUnwrap checks to tell
        /// whether the code is already running inside the secondary domain.
        /// </summary>
        private const string AppDomainName = "Verify Identify Com Domain";

        /// <summary>
        /// Runs once in every AppDomain that uses this type, including the secondary domain, so
        /// each domain gets the exception logger, and AssemblyResolver is registered before any
        /// other member runs.
        /// </summary>
        static VerifyIdentity()
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;

            AssemblyResolver.Register();
        }

        /// <summary>
        /// Returns a T that lives in the secondary domain. When the code is already inside that
        /// domain, it returns a plain local instance, so no nested domain is ever created.
        /// </summary>
        private static T CreateInstanceAndUnwrap<T>() where T : new()
        {
            using (DP.Trace.Hdr<VerifyIdentity>("CreateInstanceAndUnwrap"))
            {
                if (AppDomain.CurrentDomain.FriendlyName == AppDomainName)
                    return new T();

                // The lock makes concurrent first calls create the domain only once. Every later
                // call reuses the static field.
                lock (domainLock)
                {
                    if (domain == null)
                    {
                        // ApplicationBase is set to this assembly's folder, and the configuration
                        // file is the assembly path plus ".config". For example, an assembly at
                        // dir\a.dll gives the base dir and the config file dir\a.dll.config, not
                        // the host process's own settings.
                        AppDomainSetup domainSetup = new AppDomainSetup();
                        domainSetup.ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        domainSetup.ConfigurationFile = Assembly.GetExecutingAssembly().Location + ".config";
                        domain = AppDomain.CreateDomain(AppDomainName, null, domainSetup);
                        // Exceptions that go unhandled in the secondary domain also reach the same
                        // logger.
                        domain.UnhandledException += UnhandledException;
                    }
                }

                var name = typeof(T);
                // The type is created by assembly and type name inside the other domain. Because
                // the wrappers derive from MarshalByRefObject, the caller receives a proxy, and
                // every member access runs in that domain.
                return (T)domain.CreateInstanceAndUnwrap(name.Assembly.FullName, name.FullName);
            }
        }

        /// <summary>
        /// Logs whatever reaches the unhandled-exception event. For an Exception, the stack trace
        /// is split on newlines so each frame becomes its own trace message. Any other non-null
        /// object is logged through ToString, and null is ignored.
        /// </summary>
        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            using (DP.Trace.Hdr<VerifyIdentity>("UnhandledException"))
            {
                Exception exception = e.ExceptionObject as Exception;
                if (exception != null)
                {
                    DP.Trace.Error(exception);
                    DP.Trace.Message($"CurrentDomain: {AppDomain.CurrentDomain.FriendlyName}");
                    foreach (string traceLine in exception.StackTrace.Split('\n'))
                    {
                        DP.Trace.Message(traceLine.Trim());
                    }
                }
                else if (e.ExceptionObject != null)
                {
                    DP.Trace.Error(e.ExceptionObject.ToString());
                }
            }
        }

        #region MarshalByRefObject

        /// <summary>
        /// Stays in the calling domain. The secondary domain receives only a remoting reference to
        /// it, and each policy call travels back across the boundary to the original COM object
        /// held in DynamicPolicy.
        /// </summary>
        private sealed class DynamicPolicyWrapper : MarshalByRefObject, IDynamicPolicyCompute, IDisposable
        {
            public DynamicPolicyWrapper(IDynamicPolicyCompute dynamicPolicy)
            {
                DynamicPolicy = dynamicPolicy;
            }

            public IDynamicPolicyCompute DynamicPolicy { get; }

            public ulong[] GetPolicyByUserName(
                string userName,
                uint type)
            {
                return DynamicPolicy.GetPolicyByUserName(userName, type);
            }
            public ulong[] GetPolicyByOperation(uint hOperation)
            {
                return DynamicPolicy.GetPolicyByOperation(hOperation);
            }

            public ulong[] GetIdentificationPolicy()
            {
                return DynamicPolicy.GetIdentificationPolicy();
            }

            /// <summary>
            /// A null lease means remoting never expires this object while a long dialog is open.
            /// Its lifetime ends only through Dispose.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            /// <summary>
            /// Disconnecting removes the object from remoting, so the proxy held by the other
            /// domain can no longer reach it after the call finishes.
            /// </summary>
            public void Dispose()
            {
                RemotingServices.Disconnect(this);
            }
        }

        /// <summary>
        /// Lives in the secondary domain. Its properties are set one by one through the proxy
        /// before Authenticate, Identify or Initialize is called.
        /// </summary>
        private sealed class VerifyIdentityWrapper : MarshalByRefObject, IDisposable
        {
            public string Title { get; set; }
            public string Description { get; set; }
            public int AvailableUserType { get; set; }
            public IntPtr ParentHwnd { get; set; }
            public IDynamicPolicyCompute DynamicPolicy { get; set; }

            public VerifyIdentityWrapper()
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, ".ctor"))
                {
                }
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }

            public void Dispose()
            {
                RemotingServices.Disconnect(this);
            }

            /// <summary>
            /// Blocks the COM thread until the async flow has run to completion on a dedicated
            /// dispatcher thread.
            /// </summary>
            public bool Authenticate(uint operationHandle)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "Authenticate"))
                {
                    return ExecuteInDispatcher(() => AuthenticateCoreAsync(operationHandle));
                }
            }

            /// <summary>
            /// Makes sure the shared container exists, then runs the scoped overload. The child
            /// lifetime scope is disposed only after the await finishes, so services resolved for
            /// this request are released together.
            /// </summary>
            private async System.Threading.Tasks.Task<bool> AuthenticateCoreAsync(uint operationHandle)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "AuthenticateCoreAsync"))
                {
                    CreateBootstrapper();
                    using (var childLifetimeScope = bootstrapper.Container.BeginLifetimeScope())
                    {
                        return await AuthenticateCoreAsync(childLifetimeScope, operationHandle);
                    }
                }
            }

            /// <summary>
            /// Wraps the native handle in a user operation, applies the parent window and dialog
            /// text, and asks the authentication manager to verify against the policy chosen by
            /// GetPolicyForAuthenticate. The user operation is disposed in every outcome.
            /// Exceptions are logged and rethrown, so ExecuteInDispatcher reports false.
            /// </summary>
            private async System.Threading.Tasks.Task<bool> AuthenticateCoreAsync(Autofac.IComponentContext lifetimeScope, uint operationHandle)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "AuthenticateCoreAsync"))
                {
                    NorteNor.Interop.Core.IUserOperationCore userOperation = null;
                    try
                    {
                        DP.Trace.Message($"ParentHwnd: {ParentHwnd}");
                        var userOperationFactory = lifetimeScope.Resolve<NorteNor.Interop.IUserOperationFactory>();

                        userOperation = (NorteNor.Interop.Core.IUserOperationCore)userOperationFactory.Create(operationHandle);
                        DP.Trace.Message($"userOperation.EnrolledCredentials: {userOperation.EnrolledCredentials}");
                        DP.Trace.Message($"userOperation.VerifiedCredentials: {userOperation.VerifiedCredentials}");

                        var options = CreateOptions();

                        // The parent window must be set on the window manager before
                        // AuthenticateAsync runs, so that any dialog it opens can use it.
                        var windowManager = lifetimeScope.Resolve<IComWindowManager>();
                        windowManager.ParentHwnd = ParentHwnd;

                        var authenticationManager = lifetimeScope.Resolve<IAuthenticationManager>();
                        bool result = await authenticationManager.AuthenticateAsync(userOperation, GetPolicyForAuthenticate(userOperation), options);
                        DP.Trace.Message($"result: {result}");
                        DP.Trace.Message($"userOperation.VerifiedCredentials: {userOperation.VerifiedCredentials}");
                        // SaveSelection is called only when authentication succeeds. A failed
                        // attempt leaves the stored selection untouched.
                        if (result)
                        {
                            options.SaveSelection();
                        }

                        return result;
                    }
                    catch (Exception exception)
                    {
                        DP.Trace.Error(exception);
                        throw;
                    }
                    finally
                    {
                        userOperation?.Dispose();
                    }
                }
            }

            public uint Identify(string defaultUserName, int defaultUserNameType)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "Identify"))
                {
                    return ExecuteInDispatcher(() => IdentifyCoreAsync(defaultUserName, defaultUserNameType));
                }
            }

            private async System.Threading.Tasks.Task<uint> IdentifyCoreAsync(string defaultUserName, int defaultUserNameType)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "IdentifyCoreAsync"))
                {
                    CreateBootstrapper();
                    using (var childLifetimeScope = bootstrapper.Container.BeginLifetimeScope())
                    {
                        return await IdentifyCoreAsync(childLifetimeScope, defaultUserName, defaultUserNameType);
                    }
                }
            }

            /// <summary>
            /// Puts the default user name into the options and lets the authentication manager find
            /// a user with the identification policy. It passes GetPolicyForAuthenticate as a
            /// callback to pick the policy for the operation it finds. defaultUserNameType is only
            /// traced here.
            /// </summary>
            private async System.Threading.Tasks.Task<uint> IdentifyCoreAsync(Autofac.IComponentContext lifetimeScope, string defaultUserName, int defaultUserNameType)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "IdentifyCoreAsync"))
                {
                    try
                    {
                        DP.Trace.Message($"ParentHwnd: {ParentHwnd}");
                        DP.Trace.Message($"defaultUserName: {defaultUserName}");
                        DP.Trace.Message($"defaultUserNameType: {defaultUserNameType}");

                        var options = CreateOptions();
                        options.DefaultUserName = defaultUserName;

                        var windowManager = lifetimeScope.Resolve<IComWindowManager>();
                        windowManager.ParentHwnd = ParentHwnd;

                        var authenticationManager = lifetimeScope.Resolve<IAuthenticationManager>();
                        var userOperation = await authenticationManager.IdentifyAsync(GetPolicyForIdentify(), p => GetPolicyForAuthenticate((NorteNor.Interop.Core.IUserOperationCore)p), options);
                        // Returns 0 when the manager yields no IUserOperationCore, and callers
                        // read 0 as "no user identified". SaveSelection is skipped in that case.
                        if (!(userOperation is NorteNor.Interop.Core.IUserOperationCore userOperationCore))
                        {
                            DP.Trace.Message("userOperationCore: null");
                            return 0;
                        }
                        DP.Trace.Message($"userOperationCore.OperationHandle: {userOperationCore.OperationHandle}");
                        DP.Trace.Message($"userOperationCore.EnrolledCredentials: {userOperationCore.EnrolledCredentials}");
                        DP.Trace.Message($"userOperationCore.VerifiedCredentials: {userOperationCore.VerifiedCredentials}");
                        options.SaveSelection();

                        // The handle is read first. ReleaseOwnership is then called before
                        // Dispose, because the handle outlives this object and is returned to the
                        // COM caller.
                        var operationHandle = userOperationCore.OperationHandle;
                        userOperationCore.ReleaseOwnership();
                        userOperationCore.Dispose();
                        return operationHandle;
                    }
                    catch (Exception exception)
                    {
                        DP.Trace.Error(exception);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Prefers the dynamic policy for this operation's handle. It falls back to the
            /// operation's own AuthenticationPolicy when DynamicPolicy is null or returns a null or
            /// empty array. For example, an empty array gives the fallback, while two values are
            /// converted through ToCredentialTypes.
            /// </summary>
            private NorteNor.Interop.CredentialTypes[] GetPolicyForAuthenticate(NorteNor.Interop.Core.IUserOperationCore userOperation)
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "GetPolicyForAuthenticate"))
                {
                    try
                    {
                        NorteNor.Interop.CredentialTypes[] policy = null;

                        var policyArray = DynamicPolicy?.GetPolicyByOperation(userOperation.OperationHandle);
                        if (policyArray != null && policyArray.Length > 0)
                        {
                            policy = policyArray.ToCredentialTypes();
                            DP.Trace.Message($"Use DynamicPolicy");
                        }

                        if (policy == null)
                        {
                            policy = userOperation.AuthenticationPolicy;
                            DP.Trace.Message($"Use UserOperation.AuthenticationPolicy");
                        }
                        DP.Trace.Message("Policy: {0}", string.Join("; ", policy));
                        return policy;
                    }
                    catch (Exception exception)
                    {
                        DP.Trace.Error(exception);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Uses the same precedence as GetPolicyForAuthenticate, but asks for the
            /// identification policy and falls back to
            /// AuthenticationConfiguration.DefaultIdentificationPolicy.
            /// </summary>
            private NorteNor.Interop.CredentialTypes[] GetPolicyForIdentify()
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "GetPolicyForIdentify"))
                {
                    try
                    {
                        NorteNor.Interop.CredentialTypes[] policy = null;

                        var policyArray = DynamicPolicy?.GetIdentificationPolicy();
                        if (policyArray != null && policyArray.Length > 0)
                        {
                            policy = policyArray.ToCredentialTypes();
                            DP.Trace.Message($"Use DynamicPolicy");
                        }

                        if (policy == null)
                        {
                            policy = AuthenticationConfiguration.DefaultIdentificationPolicy;
                            DP.Trace.Message($"Use AuthenticationConfiguration.DefaultIdentificationPolicy");
                        }
                        DP.Trace.Message("Policy: {0}", string.Join("; ", policy));
                        return policy;
                    }
                    catch (Exception exception)
                    {
                        DP.Trace.Error(exception);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Creates the Bootstrapper lazily. The lock matters because each request runs on its
            /// own dispatcher thread, so concurrent requests could otherwise build two containers.
            /// </summary>
            private void CreateBootstrapper()
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "CreateBootstrapper"))
                {
                    using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "CreateBootstrapper"))
                    {
                        try
                        {
                            lock (bootstrapperLock)
                            {
                                if (bootstrapper == null)
                                {
                                    bootstrapper = new Bootstrapper();
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            DP.Trace.Error(exception);
                            throw;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds new options from the current Title and Description on each call, then
            /// LoadSelection fills in the previously stored choice.
            /// </summary>
            private AuthenticationOptions CreateOptions()
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "CreateOptions"))
                {
                    var result = new AuthenticationOptions
                    {
                        Title = Title,
                        Description = Description
                    };
                    result.LoadSelection();
                    return result;
                }
            }

            /// <summary>
            /// Blocks until InitializeCoreAsync finishes. Its bool result is discarded, and because
            /// Run catches failures, errors are only logged.
            /// </summary>
            public void Initialize()
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "Initialize"))
                {
                    ExecuteInDispatcher(InitializeCoreAsync);
                }
            }

            /// <summary>
            /// Identifies the current Windows account under a scope that swaps in
            /// PreBootWindowManager for both window-manager services, for that scope only. It then
            /// turns off ShowSplashScreen on the ComWindowManager resolved from the root container.
            /// </summary>
            private async System.Threading.Tasks.Task<bool> InitializeCoreAsync()
            {
                using (DP.Trace.Hdr<VerifyIdentityWrapper>(this, "InitializeCoreAsync"))
                {
                    CreateBootstrapper();
                    // Identify a user to load the policies.
                    using (var childLifetimeScope = bootstrapper.Container.BeginLifetimeScope(builder =>
                    {
                        // Skip the normal splash screen
                        builder.RegisterType<NorteNor.OBVIZA.VerifyIdentity.Com.PreBootWindowManager>()
                            .As<IComWindowManager>()
                            .As<Caliburn.Micro.IWindowManager>()
                            .InstancePerLifetimeScope();
                    }))
                    {
                        // The handle returned here is discarded without being released, as the
                        // comment below it says.
                        var operationHandle = await IdentifyCoreAsync(
                            childLifetimeScope,
                            NorteNor.Interop.UserName.GetCurrent().SamName,
                            (int)NorteNor.Interop.UserType.eVUT_WINDOWS);
                        // Do not release operationHandle;
                    }
                    var windowManager = bootstrapper.Container.Resolve<ComWindowManager>();
                    windowManager.ShowSplashScreen = false;
                    return true;
                }
            }

            /// <summary>
            /// Runs the async action on a new background STA thread, which WPF dispatchers and
            /// windows require, and blocks the caller with Join until that thread's dispatcher loop
            /// ends. If the action throws, Run logs the exception and result stays default(T):
            /// false for Authenticate, 0 for Identify.
            /// </summary>
            private static T ExecuteInDispatcher<T>(Func<System.Threading.Tasks.Task<T>> action)
            {
                var computation = new DispatcherComputation<T>();
                computation.action = action;
                computation.result = default(T);
                try
                {
                    var thread = new System.Threading.Thread(() =>
                    {
                        // computation.Run is queued before Dispatcher.Run starts pumping, so it is
                        // the first work item the loop handles. The loop keeps turning while the
                        // awaited UI work runs, and it ends only when Run shuts the dispatcher
                        // down.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(computation.Run));
                        System.Windows.Threading.Dispatcher.Run();
                    });
                    thread.IsBackground = true;
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                    thread.Join();

                    return computation.result;
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);
                    return computation.result;
                }
            }

            /// <summary>
            /// Carries the action to the dispatcher thread and the result back. result is written
            /// on that thread and read by ExecuteInDispatcher only after Join returns.
            /// </summary>
            internal sealed class DispatcherComputation<T>
            {
                public T result;
                public Func<System.Threading.Tasks.Task<T>> action;

                internal async void Run()
                {
                    try
                    {
                        // Invoke runs the action synchronously on this same dispatcher thread and
                        // returns its task. Awaiting that task resumes on the dispatcher, so every
                        // continuation stays on the STA thread.
                        result = await System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(action);
                    }
                    catch (Exception exception)
                    {
                        DP.Trace.Error(exception);
                    }
                    finally
                    {
                        // Shutting the dispatcher down in finally ends Dispatcher.Run on both
                        // success and failure. Without it, the thread would never exit and Join
                        // would block forever.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();
                    }
                }
            }

            private static class DP
            {
                public static readonly NorteNor.DPTraceSource Trace = new NorteNor.DPTraceSource("NorteNor.OBVIZA.Authentication.Com+Wrapper");
            }

            /// <summary>
            /// Static, so there is one container per AppDomain, shared by every wrapper created in
            /// the secondary domain and reused across requests.
            /// </summary>
            private static Bootstrapper bootstrapper;

            private static readonly object bootstrapperLock = new object();
        }

        #endregion

        #region IVerifyIdentity

        public string Title { get; set; }
        public string Description { get; set; }
        public int AvailableUserType { get; set; }
        public IntPtr ParentHwnd { get; set; }
        public IDynamicPolicyCompute DynamicPolicy { get; set; }
        /// <summary>
        /// Creates a new wrapper for each call and copies all properties onto it. DynamicPolicy
        /// crosses the domain boundary only as a DynamicPolicyWrapper, or as null when none is set.
        /// Any exception is logged and reported as false rather than thrown to the COM caller.
        /// </summary>
        public bool Authenticate(uint operationHandle)
        {
            using (DP.Trace.Hdr<VerifyIdentity>(this, "Authenticate"))
            {
                DP.Trace.Message($"operationHandle: {operationHandle}");

                DynamicPolicyWrapper dynamicPolicyWrapper = null;
                VerifyIdentityWrapper wrapper = null;
                try
                {
                    dynamicPolicyWrapper = (DynamicPolicy == null) ? null : new DynamicPolicyWrapper(DynamicPolicy);
                    wrapper = CreateInstanceAndUnwrap<VerifyIdentityWrapper>();
                    wrapper.Title = Title;
                    wrapper.Description = Description;
                    wrapper.AvailableUserType = AvailableUserType;
                    wrapper.ParentHwnd = ParentHwnd;
                    wrapper.DynamicPolicy = dynamicPolicyWrapper;
                    bool isAuthenticated = wrapper.Authenticate(operationHandle);
                    DP.Trace.Message($"isAuthenticated: {isAuthenticated}");
                    return isAuthenticated;
                }
                catch (Exception exception)
                {
                    DP.Trace.Error(exception);
                    return false;
                }
                finally
                {
                    // Disconnects the domain wrapper first, then the policy wrapper it refers to.
                    // Both run whatever the outcome.
                    wrapper?.Dispose();
                    dynamicPolicyWrapper?.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as Authenticate, but returns the operation handle from the
        /// wrapper. It returns 0 when no user was identified or when any exception is caught.
        /// </summary>
        public uint Identify(string defaultUserName, int defaultUserNameType)
        {
            using (DP.Trace.Hdr<VerifyIdentity>(this, "Identify"))
            {
                DP.Trace.Message($"defaultUserName: {defaultUserName}");
                DP.Trace.Message($"defaultUserNameType: {defaultUserNameType}");

                DynamicPolicyWrapper dynamicPolicyWrapper = null;
                VerifyIdentityWrapper wrapper = null;
                try
                {
                    dynamicPolicyWrapper = (DynamicPolicy == null) ? null : new DynamicPolicyWrapper(DynamicPolicy);
                    wrapper = CreateInstanceAndUnwrap<VerifyIdentityWrapper>();
                    wrapper.Title = Title;
                    wrapper.Description = Description;
                    wrapper.AvailableUserType = AvailableUserType;
                    wrapper.ParentHwnd = ParentHwnd;
                    wrapper.DynamicPolicy = dynamicPolicyWrapper;
                    uint operationHandle = wrapper.Identify(defaultUserName, defaultUserNameType);
                    DP.Trace.Message($"operationHandle: {operationHandle}");
                    return operationHandle;
                }
                catch (Exception exception)
                {
                    DP.Trace.Error(exception);
                    return 0;
                }
                finally
                {
                    wrapper?.Dispose();
                    dynamicPolicyWrapper?.Dispose();
                }
            }
        }

        #endregion

        #region IVerifyIdentityInitializer

        /// <summary>
        /// Unlike Authenticate and Identify, this rethrows to the COM caller. It copies no
        /// properties, so the wrapper runs with empty dialog text, a zero parent window and no
        /// dynamic policy.
        /// </summary>
        public void Initialize()
        {
            using (DP.Trace.Hdr<VerifyIdentity>(this, "Initialize"))
            {
                VerifyIdentityWrapper wrapper = null;
                try
                {
                    wrapper = CreateInstanceAndUnwrap<VerifyIdentityWrapper>();
                    wrapper.Initialize();
                }
                catch (Exception exception)
                {
                    DP.Trace.Error(exception);
                    throw;
                }
                finally
                {
                    wrapper?.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// The secondary domain. It is created by the first CreateInstanceAndUnwrap call and reused
        /// by every later call.
        /// </summary>
        private static AppDomain domain;
        private static readonly object domainLock = new object();
    }
}
