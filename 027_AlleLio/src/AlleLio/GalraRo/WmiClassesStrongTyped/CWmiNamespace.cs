/*
 * Holds a WMI namespace path limited to a small known set: root\\default, root\\cimv2, and __None,
 * which maps to the default. The static helpers build fresh instances through the private
 * constructor with verification suppressed. This is required because the setter's check,
 * IsKnownNamespace, itself reads those helpers, and going through the setter there would recurse
 * without end. The public string constructor and the setter reject any other value by throwing
 * ChpqException. All comparisons are exact, case-sensitive string matches.
 */
using System;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.WmiClassesStrongTyped
{
    [ComVisible(false)]
    public class CWmiNamespace
    {
        #region Member Vars
        private string sNamespace;
        #endregion

        #region Constructors/Destructors

        // construct by initializing the instance to the default namespace so it can be used
        public CWmiNamespace()
        {
            // Default returns a new instance on each read, so only its string is taken here, and
            // no check is needed.
            sNamespace = CWmiNamespace.Default.sNamespace;
        }

        public CWmiNamespace(CWmiNamespace copy)
        {
            // copy must not be null. The string reference is shared, which is harmless because
            // strings are immutable.
            sNamespace = copy.sNamespace;
        }

        public CWmiNamespace(string sValue)
        {
            // This goes through the setter, so an unknown path throws ChpqException. A null path
            // throws as soon as IsKnownNamespace calls Equals on it.
            Namespace = sValue;
        }

        private CWmiNamespace(string sValue, bool bSuppressVerification)
        {
            if (bSuppressVerification)
            {
                sNamespace = sValue;
            }
            else
            {
                Namespace = sValue;
            }
        }

        #endregion

        #region Methods
        public override string ToString()
        {
            return Namespace;
        }
        #endregion

        #region Properties

        public string Namespace
        {
            set
            {
                if (IsKnownNamespace(value))
                {
                    // assign the actual value
                    sNamespace = new string(value.ToCharArray());
                }
                else
                {
                    throw new ChpqException("Unknown WMI Namespace assigned to an instance of class CWmiNamespace");
                }
            }
            get
            {
                return sNamespace;
            }
        }

        public bool Equals(string sValue)
        {
            // The comparison is ordinal and case-sensitive, so "ROOT\\CIMV2" returns false for an
            // instance holding root\\cimv2.
            return Namespace.Equals(sValue);
        }

        public bool Equals(CWmiNamespace wmiNamespace)
        {
            return Namespace.Equals(wmiNamespace.Namespace);
        }

        /// <summary>
        /// Used only internally to the class to verify that if assigned a value, its a valid value
        /// </summary>
        private bool IsKnownNamespace(string sValue)
        {
            bool bKnownName = false;

            if (sValue.Equals(CWmiNamespace.Default.Namespace))
            {
                bKnownName = true;
            }
            else if (sValue.Equals(CWmiNamespace.CimV2.Namespace))
            {
                bKnownName = true;
            }
            else if (sValue.Equals(CWmiNamespace.__None.Namespace))
            {
                bKnownName = true;
            }
            else
            {
                bKnownName = false;
            }

            return bKnownName;
        }
        #endregion

        #region Class Helpers
        static public CWmiNamespace Default
        {
            get
            {
                return new CWmiNamespace("root\\default", true);
            }
        }
        static public CWmiNamespace CimV2
        {
            get
            {
                return new CWmiNamespace("root\\cimv2", true);
            }
        }
        static public CWmiNamespace __None
        {
            get
            {
                // __None has no path of its own and equals Default, so IsKnownNamespace's third
                // test never matches a value that the first test missed.
                return CWmiNamespace.Default;
            }
        }
        #endregion
    }
}
