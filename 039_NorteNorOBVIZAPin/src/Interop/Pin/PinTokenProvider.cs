using System;
using System.Runtime.InteropServices;
using System.Security;
using NorteNor.Interop.Core;
using NorteNor.Interop.Pin.Abstractions;
using NorteNor.PInvoke;

namespace NorteNor.Interop.Pin
{
    /// <summary>
    /// The PIN token of the authentication service: the PIN is enrolled for, and checked against,
    /// the user of the operation through DPFPApi. Every member but Initialize requires that
    /// Initialize has found the PIN token installed.
    /// </summary>
    public class PinTokenProvider : IPinTokenProvider
    {
        private bool isInitialized;

        public int MinimumPinLength => DPEnvironment.DPApiCore.GetPolicyValue(PolicyKeysPin.MinimumLength, 0);

        public int MaximumPinLength => DPEnvironment.DPApiCore.GetPolicyValue(PolicyKeysPin.MaximumLength, int.MaxValue);

        /// <summary>
        /// A service without the PIN token leaves the provider uninitialized; the failure is traced.
        /// </summary>
        public void Initialize()
        {
            using (DP.Trace.Hdr(this))
            {
                var tokenId = DPFPApi.DP_AUTH_PIN_ID;
                var info = IntPtr.Zero;
                var result = DPFPApi.DPFPTokenGetInfo(ref tokenId, 1, ref info);
                if (info != IntPtr.Zero)
                {
                    DPFPApi.DPFPBufferFree(info);
                }
                if (result < 0)
                {
                    DP.Trace.Error(Marshal.GetExceptionForHR(result));
                    return;
                }
                isInitialized = true;
            }
        }

        public void Authenticate(IUserOperation userOperation, SecureString pin)
        {
            ValidationExtensions.ValidateInitialized(this, isInitialized);
            var operationCore = userOperation.ValidateUserOperationCore();
            if (pin == null || pin.Length == 0)
            {
                throw new ArgumentNullException(nameof(pin));
            }

            Call(pin, (size, data) =>
            {
                var tokenId = DPFPApi.DP_AUTH_PIN_ID;
                return DPFPApi.DPFPTokenAuthenticate(ref tokenId, operationCore.OperationHandle, size, data, out _, out _);
            });
            // Raised only once the service has accepted the PIN.
            operationCore.RaiseVerifiedCredentialsChanged(CredentialTypes.Pin);
        }

        /// <summary>
        /// Both length limits are inclusive: with 4..16, PINs of 4 and 16 characters pass, 3 and
        /// 17 throw.
        /// </summary>
        public void Enroll(IUserOperation userOperation, SecureString pin)
        {
            ValidationExtensions.ValidateInitialized(this, isInitialized);
            var operationCore = userOperation.ValidateUserOperationCore();
            if (pin == null)
            {
                throw new ArgumentNullException(nameof(pin));
            }
            if (pin.Length < MinimumPinLength)
            {
                throw new ArgumentException($"Pin length should be more or equals then {MinimumPinLength} characters.", nameof(pin));
            }
            if (pin.Length > MaximumPinLength)
            {
                throw new ArgumentException($"Pin length should be less or equals then {MaximumPinLength} characters.", nameof(pin));
            }

            Call(pin, (size, data) =>
            {
                var tokenId = DPFPApi.DP_AUTH_PIN_ID;
                return DPFPApi.DPFPTokenEnroll(ref tokenId, operationCore.OperationHandle, size, data, out _, out _);
            });
            operationCore.SetCredentialEnrollmentState(CredentialTypes.Pin, true);
        }

        public void Delete(IUserOperation userOperation)
        {
            ValidationExtensions.ValidateInitialized(this, isInitialized);
            var operationCore = userOperation.ValidateUserOperationCore();

            var tokenId = DPFPApi.DP_AUTH_PIN_ID;
            Marshal.ThrowExceptionForHR(DPFPApi.DPFPTokenDelete(ref tokenId, operationCore.OperationHandle));
            // Enrollment state is cleared only if the service delete succeeds.
            operationCore.SetCredentialEnrollmentState(CredentialTypes.Pin, false);
        }

        /// <summary>
        /// Hands the PIN to the service as a null-terminated UTF-16 string that never sits in a
        /// managed string; the unmanaged copy is zeroed and freed on every path.
        /// </summary>
        private static void Call(SecureString pin, Func<int, IntPtr, int> call)
        {
            var data = Marshal.SecureStringToGlobalAllocUnicode(pin);
            try
            {
                Marshal.ThrowExceptionForHR(call((pin.Length + 1) * sizeof(char), data));
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(data);
            }
        }
    }
}
