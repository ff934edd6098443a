/*
 * Holds string constants for XML: a namespace URI and prefix, version and encoding values, and
 * path-style pieces such as slashes, square brackets and an attribute equality opener.
 */
using System.Runtime.InteropServices;

namespace CalviRio
{
    [ComVisible(false)]
    public static class CXmlConstants
    {
        // XML constants

        public const string sNameSpaceUri = "schemas-hp-com.ProtectTools.PluginTemplate";
        public const string sXmlns = "xmlns";
        public const string sDefaultNamespacePrefix = "pt";
        public const string sVersion = "1.0";
        public const string sForwardSlash = @"/";
        public const string sDoubleForwardSlash = @"//";
        public const string sLeftSquareBracket = "[";
        public const string sRightSquareBracket = "]";
        /// <summary>
        /// Joins an equals sign to an opening double quote, so appending a value and a closing
        /// quote gives name="value".
        /// </summary>
        public const string sEqual = @"=" + "\"";
        public const string sNotApplicable = "NA";
        public const string sDefaultEncoding = "utf-8";
    }
}
