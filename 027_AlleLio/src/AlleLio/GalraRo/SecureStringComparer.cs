/*
 * Compares SecureString values by their text, so they can serve as keys in dictionaries or sets.
 * Equals and GetHashCode each copy the text out through CPTConvert.SecureStringToUnicodeCharArray,
 * work on the plain char array, and then zero it with CHPQEncrypt.SafeZeroMemory. A null
 * SecureString becomes an empty array, so null and an empty SecureString compare equal and both
 * hash to 0.
 */
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    [ComVisible(false)]
    public class SecureStringComparer : IEqualityComparer<SecureString>
    {
        #region IEqualityComparer<SecureString> Members

        public bool Equals(SecureString x, SecureString y)
        {
            bool bEquals = false;

            char[] achX = CPTConvert.SecureStringToUnicodeCharArray(x);
            char[] achY = CPTConvert.SecureStringToUnicodeCharArray(y);

            // Different lengths settle the result at once, but both arrays are still zeroed below.
            if (achX.Length == achY.Length)
            {
                bEquals = true;

                for (int i = 0; i < achX.Length; i++)
                {
                    if (achX[i] != achY[i])
                    {
                        bEquals = false;
                        break;
                    }
                }
            }
            else
            {
                bEquals = false;
            }

            // cleanup the intermediates
            CHPQEncrypt.SafeZeroMemory(ref achX);
            CHPQEncrypt.SafeZeroMemory(ref achY);

            return bEquals;
        }

        public int GetHashCode(SecureString obj)
        {
            // return a really simple hash code that just xor's chars together
            uint result = uint.MaxValue;
            uint temp = uint.MaxValue;
     
            char[] achPasswordChars = CPTConvert.SecureStringToUnicodeCharArray(obj);
            int nShiftBy = int.MaxValue;
            result = 0;

            // shift each char by its position modulo 16 so the order of the chars affects the result
            for (int i = 0; i < achPasswordChars.Length; i++)
            {
                nShiftBy = i % 16;
                // Example for "ab": 'a' (0x61) shifts by 0 and 'b' (0x62) shifts by 1 to give
                // 0xC4, so the result is 0x61 ^ 0xC4 = 0xA5. Chars 16 positions apart reuse the
                // same shift.
                temp = ((uint)achPasswordChars[i]) << nShiftBy;
                result = result ^ temp;
            }

            // cleanup and exit
            CHPQEncrypt.SafeZeroMemory(ref achPasswordChars);

            return (int)result;
        }

        #endregion        
    }
}
