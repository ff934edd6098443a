/*
 * An application exception type with helpers that turn an exception into text for logs or callers.
 * ProcessException renders this exception or a given one as an XML string holding the message and
 * the stack trace split into lines. GetMessages flattens an exception and its chain of inner
 * exceptions into numbered lines.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace AlleLio.GalraRo
{
    [Serializable()]
    [ComVisibleAttribute(false)]
    public class ChpqException : ApplicationException
    {
        public ChpqException() : base()
        {
        }

        public ChpqException(String sMessage, Exception inner)
            : base(sMessage, inner)
        {

        }

        public ChpqException(Exception inner)
            : base("", inner)
        {

        }

        public ChpqException(String sMessage) : base(sMessage)
        {

        }

        /// <summary>
        /// Produces an Error root holding an Exception element with the message and a StackTrace
        /// element with one Trace child per line; InnerText escapes any markup in the text.
        /// </summary>
        public String ProcessException()
        {
            // Create the XML document containing the exception.
            XmlDocument xmlDoc = new XmlDocument();

            // Create the root exception node
            xmlDoc.LoadXml("<Error></Error>");

            // Process Each of the exceptions that were returned.
            XmlNode xmlTemp;

            // Store the exception message.
            xmlTemp = xmlDoc.CreateNode(XmlNodeType.Element, "Exception", "");
            xmlTemp.InnerText = this.Message;
            XmlElement elemRoot = xmlDoc.DocumentElement;

            elemRoot.AppendChild(xmlTemp);

            // Store the stack trace
            xmlTemp = xmlDoc.CreateNode(XmlNodeType.Element, "StackTrace", "");
            elemRoot.AppendChild(xmlTemp);

            // Parse the StackTrace by '\n'
            int i;
            String sTemp = "";
            // LastChild is the StackTrace element appended just above, so every Trace node goes
            // under it.
            XmlNode xmlNext = elemRoot.LastChild;
            if (this.StackTrace != null)
            {
                for (i = 0; i < this.StackTrace.Length; i++)
                {
                    // Only text followed by '\n' becomes a Trace node, so "a\nb" yields one Trace
                    // holding "a". An exception that was never thrown has a null StackTrace and
                    // leaves the element empty.
                    if (this.StackTrace[i] == '\n')
                    {
                        xmlTemp = xmlDoc.CreateNode(XmlNodeType.Element, "Trace", "");
                        xmlTemp.InnerText = sTemp;
                        sTemp = "";
                        xmlNext.AppendChild(xmlTemp);
                    }
                    else
                    {
                        sTemp += this.StackTrace[i];
                    }
                }
            }

            // Return the new XML document to sender.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Same layout as the instance method, for any exception; a null E throws at E.Message.
        /// </summary>
        static public String ProcessException(Exception E)
        {
            // Create the XML document containing the exception.
            XmlDocument xmlDoc = new XmlDocument();

            // Create the root exception node
            xmlDoc.LoadXml("<Error></Error>");

            // Process Each of the exceptions that were returned.
            XmlNode xmlTemp;

            // Store the exception message.
            xmlTemp = xmlDoc.CreateNode(XmlNodeType.Element, "Exception", "");
            xmlTemp.InnerText = E.Message;
            XmlElement elemRoot = xmlDoc.DocumentElement;

            elemRoot.AppendChild(xmlTemp);

            // Store the stack trace
            xmlTemp = xmlDoc.CreateNode(XmlNodeType.Element, "StackTrace", "");
            elemRoot.AppendChild(xmlTemp);

            // Parse the StackTrace by '\n'
            int i;
            String sTemp = "";
            XmlNode xmlNext = elemRoot.LastChild;
            if (E.StackTrace != null)
            {
                for (i = 0; i < E.StackTrace.Length; i++)
                {
                    if (E.StackTrace[i] == '\n')
                    {
                        xmlTemp = xmlDoc.CreateNode(XmlNodeType.Element, "Trace", "");
                        xmlTemp.InnerText = sTemp;
                        sTemp = "";
                        xmlNext.AppendChild(xmlTemp);
                    }
                    else
                    {
                        sTemp += E.StackTrace[i];
                    }
                }
            }

            // Return the new XML document to sender.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Replaces the caller's reference with a new document parsed from this instance's XML
        /// string.
        /// </summary>
        public void ProcessException(ref XmlDocument xDoc)
        {
            xDoc = null;
            xDoc = new XmlDocument();
            xDoc.LoadXml(this.ProcessException());
        }

        /// <summary>
        /// Numbers each message in hexadecimal from 0, starting with the outer exception: an
        /// exception "x" with an inner "y" gives "0 ) x\n1 ) y\n", and an eleventh message is
        /// numbered "A". A null exception gives "0 ) No messages. Null exception."
        /// </summary>
        static public String GetMessages(Exception E)
        {            
            // Enumerate all inner exceptions
            int i = 0;
            String sMessage = i.ToString("X") + " ) ";
            Exception exTemp = null;
            if (E != null)
            {

                sMessage += E.Message + "\n";
                exTemp = E.InnerException;
                while (exTemp != null)
                {
                    i++;
                    sMessage += i.ToString("X") + " ) " + exTemp.Message + "\n";
                    exTemp = exTemp.InnerException;
                }
            }
            else
            {
                sMessage += "No messages. Null exception.";
            }
            return sMessage;
        }
    }
}
