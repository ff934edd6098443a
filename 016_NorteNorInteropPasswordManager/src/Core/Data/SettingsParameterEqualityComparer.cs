/*
 * Compares settings parameters by Name alone, so collections built with this comparer treat two
 * entries for the same setting as duplicates whatever their values. Null arguments throw
 * ArgumentNullException, and the static constructor creates the shared Instance once.
 */
using System.Collections.Generic;
using System;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class SettingsParameterEqualityComparer : IEqualityComparer<SettingsParameterJson>
    {
        public static SettingsParameterEqualityComparer Instance { get; private set; }

        static SettingsParameterEqualityComparer()
        {
            Instance = new SettingsParameterEqualityComparer();
        }

        public bool Equals(SettingsParameterJson x, SettingsParameterJson y)
        {
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");
            return x.Name == y.Name;
        }

        public int GetHashCode(SettingsParameterJson obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return obj.Name.GetHashCode();
        }
    }
}
