using System;
using System.IO;
using System.Runtime.InteropServices;
using Autofac;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA.VirtualCard;
using NorteNor.OBVIZA.VirtualCard.Interop;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.VirtualCard
{
    /// <summary>
    /// The virtual smart card (031) as its module hands it out, on the DPFPApi stand-in and a TPM
    /// described by the Tbs stand-in's device folder.
    /// </summary>
    [Collection("DPApiCore")]
    public class VirtualCardTests : IDisposable
    {
        private readonly string tpm = Path.Combine(Path.GetTempPath(), "tpm-" + Guid.NewGuid().ToString("N"));
        private readonly IDPApiCore core;
        private readonly IUserOperation operation;

        public VirtualCardTests()
        {
            Fresh();
            Directory.CreateDirectory(tpm);
            Environment.SetEnvironmentVariable("TBS_TPM_DEVICE", tpm);
            core = DPEnvironment.DPApiCore = new DPApiCore();
            operation = core.CreateUser(NewUserName(), Secure(Password));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TBS_TPM_DEVICE", null);
            operation.Dispose();
            core.Dispose();
            DPEnvironment.DPApiCore = null;
        }

        private IVirtualCardTokenProvider Provider(int tpmVersion)
        {
            File.WriteAllText(Path.Combine(tpm, "tpm_version_major"), tpmVersion + "\n");
            var builder = new ContainerBuilder();
            builder.RegisterModule(new VirtualCardModule("authentication"));
            return builder.Build().Resolve<IVirtualCardTokenProvider>();
        }

        [Fact]
        public void PinOfAllowedLengthIsEnrolledAuthenticatesAndIsDeleted()
        {
            var provider = Provider(2);
            Assert.True(provider.IsSupported);
            Assert.Throws<ArgumentException>(() => provider.Enroll(operation, Secure("1234567")));
            Assert.Throws<ArgumentException>(() => provider.Enroll(operation, Secure(new string('7', 257))));
            Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.SmartCard));

            provider.Enroll(operation, Secure("12345678"));
            Assert.True(operation.EnrolledCredentials.HasFlag(CredentialTypes.SmartCard));
            Assert.Throws<COMException>(() => provider.Authenticate(operation, Secure("87654321")));
            provider.Authenticate(operation, Secure("12345678"));
            Assert.True(operation.VerifiedCredentials.HasFlag(CredentialTypes.VirtualCard));

            provider.Delete(operation);
            Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.SmartCard));
            Assert.Throws<COMException>(() => provider.Authenticate(operation, Secure("12345678")));
        }

        [Fact]
        public void WithoutTpmNothingIsEnrolled()
        {
            var provider = Provider(0);
            Assert.False(provider.IsSupported);
            Assert.Throws<NotSupportedException>(() => provider.Enroll(operation, Secure("12345678")));
        }
    }
}
