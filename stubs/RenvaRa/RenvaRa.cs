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
        }

        public void Attach(uint operation, bool takeOwnership)
        {
            Native.GetOperationUser(operation);
            Operation = operation;
            IsOwner = takeOwnership;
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
            Operation = 0;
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

        public void SwitchToEnrollmentPolicy(ulong token)
        {
            policy = new[] { token };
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
        /// There is no device behind the stand-in: the selected credential is authenticated by its
        /// token provider, so starting only reports whether one is selected and still unverified.
        /// </summary>
        public bool StartTokenAuthentication2(IntPtr ownerWindow, byte[] ctx)
        {
            return selected != 0 && (selected & VerifiedCredentials) == 0;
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

        /// <summary>The logon-policy credentials the user has not enrolled yet.</summary>
        public ulong GetCredentialsToEnroll(string userName, int nameType)
        {
            var name = Native.Translate(userName, (uint)nameType, 3);
            var required = Native.GetUserPolicy(name, Native.LogonLevel).Aggregate(0UL, (a, p) => a | p);
            return required & ~Native.GetEnrolled(name);
        }
    }
}
