/*
 * Stores a domain name together with a matching enumerated kind, and keeps the two in step whether
 * the name or the kind is set. Setting the name maps BIOS, FVE and OS, in any case, to their kind.
 * Every other name maps to Unknown while its text is kept as given. Equality and hashing ignore
 * case in names, so lists of these values can be searched with Contains.
 */
using System;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CDomainValue
    {
        /// <summary>
        /// Holds the raw name as last set. ToString returns it unchanged, so XML written from it
        /// keeps the caller's casing.
        /// </summary>
        private string sDomain = "";

        [ComVisible(false)]
        public enum enKnown
        {
            BIOS, 
            FVE,
            OS,
            Unknown
        };
        
        private enKnown domain = enKnown.Unknown;

        /// <summary>
        /// Null and empty names both hash to 0. Hashing ignores case, as Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            int iHashCode = Int32.MaxValue;

            if (sDomain == null)
            {
                iHashCode = 0;
            }
            else if (sDomain == string.Empty)
            {
                iHashCode = 0;
            }
            else
            {
                iHashCode = sDomain.ToLowerInvariant().GetHashCode();
            }
            return iHashCode;
        }

        public override bool Equals(object obj)
        {
            bool bRet = false;
            CDomainValue aValue = null;

            try
            {
                // The cast throws for an object of another type, and the catch turns that into a
                // false result. A null obj casts to null and is also false.
                aValue = (CDomainValue)obj;
            }
            catch
            {
                aValue = null;
            }

            if (aValue != null)
            {
                // Two known kinds match regardless of spelling: "bios" and "BIOS" both map to
                // BIOS. Two Unknown kinds never match here and fall through to the name
                // comparison.
                if (aValue.domain == domain && domain != enKnown.Unknown)
                {
                    bRet = true;
                }
                else
                {
                    try
                    {
                        // Otherwise, the names are compared ignoring case.
                        if (aValue.Unknown.ToLowerInvariant() == Unknown.ToLowerInvariant())
                        {
                            bRet = true;
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                    catch
                    {
                        bRet = true;
                    }
                }
            }
            else
            {
                bRet = false;
            }

            return bRet;
        }

        public CDomainValue()
        {
        }

        public CDomainValue(string sInput)
        {
            Unknown = sInput;
        }
        
        public CDomainValue(enKnown domainInput)
        {
            domain = domainInput;
            sDomain = domain.ToString();
        }

        public string Unknown
        {
            get { return sDomain; }
            set 
            {
                // Length is checked before any field changes, so a rejected name leaves the old
                // name and kind in place. A null value throws from Length.
                if (value.Length <= 256)
                {
                    sDomain = value;
                    if (value.ToUpperInvariant() == "BIOS")
                    {
                        domain = enKnown.BIOS;
                    }
                    else if (value.ToUpperInvariant() == "FVE")
                    {
                        domain = enKnown.FVE;
                    }
                    else if (value.ToUpperInvariant() == "OS")
                    {
                        domain = enKnown.OS;
                    }
                    else 
                    {
                        domain = enKnown.Unknown;
                    }
                }
                else
                {
                    throw (new ChpqXmlException("Domain value is longer than the 256 characters allowed"));
                }
            }
        }

        public enKnown Domain
        {
            get { return domain; }
            // The name is overwritten with the enum's own name, so assigning OS gives "OS" and
            // assigning Unknown gives "Unknown".
            set 
            {
                domain = value;
                sDomain = value.ToString();
            }
        }

        public override string ToString()
        {
            return sDomain;
        }
    }
}
