using System;
using System.Security;
using System.Runtime.InteropServices;

namespace CalviRio
{
    [ComVisible(false)]
    public static class CPTConvert
    {
        /// <summary>
        /// Converts a string to a SecureString.
        /// </summary>
        /// <param name="sValue">The string value to convert.</param>
        /// <param name="secValue"> The resulting SecureString.</param>
        public static void StringToSecureString(string sValue, ref SecureString secValue)
        {
            // Throws on a null sValue. The output is always a new, writable SecureString; callers
            // must call MakeReadOnly themselves.
            char[] achStorage = sValue.ToCharArray(0, sValue.Length);

            CharArrayToSecureString(ref achStorage, ref secValue);
        }
        /// <summary>
        /// Converts a string to a SecureString with no Disposal.
        /// </summary>
        /// <param name="sValue">The string value to convert.</param>
        /// <param name="secValue"> The resulting SecureString that will not get disposed.</param>
        public static void StringToSecureStringDontDispose(string sValue, ref SecureString secValue)
        {
            char[] achStorage = sValue.ToCharArray(0, sValue.Length);

            CharArrayToSecureStringDontDispose(ref achStorage, ref secValue);
        }
        /// <summary>
        /// Converts a Char array to a SecureString.
        /// </summary>
        /// <param name="achValue">The char array to convert.</param>
        /// <param name="secValue"> The resulting SecureString.</param>
        public static void CharArrayToSecureString(ref char[] achValue, ref SecureString secValue)
        {
            CharArrayToSecureString(ref achValue, ref secValue, true);
        }
        /// <summary>
        /// Converts a Char array to a SecureString with no Disposal.
        /// </summary>
        /// <param name="achValue">The char array to convert.</param>
        /// <param name="secValue"> The resulting SecureString that will not get disposed.</param>
        public static void CharArrayToSecureStringDontDispose(ref char[] achValue, ref SecureString secValue)
        {
            CharArrayToSecureString(ref achValue, ref secValue, false);
        }
        /// <summary>
        /// Converts a Char array to a SecureString.
        /// </summary>
        /// <param name="achValue">The char array to convert.</param>
        /// <param name="secValue"> The resulting SecureString that will not get disposed.</param>
        private static void CharArrayToSecureString(ref char[] achValue, ref SecureString secValue, bool bDispose)
        {
            // With bDispose true, the SecureString passed in is disposed before being replaced;
            // with false it is only replaced, so the caller keeps ownership of the old instance.
            if (secValue != null)
            {
                if (bDispose)
                {
                    secValue.Dispose();
                    secValue = null;
                }
            }
            secValue = new SecureString();
            for (int i = 0; i < achValue.Length; i++)
            {
                secValue.AppendChar(achValue[i]);
            }
        }
        /// <summary>
        /// Converts a SecureString to an ASCII byte array.
        /// </summary>
        /// <param name="sec">The SecureString to convert.</param>
        /// <returns>The byte array containing the data from the SecureString.</returns>
        public static byte[] SecureStringToByteArray(SecureString sec)
        {
            #region Byte[]
            byte[] bRetval = null;

            if (sec != null)
            {
                // One byte per character: the ANSI conversion is assumed to take exactly Length
                // bytes, so multi-byte characters would be cut short.
                bRetval = new byte[sec.Length];
            }
            else
            {
                bRetval = new byte[0];
            }
            if (bRetval.Length > 0)
            {
                IntPtr ptr = IntPtr.Zero;
                ptr = Marshal.SecureStringToGlobalAllocAnsi(sec);
                if (ptr != IntPtr.Zero)
                {
                    for (int i = 0; i < bRetval.Length; i++)
                    {
                        bRetval[i] = Marshal.ReadByte(ptr, i);
                    }
                    // The unmanaged clear text is zeroed before being freed, since FreeHGlobal
                    // alone leaves the bytes in memory.
                    DRADEVIOEncrypt.SafeZeroMemory(ptr, bRetval.Length);

                    Marshal.FreeHGlobal(ptr);
                }
                else
                {
                    bRetval = new byte[0];
                }
            }
            return bRetval;
            #endregion
        }
        /// <summary>
        /// Converts a SecureString to a Unicode byte array.
        /// </summary>
        /// <param name="sec">The SecureString to convert.</param>
        /// <returns>The byte array containing the data from the SecureString.</returns>
        public static byte[] SecureStringToUnicodeByteArray(SecureString sec)
        {
            #region Byte[]
            byte[] bRetval = null;

            if (sec != null)
            {
                // UTF-16 takes two bytes per character, e.g. "ab" gives 4 bytes: 61 00 62 00 (low
                // byte first).
                bRetval = new byte[sec.Length * 2];
            }
            else
            {
                bRetval = new byte[0];
            }
            if (bRetval.Length > 0)
            {
                IntPtr ptr = IntPtr.Zero;
                ptr = Marshal.SecureStringToGlobalAllocUnicode(sec);
                if (ptr != IntPtr.Zero)
                {
                    char ch;
                    for (int j = 0; j < bRetval.Length; j += 2)
                    {
                        // Splits each 16-bit unit into its low byte and then its high byte, which
                        // keeps the little-endian order.
                        ch = (char)Marshal.ReadInt16(ptr, j);
                        bRetval[j] = (byte)ch;
                        ch = (char)(ch >> 8);
                        bRetval[j + 1] = (byte)ch;
                    }
                    DRADEVIOEncrypt.SafeZeroMemory(ptr, bRetval.Length);

                    Marshal.FreeHGlobal(ptr);
                }
                else
                {
                    bRetval = new byte[0];
                }
            }
            return bRetval;
            #endregion
        }
        /// <summary>
        /// Converts a SecureString to a char array.
        /// </summary>
        /// <param name="sec">The SecureString to convert.</param>
        /// <returns>A char array.</returns>
        public static char[] SecureStringToUnicodeCharArray(SecureString sec)
        {
            #region Byte[]
            char[] cRetval = null;
            if (sec == null)
            {
                cRetval = new char[0];
            }
            else
            {
                // A null input gives an empty array, never null; callers that test the result for
                // null never take that branch.
                cRetval = new char[sec.Length];
                IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(sec);
                if (ptr != IntPtr.Zero)
                {
                    int t = 0;
                    for (int j = 0; j < cRetval.Length; j++)
                    {
                        cRetval[j] = (char)Marshal.ReadInt16(ptr, t);
                        t += 2;
                    }
                    DRADEVIOEncrypt.SafeZeroMemory(ptr, sec.Length * 2);

                    Marshal.FreeHGlobal(ptr);
                }
            }
            return cRetval;
            #endregion
        }

