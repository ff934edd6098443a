/*
 * Holds a security identifier string of at most 1024 characters. The base class validates it
 * against a letter followed by hyphen-separated digit groups, such as "S-1-5-21".
 */
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CSidType: CRegExValidatedType
    {
        public const uint uMaxLenAllowed = 1024;
       
        public const string sSidRegExPattern = "[a-zA-Z]{1}(-[0-9]*)*";

        public CSidType()
        {
        }

        public CSidType(string sInputSid)
            : base(sInputSid, sSidRegExPattern, uMaxLenAllowed) { }

        public override string Pattern
        {
            get { return base.Pattern; }
            // Throws, so the SID pattern cannot be replaced after construction.
            set
            {
                throw (new ChpqXmlException("Cannot reset the pattern for a specific type derived from CRegExValidatedType."));
            }
        }
    }
}
