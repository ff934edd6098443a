using System;
using Intel.Authenticate.PtdPin;
using Intel.Authenticate.PtdPin.ExternalCalls;
using Xunit;

namespace Security.Tests.Pin
{
    /// <summary>
    /// 017's enrollment page acts on the engine through InteropHelper, which finds the engine DLL by
    /// the registry path and calls its exports.
    /// </summary>
    [Collection("Pin")]
    public class PtdPinTests
    {
        private const string Factor = "PtdFactor_Decl";
        private readonly string sid = "S-1-5-21-17-" + Environment.TickCount;

        [Fact]
        public void FactorIsEnrolledCheckedAndUnenrolledThroughTheEngineTheRegistryNames()
        {
            using (new AgentEngine(AgentEngine.Library))
            using (var helper = new InteropHelper())
            {
                var handle = IntPtr.Zero;
                Assert.Equal((uint)MfaReturnValue.SOk, helper.InitializeMfaEx(ref handle));
                Assert.Equal((uint)MfaReturnValue.SFalse, helper.CheckFactorEnrollmentEx(handle, Factor, sid, null, 0));
                Assert.Equal((uint)MfaReturnValue.SOk, helper.EnrollFactorEx(handle, Factor, sid, 0, null, 0, IntPtr.Zero));
                Assert.Equal((uint)MfaReturnValue.SOk, helper.CheckFactorEnrollmentEx(handle, Factor, sid, null, 0));
                Assert.Equal((uint)MfaReturnValue.AlreadyEnrolledError, helper.EnrollFactorEx(handle, Factor, sid, 0, null, 0, IntPtr.Zero));
                Assert.Equal((uint)MfaReturnValue.SOk, helper.AuthenticatedUnenrollFactorEx(handle, Factor, sid, IntPtr.Zero));
                Assert.Equal((uint)MfaReturnValue.NotEnrolledError, helper.AuthenticatedUnenrollFactorEx(handle, Factor, sid, IntPtr.Zero));
                Assert.Equal((uint)MfaReturnValue.SOk, helper.FinalizeMfaEx(handle));
                // Without a handle nothing reaches the engine.
                Assert.Equal((uint)MfaReturnValue.SystemError, helper.EnrollFactorEx(IntPtr.Zero, Factor, sid, 0, null, 0, IntPtr.Zero));
            }
        }

        [Fact]
        public void WithoutTheRegistryPathNoLibraryLoads()
        {
            using (new AgentEngine())
            {
                var helper = new InteropHelper();
                var handle = IntPtr.Zero;
                var failure = Assert.Throws<MfaApiFailure>(() => helper.InitializeMfaEx(ref handle));
                Assert.Equal(MfaReturnValue.SystemError, failure.ErrorCode);
                Assert.Throws<MfaApiFailure>(() => helper.Dispose());
            }
            using (new AgentEngine(AgentEngine.Library + ".missing"))
            {
                var handle = IntPtr.Zero;
                Assert.Throws<MfaApiFailure>(() => new InteropHelper().InitializeMfaEx(ref handle));
            }
        }

        [Fact]
        public void ReturnCodesHaveTheirTextAndUnknownCodesNone()
        {
            Assert.Equal("Already enrolled error", MfaReturnValue.AlreadyEnrolledError.Description());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((MfaReturnValue)0xA0000054).Description());
        }
    }
}
