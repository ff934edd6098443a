/*
 * Serves one COM class from this process as a local server. Run resolves the class by name, finds
 * its single COM-visible interface and its Guid, and registers a ClassFactory with COM. The
 * factory creates a new object for each activation. Run then signals a named event that another
 * process must already have created and blocks on that event; the registration is revoked when the
 * wait ends or anything fails.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// Hosts a single COM class in an out-of-process local server.
    /// </summary>
    /// <remarks>
    /// Required by all out-of-process exported COM classes.
    /// </remarks>
    public static class OutOfProcComServer
    {
        public static void Run(string typeName)
        {
            using (DP.Trace.Hdr($"{nameof(OutOfProcComServer)}.{nameof(Run)}"))
            {
                DP.Trace.Message($"typeName: {typeName}");
                var classType = Type.GetType(typeName, true);
                // Exactly one implemented interface must carry ComVisible(true); none or several
                // makes Single throw, and that interface is what every created object is exposed
                // as.
                var interfaceType = classType.GetInterfaces().Single(
                p => p.GetCustomAttribute<ComVisibleAttribute>()?.Value ?? false);
                var classGuid = Guid.Parse(classType.GetCustomAttribute<GuidAttribute>().Value);
                var classFactory = new ClassFactory(classGuid, classType, interfaceType);
                // Zero means not registered, so the finally block only revokes a cookie that
                // CoRegisterClassObject actually returned.
                uint dwRegister = 0;
                DP.Trace.Message($"classGuid: {classGuid}");
                DP.Trace.Message($"classType: {classType.Name}");
                DP.Trace.Message($"interfaceType: {interfaceType.Name}");
                try
                {
                    // The event is named by the class's assembly-qualified name, so any process
                    // that knows the class opens the same event.
                    var eventName = classType.AssemblyQualifiedName;
                    EventWaitHandle serverEvent;
                    using (serverEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName, out bool createdNew))
                    {
                        // The event must already exist; if this call created it, Run throws before
                        // anything is registered.
                        if (createdNew) throw new InvalidOperationException("COM server is running out of expected flow.");
                        // REGCLS_SUSPENDED hides the class object from clients until
                        // CoResumeClassObjects; REGCLS_MULTIPLEUSE lets one factory serve every
                        // activation request.
                        CoRegisterClassObject(ref classGuid, classFactory, CLSCTX_LOCAL_SERVER,
                            REGCLS_MULTIPLEUSE | REGCLS_SUSPENDED, out dwRegister);
                        CoResumeClassObjects();
                        DP.Trace.Message("Set");
                        // Set signals a waiter in the other process; WaitOne then blocks until the
                        // event is next signaled, after which the handle is closed and the class
                        // object revoked.
                        serverEvent.Set();
                        DP.Trace.Message("Wait");
                        serverEvent.WaitOne();
                    }
                    DP.Trace.Message("Exit");
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
                finally
                {
                    if (dwRegister != 0) CoRevokeClassObject(dwRegister);
                }
            }
        }

        /// <summary>
        /// Represents single- or multiple-use visible interface to a class.
        /// </summary>
        [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(false)]
        private interface IClassFactory
        {
            [PreserveSig]
            int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
            [PreserveSig]
            int LockServer(bool fLock);
        }

        /// <summary>
        /// Implements IClassFactory for one class, holding the Guid, concrete type and COM-visible
        /// interface that Run discovered.
        /// </summary>
        private class ClassFactory : IClassFactory
        {
            private readonly Guid classGuid;
            private readonly Type classType;
            private readonly Type interfaceType;

            public ClassFactory(Guid classGuid, Type classType, Type interfaceType)
            {
                this.classGuid = classGuid;
                this.classType = classType;
                this.interfaceType = interfaceType;
            }

            public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
            {
                using (DP.Trace.Hdr(this, nameof(CreateInstance)))
                {
                    DP.Trace.Message($"riid: {riid}");
                    try
                    {
                        ppvObject = IntPtr.Zero;
                        if (pUnkOuter != IntPtr.Zero)
                        {
                            Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
                        }
                        // Accepts the class Guid, IUnknown or IDispatch, and always returns a
                        // pointer for interfaceType whichever of the three was asked for; any
                        // other id fails with E_NOINTERFACE.
                        if (riid == classGuid || riid == IID_IDispatch || riid == IID_IUnknown)
                        {
                            ppvObject = Marshal.GetComInterfaceForObject(Activator.CreateInstance(classType), interfaceType);
                        }
                        else
                        {
                            Marshal.ThrowExceptionForHR(E_NOINTERFACE);
                        }
                        return HR_S_OK;
                    }
                    catch (Exception ex)
                    {
                        // Failures, including the HRESULTs thrown above, are traced and rethrown.
                        DP.Trace.Error(ex);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Lock requests are accepted and ignored; the process lives as long as Run's wait
            /// lasts, not by a lock count.
            /// </summary>
            public int LockServer(bool fLock)
            {
                return HR_S_OK;
            }
        }

        #region Win32
        [DllImport("ole32.dll", PreserveSig = false)]private static extern void CoRegisterClassObject(
            ref Guid rclsid,
            [MarshalAs(UnmanagedType.Interface)]IClassFactory pUnk,
            uint dwClsContext, uint flags, out uint lpdwRegister);
        [DllImport("ole32.dll")] private static extern void CoRevokeClassObject(uint dwRegister);
        [DllImport("ole32.dll", PreserveSig = false)] private static extern void CoResumeClassObjects();
        private const uint CLSCTX_LOCAL_SERVER = 4;
        private const uint REGCLS_MULTIPLEUSE = 1;
        private const uint REGCLS_SUSPENDED = 4;
        private const int HR_S_OK = 0;
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");
        #endregion
        /// <summary>
        /// Within this class, this nested DP hides NorteNor.DP, so tracing here goes to a source
        /// named after the manifest module with ".OutOfProc" appended.
        /// </summary>
        private static class DP
        {
            public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly.ManifestModule.Name + ".OutOfProc");
        }
    }
}
