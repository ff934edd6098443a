/*
 * Adds a reverse lookup to an enum-to-string dictionary, finding the enum key from its mapped
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class EnumMapCollection<TKey> : Dictionary<TKey, string>
    {
        /// <summary>
        /// Gets enum by string value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public TKey this[string value]
        {
            get
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (ContainsValue(value))
                {
                    // Linear scan with an exact, case-sensitive comparison; Single throws if two
                    // keys share the same string.
                    return this.Single(p => p.Value == value).Key;
                }
                throw new KeyNotFoundException("Key: " + value);
            }
        }
    }
}
