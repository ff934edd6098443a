/*
 * Treats two browser integration descriptors as equal when their Browser values match, so a set or
 * dictionary using this comparer keeps one entry per browser and ignores every other property. The
 * constructor is private, so outside code uses the shared Instance.
 */
using System.Collections.Generic;
using System;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class BrowserIntegrationEqualityComparer : IEqualityComparer<BrowserIntegrationJson>
    {
        public static BrowserIntegrationEqualityComparer Instance { get; private set; }

        static BrowserIntegrationEqualityComparer()
        {
            Instance = new BrowserIntegrationEqualityComparer();
        }

        private BrowserIntegrationEqualityComparer()
        {
        }

        public bool Equals(BrowserIntegrationJson x, BrowserIntegrationJson y)
        {
            // A null on either side throws instead of being compared.
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");
            return x.Browser == y.Browser;
        }

        public int GetHashCode(BrowserIntegrationJson obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return obj.Browser.GetHashCode();
        }
    }
}
