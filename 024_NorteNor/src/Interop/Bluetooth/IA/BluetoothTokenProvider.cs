/*
 * Entry point to the COM Bluetooth token provider: it reports whether the provider is installed,
 * opens enrollment scopes and runs authentication for a user operation. The class keeps no state.
 * IsSupported and Authenticate each create a fresh HardBTProvider COM object per call, and
 * failures are traced and rethrown unchanged.
 */
using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Bluetooth.IA.Annotations;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.Bluetooth.IA
{
    public class BluetoothTokenProvider : IBluetoothTokenProvider
    {
        /// <summary>
        /// Static, so it can be called while the Autofac container is still being built. A COM
        /// creation failure is rethrown, not reported as false.
        /// </summary>
        public static bool IsSupported()
        {
            using (DP.Trace.Hdr($"{nameof(BluetoothTokenProvider)}.{nameof(IsSupported)}"))
            {
                try
                {
                    var result = new DPTokensHardBTLib.HardBTProvider() /* CLSID D678E91B-1FF2-4810-98F6-19B1F8CD10E6 */.IsInstalled;
                    DP.Trace.Message($"result: {result}");
                    return result;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        [NotNull]
        public IEnrollmentScope GetEnrollmentScope([NotNull] IUserOperation userOperation)
        {
            // All setup happens in the EnrollmentScope constructor, so an invalid operation or a
            // provider failure throws here.
            return new EnrollmentScope(userOperation);
        }

        public void Authenticate(IUserOperation userOperation)
        {
            if (userOperation == null)
                throw new ArgumentNullException(nameof(userOperation));

            using (DP.Trace.Hdr(this))
            {
                try
                {
                    // Validation yields the core object whose ComOperation the provider
                    // authenticates against; enrollment uses its OperationHandle instead.
                    var userOperationCore = userOperation.ValidateUserOperationCore();
                    new DPTokensHardBTLib.HardBTProvider() /* CLSID D678E91B-1FF2-4810-98F6-19B1F8CD10E6 */.Authenticate(userOperationCore.ComOperation);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }
    }
}
