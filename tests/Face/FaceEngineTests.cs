using System;
using Autofac;
using Intel.Authenticate.Face;
using Intel.Authenticate.Face.ExternalCalls;
using Intel.Authenticate.Face.IntelSignCheck;
using Microsoft.Win32;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Face.IA;
using Security.Tests.Pin;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.Face
{
    /// <summary>
    /// The face plug-ins of the agent engine: 008 (factor "Face" through 032's Mfa, behind the
    /// engine file's signature checks) and 029 (the engine sample, through the DLL that
    /// RAISA\InstallData : IAFactorDll names), over the engine stand-in.
    /// </summary>
    [Collection("Face")]
    public class FaceEngineTests : IDisposable
    {
        private const string RaisaKey = @"Software\Intel\Authenticate\RAISA\InstallData";

        // Set before a test method is compiled: Mono runs Mfa's type initializer, which reads the
        // engine path once, as early as that.
        private readonly AgentEngine engine = new AgentEngine(AgentEngine.Library);

        public void Dispose()
        {
            engine.Dispose();
            ResetMfa(new IntPtr(1));
            Registry.LocalMachine.DeleteSubKeyTree(RaisaKey, false);
        }

        [Fact]
        public void SampleEngineFromTheRaisaKeyChecksItsPolicyAndEnrollsChecksAndUnenrollsFace()
        {
            const string factor = "296E9121-7EFD-4FA3-AB22-2CDB30FD28DB";
            var sid = "S-1-5-21-29-" + Environment.TickCount;
            using (var key = Registry.LocalMachine.CreateSubKey(RaisaKey))
                key.SetValue("IAFactorDll", AgentEngine.Library);
            // The agent's own engine key names no file: the sample reads only RAISA's.
            using (var key = Registry.LocalMachine.CreateSubKey(AgentEngine.Key))
                key.SetValue("ImagePath", "missing.so");
            using (var engine = new InteropHelper())
            {
                var handle = IntPtr.Zero;
                Assert.Equal((uint)MfaReturnValue.SOk, engine.InitializeMfaEx(ref handle));
                // The engine's state outlives its handles: a policy another test installed goes first.
                ResetMfa(handle);
                Assert.Equal((uint)MfaReturnValue.SFalse, engine.CheckPolicyIsInstalledEx(handle));
                SetAdministrativeCredential(handle, new byte[] { 1 }, 1, new byte[] { 2 }, 1);
                SetSignedPolicy(handle, new byte[] { 3 }, 1);
                Assert.Equal((uint)MfaReturnValue.SOk, engine.CheckPolicyIsInstalledEx(handle));

                Assert.Equal((uint)MfaReturnValue.SFalse, engine.CheckFactorEnrollmentEx(handle, factor, sid, null, 0));
                Assert.Equal((uint)MfaReturnValue.SOk, engine.EnrollFactorEx(handle, factor, sid, 0, null, 0, IntPtr.Zero));
                Assert.Equal((uint)MfaReturnValue.SOk, engine.CheckFactorEnrollmentEx(handle, factor, sid, null, 0));
                Assert.Equal((uint)MfaReturnValue.SOk, engine.AuthenticatedUnenrollFactorEx(handle, factor, sid, IntPtr.Zero));
                Assert.Equal((uint)MfaReturnValue.SFalse, engine.CheckFactorEnrollmentEx(handle, factor, sid, null, 0));
            }
        }

        [Fact]
        public void SecureFaceIsEnrolledAndUnenrolledThroughTheEngineForTheUsersSid()
        {
            Fresh();
            InstallEnginePolicy();
            var core = DPEnvironment.DPApiCore = new DPApiCore();
            try
            {
                using (var operation = core.CreateUser(NewUserName(), Secure(Password)))
                {
                    var sid = core.TranslateName(operation.UserName.GetFullSamName(), UserNameType.SamUser, UserNameType.Sid);
                    var provider = new SecureFaceTokenProvider(core);
                    provider.Enroll(operation);
                    Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.Face));
                    Assert.Equal(0, NorteNor.PInvoke.Mfa.CheckFactorEnrollment(new IntPtr(1), "Face", sid));
                    // Enrolled twice: the engine's "already enrolled" error, and the state stays.
                    Assert.Equal(unchecked((int)0xA0000037), Assert.ThrowsAny<Exception>(() => provider.Enroll(operation)).HResult);

                    provider.Delete(operation);
                    Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.Face));
                    Assert.Equal(1, NorteNor.PInvoke.Mfa.CheckFactorEnrollment(new IntPtr(1), "Face", sid));
                    Assert.ThrowsAny<Exception>(() => provider.Delete(operation));
                }
            }
            finally
            {
                core.Dispose();
                DPEnvironment.DPApiCore = null;
            }
        }

        [Fact]
        public void UnsignedEngineFileIsRefusedSoTheIAPluginRegistersNothing()
        {
            SynoVex.IsIntelAuthenticateEnabled = true;
            try
            {
                var builder = new ContainerBuilder();
                builder.RegisterModule(new FaceIAModule("console"));
                var container = builder.Build();
                Assert.False(container.IsRegistered<IExtension>());
                Assert.False(container.IsRegistered<NorteNor.OBVIZA.Face.IFaceTokenProvider>());
                Assert.False(Authenticode.VerifyFileTrust(AgentEngine.Library));
                var signature = Authenticode.GetFileSignature(AgentEngine.Library);
                Assert.True(signature.FileExist);
                Assert.False(signature.IsSign);
                Assert.ThrowsAny<Exception>(() => Authenticode.VerifyFileSignatureRootHash(AgentEngine.Library, Authenticode.IntelHash));
            }
            finally
            {
                SynoVex.IsIntelAuthenticateEnabled = false;
            }
        }
    }
}
