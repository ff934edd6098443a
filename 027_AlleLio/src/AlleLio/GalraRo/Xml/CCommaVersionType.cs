/*
 * Holds a version string checked against a fixed pattern of four comma-separated numbers, at most
 * 1024 characters long. The base class runs both checks whenever a value is set.
 */
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CCommaVersionType: CRegExValidatedType
    {
        public const uint uMaxLenAllowed = 1024;
        
        /// <summary>
        /// Four comma-separated numbers, each without a leading zero, such as "1,20,0,4".
        /// </summary>
        public const string sCommaVersionPattern = "(0|[1-9][0-9]*),(0|[1-9][0-9]*),(0|[1-9][0-9]*),(0|[1-9][0-9]*)";

        public CCommaVersionType()
        {
        }

        public CCommaVersionType(string sInputCommaVersion) 
            : base(sInputCommaVersion, sCommaVersionPattern, uMaxLenAllowed)
        { }

        public override string Pattern
        {
            get { return base.Pattern; }
            // Any assignment throws, so the pattern chosen in the constructor stays fixed for the
            // instance.
            set 
            {
                throw (new ChpqXmlException("Cannot reset the pattern for a specific type derived from CRegExValidatedType."));
            }
        }
    }
}
