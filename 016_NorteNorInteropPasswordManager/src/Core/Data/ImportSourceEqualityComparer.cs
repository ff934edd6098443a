/*
 * Compares ImportSourceJson objects by Id alone, through one shared instance built in the static
 * constructor. Two sources with the same Id but different names or paths therefore count as equal
 * in sets, dictionaries and Distinct.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    using System;
    using System.Collections.Generic;

    internal class ImportSourceEqualityComparer : IEqualityComparer<ImportSourceJson>
    {
        public static ImportSourceEqualityComparer Instance { get; private set; }

        static ImportSourceEqualityComparer()
        {
            ImportSourceEqualityComparer.Instance = new ImportSourceEqualityComparer();
        }

        private ImportSourceEqualityComparer()
        {
        }

        #region IEqualityComparer<ImportSource> Members

        /// <summary>
        /// Null arguments throw here instead of being compared, in both Equals and GetHashCode.
        /// </summary>
        public bool Equals(ImportSourceJson x, ImportSourceJson y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            if (y == null)
            {
                throw new ArgumentNullException("y");
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(ImportSourceJson obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return obj.Id.GetHashCode();
        }

        #endregion
    }
}
