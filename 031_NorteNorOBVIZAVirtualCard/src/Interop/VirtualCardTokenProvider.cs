/*
 * Wraps a COM virtual smart card provider so a user operation can authenticate, enroll or delete a
 * TPM-backed card. Initialize must run first: on Windows newer than 6.2 it queries the TPM through
 * the native device-info call, marks support when the reported version is 1 or higher, and only
 * then creates the COM provider. Each operation checks initialization and support, validates the
 * operation and PIN, calls the provider, then updates the operation's smart card credential state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using static NorteNor.DP;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.VirtualCard.Interop
{
    internal class VirtualCardTokenProvider : IVirtualCardTokenProvider
    {
        /// <summary>
        /// PIN bounds are in characters as counted by SecureString.Length, and ValidatePin checks
        /// both ends inclusively.
        /// </summary>
        private const int minimumPinLength = 8;

        private const int maximumPinLength = 256;

        /// <summary>
        /// Set only when Initialize finishes without an escaping exception; every public operation
        /// checks it first.
        /// </summary>
        private bool isInitialized;

        private DPTokensVirtualCardLib.IVirtualCardProvider virtualCardProvider;

        public int MinimumPinLength { get; } = minimumPinLength;

        public int MaximumPinLength { get; } = maximumPinLength;

        /// <summary>
        /// Stays false until Initialize finds a TPM, and it also decides whether
        /// virtualCardProvider is created.
        /// </summary>
        public bool IsSupported { get; private set; }

        public void Initialize()
        {
            using (Trace.Hdr(this))
            {
                try
                {
                    this.ValidateNotInitialized(isInitialized);

                    try
                    {
                        /*Only TPM 1.2 (and TPM 2.0) is supported */
                        if (Environment.OSVersion.Version > new Version("6.2"))
                        {
                            var tpmInfo = new NativeMethods.TpmDeviceInfo();
                            // The size passed comes from the managed struct layout, so the
                            // struct's fields must stay in the native order.
                            NativeMethods.GetTpmDeviceInfo(Marshal.SizeOf<NativeMethods.TpmDeviceInfo>(), out tpmInfo);
                            Trace.Message("TPM version: " + tpmInfo.Version);
                            if (tpmInfo.Version >= 1) // 1 for TPM v1.2, 2 for TPM v2.0
                            {
                                this.IsSupported = true;
                            }
                        }
                    }
                    catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x8028400F)) // TBS_E_TPM_NOT_FOUND
                    {
                        // A missing TPM is not an error here: IsSupported stays false and
                        // initialization still completes.
                        Trace.Error(ex);
                    }
                    catch (EntryPointNotFoundException ex)
                    {
                        // A missing export in Tbs.dll is handled the same way as a missing TPM.
                        Trace.Error(ex);
                    }
                    catch (Exception ex)
                    {
                        // Other failures are rethrown, but the outer catch logs them again and
                        // swallows them, leaving isInitialized false.
                        Trace.Error(ex);
                        throw;
                    }

                    if (this.IsSupported)
                    {
                        // Only created when supported; otherwise the field stays null, and
                        // ValidateSupported stops the operations before they reach it.
                        this.virtualCardProvider = new DPTokensVirtualCardLib.VirtualCardProvider(); // CLSID 199BBEC9-A2C8-42F9-8468-A506B850C2D9
                    }

                    this.isInitialized = true;
                }
                catch (Exception ex)
                {
                    Trace.Error(ex);
                }
            }
        }

        public void Authenticate(IUserOperation operation, SecureString pin)
        {
            // Initialization and support are checked before the PIN so a null provider is never
            // called, and the credential event fires only if the COM call returns without
            // throwing.
            this.ValidateInitialized(this.isInitialized);
            this.ValidateSupported();

            var operationCore = operation.ValidateUserOperationCore();
            ValidatePin(pin);

            this.virtualCardProvider.Authenticate(operationCore.ComOperation, pin.ToUnicodeString());
            operationCore.RaiseVerifiedCredentialsChanged(CredentialTypes.SmartCard);
        }

        public void Enroll(IUserOperation operation, SecureString pin)
        {
            this.ValidateInitialized(this.isInitialized);
            this.ValidateSupported();

            var operationCore = operation.ValidateUserOperationCore();
            ValidatePin(pin);

            this.virtualCardProvider.Enroll(operationCore.ComOperation, pin.ToUnicodeString());
            // Recorded as enrolled only after the COM enrollment call returns; Delete records
            // false the same way.
            operationCore.SetCredentialEnrollmentState(CredentialTypes.SmartCard, true);
        }

        public void Delete(IUserOperation operation)
        {
            this.ValidateInitialized(this.isInitialized);
            this.ValidateSupported();

            var operationCore = operation.ValidateUserOperationCore();

            this.virtualCardProvider.Delete(operationCore.ComOperation);
            operationCore.SetCredentialEnrollmentState(CredentialTypes.SmartCard, false);
        }

        /// <summary>
        /// For example, a 7-character PIN throws, 8 or 256 characters pass, and 257 throws; a null
        /// PIN throws ArgumentNullException.
        /// </summary>
        private static void ValidatePin(SecureString pin)
        {
            if (pin == null)
            {
                throw new ArgumentNullException(nameof(pin));
            }
            if (pin.Length < minimumPinLength)
            {
                throw new ArgumentException($"Pin length should be more or equals then {minimumPinLength} characters.", nameof(pin));
            }
            if (pin.Length > maximumPinLength)
            {
                throw new ArgumentException($"Pin length should be less or equals then {maximumPinLength} characters.", nameof(pin));
            }
        }

        private void ValidateSupported()
        {
            if (!this.IsSupported)
            {
                throw new NotSupportedException("A compatible Trusted Platform Module (TPM v1.2 or higher) Security Device cannot be found on this computer. See IsSupported property.");
            }
        }
    }
}