        public static char[] SecureStringToUnicodeCharArrayIgnoreNull(SecureString sec)
        {
            char[] aDirty = CPTConvert.SecureStringToUnicodeCharArray(sec);
            int iLength = aDirty.Length;
            // First pass counts the non-NUL characters so the result is allocated at its exact
            // size, e.g. "a\0b" gives length 2.
            for(int i = aDirty.Length - 1; i >= 0 ; i -- )
            {
                if (aDirty[i] == char.MinValue)
                    iLength--;
            }
            char[] aCleaned = new char[iLength];
            int j = 0;
            for (int i = 0; i < aDirty.Length; i++ )
            {
                if (aDirty[i] != char.MinValue)
                {
                    aCleaned[j] = aDirty[i];
                    j++;
                }
            }
            // The first copy still holds the clear text and is zeroed once the compacted copy
            // exists.
            DRADEVIOEncrypt.SafeZeroMemory(ref aDirty);
            return aCleaned;
        }

        public static SecureString SecureStringToSecureStringIgnoreNull(SecureString sec)
        {
            char[] aDirty = CPTConvert.SecureStringToUnicodeCharArrayIgnoreNull(sec);
            SecureString sClean = null;
            // sClean starts null, so nothing is disposed; the result is writable and not
            // read-only.
            CPTConvert.CharArrayToSecureString(ref aDirty, ref sClean);
            DRADEVIOEncrypt.SafeZeroMemory(ref aDirty);
            return sClean;
        }

