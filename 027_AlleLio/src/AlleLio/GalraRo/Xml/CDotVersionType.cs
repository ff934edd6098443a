using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CDotVersionType : CRegExValidatedType
    {
        public const uint uMaxLenAllowed = 1024;
        
        /// <summary>
        /// Anchored at both ends, because Regex.IsMatch is not. Every part can be empty, so this
        /// pattern also matches an empty string.
        /// </summary>
        public const string sDotVersionPattern = "^[0-9]*(\\.[0-9]*)*$";

        public CDotVersionType()
        {
        }

        public CDotVersionType(string sInputDotVersion)
            : base(sInputDotVersion, sDotVersionPattern, uMaxLenAllowed) { }

        public override string Pattern
        {
            get { return base.Pattern; }
            set
            {
                // The pattern is fixed for this type.
                throw (new ChpqXmlException("Cannot reset the pattern for a specific type derived from CRegExValidatedType."));
            }
        }
    }
}
