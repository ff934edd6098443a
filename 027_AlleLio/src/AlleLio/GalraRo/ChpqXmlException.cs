using System;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Raised by the XML message classes.
    /// </summary>
    [Serializable()]
    [ComVisibleAttribute(false)]
    public class ChpqXmlException : ChpqException
    {
        public ChpqXmlException(String sMessage) : base(sMessage)
        {
        }

        public ChpqXmlException(Exception inner) : base(inner)
        {
        }

        public ChpqXmlException(String sMessage, Exception inner) : base(sMessage, inner)
        {
        }
    }
}