        /// <summary>
        /// Converts a char array to a byte array.
        /// </summary>
        /// <param name="achSource">The char array to convert.</param>
        /// <returns>The resulting byte array.</returns>
        /// <remarks>Note: Input is a char array and output is a byte array.
        /// </remarks>
        public static byte[] CharArrayToByteArray(ref char[] achSource)
        {
            byte[] abyRetval = null;
            if (achSource != null)
            {
                // Two bytes per character, filled from the Unicode buffer in memory order, i.e.
                // low byte first.
                abyRetval = new byte[achSource.Length * 2];
                SecureString ssTemp = new SecureString();
                int i;
                for (i = 0; i < achSource.Length; i++)
                {
                    ssTemp.AppendChar(achSource[i]);
                }
                // Dump into memory pages.
                IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(ssTemp);
                for (int j = 0; j < abyRetval.Length; j++)
                {
                    abyRetval[j] = Marshal.ReadByte(ptr, j);
                }
                DRADEVIOEncrypt.SafeZeroMemory(ptr, abyRetval.Length);

                Marshal.FreeHGlobal(ptr);
            }
            return abyRetval;
        }

        /// <summary>
        /// Converts a byte array to a SecureString.
        /// </summary>
        /// <param name="bData">The Byte array to convert.</param>
        /// <returns>The resulting SecureString</returns>
        public static SecureString ByteArrayToSecureStringBase64(ref byte[] bData)
        {
            char[] achKey = null;
            SecureString sec = new SecureString();
            if (bData != null)
            {
                // Base64 length is four characters per three bytes, rounded up to a multiple of 4;
                // e.g. 10 bytes gives 13, then 16.
                int iLen = (int)(4.0 / 3.0 * (double)bData.Length);
                while (iLen % 4 != 0) iLen++;
                achKey = new char[iLen];
                Convert.ToBase64CharArray(bData, 0, bData.Length, achKey, 0);
                // SafeZeroes/De-allocates the Byte[] array passed in as a ref ...
                // After this call, we can no longer use the data IN this
                // reference.
                DRADEVIOEncrypt.SafeZeroMemory(ref bData);
                // The zeroed array is released and a collection of its generation requested so it
                // does not stay reachable.
                int i = GC.GetGeneration(bData);
                GC.ReRegisterForFinalize(bData);
                bData = null;
                GC.Collect(i);
                for (int j = 0; j < achKey.Length; j++)
                {
                    sec.AppendChar(achKey[j]);
                }
                // The returned SecureString is already read-only; callers must not call
                // MakeReadOnly again or append to it.
                sec.MakeReadOnly();
                // SafeZeroes/De-allocates the Char[] array passed in as a ref ...
                // After this call, we can no longer use the data IN this
                // reference.
                DRADEVIOEncrypt.SafeZeroMemory(ref achKey);
                i = GC.GetGeneration(achKey);
                GC.ReRegisterForFinalize(achKey);
                achKey = null;
                GC.Collect(i);
            }
            return sec;
        }

        /// <summary>
        /// Converts a Character Array to a SecureString.
        /// </summary>
        /// <param name="achData">The Character array to convert.</param>
        /// <returns>The resulting SecureString</returns>
        public static SecureString CharArrayToSecureStringBase64(ref char[] achData)
        {
            // The char array is turned into UTF-16 bytes first, so the Base64 text encodes those
            // bytes, not the characters.
            byte[] abyData = CPTConvert.CharArrayToByteArray(ref achData);
            SecureString ss = ByteArrayToSecureStringBase64(ref abyData);
            // SafeZeroes/De-allocates the Byte[] array passed in as a ref.
            // After this call, we can no longer use the data IN this
            // reference.
            DRADEVIOEncrypt.SafeZeroMemory(ref abyData);
            // SafeZeroes/De-allocates the Char[] array passed in as a ref.
            // After this call, we can no longer use the data IN this
            // reference.
            DRADEVIOEncrypt.SafeZeroMemory(ref achData);
            int i = GC.GetGeneration(achData);
            GC.ReRegisterForFinalize(achData);
            achData = null;
            GC.Collect(i);
            return ss;
        }

