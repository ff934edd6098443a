/*
 * Reads and writes the client settings document as XML with one shared XmlSerializer. FromXml
 * always yields a document, falling back to FromScratch, while ToXml logs any failure, a null
 * document included, and returns null.
 */
using Brivovik.Common;
using NorteNor.Management.Policies.Schemas.v2;
using System;
using System.IO;
using System.Text;
using com.hp.siam;
using System.Xml.Serialization;

namespace Brivovik.WMI.Provider.Policies.WgClient
{
    static class Serialize
    {
        /// <summary>
        /// Name used for the stored settings; nothing in this class reads it.
        /// </summary>
        public static string PolicyFileName = "DP_WgClient_Data";

        static XmlSerializer _serializer = new XmlSerializer(typeof(WgClient_Data));
        /// <summary>
        /// The new document has Version "1" and null Items; the Policies and Domains groups appear
        /// only once the Groups getter is read.
        /// </summary>
        public static WgClient_Data FromScratch()
        {
            return new WgClient_Data();
        }

        /// <summary>
        /// Never returns null: blank input or a null result fall back to a new default document
        /// with Version "1"; a parse failure is logged and rethrown.
        /// </summary>
        public static WgClient_Data FromXml(string xml)
        {
            using (var log = Logger.Instance.scope(typeof(Policies.WgClient.Serialize)))
            {
                WgClient_Data data = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(xml))
                        return FromScratch();

                    StringReader reader = new StringReader(xml);
                    data = (WgClient_Data)_serializer.Deserialize(reader);
                }
                catch (NullReferenceException)
                {
                    // A null reference while reading is logged as no data, and execution falls
                    // through to a new document.
                    log.info("No data to load");
                }
                catch (Exception ex)
                {
                    // Malformed XML is logged and rethrown, so the caller can tell a parse
                    // failure from an empty store.
                    log.error(ex.Message);
                    throw;
                }

                if (data == null)
                    data = FromScratch();

                return data;
            }
        }

        public static string ToXml(this WgClient_Data policies)
        {
            using (var log = Logger.Instance.scope(typeof(Policies.WgClient.Serialize)))
            {
                try
                {
                    if (policies == null)
                        throw new ArgumentException("policies");

                    StringBuilder sb = new StringBuilder();
                    StringWriter writer = new StringWriter(sb);
                    // Only public members are written, so Items goes out as it stands; read Groups
                    // first if the Policies and Domains groups must be present.
                    _serializer.Serialize(writer, policies);
                    return sb.ToString();
                }
                catch (NullReferenceException)
                {
                    log.info("No data to save");
                }
                catch (Exception ex)
                {
                    log.error(ex.Message);
                }
                return null;
            }
        }

    }
}
