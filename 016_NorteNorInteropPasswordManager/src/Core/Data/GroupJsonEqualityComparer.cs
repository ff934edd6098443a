/*
 * Treats two groups as the same when their OriginalName matches, so a renamed group still equals
 * its loaded form. Null arguments throw.
 */
using System;
using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class GroupJsonEqualityComparer : IEqualityComparer<GroupJson>
    {
        public bool Equals(GroupJson x, GroupJson y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("y");
            }
            return x.OriginalName == y.OriginalName;
        }

        public int GetHashCode(GroupJson obj)
        {
            // OriginalName must be non-null here.
            return obj.OriginalName.GetHashCode();
        }
    }
}
