/*
 * Moves a Policy between its in-memory form and four file formats: raw compiled bytes, a signed
 * ASN.1 blob with a PKCS#7 certificate file beside it, a management XML document embedding the
 * signed blob in base64 with the certificate chain and thumbprint, and the plugin XML written by
 * Policy itself. Signed output comes from ConvertToSpol, which needs X509Certificate set first.
 * Signed input goes through SignPolicy.ParseSignedPolicy, which checks the signature against the
 * key stored in the blob before the bytes reach Policy.ImportFromPol. ProfileEditorEnvelope is
 * reused and filled in place on every management XML export.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;

namespace PolicyCompiler
{
    /// <summary>
    /// Policy Publisher
    /// </summary>
    public class PolicyPublisher
    {
        /// <summary>
        /// StringWriter reports UTF-16 by default, and XmlWriter copies the writer's encoding into
        /// the XML declaration; overriding it makes the declaration name UTF-8.
        /// </summary>
        private class UTF8StringWriter : StringWriter
        {
            public override System.Text.Encoding Encoding
            {
                get { return System.Text.Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Holds the management tree. Each export overwrites its compiled policy and certificate
        /// fields, and the other fields keep their constructor defaults.
        /// </summary>
        public PolicyEditorEnvelope ProfileEditorEnvelope { get; set; }
        public string CertificateP7B { get; set; }
        public string CertificateThumbprint { get; set; }
        /// <summary>
        /// Signing certificate; it must carry a private key, since GetSignedPolicy throws without
        /// one.
        /// </summary>
        public X509Certificate2 X509Certificate { get; set; }

        public PolicyPublisher()
        {
            ProfileEditorEnvelope = new PolicyEditorEnvelope();
            CertificateP7B = null;
            CertificateThumbprint = null;
        }

        /// <summary>
        /// ExportToPol supplies the compiled bytes that GetSignedPolicy signs and wraps.
        /// </summary>
        private byte[] ConvertToSpol(Policy policy)
        {
            // Convert policy to spol ASN.1 format
            return SignPolicy.GetSignedPolicy(policy.ExportToPol(), X509Certificate);
        }

        /// <summary>
        /// Export a policy to Intel Policy Editor XML
        /// </summary>
        public bool ExportPolicyEditorXml(Policy policy, string path)
        {
            // Checked before anything is built, so no file is written without a signing
            // certificate.
            if (X509Certificate == null)
            {
                throw new Exception("A x509 certificate is required to export in PE format");
            }

            var sections = ProfileEditorEnvelope.Management.ManagedElement.MFAPolicy.HostPolicy.HostPolicySchema.Sections;
            var fw = ProfileEditorEnvelope.Management.ManagedElement.MFAPolicy.FWPolicy;
            // Every personal-store certificate serves as extra material when GetP7BBase64 builds
            // the chain of X509Certificate.
            var certificates = SignPolicy.GetCertificates();
            var spol = ConvertToSpol(policy);

            fw.CompiledPolicy.Policy = Convert.ToBase64String(spol);
            fw.AdministrativeCertificate.Certificate = SignPolicy.GetP7BBase64(X509Certificate, certificates);
            // Thumbprint is a hex string; GetHexToBase64 stores its bytes as base64, so "0A1B"
            // becomes "Chs=".
            fw.AdministrativeCertificate.thumbprint = SignPolicy.GetHexToBase64(X509Certificate.Thumbprint);
            // Only the Management node is serialized, so it becomes the XML root of the saved
            // file.
            Serialize(ProfileEditorEnvelope.Management).Save(path);

            return true;
        }

        /// <summary>
        /// Import a policy from Intel Policy Editor XML
        /// </summary>
        public Policy ImportPolicyEditorXml(string path)
        {
            // Throws if the embedded signature does not verify, since ParseSignedPolicy validates
            // by default.
            var compiledPolicy = ReadTlvFromPolicyEditorXml(path);
            var policy         = new Policy();
            policy.ImportFromPol(compiledPolicy);
            return policy;
        }

        /// <summary>
        /// Read compiled policy from Intel(R) Authenticate Policy Editor XML
        /// </summary>
        public byte[] ReadTlvFromPolicyEditorXml(string path)
        {
            var xmlDoc = new XmlDocument();
            using (var fs = File.OpenRead( path ))
            {
                xmlDoc.Load(fs);
            }

            var serializedManagement   = Deserialize<ManagementNode>(xmlDoc);
            // The path through the tree mirrors the one ExportPolicyEditorXml fills.
            var serializedCompiledPol  = serializedManagement.ManagedElement.MFAPolicy.FWPolicy.CompiledPolicy.Policy;
            var serializeCompiledByte  = Convert.FromBase64String(serializedCompiledPol);

            return SignPolicy.ParseSignedPolicy( serializeCompiledByte ).ToArray();
        }

        /// <summary>
        /// Export a policy to a pol file
        /// </summary>
        public bool ExportPolicyPol(Policy policy, string path)
        {
            // Unsigned: the compiled bytes are written as they are, and no certificate is needed.
            var compiledPolicy = policy.ExportToPol();
            File.WriteAllBytes(path, compiledPolicy);
            return true;
        }

        public bool ExportPolicySpol(Policy policy, string path)
        {
            var spol = ConvertToSpol(policy);
            File.WriteAllBytes(path, spol);
            var p7b = SignPolicy.GetP7B(X509Certificate, SignPolicy.GetCertificates());
            // The certificate chain is written beside the policy under the same name with a .p7b
            // extension, so out/policy.spol gives out/policy.p7b.
            File.WriteAllBytes(Path.ChangeExtension(path, "p7b"), p7b);
            return true;
        }

        /// <summary>
        /// Import a policy from Policy Pol file
        /// </summary>
        public Policy ImportPolicyPol(string path)
        {
            // Reads unsigned compiled bytes, the format ExportPolicyPol writes.
            var compiledPolicy = File.ReadAllBytes(path);
            var policy = new Policy();
            policy.ImportFromPol(compiledPolicy);
            return policy;
        }

        public Policy ImportPolicyFromSpol(string path)
        {
            // A verification failure throws here, before any Policy is built.
            var rawPolicy = SignPolicy.ParseSignedPolicy(File.ReadAllBytes(path));
            var policy = new Policy();
            policy.ImportFromPol(rawPolicy.ToArray());
            return policy;
        }

        /// <summary>
        /// Export a policy to a plugin XML file
        /// </summary>
        public bool ExportXml(Policy policy, string path)
        {
            // In case of cert(s) change, file may already exist
            File.Delete(path);
            // CreateNew fails if the file exists, which is why the delete above is needed;
            // File.Delete does nothing when the file is absent.
            using (var xmlStream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
                policy.ToXml(xmlStream);
            }
            return true;
        }

        /// <summary>
        /// Import a policy from a plugin XML file
        /// </summary>
        public Policy ImportXml(string path)
        {
            var policy = new Policy();
            using (var xmlStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                policy.ImportXml(xmlStream);
            }
            return policy;
        }

        /// <summary>
        /// De-serializes an xml document tree into the target class
        /// </summary>
        public T Deserialize<T>(XmlDocument xmlDoc) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));
            // Reads from the document's InnerXml text, so the serializer parses the whole document
            // again as a string.
            using (var reader = XmlReader.Create(new StringReader(xmlDoc.InnerXml)))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes an object to an xml document
        /// </summary>
        public XmlDocument Serialize<T>(T objectToSerialize) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));
            var doc = new XmlDocument();

            // Writing to a string first lets the result be loaded into an XmlDocument that callers
            // can save anywhere.
            using (StringWriter stringWriter = new UTF8StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create( stringWriter ))
                {
                    serializer.Serialize(xmlWriter, objectToSerialize);
                    doc.LoadXml(stringWriter.ToString());
                    return doc;
                }
            }
        }
    }

    [Serializable]
    public class PolicyEditorEnvelope
    {
        public ManagementNode Management { get; set; }

        /// <summary>
        /// Starts with a default Management tree, so exports can reach the Profile node directly.
        /// </summary>
        public PolicyEditorEnvelope()
        {
            Management = new ManagementNode();
        }
    }
}