        /// <summary>
        /// Encodes and stores a SecureString with Base64 encoding.
        /// </summary>
        /// <param name="secDest">The base64-encoded, cleartext SecureString.</param>
        /// <param name="secSource">The secure string source.</param>
        public static void EncodeBase64AndStoreSecureString(ref SecureString secDest,
            SecureString secSource)
        {
            // Read before secDest is disposed so the source may be the same object as the
            // destination.
            byte[] abySrc = SecureStringToUnicodeByteArray(secSource);
            if (secDest != null)
            {
                secDest.Dispose();
                secDest = null;
            }
            secDest = CPTConvert.ByteArrayToSecureStringBase64(ref abySrc);
            DRADEVIOEncrypt.SafeZeroMemory(ref abySrc);
            secDest.MakeReadOnly();
        }

        /// <summary>
        /// Encodes and stores a Character array with Base64 encoding by using a SecureString
        /// for intermediate storage.
        /// </summary>
        /// <param name="secDest">The SecureString destination.</param>
        /// <param name="achSource">The Char array source.</param>
        public static void EncodeBase64AndStoreSecureString(ref SecureString secDest,
            ref char[] achSource)
        {
            // A null source yields an empty read-only string, not an encoding of zero bytes.
            if (achSource == null)
            {
                secDest = new SecureString();
                secDest.MakeReadOnly();
                return;
            }
            SecureString ssIntermediateSrc = new SecureString();
            for (int i = 0; i < achSource.Length; i++)
            {
                ssIntermediateSrc.AppendChar(achSource[i]);
            }
            ssIntermediateSrc.MakeReadOnly();
            EncodeBase64AndStoreSecureString(ref secDest,
                ssIntermediateSrc);
            ssIntermediateSrc.Dispose();
        }

        /// <summary>
        /// Decodes and stores a SecureString decoded from Base64.
        /// </summary>
        /// <param name="secDest">The SecureString to receive the cleartext data.</param>
        /// <param name="secSrc">The Base64-encoded SecureString.</param>
        public static void DecodeBase64AndStoreSecureString(ref SecureString secDest,
            SecureString secSrc)
        {
            // Must clear out previous memory ...
            // Newing a string, means not coming across
            // a resulting Key that has zeroes in it
            // due to if the Key is shorter than the
            // original value.
            byte[] abyKey = null;
            // A null source gives an empty array here, so the null check below never returns
            // early.
            char[] achTemp = SecureStringToUnicodeCharArray(secSrc);
            if (achTemp != null)
            {
                abyKey = Convert.FromBase64CharArray(achTemp, 0, achTemp.Length);
            }
            else
            {
                return;
            }
            // Now SAFELY zero'E the char arrays known addresses ...
            // the data will be in "zero'ed out" operating memory system
            // pages.  DONT use achTemp/achSrc from this point forward!
            DRADEVIOEncrypt.SafeZeroMemory(ref achTemp);
            achTemp = null;
            if (abyKey != null)
            {
                // Two bytes make one character, low byte first; an odd byte count would read past
                // the end on the last pair.
                achTemp = new char[abyKey.Length / 2];
                // Rehydrate it as a Unicode char array ...
                char ch = char.MinValue;
                char ch2 = char.MinValue;
                int j = 0;
                for (int i = 0; i < abyKey.Length; i++)
                {
                    ch = (char)abyKey[i];
                    i++;
                    ch2 = (char)abyKey[i];
                    ch2 = (char)(ch2 << 8);
                    ch = (char)(ch2 | ch);
                    achTemp[j] = ch;
                    j++;
                }
                DRADEVIOEncrypt.SafeZeroMemory(ref abyKey);
                // Store the data into the Secure String
                // passed in by reference.
                if (secDest != null)
                {
                    secDest.Dispose();
                    secDest = null;
                }
                secDest = new SecureString();
                for (int i = 0; i < achTemp.Length; i++)
                {
                    secDest.AppendChar(achTemp[i]);
                }
                DRADEVIOEncrypt.SafeZeroMemory(ref achTemp);
                secDest.MakeReadOnly();
            }
        }

