using Microsoft.VisualBasic;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Provides static methods that are useful to convert values into different types one into another.
    /// </summary>
    [ComVisible(false)]
    public static class CPTConvert
    {
        /// <summary>
        /// Converts a provided string into a SecureString object.
        /// </summary>
        /// <param name="sValue">A string with characters we want to copy into the provided SecureString object.</param>
        /// <param name="secValue">Destination reference variable for SecureString object data to be written to.</param>
        public static void StringToSecureString(string sValue, ref SecureString secValue)
        {
            // A null sValue is not checked here, so it fails at ToCharArray before secValue is
            // touched.
            char[] achValue = sValue.ToCharArray();
            CharArrayToSecureString(ref achValue, ref secValue);
        }
        
        /// <summary>
        /// Converts a provided string into a SecureString object. Does not dispose the original SecureString.
        /// </summary>
        /// <param name="sValue">A string with characters we want to copy into the provided SecureString object.</param>
        /// <param name="secValue">Destination reference variable for SecureString object data to be written to.</param>
        public static void StringToSecureStringDontDispose(string sValue, ref SecureString secValue)
        {
            char[] achValue = sValue.ToCharArray();
            CharArrayToSecureStringDontDispose(ref achValue, ref secValue);
        }


        /// <summary>
        /// Converts a provided character array into a SecureString object. Also disposes of the original SecureString object passed in.
        /// </summary>
        /// <param name="achValue">Character array to be written to the SecureString object.</param>
        /// <param name="secValue">Destination reference variable for SecureString object data to be written to.</param>
        public static void CharArrayToSecureString(ref char[] achValue, ref SecureString secValue)
        {
            // The public overload always disposes the old secValue; callers that still hold that
            // object must use the DontDispose variant.
            CharArrayToSecureString(ref achValue, ref secValue, true);
        }

        /// <summary>
        /// Converts a provided character array into a SecureString object. Does not dispose of the original SecureString object passed in.
        /// </summary>
        /// <param name="achValue">Character array to be written to the SecureString object.</param>
        /// <param name="secValue">Destination reference variable for SecureString object data to be written to.</param>
        public static void CharArrayToSecureStringDontDispose(ref char[] achValue, ref SecureString secValue)
        {
            CharArrayToSecureString(ref achValue, ref secValue, false);
        }

        /// <summary>
        /// secValue is always replaced by a new, writable SecureString, even when achValue is
        /// empty; the caller's achValue is not zeroed here.
        /// </summary>
        private static void CharArrayToSecureString(ref char[] achValue, ref SecureString secValue, bool bDispose)
        {
            // dispose of the old content if asked and if it exists
            if (secValue != null)
            {
                // Without disposal the old SecureString is only dropped from this reference, so
                // whoever else holds it stays responsible for it.
                if (bDispose)
                {
                    // dispose of the minimum required values
                    secValue.Dispose();
                    secValue = null;
                }
            }

            // create a new string
            secValue = new SecureString();

            // populate the new string
            for (int nIndex = 0; nIndex < achValue.Length; nIndex++)
            {
                secValue.AppendChar(achValue[nIndex]);
            }
        }

        /// <summary>
        /// Converts a provided SecureString into a byte array, using ANSI encoding.
        /// </summary>
        /// <param name="sec">The SecureString to convert.</param>
        /// <returns>Byte array (1 byte per character) that represents the password.</returns>
        public static byte[] SecureStringToByteArray(SecureString sec)
        {
            // Null and empty input both yield a zero-length array, never null.
            byte[] abRet = null;

            // store the right amount of memory needed for the clear text
            if (sec != null)
            {
                abRet = new byte[sec.Length];
            }
            else
            {
                abRet = new byte[0];
            }

            if (abRet.Length > 0)
            {
                IntPtr nIntZeroMemoryPtr = IntPtr.Zero;

                // put the clear text into the byte array
                nIntZeroMemoryPtr = Marshal.SecureStringToGlobalAllocAnsi(sec);
                if (nIntZeroMemoryPtr != IntPtr.Zero)
                {
                    for (int nIndex = 0; nIndex < abRet.Length; nIndex++)
                    {
                        abRet[nIndex] = Marshal.ReadByte(nIntZeroMemoryPtr, nIndex);
                    }

                    // cleanup the memory used to create this array
                    CHPQEncrypt.SafeZeroMemory(nIntZeroMemoryPtr, abRet.Length);
                    Marshal.FreeHGlobal(nIntZeroMemoryPtr);
                }
                else
                {
                    // handle an error inside SecureStringToGlobalAllocAnsi
                    // couldn't marshal a valid pointer for the stored string
                    abRet = new byte[0];
                }
            }

            return abRet;
        }

        /// <summary>
        /// Converts a provided SecureString into a byte array, using UNICODE encoding.
        /// </summary>
        /// <param name="sec">The SecureString to convert.</param>
        /// <returns>Byte array (2 bytes per character, no null terminating chars) that represents the password.</returns>
        public static byte[] SecureStringToUnicodeByteArray(SecureString sec)
        {
            byte[] abRet = null;

            // store the right amount of memory needed for the clear text
            if (sec != null)
            {
                // Two bytes per UTF-16 character, with no terminator; "ab" gives 4 bytes.
                abRet = new byte[sec.Length * 2];
            }
            else
            {
                abRet = new byte[0];
            }


            if (abRet.Length > 0)
            {
                IntPtr nIntZeroMemoryPtr = IntPtr.Zero;

                nIntZeroMemoryPtr = Marshal.SecureStringToGlobalAllocUnicode(sec);
                if (nIntZeroMemoryPtr != IntPtr.Zero)
                {
                    char WChar;
                    // Bytes are written little-endian: 'A' (0x0041) becomes 0x41, 0x00.
                    for (int nCWByteIndex = 0; nCWByteIndex < abRet.Length; nCWByteIndex += 2)
                    {
                        WChar = (char)Marshal.ReadInt16(nIntZeroMemoryPtr, nCWByteIndex);

                        // append the low order byte
                        abRet[nCWByteIndex] = (byte)WChar;

                        // move the high order byte to the least significant end
                        WChar >>= 8;

                        // append the high order byte
                        abRet[nCWByteIndex + 1] = (byte)WChar;
                    }

                    // cleanup the memory used to create this array
                    CHPQEncrypt.SafeZeroMemory(nIntZeroMemoryPtr, abRet.Length);
                    Marshal.FreeHGlobal(nIntZeroMemoryPtr);
                }
                else
                {
                    // handle an error inside SecureStringToGlobalAllocUnicode
                    // couldn't marshal a valid pointer for the stored string
                    abRet = new byte[0];
                }
            }

            return abRet;
        }

        /// <summary>
        /// Converts a SecureString into an array of characters, beware, this array is not secure.
        /// </summary>
        /// <param name="sec">The SecureString to convert into an array of characters.</param>
        /// <returns>An array of characters from the SecureString.</returns>
        public static char[] SecureStringToUnicodeCharArray(SecureString sec)
        {
            char[] acRet = null;
            if (sec == null)
            {
                acRet = new char[0];
            }
            else
            {
                acRet = new char[sec.Length];
                IntPtr nIntZeroMemoryPtr = Marshal.SecureStringToGlobalAllocUnicode(sec);
                if (nIntZeroMemoryPtr != IntPtr.Zero)
                {
                    int nIndex = 0;
                    for (int i = 0; i < acRet.Length; i++)
                    {
                        acRet[i] = (char)Marshal.ReadInt16(nIntZeroMemoryPtr, nIndex);
                        nIndex += 2;
                    }

                    // cleanup the memory used to create this array
                    CHPQEncrypt.SafeZeroMemory(nIntZeroMemoryPtr, sec.Length * 2);
                    Marshal.FreeHGlobal(nIntZeroMemoryPtr);
                }
            }

            return acRet;
        }

        /// <summary>
        /// Converts a SecureString into an array of characters, ignoring nulls. Beware, the resulting array is not secure.
        /// </summary>
        /// <param name="sec">The SecureString to convert into an array of characters.</param>
        /// <returns>An array of characters from the SecureString, not null terminated.</returns>
        public static char[] SecureStringToUnicodeCharArrayIgnoreNull(SecureString sec)
        {
            char[] acContainer = SecureStringToUnicodeCharArray(sec);
            int nLength = acContainer.Length;

            // loop through the pw and count non null characters
            for (int i = acContainer.Length - 1; i >= 0; i--)
            {
                if (acContainer[i] == '\0')
                {
                    nLength--;
                }
            }

            // return just the non null characters
            char[] acRet = new char[nLength];
            int nActual = 0;
            for (int i = 0; i < acContainer.Length; i++)
            {
                if (acContainer[i] != '\0')
                {
                    acRet[nActual] = acContainer[i];
                    nActual++;
                }
            }

            // Only the intermediate is zeroed; the returned array holds clear text and the caller
            // must zero it.
            CHPQEncrypt.SafeZeroMemory(ref acContainer);

            return acRet;
        }

        /// <summary>
        /// Converts a SecureString into another SecureString, ignoring the original SecureStrings nulls. The resulting SecureString is secure.
        /// </summary>
        /// <param name="sec">The SecureString to convert to another SecureString.</param>
        /// <returns>A SecureString that is a copy of the original, minus any nulls.</returns>
        public static SecureString SecureStringToSecureStringIgnoreNull(SecureString sec)
        {
            char[] acContainer = SecureStringToUnicodeCharArrayIgnoreNull(sec);

            // convert the non null char[] to a SecureString
            SecureString secRet = null;
            // secRet starts null, so nothing is disposed and a fresh SecureString is returned,
            // still writable.
            CharArrayToSecureString(ref acContainer, ref secRet);

            // zero and destroy the temp char array
            CHPQEncrypt.SafeZeroMemory(ref acContainer);

            return secRet;
        }

        /// <summary>
        /// Converts a character array into an array of bytes.
        /// </summary>
        /// <param name="achSource">Character array that will be converted to a byte array, byte representation is UNICODE.</param>
        /// <returns>A byte array whose elements correspond to the elements of the character array provided.</returns>
        public static byte[] CharArrayToByteArray(ref char[] achSource)
        {
            // allocate space for the byte data
            byte[] abRet = null;
            // A null source returns null, unlike the SecureString converters which return an empty
            // array.
            if (achSource != null)
            {
                abRet = new byte[achSource.Length * 2];

                // get the char array into a SecureString
                SecureString sec = new SecureString();
                for (int i = 0; i < achSource.Length; i++)
                {
                    sec.AppendChar(achSource[i]);
                }

                // get the SecureString to unmanaged memory
                IntPtr nptr = Marshal.SecureStringToGlobalAllocUnicode(sec);

                // write the bytes array with the data in the unmanaged memory
                for (int i = 0; i < abRet.Length; i++)
                {
                    abRet[i] = Marshal.ReadByte(nptr, i);
                }

                // cleanup the memory used to create this array
                CHPQEncrypt.SafeZeroMemory(nptr, abRet.Length);
                Marshal.FreeHGlobal(nptr);
            }

            return abRet;
        }

        /// <summary>
        /// Converts an array of bytes into a SecureString containing a Base64 representation of the original data.
        /// </summary>
        /// <param name="bData">Byte array that will be converted into a Base64 string, and then into a SecureString.</param>
        /// <returns>A SecureString that contains the Base64 representation of the data provided.</returns>
        public static SecureString ByteArrayToSecureStringBase64(ref byte[] bData)
        {
            char[] achData = null;

            // if null byte array was passed in we return a zero length SecureString
            SecureString secData = new SecureString();

            if (bData != null)
            {
                // convert the data into a base 64 char array
                // pad the bytes at a rate of 4:3 and no more than 3 extra
                int nBase64Chars = (int)(1.3333333333333333 * bData.Length);
                while ((nBase64Chars % 4) != 0)
                {
                    ++nBase64Chars;
                }
                achData = new char[nBase64Chars];
                Convert.ToBase64CharArray(bData, 0, bData.Length, achData, 0);

                // cleanup the byte array
                CHPQEncrypt.SafeZeroMemory(ref bData);
                int nGeneration = GC.GetGeneration(bData);
                GC.ReRegisterForFinalize(bData);
                bData = null;
                GC.Collect(nGeneration);

                // copy the char array into a SecureString byte by byte
                for (int i = 0; i < achData.Length; i++)
                {
                    secData.AppendChar(achData[i]);
                }

                // make the SecureString as secure as possible
                secData.MakeReadOnly();

                // cleanup the char array holding the base64 representation
                CHPQEncrypt.SafeZeroMemory(ref achData);
                nGeneration = GC.GetGeneration(achData);
                GC.ReRegisterForFinalize(achData);
                achData = null;
                GC.Collect(nGeneration);
            }

            return secData;
        }

        /// <summary>
        /// Converts an array of characters into a SecureString containing a Base64 representation of the original data. Treats the array as UNICODE and calls CharArrayToByteArray(achData) first
        /// </summary>
        /// <param name="achData">Character array that will be converted into a Base64 string, and then into a SecureString.</param>
        /// <returns>A SecureString that contains the Base64 representation of the data provided.</returns>
        public static SecureString CharArrayToSecureStringBase64(ref char[] achData)
        {
            // convert the char array into a byte array
            byte[] bData = CharArrayToByteArray(ref achData);

            // convert the byte array into a SecureString using Base64 representation
            SecureString secData = ByteArrayToSecureStringBase64(ref bData);

            // cleanup the storage we no longer need
            CHPQEncrypt.SafeZeroMemory(ref bData);
            // The caller's character array is zeroed and its variable set to null.
            CHPQEncrypt.SafeZeroMemory(ref achData);

            int nGeneration = GC.GetGeneration(achData);
            GC.ReRegisterForFinalize(achData);
            achData = null;
            GC.Collect(nGeneration);
            
            return secData;
        }

        /// <summary>
        /// Encodes the UTF-16 little-endian bytes of secSource as Base64, so the result is four
        /// Base64 chars per three bytes of UTF-16.
        /// </summary>
        public static void EncodeBase64AndStoreSecureString(ref SecureString secDest, SecureString secSource)
        {
            // copy the pw into an encoded byte array
            byte[] abContainer = SecureStringToUnicodeByteArray(secSource);

            // cleanup the exising SecureString, if it exists
            if (secDest != null)
            {
                // The old destination is disposed here, so callers must not keep using the object
                // they passed in.
                secDest.Dispose();
                secDest = null;
            }

            // allocate a new SecureString and initialize it to a known value
            secDest = ByteArrayToSecureStringBase64(ref abContainer);

            // cleanup the container so the unsecure array does not hang around
            CHPQEncrypt.SafeZeroMemory(ref abContainer);

            // make this string as secure as we can
            secDest.MakeReadOnly();
        }

        /// <summary>
        /// A null array yields an empty read-only SecureString; achSource itself is left unchanged
        /// for the caller to clear.
        /// </summary>
        public static void EncodeBase64AndStoreSecureString(ref SecureString secDest, ref char[] achSource)
        {
            if (achSource == null)
            {
                secDest = new SecureString();
                secDest.MakeReadOnly();
                return;
            }

            SecureString secSource = new SecureString();
            for (int nIndex = 0; nIndex < achSource.Length; nIndex++)
            {
                secSource.AppendChar(achSource[nIndex]);
            }
            secSource.MakeReadOnly();

            EncodeBase64AndStoreSecureString(ref secDest, secSource);
            secSource.Dispose();
        }

        /// <summary>
        /// Reverses EncodeBase64AndStoreSecureString: the Base64 text must decode to UTF-16
        /// little-endian bytes.
        /// </summary>
        public static void DecodeBase64AndStoreSecureString(ref SecureString secDest, SecureString secSrc)
        {
            byte[] abContainer = null;
            
            char[] acContainer = SecureStringToUnicodeCharArray(secSrc);
            if (acContainer != null)
            {
                // Throws FormatException if the text is not valid Base64, before secDest is
                // touched.
                abContainer = Convert.FromBase64CharArray(acContainer, 0, acContainer.Length);

                // cleanup the charray now that we have the byte array
                CHPQEncrypt.SafeZeroMemory(ref acContainer);
                acContainer = null;

                if (abContainer != null)
                {
                    // An odd byte count would make the pair loop read past the end; the input is
                    // expected to hold whole UTF-16 pairs.
                    acContainer = new char[abContainer.Length / 2];

                    char cUChar = '\uFFFF';
                    int nCWIndex = 0;
                    for (int nByteIndex = 0; nByteIndex < abContainer.Length; nByteIndex++)
                    {
                        // The loop steps two bytes per pass: byte index i+1 is the high byte, i
                        // the low, so 0x41, 0x00 gives 'A'.
                        ++nByteIndex;
                        cUChar = (char)abContainer[nByteIndex];
                        cUChar <<= 8;
                        cUChar = (char)(cUChar | abContainer[nByteIndex - 1]);
                        acContainer[nCWIndex] = cUChar;
                        ++nCWIndex;
                    }

                    // cleanup the original clear text pw
                    CHPQEncrypt.SafeZeroMemory(ref abContainer);

                    // The old destination is disposed only once decoding has succeeded; on failure
                    // secDest is left as it was.
                    if (secDest != null)
                    {
                        secDest.Dispose();
                    }
                    secDest = new SecureString();
                    for (int i = 0; i < acContainer.Length; i++)
                    {
                        secDest.AppendChar(acContainer[i]);
                    }

                    // cleanup the char array container
                    CHPQEncrypt.SafeZeroMemory(ref acContainer);
                    secDest.MakeReadOnly();
                }
            }
        }

        /// <summary>
        /// Protects the source with DPAPI using the local-machine flag, so any account on this
        /// machine can decrypt it but another machine cannot, then Base64-encodes the ciphertext.
        /// </summary>
        public static bool EncryptAndEncodeBase64SecureString(ref SecureString secDest, SecureString secSrc)
        {
            // begin with a dirty flag
            bool bSuccess = false;

            // initialize the destination string just in case we fail
            if (secDest != null)
            {
                // An existing destination is replaced up front so a failure leaves it empty rather
                // than holding the old value; a null destination stays null on failure.
                secDest.Dispose();
                secDest = new SecureString();
            }

            // encrypt the advpw
            byte[] abContainer = SecureStringToUnicodeByteArray(secSrc);
            byte[] bEncryptedContainer = null;
            DATA_BLOB blobSource = new DATA_BLOB();
            DATA_BLOB blobProperties = new DATA_BLOB();
            DATA_BLOB blobEncrypted = new DATA_BLOB();
            CHPQEncrypt enc = null;
            if (abContainer != null)
            {
                int nBytes = abContainer.Length;

                // initialize the blob that contains the optional properties string
                blobProperties.cbData = 0;
                blobProperties.pbData = IntPtr.Zero;

                // allocate the blob that will contain the clear text
                blobSource.cbData = nBytes;
                // LocalAlloc is used for the input blob; false below tells CHPQEncrypt not to
                // clean it up, so this method zeroes and frees it.
                blobSource.pbData = ChpqPlatformSDKFun.LocalAlloc(0, (IntPtr)blobSource.cbData);
                if (blobSource.pbData != IntPtr.Zero)
                {
                    // copy the clear text into the blob
                    for (int nByteIndex = 0; nByteIndex < nBytes; nByteIndex++)
                    {
                        Marshal.WriteByte(blobSource.pbData, nByteIndex, abContainer[nByteIndex]);
                    }

                    // get the CHPQEncrypt object
                    enc = new CHPQEncrypt(blobSource, false /*dont cleanup the clear text adapter*/, blobProperties, "", /*CRYPTPROTECT_LOCAL_MACHINE*/ 0x00000004);
                    if (enc != null)
                    {
                        bSuccess = enc.Encrypt();
                        if (bSuccess)
                        {
                            blobEncrypted = enc.GetEncryptedData();
                            bEncryptedContainer = new byte[blobEncrypted.cbData];
                            if (bEncryptedContainer != null)
                            {
                                if (blobEncrypted.pbData != IntPtr.Zero)
                                {
                                    // copy the encrypted data into a byte array
                                    for (int nByteIndex = 0; nByteIndex < blobEncrypted.cbData; nByteIndex++)
                                    {
                                        bEncryptedContainer[nByteIndex] = Marshal.ReadByte(blobEncrypted.pbData, nByteIndex);
                                    }

                                    // convert the byte array into a Base64 SecureString
                                    secDest = ByteArrayToSecureStringBase64(ref bEncryptedContainer);
                                    if (secDest != null)
                                    {
                                        secDest.MakeReadOnly();
                                        bSuccess = true;
                                    }
                                    else
                                    {
                                        bSuccess = false;
                                    }
                                }
                                else
                                {
                                    bSuccess = false;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                            }
                        }
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    bSuccess = false;
                }
            }
            else
            {
                bSuccess = false;
            }

            // cleanup our encrypted data buffer
            CHPQEncrypt.SafeZeroMemory(ref bEncryptedContainer);

            // cleanup our clear text buffer
            CHPQEncrypt.SafeZeroMemory(ref abContainer);
            abContainer = null;

            // cleanup outstanding memory
            if (blobSource.pbData != IntPtr.Zero)
            {
                CHPQEncrypt.SafeZeroMemory(blobSource.pbData, (int)blobSource.cbData);
                Marshal.FreeHGlobal(blobSource.pbData);
            }
            blobSource.pbData = IntPtr.Zero;
            blobEncrypted.pbData = IntPtr.Zero;
            blobProperties.pbData = IntPtr.Zero;

            if (enc != null)
            {
                enc.Dispose();
            }

            return bSuccess;
        }

        /// <summary>
        /// Inverse of EncryptAndEncodeBase64SecureString: Base64-decodes, then DPAPI-decrypts under
        /// the local-machine flag.
        /// </summary>
        public static bool DecodeBase64AndDecryptSecureString(ref SecureString secDest, SecureString secSrc)
        {
            // begin with a dirty flag
            bool bSuccess = false;
            
            // make sure that the blob that will ultimately contain the clear text pw
            // is not allocated, if so we dispose of its content and allocate a new SecureString
            if (secDest != null)
            {
                secDest.Dispose();
                secDest = new SecureString();
            }

            // create a placeholder for the pw
            SecureString secSource = new SecureString();

            // decode the base64 encrypted data
            DecodeBase64AndStoreSecureString(ref secSource, secSrc);

            char[] acContainer = null;
            byte bLowOrderByte = 0xFF;
            byte bHighOrderByte = 0xFF;
            // The decoded ciphertext bytes sit one per char in secSource, so this reads them back
            // two bytes per char to rebuild the blob.
            byte[] abContainer = SecureStringToUnicodeByteArray(secSource);
            DATA_BLOB blobSource = new DATA_BLOB();
            DATA_BLOB blobProperties = new DATA_BLOB();
            DATA_BLOB blobClear = new DATA_BLOB();
            CHPQEncrypt enc = null;
            int nCWIndex = 0;
            if (abContainer != null)
            {
                int nBytes = abContainer.Length;

                // initialize the blob that contains the optional properties string
                blobProperties.cbData = 0;
                blobProperties.pbData = IntPtr.Zero;

                // allocate the blob that will contain the encrypted data
                blobSource.cbData = nBytes;
                blobSource.pbData = ChpqPlatformSDKFun.LocalAlloc(0, (IntPtr)blobSource.cbData);
                if (blobSource.pbData != IntPtr.Zero)
                {
                    // copy the encrypted data into the blob
                    for (int nByteIndex = 0; nByteIndex < nBytes; nByteIndex++)
                    {
                        Marshal.WriteByte(blobSource.pbData, nByteIndex, abContainer[nByteIndex]);
                    }

                    // get the CHPQEncrypt object
                    enc = new CHPQEncrypt(blobSource, true /*cleanup the clear text adapter*/, blobProperties, "", /*CRYPTPROTECT_LOCAL_MACHINE*/ 0x00000004);
                    if (enc != null)
                    {
                        bSuccess = enc.Decrypt();
                        if (bSuccess)
                        {
                            blobClear = enc.GetClearData();
                            // The clear data is UTF-16 little-endian, two bytes per char, so an
                            // odd count would overrun the pair loop.
                            acContainer = new char[blobClear.cbData / 2];
                            if (acContainer != null)
                            {
                                if (blobClear.pbData != IntPtr.Zero)
                                {
                                    // get the byte[] into a char array
                                    for (int nCHIndex = 0; nCHIndex < blobClear.cbData; nCHIndex++)
                                    {
                                        bLowOrderByte = Marshal.ReadByte(blobClear.pbData, nCHIndex);
                                        ++nCHIndex;
                                        bHighOrderByte = Marshal.ReadByte(blobClear.pbData, nCHIndex);

                                        acContainer[nCWIndex] = (char)bHighOrderByte;
                                        acContainer[nCWIndex] = (char)(acContainer[nCWIndex] << 8);
                                        acContainer[nCWIndex] = (char)((acContainer[nCWIndex]) | bLowOrderByte);
                                        ++nCWIndex;
                                    }

                                    // convert the char array into a SecureString
                                    CharArrayToSecureString(ref acContainer, ref secDest);
                                    if (secDest != null)
                                    {
                                        secDest.MakeReadOnly();
                                        bSuccess = true;
                                    }
                                    else
                                    {
                                        bSuccess = false;
                                    }
                                }
                                else
                                {
                                    bSuccess = false;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                            }
                        }
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    bSuccess = false;
                }
            }
            else
            {
                bSuccess = false;
            }
            
            // cleanup our clear text buffer
            CHPQEncrypt.SafeZeroMemory(ref abContainer);
            CHPQEncrypt.SafeZeroMemory(ref acContainer);
            acContainer = null;
            abContainer = null;

            // cleanup outstanding memory
            blobClear.pbData = IntPtr.Zero;
            blobSource.pbData = IntPtr.Zero;
            blobProperties.pbData = IntPtr.Zero;

            if (enc != null)
            {
                enc.Dispose();
            }

            return bSuccess;
        }
    }
}
