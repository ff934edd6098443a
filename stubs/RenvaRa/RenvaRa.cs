// Stand-in for the RenvaRa COM type library of the authentication agent: the user-operation
// class (IDPUserOperationEx, IAuthOperation2) and AuthEngine. There is no COM here, so they are
// .NET classes; they keep their state in the DPFPApi stand-in (stubs/DPFPApi), as the agent keeps
// it in its service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RenvaRa
{
    /// <summary>
    /// Shadows the embedded-type marker on 006's declarations compiled here, so they are plain
    /// interop types that other assemblies can name (the compiler hides embedded types of a
    /// referenced assembly, and Mono has no type equivalence).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }

    public interface IDPUserName
    {
        uint NameType { get; }
        string UserName { get; }
        string DomainName { get; }
    }

    public interface IDPUserOperation
    {
        uint Operation { get; }
        IDPUserName UserName { get; }
    }

    public interface IDPUserOperationEx : IDPUserOperation
    {
        ulong EnrolledCredentials { get; }
        ulong[] AuthenticationPolicy { get; }
        ulong VerifiedCredentials { get; }
        bool IsOwner { get; }
        void Create(string userName, uint nameType);
        void Attach(uint operation, bool validate);
        void CreateFrom(IDPUserOperationEx userOperation);
        void LoadEnrolledCredentials();
        bool CanEnroll(string userName, uint nameType);
        void SetCredentialState(ulong credential, bool isEnrolled);
        void ReleaseOwnership();
        void Destroy();
    }

    public interface IPhysicalCard
    {
    }

    /// <summary>
    /// The user-operation class (CLSID A69665E1-12F6-4538-9643-6D3BDAADCCA0): one native
    /// authentication operation of DPFPApi for one user.
    /// </summary>
    [Guid("A69665E1-12F6-4538-9643-6D3BDAADCCA0")]
    public partial class DPUserOperation : IDPUserOperationEx, IAuthOperation2, _IAuthOperationEventsEx_Event
    {
        private const uint DomainSamName = 3;
        private const int E_NOT_FOUND = unchecked((int)0x80070490), E_LOGON_FAILURE = unchecked((int)0x8007052E);

        /// <summary>The operations of this process by native handle, each told when a credential of it is verified.</summary>
        private static readonly Dictionary<uint, List<WeakReference<DPUserOperation>>> attached = new Dictionary<uint, List<WeakReference<DPUserOperation>>>();
        private static readonly Native.VerifiedCallback onVerified = OnVerified;

        static DPUserOperation()
        {
            Native.Check(Native.DPFPAgentAdvise(onVerified));
        }

        private ulong enrolled;
        private ulong[] policy;
        private ulong selected;

        public uint Operation { get; private set; }
        public bool IsOwner { get; private set; }
        public IDPUserName UserName => new Name(Native.GetOperationUser(Operation));
        public ulong EnrolledCredentials => enrolled;
        public ulong VerifiedCredentials => Native.GetOperationVerified(Operation);
        public ulong[] AuthenticationPolicy => policy ?? Native.GetUserPolicy(UserName.UserName, Native.LogonLevel);

        public event _IAuthOperationEventsEx_StateChangedExEventHandler StateChangedEx = p => { };

        public void Create(string userName, uint nameType)
        {
            uint handle;
            Native.Check(Native.DPFPCreateAuthentication(userName, nameType, out handle));
            Operation = handle;
            IsOwner = true;
            Track();
        }

        public void Attach(uint operation, bool takeOwnership)
        {
            Native.GetOperationUser(operation);
            Operation = operation;
            IsOwner = takeOwnership;
            Track();
        }

        public void CreateFrom(IDPUserOperationEx userOperation)
        {
            Attach(userOperation.Operation, false);
        }

        public void LoadEnrolledCredentials()
        {
            enrolled = Native.GetEnrolled(UserName.UserName);
        }

        /// <summary>
        /// An operation enrolls for its own user once that user is verified.
        /// </summary>
        public bool CanEnroll(string userName, uint nameType)
        {
            var target = Native.Translate(userName, nameType, DomainSamName);
            return string.Equals(target, UserName.UserName, StringComparison.OrdinalIgnoreCase) && VerifiedCredentials != 0;
        }

        public void SetCredentialState(ulong credential, bool isEnrolled)
        {
            enrolled = isEnrolled ? enrolled | credential : enrolled & ~credential;
        }

        public void ReleaseOwnership()
        {
            IsOwner = false;
        }

        public void Destroy()
        {
            Native.Check(Native.DPFPDestroyAuthentication(Operation));
            lock (attached)
                attached.Remove(Operation);
            Operation = 0;
        }

        private void Track()
        {
            lock (attached)
            {
                List<WeakReference<DPUserOperation>> operations;
                if (!attached.TryGetValue(Operation, out operations))
                    attached.Add(Operation, operations = new List<WeakReference<DPUserOperation>>());
                operations.Add(new WeakReference<DPUserOperation>(this));
            }
        }

        /// <summary>
        /// As the agent does, each operation on the handle raises its state change once a credential
        /// of it is verified (a token, the password, or the agent's own prompt).
        /// </summary>
        private static void OnVerified(uint operation)
        {
            var operations = new List<DPUserOperation>();
            lock (attached)
            {
                List<WeakReference<DPUserOperation>> references;
                DPUserOperation target;
                if (attached.TryGetValue(operation, out references))
                    foreach (var reference in references)
                        if (reference.TryGetTarget(out target) && target.Operation == operation)
                            operations.Add(target);
            }
            foreach (var target in operations)
            {
                // The native caller is below this frame: no exception may go back into it.
                try { target.StateChangedEx(false); }
                catch (Exception) { }
            }
        }

        public void DeleteToken(ulong token)
        {
            TokenDeletion.Delete(this, token);
        }

        /// <summary>True once every credential of one policy entry is verified.</summary>
        public bool IsAuthenticated => AuthenticationPolicy.Any(p => (p & ~VerifiedCredentials) == 0);

        public ulong GetNextToken(ulong treatAsVerifiedTokens)
        {
            var done = VerifiedCredentials | treatAsVerifiedTokens;
            var next = AuthenticationPolicy.Select(p => p & ~done).FirstOrDefault(p => p != 0);
            return next & (~next + 1);
        }

        /// <summary>
        /// Before enrolling the token the user proves who they are: the policy becomes the user's
        /// session policies that don't need it.
        /// </summary>
        public void SwitchToEnrollmentPolicy(ulong token)
        {
            policy = Native.GetUserPolicy(UserName.UserName, Native.SessionLevel).Where(p => (p & token) == 0).ToArray();
            StateChangedEx(true);
        }

        public void SwitchToUacPolicy()
        {
            policy = Native.GetUserPolicy(UserName.UserName, Native.SessionLevel);
            StateChangedEx(true);
        }

        public void SelectAuthenticationToken(ulong token)
        {
            selected = token;
        }

        public void CancelTokenAuthentication()
        {
            selected = 0;
        }

        /// <summary>
        /// The agent asks for the selected credential with its own prompt (protected display, secure
        /// camera). There is none here: AGENT_PROMPT_USER names who answers it, and only the
        /// operation's user (DOMAIN\name or SID) verifies it. A credential that the user has not
        /// enrolled, as a DPFPApi token or as a factor of the agent's engine, is refused unasked.
        /// </summary>
        public bool StartTokenAuthentication2(IntPtr ownerWindow, byte[] ctx)
        {
            if (selected == 0)
                return false;
            var sid = Native.Translate(UserName.UserName, DomainSamName, 8);
            if ((Native.GetEnrolled(UserName.UserName) & selected) == 0 && !new AuthEngine().IsEnrolled(selected, sid))
                throw new COMException("The credential is not enrolled.", E_NOT_FOUND);
            var answer = Environment.GetEnvironmentVariable("AGENT_PROMPT_USER");
            if (!string.Equals(answer, UserName.UserName, StringComparison.OrdinalIgnoreCase) && !string.Equals(answer, sid, StringComparison.OrdinalIgnoreCase))
                throw new COMException("The credential was not verified.", E_LOGON_FAILURE);
            Native.Check(Native.DPFPAgentVerify(Operation, selected));
            return true;
        }

        public void GetSubjectEx(int desiredNameType, out string desiredUserName)
        {
            desiredUserName = Native.Translate(UserName.UserName, DomainSamName, (uint)desiredNameType);
        }

        private sealed class Name : IDPUserName
        {
            public Name(string fullName)
            {
                var i = fullName.IndexOf('\\');
                UserName = fullName;
                DomainName = i < 0 ? string.Empty : fullName.Substring(0, i);
            }

            public uint NameType => DomainSamName;
            public string UserName { get; }
            public string DomainName { get; }
        }
    }

    /// <summary>
    /// The agent's policy engine (CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4). Its MFA policy is
    /// the one installed in the engine library the registry names: it holds a handle from that
    /// engine and asks its exports.
    /// </summary>
    [Guid("89E0E724-E8DB-4C86-8028-8488C0B431A4")]
    public class AuthEngine
    {
        private delegate int InitializeMfa(out IntPtr handle);
        private delegate int EngineCall(IntPtr handle);
        private delegate int CheckFactorEnrollment(IntPtr handle, string factor, string user, byte[] data, int size);

        /// <summary>The engine factors that the plug-ins enroll each credential as (008, 012, 017, 029).</summary>
        private static readonly Dictionary<ulong, string[]> factors = new Dictionary<ulong, string[]>
        {
            { 0x40, new[] { "Face", "296E9121-7EFD-4FA3-AB22-2CDB30FD28DB" } },
            { 0x80, new[] { "PtdFactor_Decl" } },
            { 0x400, new[] { "PtdFactor_Decl" } },
        };
        private readonly IntPtr module, handle;

        /// <summary>Like the agent's in-process engine, it loads the engine library the registry names.</summary>
        public AuthEngine()
        {
            var enginePath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Intel Authenticate\Engine", "ImagePath", null) as string;
            if (!string.IsNullOrEmpty(enginePath))
                module = Native.LoadLibrary(enginePath);
            if (module != IntPtr.Zero)
                Native.Check(Export<InitializeMfa>(nameof(InitializeMfa))(out handle));
        }

        public ulong RawMfaHandle => CheckPolicyIsInstalled() ? (ulong)handle : 0UL;

        /// <summary>Without an engine no policy is installed.</summary>
        public bool CheckPolicyIsInstalled()
        {
            return module != IntPtr.Zero && Export<EngineCall>(nameof(CheckPolicyIsInstalled))(handle) == 0;
        }

        /// <summary>Resets the engine: its installed MFA policy is removed. Without an engine there is none.</summary>
        public void ResetSystem()
        {
            if (module != IntPtr.Zero)
                Native.Check(Export<EngineCall>("ResetMfa")(handle));
        }

        /// <summary>Whether the engine holds a factor of the credential for the SID.</summary>
        internal bool IsEnrolled(ulong credential, string sid)
        {
            string[] names;
            return module != IntPtr.Zero && factors.TryGetValue(credential, out names)
                && names.Any(f => Export<CheckFactorEnrollment>(nameof(CheckFactorEnrollment))(handle, f, sid, null, 0) == 0);
        }

        private T Export<T>(string name)
        {
            return Marshal.GetDelegateForFunctionPointer<T>(Native.GetProcAddress(module, name));
        }

        public ulong[] GetUserLogonPolicy(string userName, int nameType)
        {
            return Native.GetUserPolicy(Native.Translate(userName, (uint)nameType, 3), Native.LogonLevel);
        }

        public ulong[] GetUserSessionPolicy(string userName, int nameType)
        {
            return Native.GetUserPolicy(Native.Translate(userName, (uint)nameType, 3), Native.SessionLevel);
        }

        public ulong[] GetUserVpnPolicy(string userName, int nameType)
        {
            return Native.GetUserPolicy(Native.Translate(userName, (uint)nameType, 3), Native.VpnLevel);
        }

        /// <summary>The credential types that the user's logon, session and VPN policies name, enrolled or not.</summary>
        public ulong GetCredentialsToEnroll(string userName, int nameType)
        {
            var name = Native.Translate(userName, (uint)nameType, 3);
            return new[] { Native.LogonLevel, Native.SessionLevel, Native.VpnLevel }
                .SelectMany(level => Native.GetUserPolicy(name, level)).Aggregate(0UL, (a, p) => a | p);
        }
    }
}
