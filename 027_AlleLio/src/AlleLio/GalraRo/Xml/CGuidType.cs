/*
 * Holds a GUID string written inside braces as five hyphen-separated hex groups of 8, 4, 4, 4 and
 * 12 digits. The base class validates it.
 */
using System;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CGuidType: CRegExValidatedType
    {
        /// <summary>
        /// UInt32.MaxValue exceeds any string length, so the base length check never rejects a
        /// value.
        /// </summary>
        public const uint uMaxLenAllowed = UInt32.MaxValue;

        public const string sGuidPattern = "{[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}}";

        public CGuidType()
        {
        }

        public CGuidType(string sInputGuid)
            : base(sInputGuid, sGuidPattern, uMaxLenAllowed) { }

        public override string Pattern
        {
            get { return base.Pattern; }
            set
            {
                throw (new ChpqXmlException("Cannot reset the pattern for a specific type derived from CRegExValidatedType."));
            }
        }
    }
}
