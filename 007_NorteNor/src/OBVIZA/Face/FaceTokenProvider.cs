/*
 * Wraps the native biometric and token APIs for face sign-in. Support is decided once per process
 * from the Windows major version in the registry. Connection is a count of facial-feature
 * biometric units, and pre-enrollment is a passthrough query keyed by the user's SID. Enrollment
 * hands the user operation's id to the token enroll call and then marks the face credential
 * enrolled. Deletion and authentication go through the core API and AuthenticationScope. Each
 * direct native call turns a negative HRESULT into an exception, which is traced and rethrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.PInvoke;
using static NorteNor.PInvoke.WinBio;
using RenvaRa;
using Microsoft.Win32;

namespace NorteNor.OBVIZA.Face
{
    public class FaceTokenProvider : IFaceTokenProvider
    {
        /// <summary>
        /// An instance copy of the face token id. It is not readonly because it is passed by ref to
        /// native calls, which a readonly field cannot be outside a constructor.
        /// </summary>
        private Guid tokenGuid = DPFPApiFace.DP_AUTH_FACE_HELLO_ID;

        /// <summary>
        /// One shared one-byte unmanaged buffer, allocated once per process and passed as the
        /// credential data to every enroll call.
        /// </summary>
        private static readonly IntPtr credentialDataPtr = Marshal.AllocHGlobal(1);

        /// <summary>
        /// Null until the first check; after that, the cached answer is returned without reading
        /// the registry again.
        /// </summary>
        private static bool? isSupported;

        /// <summary>
        /// The 'Microsoft Camera Front' and 'Sensyn Camera Front' devices
        /// are available on Windows 10 and later only.
        /// </summary>
        /// <returns>True if cameras are supported.</returns>
        public static bool IsSupported()
        {
            using (DP.Trace.Hdr<FaceTokenProvider>())
            {
                if (isSupported == null)
                {
                    // A missing value yields the default 0 and a missing key yields null; both
                    // make the comparison below false.
                    var currentMajorVersionNumber = Registry.GetValue(
                        "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
                        "CurrentMajorVersionNumber", 0) as int?;

                    DP.Trace.Message($"currentMajorVersionNumber: {currentMajorVersionNumber}");

                    isSupported = currentMajorVersionNumber >= 10;
                }

                DP.Trace.Message($"isSupported: {isSupported.Value}");

                return isSupported.Value;
            }
        }

        bool IFaceTokenProvider.IsSupported()
        {
            return IsSupported();
        }

        public bool IsConnected()
        {
            using (DP.Trace.Hdr(this))
            {
                var unitArrayPtr = IntPtr.Zero;
                var unitCount = 0;

                try
                {
                    // Only units of the facial-feature type are counted.
                    var hResult = WinBio.WinBioEnumBiometricUnits(
                        WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FACIAL_FEATURES,
                        out unitArrayPtr, out unitCount);

                    // Negative HRESULTs are failures, while zero units is a normal false result,
                    // not an error.
                    if (hResult < 0)
                    {
                        throw new Win32Exception(hResult);
                    }

                    DP.Trace.Message($"count: {unitCount}");

                    return unitCount > 0;
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    throw;
                }
                finally
                {
                    // The native array is freed on every path, including the exception path; a
                    // zero pointer means nothing was allocated.
                    if (unitArrayPtr != IntPtr.Zero)
                    {
                        WinBio.WinBioFree(unitArrayPtr);
                    }
                }
            }
        }

        public bool IsPreEnrolled(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                // The user's NT4 SAM name is translated to a SID string, which is the key the
                // passthrough query takes.
                var sid = DPEnvironment.DPApiCore.TranslateName(userOperation.UserName.GetFullSamName(),
                    UserNameType.NT4, UserNameType.Sid);

                var sidPtr = Marshal.StringToHGlobalUni(sid);

                var outSize = 0;
                var outData = IntPtr.Zero;

                try
                {
                    // The input size is the UTF-16 byte count plus a two-byte terminator: a
                    // 46-character SID gives 46 x 2 + 2 = 94.
                    var hResult = DPFPApi.DPFPTokenPassthrough(ref tokenGuid,
                        (int) DPFPApiFace.ACTION_FACE_TOKEN.WH_IS_ENROLLED, sid.Length * 2 + 2, sidPtr,
                        out outSize, out outData);

                    DP.Trace.Message($"hr: {hResult}");

                    if (hResult < 0)
                    {
                        throw Marshal.GetExceptionForHR(hResult);
                    }

                    // Only S_OK counts as pre-enrolled. A positive success code such as 1 returns
                    // false, and negative codes have already thrown.
                    return hResult == 0;
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    throw;
                }
                finally
                {
                    // The SID buffer is freed whether the call succeeds or throws.
                    Marshal.FreeHGlobal(sidPtr);
                }
            }
        }

        public void Enroll(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                var outSize = 0;
                var outData = IntPtr.Zero;

                try
                {
                    var userOperationCore = userOperation.ValidateUserOperationCore();

                    // The operation id is taken from the user operation's COM object in the form
                    // the DPFP API takes.
                    var operationId = ((IAuthOperation2) userOperationCore.ComOperation)
                        .GetOperationId(_OperationIdType.DPFPApi);

                    // The static one-byte buffer is passed with size 1 as the credential data.
                    var hResult = DPFPApi.DPFPTokenEnroll(ref tokenGuid,
                        operationId,
                        1,
                        credentialDataPtr, out outSize, out outData);

                    DP.Trace.Message($"hr: {hResult}");

                    if (hResult < 0)
                    {
                        throw Marshal.GetExceptionForHR(hResult);
                    }

                    // The enrollment state is updated only after the native call has succeeded, so
                    // a failure leaves the recorded state unchanged.
                    userOperationCore.SetCredentialEnrollmentState(CredentialTypes.FaceToken, true);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    throw;
                }
            }
        }

        public void Delete(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    // Deletion goes through the core API rather than the token enroll call used by
                    // Enroll.
                    DPEnvironment.DPApiCore.DeleteCredential(userOperation, CredentialTypes.FaceToken);
                }
                catch (Exception e)
                {
                    DP.Trace.Error(e);

                    throw;
                }
            }
        }

        public IAuthenticationScope GetAuthenticationScope(IUserOperation userOperation)
        {
            // Validation yields the core operation whose COM object the scope casts to
            // IAuthOperation2. Each call returns a new scope that has not been started.
            return new AuthenticationScope(userOperation.ValidateUserOperationCore());
        }
    }
}
