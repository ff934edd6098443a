/*
 * Holds one block of data in clear or encrypted form and converts it between the two with the
 * Windows data protection calls, keeping each blob both as unmanaged LocalAlloc memory in a
 * DATA_BLOB field and as a managed byte array. A constructor copies the input blob into the clear
 * or the encrypted slot according to bIsEncrypted, copies the given entropy blob or builds one
 * from the Entropy string, and copies the description. Encrypt or Decrypt then fills the other
 * slot through CryptProtectData or CryptUnprotectData, using the stored description, entropy and
 * flags. Each managed array filled from a blob is first passed through ProtectedData.Protect with
 * machine scope, so the byte-array properties return protected bytes, not the raw blob content.
 * Memory is overwritten by SafeZeroMemory before it is replaced or freed, and Dispose releases all
 * three blobs and arrays.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using AlleLio.GalraRo;
using AlleLio.PTLog;

namespace AlleLio.GalraRo
{
    /// <summary>
    ///  This class uses the CryptApi to encrypt, decrypt a block of data.
    /// </summary>
    [Serializable()]
    [ComVisibleAttribute(false)]
    public class CHPQEncrypt : CPTLoggerValidator, IDisposable
    {
        /// <summary>
        /// Unmanaged clear blob owned by this instance: it holds a CopyBlob allocation for clear
        /// input, or the unprotect call's output after Decrypt, and Destroy zeroes and frees it.
        /// </summary>
        protected DATA_BLOB m_dataClear;

        /// <summary>
        /// Returns the managed copy, which CopyBytes has already replaced with its ProtectedData
        /// form, so callers get machine-scope protected bytes; null while no clear blob is set.
        /// </summary>
        public byte[] Clear
        {
            get
            {
                return m_abyClear;
            }
        }

        protected DATA_BLOB m_dataEncrypted;

        /// <summary>
        /// Like Clear, this returns the protected form of the encrypted blob's bytes, not the blob
        /// content itself.
        /// </summary>
        public byte[] Encrypted
        {
            get
            {
                return m_abyEncrypted;
            }
        }

        protected DATA_BLOB m_entropy;

        /// <summary>
        /// Protected form of the entropy blob's bytes; after SetEntropy it comes from the
        /// two-byte-per-character blob that SetEntropy builds.
        /// </summary>
        public byte[] EntropyData
        {
            get
            {
                return m_abyEntropy;
            }
        }

        /// <summary>
        /// These three arrays are only assigned through CopyBytes(ref byte[], DATA_BLOB), so each
        /// holds the protected form of the blob with the same role.
        /// </summary>
        protected byte[] m_abyClear;
        protected byte[] m_abyEncrypted;
        protected byte[] m_abyEntropy;

        protected bool m_bIsEncrypted;

        protected String m_sDescription;

        protected uint m_uFlags;

        protected string m_sEntropy;

        [ComVisibleAttribute(false)]
        protected uint uValidFlags
        {
            // Any bit outside these four makes ValidFlags fail, so SetFlags and AppendFlags return
            // false and leave m_uFlags unchanged; the constructors store uFlags without this
            // check.
            get { return ChpqPlatformSDKFun.CRYPTPROTECT_UI_FORBIDDEN | ChpqPlatformSDKFun.CRYPTPROTECT_LOCAL_MACHINE | ChpqPlatformSDKFun.CRYPTPROTECT_AUDIT | ChpqPlatformSDKFun.CRYPTPROTECT_VERIFY_PROTECTION; }
        }

        protected bool m_bDisposed = false;
        //---------------------------------
        //---------------------------------
        /// <summary>
        /// Method:	CHPQEncrypt
        /// Description:	Copy constructor.  Copies the data, entropy,
        /// description, flags and log of another instance.
        /// Input:	The instance to copy.
        /// Output:	none
        /// </summary>
        public CHPQEncrypt(CHPQEncrypt rhpqEncrypt)            
        {

            // Both blob slots are copied whatever m_bIsEncrypted says, and CopyBlob gives each
            // non-null source its own LocalAlloc buffer, so the two instances share no unmanaged
            // memory.
            m_uFlags = rhpqEncrypt.m_uFlags;
            m_bIsEncrypted = rhpqEncrypt.m_bIsEncrypted;
            CopyBlob(ref m_dataClear, rhpqEncrypt.m_dataClear);
            CopyBlob(ref m_dataEncrypted, rhpqEncrypt.m_dataEncrypted);
            CopyBlob(ref m_entropy, rhpqEncrypt.m_entropy);
            CopyBytes(ref m_abyClear, rhpqEncrypt.m_dataClear);
            CopyBytes(ref m_abyEncrypted, rhpqEncrypt.m_dataEncrypted);
            CopyBytes(ref m_abyEntropy, rhpqEncrypt.m_entropy);

            // A null description in the source instance makes CopyDescription throw a
            // NullReferenceException.
            CopyDescription(ref m_sDescription, rhpqEncrypt.m_sDescription);

            //-------------------------

            SetLog(rhpqEncrypt.m_log);
        }

        /// <summary>
        /// A null source yields a null destination; otherwise the old destination array is
        /// overwritten before it is replaced by a new array of the source's length.
        /// </summary>
        protected void CopyBytes(ref byte[] dest, byte[] src)
        {
            if (src == null)
            {
                dest = null;
                return;
            }

            SafeZeroMemory(ref dest);

            dest = new byte[src.Length];

            for (int i = 0; i < src.Length; i++)
            {
                dest[i] = src[i];
            }
        }

        /// <summary>
        /// A null pointer yields null and a cbData of zero or less yields an empty array; otherwise
        /// bytes at offsets 0 to cbData-1 are read, e.g. offsets 0, 1 and 2 for cbData 3. Either
        /// array is then replaced by its protected form, whose length differs from cbData.
        /// </summary>
        protected void CopyBytes(ref byte[] dest, DATA_BLOB src)
        {
            if (src.pbData == IntPtr.Zero)
            {
                dest = null;
                return;
            }

            if (src.cbData <= 0)
            {
                dest = new byte[0];
            }
            else
            {
                dest = new byte[src.cbData];

                for (int i = 0; i < src.cbData; i++)
                {
                    dest[i] = Marshal.ReadByte(src.pbData, i);
                }
            }

            EncryptBytes(ref dest);
        }

        /// <summary>
        /// ProtectedData.Protect uses EntropyBytes as extra entropy and LocalMachine scope, so any
        /// process on the same computer that supplies the same entropy can unprotect it; the input
        /// array is zeroed and the reference replaced by the new protected array, while null stays
        /// null.
        /// </summary>
        public static void EncryptBytes(ref byte[] abyData)
        {
            byte[] clearData = null;
            if (abyData != null)
            {
                clearData = System.Security.Cryptography.ProtectedData.Protect(abyData, EntropyBytes, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                SafeZeroMemory(ref abyData);
            }
            else
            {
                clearData = null;
            }
            abyData = clearData;
        }

        /// <summary>
        /// Reverses EncryptBytes with the same entropy and scope; the previous abyData contents are
        /// zeroed before the new array is assigned, and a null abyEncrypted leaves abyData
        /// untouched.
        /// </summary>
        public static void DecryptBytes(byte[] abyEncrypted, ref byte[] abyData)
        {
            if (abyEncrypted != null)
            {
                SafeZeroMemory(ref abyData);
                abyData = System.Security.Cryptography.ProtectedData.Unprotect(abyEncrypted, EntropyBytes, System.Security.Cryptography.DataProtectionScope.LocalMachine);
            }
        }

        /// <summary>
        /// Method:	CHPQEncrypt
        /// Description:	Constructor
        /// Input:	The binary blob that requires encryption or decryption.	
        /// Output:	none
        /// </summary>
        public CHPQEncrypt(DATA_BLOB data, bool bIsEncrypted, DATA_BLOB dataEntropy, String sDescription, uint uFlags)
        {
            Init(data, bIsEncrypted, dataEntropy, sDescription, uFlags);
        }


        /// <summary>
        /// Same as the constructor above, except that the log is passed to the base class.
        /// </summary>
        public CHPQEncrypt(DATA_BLOB data, bool bIsEncrypted, DATA_BLOB dataEntropy, String sDescription, uint uFlags, CPTLog log)
            : base(log)
        {
            Init(data, bIsEncrypted, dataEntropy, sDescription, uFlags);
        }

        /// <summary>
        /// The three blobs are reset to empty structs first, so the Destroy inside CopyBlob finds
        /// zero pointers and frees nothing. Only the slot chosen by bIsEncrypted is filled; the
        /// other stays empty until Encrypt or Decrypt runs.
        /// </summary>
        protected void Init(DATA_BLOB data, bool bIsEncrypted, DATA_BLOB dataEntropy, String sDescription, uint uFlags)
        {
            Create(ref m_dataEncrypted);
            Create(ref m_dataClear);
            Create(ref m_entropy);

            m_sDescription = null;

            m_uFlags = uFlags;

            m_bIsEncrypted = bIsEncrypted;

            if (m_bIsEncrypted)
            {
                CopyBlob(ref m_dataEncrypted, data);
                CopyBytes(ref m_abyEncrypted, m_dataEncrypted);
            }
            else
            {
                CopyBlob(ref m_dataClear, data);
                CopyBytes(ref m_abyClear, m_dataClear);
            }

            CopyBlob(ref m_entropy, dataEntropy);
            CopyBytes(ref m_abyEntropy, m_entropy);

            // An entropy blob with a null pointer is replaced by one built from the Entropy
            // string, so the crypt calls get that entropy when the caller supplies none.
            if (m_entropy.pbData == IntPtr.Zero)
            {
                SetEntropy();
            }

            // A null sDescription throws here, after the blobs have already been allocated.
            CopyDescription(ref m_sDescription, sDescription);
        }

        ///--------------------------------------------------
        ///  Disposal
        [ComVisibleAttribute(false)]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // suppress finalization run, because we're doing a finalization now 
        }

        [ComVisibleAttribute(false)]
        protected void Dispose(bool bDisposing)
        {
            // m_bDisposed is set after the check, so every call after the first does nothing;
            // blobs and arrays are released only on the bDisposing path.
            if (!this.m_bDisposed)
            {
                if (bDisposing)
                {

                    Destroy(ref m_dataClear);
                    Destroy(ref m_dataEncrypted);
                    Destroy(ref m_entropy);

                    SafeZeroMemory(ref m_abyClear);
                    SafeZeroMemory(ref m_abyEncrypted);
                    SafeZeroMemory(ref m_abyEntropy);
                }

            }
            m_bDisposed = true;
        }

        [ComVisibleAttribute(false)]
        ~CHPQEncrypt()
        {
            Dispose(true);
        }

        /// <summary>
        ///  This function is responsible for encrypting the data block 
        ///  that was provided in the constructor.  
        ///  The result is stored in the local buffer as an instance variable.  
        ///  The original data that was provided in the event the data is 
        ///  provided as an input parameter.
        /// </summary>
        [ComVisibleAttribute(false)]
        public bool Encrypt()
        {
            bool bStatus = false;

            // For input that arrived encrypted no call is made; the result only reports whether an
            // encrypted blob exists.
            if (m_bIsEncrypted)
            {
                if (m_dataEncrypted.pbData == IntPtr.Zero)
                {
                    bStatus = false;                                       
                }
                else
                {
                    bStatus = true;
                }
            }
            else
            {
                // Any previous output is zeroed and freed first, because the protect call writes a
                // new pointer into m_dataEncrypted.
                if (m_dataEncrypted.pbData != IntPtr.Zero)
                {
                    Destroy(ref m_dataEncrypted);
                }
                Create(ref m_dataEncrypted);

                bStatus = ChpqPlatformSDKFun.CryptProtectData(
                                            ref m_dataClear,
                                            m_sDescription,
                                            ref m_entropy,
                                            IntPtr.Zero,
                                            IntPtr.Zero,
                                            m_uFlags,
                                            out m_dataEncrypted);
                // Runs even when the call fails, and a zero output pointer then gives a null
                // array.
                CopyBytes(ref m_abyEncrypted, m_dataEncrypted);
            }


            return bStatus;
        }

        /// <summary>
        ///  This function is responsible for decrypting the data block 
        ///  that was provided in the constructor.  The result is stored 
        ///  in the local buffer as an instance variable.  The original 
        ///  data that was provided in the event the data is 
        ///  provided as an input parameter.
        /// </summary>
        [ComVisibleAttribute(false)]
        public bool Decrypt()
        {
            bool bStatus = false;

            // For input that arrived clear no call is made; the result only reports whether a
            // clear blob exists.
            if (!m_bIsEncrypted)
            {
                if (m_dataClear.pbData == IntPtr.Zero)
                {
                    bStatus = false;
                }
                else
                {
                    bStatus = true;
                }
            }
            else
            {
                if (m_dataClear.pbData != IntPtr.Zero)
                {
                    Destroy(ref m_dataClear);
                }
                Create(ref m_dataClear);

                // Receives a description string allocated by the unprotect call; it is copied into
                // m_sDescription and then released with LocalFree below.
                IntPtr ppszDataDescr = new IntPtr();
                bStatus = ChpqPlatformSDKFun.CryptUnprotectData(
                                                ref m_dataEncrypted,
                                                out ppszDataDescr,
                                                ref m_entropy,
                                                IntPtr.Zero,
                                                IntPtr.Zero,
                                                m_uFlags,
                                                out m_dataClear);
                CopyBytes(ref m_abyClear, m_dataClear);

                if (bStatus)
                {
                    // The stored description is replaced only on success; after a failure the
                    // earlier one is kept.
                    ExtractDescription(ppszDataDescr);
                }

                if (ppszDataDescr != IntPtr.Zero)
                {
                    ChpqPlatformSDKFun.LocalFree(ppszDataDescr);
                    ppszDataDescr = IntPtr.Zero;
                }

            }

            return bStatus;
        }

        /// <summary>
        /// Reads 16-bit units until a zero unit and appends each as a char, stepping two bytes at a
        /// time: the units 0x41, 0x42, 0 give "AB". A null pointer gives an empty string.
        /// </summary>
        protected void ExtractDescription(IntPtr ptr)
        {
            m_sDescription = "";
            short iValue = 0;
            bool bFound = false;
            while (!bFound)
            {
                if (ptr != IntPtr.Zero)
                {
                    iValue = Marshal.ReadInt16(ptr);
                    if (iValue == 0)
                    {
                        bFound = true;
                        continue;
                    }
                    m_sDescription += (char)iValue;
                    ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(iValue));

                }
                else
                {
                    m_sDescription = "";
                    bFound = true;
                    continue;
                }
            }
        }

        [ComVisibleAttribute(false)]
        public uint GetFlags()
        {
            return m_uFlags;
        }
        /// <summary>
        /// The new bits are ORed with the current ones, so adding LOCAL_MACHINE to UI_FORBIDDEN
        /// stores both; if the union has any bit outside uValidFlags, nothing changes and false is
        /// returned.
        /// </summary>
        [ComVisibleAttribute(false)]
        public bool AppendFlags(uint uFlags)
        {
            return SetFlags(uFlags | m_uFlags);
        }

        [ComVisibleAttribute(false)]
        public bool SetFlags(uint uFlags)
        {
            bool bStatus = false;
            if (ValidFlags(uFlags))
            {
                m_uFlags = uFlags;
                bStatus = true;
            }
            else
            {
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Returns a copy of the struct whose pointer still refers to memory owned by this
        /// instance; Dispose, Init and Decrypt zero and free it.
        /// </summary>
        [ComVisibleAttribute(false)]
        public DATA_BLOB GetClearData()
        {
            return m_dataClear;
        }
        [ComVisibleAttribute(false)]
        public DATA_BLOB GetEncryptedData()
        {
            return m_dataEncrypted;
        }
        /// <summary>
        /// cbData is copied even when the source pointer is null. Otherwise the old destination
        /// buffer is zeroed and freed, a fixed block (flag 0) of cbData bytes is allocated, and the
        /// bytes are copied one at a time.
        /// </summary>
        [ComVisibleAttribute(false)]
        protected void CopyBlob(ref DATA_BLOB dest, DATA_BLOB src)
        {
            dest.cbData = src.cbData;
            if (src.pbData == IntPtr.Zero)
            {
                dest.pbData = IntPtr.Zero;
                return;
            }

            Destroy(dest.pbData, dest.cbData);

            dest.pbData = ChpqPlatformSDKFun.LocalAlloc(0, (IntPtr)src.cbData);

            IntPtr ptrDest = dest.pbData;
            IntPtr ptrSrc = src.pbData;

            for (uint i = 0; i < src.cbData; i++)
            {
                Marshal.WriteByte(ptrDest, Marshal.ReadByte(ptrSrc));
                ptrDest = new IntPtr(ptrDest.ToInt64() + 1);
                ptrSrc = new IntPtr(ptrSrc.ToInt64() + 1);
            }

        }
        /// <summary>
        /// Gives the destination its own string instance built from the source's characters.
        /// </summary>
        [ComVisibleAttribute(false)]
        protected void CopyDescription(ref string sDest, string sSrc)
        {
            sDest = new string(sSrc.ToCharArray());
        }

        [ComVisibleAttribute(false)]
        protected void Destroy(ref DATA_BLOB data)
        {
            if (data.pbData != IntPtr.Zero)
            {
                Destroy(data.pbData, data.cbData);
            }
        }

        /// <summary>
        /// The block is zeroed before LocalFree, so freed memory keeps no data.
        /// </summary>
        [ComVisibleAttribute(false)]
        protected void Destroy(IntPtr pbData, Int32 cbData)
        {
            if (pbData != IntPtr.Zero)
            {
                SafeZeroMemory(pbData, cbData);
                ChpqPlatformSDKFun.LocalFree(pbData);
                pbData = IntPtr.Zero;
            }
        }

        [ComVisibleAttribute(false)]
        protected void Create(ref DATA_BLOB pData)
        {
            pData = new DATA_BLOB();
        }

        /// <summary>
        /// Passes only when uFlags is a subset of uValidFlags: with the four valid bits, 0 passes
        /// and any extra bit fails.
        /// </summary>
        [ComVisibleAttribute(false)]
        protected bool ValidFlags(uint uFlags)
        {
            bool bFlag = true;
            if ((uValidFlags & uFlags) == uFlags)
            {
                bFlag = true;
            }
            else
            {
                bFlag = false;
            }
            return bFlag;

        }

        /// <summary>
        /// Each of the ten rounds writes four patterns over all cbData bytes through memset; the
        /// last write is 0, so the block ends zeroed.
        /// </summary>
        [ComVisibleAttribute(false)]
        public static void SafeZeroMemory(IntPtr pbData, Int32 cbData)
        {
            if (pbData != IntPtr.Zero)
            {
                for (uint i = 0; i < 10; i++)
                {
                    ChpqPlatformSDKFun.memset(pbData, 0xaa, cbData);
                    ChpqPlatformSDKFun.memset(pbData, 0x55, cbData);
                    ChpqPlatformSDKFun.memset(pbData, 0xff, cbData);
                    ChpqPlatformSDKFun.memset(pbData, 0x00, cbData);
                }

            }
        }

        /// <summary>
        /// Writes the same four-pattern sequence to each element in place; the reference and the
        /// length stay as they were, and only the contents end at zero.
        /// </summary>
        [ComVisibleAttribute(false)]
        public static void SafeZeroMemory(ref byte[] b)
        {
            if (b != null)
            {
                for (uint q = 0; q < 10; q++)
                {
                    for (int i = 0; i < b.Length; i++)
                    {
                        b[i] = (byte)0xaa;
                        b[i] = (byte)0x55;
                        b[i] = (byte)0xff;
                        b[i] = (byte)0x00;
                    }
                }
            }
        }

        /// <summary>
        /// Only the caller's variable is changed, and it ends at 0.
        /// </summary>
        [ComVisibleAttribute(false)]
        public static void SafeZeroMemory(ref uint uData)
        {
            for (uint q = 0; q < 10; q++)
            {
                uData = 0xaaaaaaaa;
                uData = 0x55555555;
                uData = 0xffffffff;
                uData = 0x00000000;
            }
        }

        /// <summary>
        /// Same sequence for characters, ending each element at the zero char.
        /// </summary>
        public static void SafeZeroMemory(ref char[] c)
        {
            if (c != null)
            {
                for (uint q = 0; q < 10; q++)
                {
                    for (int i = 0; i < c.Length; i++)
                    {
                        c[i] = (char)0xaaaa;
                        c[i] = (char)0x5555;
                        c[i] = (char)0xffff;
                        c[i] = (char)0x0000;
                    }
                }
            }
        }


        /// <summary>
        /// Builds a blob of two bytes per character from m_sEntropy: a 4-character string gives
        /// cbData 8, and each char is written as a 16-bit value at 2-byte steps. CopyBlob then
        /// copies it into m_entropy's own buffer, so the temporary buffer can be freed at the end.
        /// </summary>
        [ComVisibleAttribute(false)]
        protected void SetEntropy()
        {
            if (m_entropy.pbData != IntPtr.Zero)
            {
                Destroy(ref m_entropy);
            }
            Create(ref m_entropy);

            CYNOTROGetEntropy();

            DATA_BLOB dataEntropy = new DATA_BLOB();

            dataEntropy.cbData = m_sEntropy.Length * sizeof(Int16);
            dataEntropy.pbData = ChpqPlatformSDKFun.LocalAlloc(0, (IntPtr)dataEntropy.cbData);

            IntPtr ptr = dataEntropy.pbData;
            Int16 iPtrInc = Convert.ToInt16(sizeof(Int16));
            for (int i = 0; i < m_sEntropy.Length; i++)
            {
                Marshal.WriteInt16(ptr, m_sEntropy[i]);
                ptr = new IntPtr(ptr.ToInt64() + iPtrInc);
            }

            CopyBlob(ref m_entropy, dataEntropy);
            CopyBytes(ref m_abyEntropy, m_entropy);
            ChpqPlatformSDKFun.LocalFree(dataEntropy.pbData);
        }

        [ComVisibleAttribute(false)]
        protected void CYNOTROGetEntropy()
        {
            m_sEntropy = Entropy;
        }

        /// <summary>
        /// Encodes Entropy as ASCII, one byte per character, so these bytes differ from the
        /// two-byte blob built by SetEntropy; only EncryptBytes and DecryptBytes use them.
        /// </summary>
        public static byte[] EntropyBytes
        {
            get
            {
                string sEntropy = Entropy;
                byte[] ab = System.Text.Encoding.ASCII.GetBytes(sEntropy);
                return ab;
            }
        }

        /// <summary>
        /// Constant shared by both entropy paths: SetEntropy, through CYNOTROGetEntropy, and
        /// EntropyBytes.
        /// </summary>
        public static string Entropy
        {
            get
            {
                return "ENTROPY_PLACEHOLDER";
            }
        }
    }
}
