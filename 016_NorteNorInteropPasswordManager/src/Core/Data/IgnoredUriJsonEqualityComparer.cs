/*
 * Compares ignored URLs by OriginalUri, the value read from JSON, so an entry whose Uri was edited
 * still equals its loaded form. Null arguments throw.
 */
using System;
using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class IgnoredUriJsonEqualityComparer : IEqualityComparer<IgnoredUriJson>
    {
        #region IEqualityComparer<T>

        public bool Equals(IgnoredUriJson x, IgnoredUriJson y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("y");
            }
            return x.OriginalUri == y.OriginalUri;
        }

        public int GetHashCode(IgnoredUriJson obj)
        {
            // OriginalUri must be non-null for hashing.
            return obj.OriginalUri.GetHashCode();
        }
        #endregion
    }
}
