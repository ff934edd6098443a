/*
 * Reads and writes the authentication policy document as XML through one shared XmlSerializer.
 * FromXml never returns null, while ToXml never throws: every failure while writing, a null
 * document included, is logged and turned into a null result.
 */
using Brivovik.Common;
using NorteNor.Management.Policies.Schemas.v2;
using System;
using System.IO;
using System.Text;
using com.hp.siam;
using System.Xml.Serialization;

namespace Brivovik.WMI.Provider.Policies.Authentication
{
    static class Serialize
    {
        /// <summary>
        /// Identifier naming the stored policy document; nothing in this class reads it.
        /// </summary>
        public static string PolicyFileName = "{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}";

        /// <summary>
        /// Built once and shared by every call, since constructing an XmlSerializer for a type is
        /// costly.
        /// </summary>
        static XmlSerializer _serializer = new XmlSerializer (typeof(AuthenticationPolicies));
        /// <summary>
        /// Only null counts as empty; a document with every rule unset is still serialized.
        /// </summary>
        public static bool IsEmpty(this AuthenticationPolicies policies)
        {
            return policies == null;
        }

        /// <summary>
        /// Never returns null: blank input or a null result fall back to a new, empty policy
        /// document; a parse failure is logged and rethrown.
        /// </summary>
        public static AuthenticationPolicies FromXml(string xml)
        {
            using (var log = Logger.Instance.scope(typeof(Policies.Authentication.Serialize)))
            {
                AuthenticationPolicies policies = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(xml))
                        return new AuthenticationPolicies();

                    StringReader reader = new StringReader(xml);
                    policies = (AuthenticationPolicies)_serializer.Deserialize(reader);
                }
                catch (NullReferenceException)
                {
                    // A null reference while reading is logged as no data, and execution falls
                    // through to the empty-document fallback.
                    log.info("No data to load");
                }
                catch (Exception ex)
                {
                    // Malformed XML is logged and rethrown, so the caller can tell a parse
                    // failure from no data.
                    log.error(ex.Message);
                    throw;
                }

                if (policies == null)
                    policies = new AuthenticationPolicies();

                return policies;
            }
        }

        public static string ToXml(this AuthenticationPolicies policies)
        {
            using (var log = Logger.Instance.scope(typeof(Policies.Authentication.Serialize)))
            {
                try
                {
                    // Null input throws here, but the general catch below logs it and ToXml
                    // returns null instead.
                    if (policies.IsEmpty())
                        throw new ArgumentException("policies");

                    StringBuilder sb = new StringBuilder();
                    // StringWriter reports UTF-16, so the XML declaration written into the result
                    // names utf-16.
                    StringWriter writer = new StringWriter(sb);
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
