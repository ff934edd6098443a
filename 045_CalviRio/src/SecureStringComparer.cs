/*
 * Compares and hashes SecureStrings by copying each one to a char array, working on those chars,
 * and then zeroing the arrays. A null SecureString converts to an empty array, so null and an
 * empty string are equal and both hash to 0. This keeps Equals and GetHashCode consistent for
 * dictionary use.
 */
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;

namespace CalviRio
{
    [ComVisible(false)]
    public class SecureStringComparer : IEqualityComparer<SecureString>
    {
        #region IEqualityComparer<SecureString> Members

        public bool Equals(SecureString x, SecureString y)
        {
            bool bRetVal = false;
            char[] achData = CPTConvert.SecureStringToUnicodeCharArray(x);
            char[] achData2 = CPTConvert.SecureStringToUnicodeCharArray(y);
            // Checking the lengths first keeps the loop's indexing within both arrays.
            if (achData.Length == achData2.Length)
            {
                bRetVal = true;
                for (int i = 0; i < achData.Length; i++)
                {
                    if (achData[i]!= achData2[i])
                    {
                        bRetVal = false;
                        break;
                    }
                }
            }
            else
            {
                bRetVal = false;
            }
            DRADEVIOEncrypt.SafeZeroMemory(ref achData);
            DRADEVIOEncrypt.SafeZeroMemory(ref achData2);

            return bRetVal;
        }

        public int GetHashCode(SecureString obj)
        {
            uint dwHashCode = uint.MaxValue;
            uint dwHashCode2 = uint.MaxValue;
            char[] achData = CPTConvert.SecureStringToUnicodeCharArray(obj);
            int iShift = int.MaxValue;
            dwHashCode = 0;

            for(int i = 0; i < achData.Length; i++)
            {
                // Each char is shifted left by its index mod 16, so position 16 reuses shift 0.
                // For example, "AB" gives 0x41 ^ (0x42 << 1) = 0x41 ^ 0x84 = 0xC5. With at most a
                // 15-bit shift, a 16-bit char stays within 31 bits.
                iShift = i % 16;
                dwHashCode2 = (uint)achData[i];
                dwHashCode2 <<= iShift;
                dwHashCode ^= dwHashCode2;
            }
            
            DRADEVIOEncrypt.SafeZeroMemory(ref achData);
            return (int)dwHashCode;
        }

        #endregion
    }
}
