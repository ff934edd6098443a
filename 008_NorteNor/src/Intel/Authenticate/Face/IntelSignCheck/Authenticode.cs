/*
 * Checks Authenticode signatures on Windows files through WinVerifyTrust and reads details of the
 * signing certificate. VerifyFileTrust builds the native WINTRUST_DATA and WINTRUST_FILE_INFO
 * records in unmanaged memory, calls WinVerifyTrust with the generic-verify action ID and frees
 * every block in its finally. GetFileSignature runs that trust check without revocation. Only when
 * it passes does it fill a FileCertInfo with the signer's subject, thumbprint, root thumbprint
 * from X509Chain, simple name and a SHA-256 file hash. VerifyFileSignatureRootHash combines the
 * trust check with a case-insensitive match of the signer certificate hash against caller-supplied
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Intel.Authenticate.Face.IntelSignCheck
{
    /// <summary>
    /// Result bag filled by GetFileSignature; fields it never reaches keep their defaults, so a
    /// missing file yields FileExist false with null strings and false flags everywhere else.
    /// </summary>
    public class FileCertInfo
    { 
        public string Subject { get; set; }
        public string CN { get; set; }
        public string SubjectThumbprint { get; set; }
        public string FileHash { get; set; }
        public string RootThumbprint { get; set; }
        public bool IsSign { get; set; }
        public bool FileExist { get; set; }
        public bool IsCompromised { get; set; }
        /// <summary>
        /// Set by X509Chain only when chain building fails: true when every status in the scanned
        /// chain is PartialChain or NoError, false as soon as any other status appears.
        /// </summary>
        public bool RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat { get; set; }
    }

    public class Authenticode
    {
        public static readonly List<string> IntelHash = new List<string>()
        {
            "80CA07469095C33D1A110362AD1D1A81F1F20114",
            "E8A09EDC50BCD1CD4FCA5D0C3822B9F584067A8B"
        };

        #region P/Invoke

        #region Constants

        /// <summary>
        /// Flag values handed straight to WinVerifyTrust inside WINTRUST_DATA, so their numbers
        /// must match the Windows WinTrust headers.
        /// </summary>
        private const uint WTD_REVOCATION_CHECK_END_CERT  = 0x00000020U;
        private const uint WTD_REVOCATION_CHECK_CHAIN     = 0x00000040U;
        private const uint WTD_CACHE_ONLY_URL_RETRIEVAL   = 0x00001000U; // affects CRIL revocation retrieval
        private const uint WTD_STATEACTION_IGNORE         = 0x00000000U;
        private const uint WTD_UI_NONE                    = 2U;
        private const uint WTD_UICONTEXT_EXECUTE          = 0U;
        private const uint WTD_CHOICE_FILE                = 1U;
        private const uint WTD_REVOKE_NONE                = 0U;
        private const uint WTD_REVOKE_WHOLECHAIN          = 1U;       // check all certificates in the chain

        #endregion

        #region Structs

        /// <summary>
        /// Action ID for WinVerifyTrust; the native API takes a pointer, so VerifyFileTrust copies
        /// it into freshly allocated unmanaged memory on every call.
        /// </summary>
        private static Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00aac56b-cd44-11d0-8cc2-00c04fc295ee}");

        /// <summary>
        /// Managed mirror of the native file-info record; field order and types fix the marshaled
        /// layout, so reordering them breaks the native call, and CbStruct carries the marshaled
        /// size.
        /// </summary>
        private struct WINTRUST_FILE_INFO : IDisposable
        {
            public uint CbStruct;
            /// <summary>
            /// Marshaled as a pointer to a newly allocated native string; that copy is what
            /// DestroyStructure releases.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)] public string PcwszFilePath;
            public IntPtr HFile;
            public IntPtr PgKnownSubject;

            /// <summary>
            /// Frees the known-subject GUID block only when one was allocated; VerifyFileTrust
            /// leaves the pointer zero, so this does nothing for its records.
            /// </summary>
            public void Dispose()
            {
                if (IntPtr.Zero != PgKnownSubject)
                {
                    Marshal.DestroyStructure(PgKnownSubject, typeof(Guid));
                    Marshal.FreeHGlobal(PgKnownSubject);
                }
            }
        }

        /// <summary>
        /// Managed mirror of the native trust-data record; DwUnionChoice selects which kind of
        /// record PFile points to.
        /// </summary>
        private struct WINTRUST_DATA : IDisposable
        {
            public uint CbStruct;
            public IntPtr PPolicyCallbackData;
            public IntPtr PSipClientData;
            public uint DwUiChoice;
            public uint FdwRevocationChecks;
            public uint DwUnionChoice;
            public IntPtr PFile;
            public uint DwStateAction;
            public IntPtr HWvtStateData;
            public IntPtr PwszUrlReference;
            public uint DwProvFlags;
            public uint DwUiContext;

            public void Dispose()
            {
                // Only for WTD_CHOICE_FILE does PFile point at unmanaged WINTRUST_FILE_INFO memory.
                if (WTD_CHOICE_FILE == DwUnionChoice)
                {
                    var ptr = default(WINTRUST_FILE_INFO);
                    Marshal.PtrToStructure(PFile, ptr);
                    ptr.Dispose();
                    Marshal.DestroyStructure(PFile, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(PFile);
                }
            }
        }

        #endregion

        #region WinVerifyTrust

        /// <summary>
        /// WinVerifyTrust returns 0 when the signature verifies and trust is established, and a
        /// nonzero status otherwise.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("Wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWVTData);
        };

        #endregion

        #endregion

        #region functions

        /// <summary>
        /// Matches the ParameterizedThreadStart shape. A non-string argument becomes null through
        /// the as cast, so VerifyFileTrust throws ArgumentException. Revocation checking is always
        /// on here.
        /// </summary>
        private static void VerifyFileTrustWithCrlCheckThread(object fileNameAsObject)
        {
            VerifyFileTrust(fileNameAsObject as string, true);
        }

        /// <summary>
        /// Verify if the file is trusted using authenticode (without CRL check).
        /// </summary>
        /// <param name="fileName">The file to verify trust.</param>
        /// <returns>True if file is signed and trusted. False otherwise</returns>
        public static bool VerifyFileTrust(string fileName)
        {
            return VerifyFileTrust(fileName, false);
        }

        /// <summary>
        /// Verify if the file is trusted using authenticode.
        /// </summary>
        /// <param name="fileName">The file to verify trust.</param>
        /// <param name="checkRevocation">indicates if certificate revocation should be check or not</param>
        /// <returns>True if file is signed and trusted. False otherwise</returns>
        public static bool VerifyFileTrust(string fileName, bool checkRevocation)
        {
            // Thrown before the try block, so callers get this exception instead of a false
            // result.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException();
            }

            //If path contains environment variable (like %CommonProgramFiles%), expand them
            string fileNamePath = Environment.ExpandEnvironmentVariables(fileName);

            // Pointers start at zero so the finally block can tell which allocations happened if
            // an earlier step throws.
            IntPtr lpActionIdPtr = IntPtr.Zero;
            IntPtr winTrustDataPtr = IntPtr.Zero;
            IntPtr fileInfoPtr = IntPtr.Zero;
            // Tracks whether fileInfoPtr holds a marshaled structure; DestroyStructure on
            // never-written memory would try to free whatever sits in the string-pointer slot.
            bool fileInfoMarshaled = false;
            try
            {
                lpActionIdPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                winTrustDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));

                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO()
                {
                    PcwszFilePath = fileNamePath,
                    PgKnownSubject = IntPtr.Zero,
                    HFile = IntPtr.Zero,
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))
                };

                WINTRUST_DATA winTrustData = new WINTRUST_DATA()
                {
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    DwProvFlags = WTD_CACHE_ONLY_URL_RETRIEVAL | WTD_REVOCATION_CHECK_END_CERT,
                    DwStateAction = WTD_STATEACTION_IGNORE,
                    DwUiChoice = WTD_UI_NONE,
                    DwUiContext = WTD_UICONTEXT_EXECUTE,
                    DwUnionChoice = WTD_CHOICE_FILE,
                    FdwRevocationChecks = WTD_REVOKE_NONE,
                    HWvtStateData = IntPtr.Zero,
                    PFile = fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))),
                    PPolicyCallbackData = IntPtr.Zero,
                    PSipClientData = IntPtr.Zero,
                    PwszUrlReference = IntPtr.Zero,
                };

                // With revocation requested, the flags are replaced rather than combined.
                // Cache-only retrieval is dropped, so revocation data may be fetched over the
                // network, and every certificate in the chain is checked.
                if (checkRevocation)
                {
                    winTrustData.DwProvFlags = WTD_REVOCATION_CHECK_CHAIN;
                    winTrustData.FdwRevocationChecks = WTD_REVOKE_WHOLECHAIN;
                }

                // The file record must be written before winTrustData is copied, since PFile is
                // only a pointer to it. fileInfoMarshaled is set right after, so a failure in a
                // later step still releases the path string.
                Marshal.StructureToPtr(fileInfo, winTrustData.PFile, false);
                fileInfoMarshaled = true;
                Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, lpActionIdPtr, true);
                Marshal.StructureToPtr(winTrustData, winTrustDataPtr, true);

                // Only exactly 0 counts as trusted; every nonzero status, including the one for an
                // unsigned file, becomes false.
                return NativeMethods.WinVerifyTrust(IntPtr.Zero, lpActionIdPtr, winTrustDataPtr) == 0;
            }
            catch (Exception)
            {
                // Marshaling and P/Invoke failures are reported as untrusted rather than thrown.
                return false;
            }
            finally
            {
                if (IntPtr.Zero != lpActionIdPtr)
                {
                    Marshal.FreeHGlobal(lpActionIdPtr);
                }

                if (IntPtr.Zero != winTrustDataPtr)
                {
                    Marshal.FreeHGlobal(winTrustDataPtr);
                }

                // The file record owns a native copy of the path string, so it is destroyed before
                // its block is freed; the GUID and trust-data blocks hold no such references.
                if (IntPtr.Zero != fileInfoPtr)
                {
                    if (fileInfoMarshaled)
                    {
                        Marshal.DestroyStructure(fileInfoPtr, typeof(WINTRUST_FILE_INFO));
                    }
                    Marshal.FreeHGlobal(fileInfoPtr);
                }
            }
        }

        /// <summary>
        /// No null check here: a null fileName fails in ExpandEnvironmentVariables with
        /// ArgumentNullException before any FileCertInfo exists.
        /// </summary>
        public static FileCertInfo GetFileSignature(string fileName)
        {
            //If path contains environment variable (like %CommonProgramFiles%), expand them
            string fileNamePath = Environment.ExpandEnvironmentVariables(fileName);

            FileCertInfo fileCertInfo = new FileCertInfo();
            if (!System.IO.File.Exists(fileNamePath))
            {
                fileCertInfo.FileExist = false;
                return fileCertInfo;
            }
            fileCertInfo.FileExist = true;

            try
            {
                // Signature details are gathered only for files that pass the trust check without
                // revocation; an existing but untrusted file returns FileExist true and IsSign
                // false.
                if (VerifyFileTrust(fileNamePath))
                {
                    fileCertInfo.IsSign = true;

                    // Reads the certificate embedded in the file's signature and wraps it so
                    // Thumbprint and GetNameInfo are available.
                    X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(fileNamePath));

                    fileCertInfo.Subject = cert.Subject;
                    fileCertInfo.SubjectThumbprint = cert.Thumbprint;

                    X509Chain(cert, fileCertInfo);

                    // SimpleName takes the common name when the subject has one; for example,
                    // subject "CN=Example, O=Org" gives "Example".
                    fileCertInfo.CN = cert.GetNameInfo(X509NameType.SimpleName, false);
                    fileCertInfo.FileHash = GetFileHash(fileNamePath);
                }
            }
            catch
            {
                // Any failure after the trust check resets IsSign, but fields assigned before the
                // failure stay filled.
                fileCertInfo.IsSign = false;
            }
            return fileCertInfo;
        }

        /// <summary>
        /// Streams the file through a 1 MiB buffer into SHA-256. BitConverter.ToString writes each
        /// byte as two uppercase hex digits joined by hyphens, so the 32-byte digest becomes a
        /// 95-character string like "0A-1B-…". Any I/O or hashing error yields null.
        /// </summary>
        private static string GetFileHash(string fileName)
        {
            try
            {
                using (var bs = new System.IO.BufferedStream(System.IO.File.OpenRead(fileName), 1024 * 1024))
                {
                    var sha256 = new System.Security.Cryptography.SHA256Managed();
                    byte[] checksum = sha256.ComputeHash(bs);
                    return BitConverter.ToString(checksum);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the signer's chain with revocation checking off and stores the last chain
        /// element's thumbprint as the root; GetFileSignature does not use the bool result.
        /// </summary>
        private static bool X509Chain(X509Certificate2 cert, FileCertInfo fileCertInfo)
        {
            // true selects the machine context for chain building; the replacement chain below
            // uses the current-user context.
            X509Chain ch = new X509Chain(true);
            ch.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            bool chainOk = ch.Build(cert);

            if (chainOk == false)
            {
                // A chain is partial when there is a CA part of the chain not trusted.
                if (ch.ChainStatus.Any(status => status.Status == X509ChainStatusFlags.PartialChain))
                {
                    // On a partial chain the chain object is swapped for a new one with revocation
                    // checking off, and the steps below read that object.
                    ch = new X509Chain(false);
                    ch.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                }
            }

            // The last element of a built chain is the top-most certificate reached; if reading it
            // throws, RootThumbprint becomes null.
            try
            { fileCertInfo.RootThumbprint = ch.ChainElements[ch.ChainElements.Count - 1].Certificate.Thumbprint; }
            catch { fileCertInfo.RootThumbprint = null; }

            if (chainOk == false)
            {
                bool rootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = true;
                // For example, statuses {PartialChain} give true, while {PartialChain,
                // NotTimeValid} give false.
                foreach (X509ChainStatus i in ch.ChainStatus)
                {
                    if (i.Status != X509ChainStatusFlags.PartialChain && i.Status != X509ChainStatusFlags.NoError) //PartialChain error because we would not validate the root (and it's ok to have a toot validation failure)
                    { rootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = false; }
                }

                fileCertInfo.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = rootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat;
            }

            // Releases the elements the chain built.
            ch.Reset();

            return chainOk;
        }
        #endregion

        /// <summary>
        /// Wraps the single hash in a one-item list.
        /// </summary>
        public static bool VerifyFileSignatureRootHash(string fileName, string hash)
        {
            return VerifyFileSignatureRootHash(fileName, new List<string>() { hash });
        }

        public static bool VerifyFileSignatureRootHash(string fileName, List<string> hashList)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException();
            }
            // Read before the trust check, so an unsigned file throws CryptographicException here
            // instead of returning false. GetCertHashString gives the signer certificate's SHA-1
            // hash as uppercase hex.
            var thumbprint = X509Certificate.CreateFromSignedFile(fileName).GetCertHashString();
            if (!VerifyFileTrust(fileName))
            {
                return false;
            }
            // Case-insensitive matching lets lowercase entries match. An empty list returns false,
            // and a null list throws when enumerated.
            foreach (var h in hashList)
            {
                if (string.Equals(h, thumbprint, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