        /// <summary>
        /// Encrypts an unencoded SecureString with CryptoAPI and outputs a Base64 encoded String
        /// using a SecureString.
        /// </summary>
        /// <param name="secDest">The SecureString destination.</param>
        /// <param name="secSrc">The SecureString clear text source.</param>
        /// <returns>True on success, false on failure.</returns>
        public static bool EncryptAndEncodeBase64SecureString(ref SecureString secDest, 
            SecureString secSrc)
        {
            bool bRet = false;
            // A null destination stays null until success; an existing one is replaced by an empty
            // writable string first.
            if (secDest != null)
            {
                secDest.Dispose();
                secDest = new SecureString();
            }
            // The clear text is encrypted as UTF-16 bytes, so Decode below must rebuild characters
            // from byte pairs.
            byte[] aTemp = CPTConvert.SecureStringToUnicodeByteArray(secSrc);
            byte[] abyData = null;
            DATA_BLOB dbEncrypt = new DATA_BLOB();
            DATA_BLOB dbOptEntropy = new DATA_BLOB();
            DATA_BLOB dbClearText = new DATA_BLOB();
            DRADEVIOEncrypt cynotroEncrypt = null;
            if (aTemp != null)
            {
                int iLen = aTemp.Length;
                dbOptEntropy.cbData = 0;
                dbOptEntropy.pbData = IntPtr.Zero;
                dbClearText.cbData = iLen;
                // Unmanaged copy of the clear text for the data protection call, which takes a
                // pointer and length.
                dbClearText.pbData = DradevioPlatformSDKFun.LocalAlloc(0, dbClearText.cbData);
                if (dbClearText.pbData != IntPtr.Zero)
                {
                    for (int i = 0; i < iLen; i++)
                    {
                        Marshal.WriteByte(dbClearText.pbData, i, aTemp[i]);
                    }
                    cynotroEncrypt = new DRADEVIOEncrypt(dbClearText,
                        false, dbOptEntropy, string.Empty, DradevioPlatformSDKFun.CRYPTPROTECT_LOCAL_MACHINE);
                    if (cynotroEncrypt != null)
                    {
                        bRet = cynotroEncrypt.Encrypt();
                        if (bRet)
                        {
                            dbEncrypt = cynotroEncrypt.GetEncryptedData();
                            abyData = new byte[dbEncrypt.cbData];
                            if (abyData != null)
                            {
                                if (dbEncrypt.pbData != IntPtr.Zero)
                                {
                                    for (int i = 0; i < dbEncrypt.cbData; i++)
                                    {
                                        abyData[i] = Marshal.ReadByte(dbEncrypt.pbData, i);

                                    }
                                    // ByteArrayToSecureStringBase64 already makes the result
                                    // read-only, so this MakeReadOnly is a second call on a
                                    // read-only string.
                                    secDest = CPTConvert.ByteArrayToSecureStringBase64(ref abyData);
                                    if (secDest != null)
                                    {
                                        secDest.MakeReadOnly();
                                        bRet = true;
                                    }
                                    else
                                    {
                                        bRet = false;
                                    }
                                }
                                else
                                {
                                    bRet = false;
                                }
                            }
                            else
                            {
                                bRet = false;
                            }
                        }
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
            }
            else
            {
                bRet = false;
            }
            // Do the zero out ...
            DRADEVIOEncrypt.SafeZeroMemory(ref abyData);
            DRADEVIOEncrypt.SafeZeroMemory(ref aTemp);
            aTemp = null;
            // Only the local pointers are cleared; releasing the unmanaged buffers is left to
            // cynotroEncrypt.Dispose.
            dbClearText.pbData = IntPtr.Zero;
            dbEncrypt.pbData = IntPtr.Zero;
            dbOptEntropy.pbData = IntPtr.Zero;
            if (cynotroEncrypt != null)
            {
                cynotroEncrypt.Dispose();
            }
            return bRet;
        }
        
        /// <summary>
        /// Decodes and decrypts cleartext from a SecureString containing base64 and encrypted
        /// encrypted data back to a SecureString in the clear.
        /// </summary>
        /// <param name="secDest">The destination SecureString to receive 
        /// the cleartext data.</param>
        /// <param name="secSrc">The encrypted SecureString containing Base64 encoded
        /// data as the source for teh operation.
        /// </param>
        /// <returns>True on success, false on failure and throws on errors.</returns>
        public static bool DecodeBase64AndDecryptSecureString(ref SecureString secDest, 
            SecureString secSrc)
        {
            bool bRet = false;
            if (secDest != null)
            {
                secDest.Dispose();
                secDest = new SecureString();
            }
            
            // Put the base64 decoded stuff into 
            // an intermediate storage before
            // starting the decrypt ...
            SecureString ssIntermediateDest = new SecureString();
            // The Base64 text is decoded into UTF-16 characters first, and then turned back into
            // bytes for decryption.
            CPTConvert.DecodeBase64AndStoreSecureString(ref ssIntermediateDest, secSrc);

            char[] achTemp = null;
            byte byTemp = 0xff;
            byte byTemp2 = 0xff;
            byte[] aTemp = CPTConvert.SecureStringToUnicodeByteArray(ssIntermediateDest);
            DATA_BLOB dbClearText = new DATA_BLOB();
            DATA_BLOB dbOptEntropy = new DATA_BLOB();
            DATA_BLOB dbEncryptedText = new DATA_BLOB();
            DRADEVIOEncrypt cynotroEncrypt = null;
            int j = 0;
            if (aTemp != null)
            {
                int iLen = aTemp.Length;
                dbOptEntropy.cbData = 0;
                dbOptEntropy.pbData = IntPtr.Zero;
                dbClearText.cbData = iLen;
                dbClearText.pbData = DradevioPlatformSDKFun.LocalAlloc(0, dbClearText.cbData);
                if (dbClearText.pbData != IntPtr.Zero)
                {
                    for (int i = 0; i < iLen; i++)
                    {
                        Marshal.WriteByte(dbClearText.pbData, i, aTemp[i]);
                    }
                    // true selects decryption; the decoded bytes are passed in the clear-text
                    // blob.
                    cynotroEncrypt = new DRADEVIOEncrypt(dbClearText,
                        true, dbOptEntropy, string.Empty, DradevioPlatformSDKFun.CRYPTPROTECT_LOCAL_MACHINE);
                    if (cynotroEncrypt != null)
                    {
                        bRet = cynotroEncrypt.Decrypt();
                        if (bRet)
                        {
                            dbEncryptedText = cynotroEncrypt.GetClearData();
                            achTemp = new char[dbEncryptedText.cbData / 2];
                            if (achTemp != null)
                            {
                                if (dbEncryptedText.pbData != IntPtr.Zero)
                                {
                                    for (int i = 0; i < dbEncryptedText.cbData; i++)
                                    {
                                        byTemp = Marshal.ReadByte(dbEncryptedText.pbData, i);
                                        i++;
                                        byTemp2 = Marshal.ReadByte(dbEncryptedText.pbData, i);
                                        // Rebuilds each character from a low byte and a high byte,
                                        // the reverse of the encoding in Encrypt.
                                        achTemp[j] = (char)byTemp2;
                                        achTemp[j] = (char)(achTemp[j] << 8);
                                        achTemp[j] = (char)(achTemp[j] | byTemp);
                                        j++;
                                    }
                                    CPTConvert.CharArrayToSecureString(ref achTemp, ref secDest);
                                    if (secDest != null)
                                    {
                                        secDest.MakeReadOnly();
                                        bRet = true;
                                    }
                                    else
                                    {
                                        bRet = false;
                                    }
                                }
                                else
                                {
                                    bRet = false;
                                }
                            }
                            else
                            {
                                bRet = false;
                            }
                        }
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
            }
            else
            {
                bRet = false;
            }
            // Do the zero out ...
            DRADEVIOEncrypt.SafeZeroMemory(ref aTemp);
            DRADEVIOEncrypt.SafeZeroMemory(ref achTemp);
            achTemp = null;
            aTemp = null;
            dbEncryptedText.pbData = IntPtr.Zero;
            dbClearText.pbData = IntPtr.Zero;
            dbOptEntropy.pbData = IntPtr.Zero;
            if (cynotroEncrypt != null)
            {
                cynotroEncrypt.Dispose();
            }
            return bRet;
        }
    }
}
