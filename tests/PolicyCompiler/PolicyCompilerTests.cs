using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PolicyCompiler;
using Xunit;

namespace Security.Tests.PolicyCompiler
{
    public class PolicyCompilerTests
    {
        private const string Specification =
            "<PolicySpecification PolicyIdentifier='TestPolicy' PolicyVersion='3' SpecVersion='1.0' PolicyUpdateDate='2026-12-13'>" +
            "<SystemSettings><SystemSetting Key='OsLoginPasswordBlock' Value='yes'/></SystemSettings>" +
            "<Definitions><ActionDefinitions><ActionDefinition Name='OSLogin' Id='1' Oid='1.2.3.4' AuthenticationCachingTime='00:05:00'/></ActionDefinitions>" +
            "<FactorDefinitions><FactorDefinition Name='Password' Ui='Yes' FactorType='SECURE'>" +
            "<ParameterDefinitions><ParameterDefinition Name='MinLength' Type='NUMERIC' Default='8' Min='1' Max='64'/></ParameterDefinitions>" +
            "</FactorDefinition></FactorDefinitions></Definitions>" +
            "<Declarations><FactorDeclarations><FactorDeclaration Name='Pwd' DefinitionName='Password'>" +
            "<ParameterInstances><ParameterInstance DefinitionName='MinLength' Value='10'/></ParameterInstances></FactorDeclaration></FactorDeclarations>" +
            "<PolicyInstances><PolicyInstance PolicyId='1'><FactorSets><FactorSet><FactorInstances><FactorInstance DeclarationName='Pwd'/></FactorInstances></FactorSet></FactorSets></PolicyInstance></PolicyInstances>" +
            "</Declarations></PolicySpecification>";

        private static Policy Import()
        {
            var policy = new Policy();
            policy.ImportXml(new MemoryStream(Encoding.UTF8.GetBytes(Specification)));
            return policy;
        }

        [Fact]
        public void SpecificationCompilesToPolAndReadsBackEqual()
        {
            var policy = Import();
            byte[] pol = policy.ExportToPol();

            var readBack = new Policy();
            readBack.ImportFromPol(pol);

            var result = new PolicyComparer().Compare(policy, readBack);
            Assert.True(result.Item1, string.Join("; ", result.Item2));
            Assert.Equal("YES", readBack.Model.SystemSettings.SystemSetting.Single().Value);
            Assert.Equal(10, int.Parse(readBack.Model.Declarations.FactorDeclarations.Single().ParameterInstances.Single().Value));
        }

        [Fact]
        public void ComparersReportAChangedPolicy()
        {
            var changed = Import();
            changed.Model.Declarations.FactorDeclarations.Single().ParameterInstances.Single().Value = "12";
            Assert.False(new PolicyTlvComparer { tlvA = Import().ExportToPol(), tlvB = changed.ExportToPol() }.Compare());

            var added = Import();
            added.Model.Declarations.FactorDeclarations.Add(new FactorDeclarationType { Name = "Pwd2", DefinitionName = "Password" });
            Assert.False(new PolicyComparer().Compare(Import(), added).Item1);
        }

        [Fact]
        public void SchemaVersionAboveOneIsRefused()
        {
            var pol = new TlvDictionary(Import().ExportToPol());
            var newer = new TlvDictionary();
            foreach (var tagValue in pol.TagValues)
            {
                if (tagValue.Tag == PolicyTlvTag.POLICY_SCEHMA_MAJOR_VERSION)
                    newer.AddToDictionary(tagValue.Tag, 2);
                else
                    newer.AddToDictionary(tagValue.Tag, tagValue.Value);
            }

            var error = Assert.Throws<Exception>(() => new Policy().ImportFromPol(newer.TlvData));
            Assert.Contains("Major version 2", error.Message);
        }

        [Fact]
        public void SignedPolicyVerifiesAndAChangedByteIsRefused()
        {
            byte[] pol = Import().ExportToPol();
            byte[] signed = SignPolicy.GetSignedPolicy(pol, SigningCertificate());

            Assert.Equal(pol, SignPolicy.ParseSignedPolicy(signed).ToArray());

            signed[10] ^= 0x01;
            Assert.ThrowsAny<Exception>(() => SignPolicy.ParseSignedPolicy(signed));
        }

        [Fact]
        public void SignedPolicyIsRefusedUnderAnotherTrustedKey()
        {
            byte[] pol = Import().ExportToPol();
            var certificate = SigningCertificate();
            byte[] signed = SignPolicy.GetSignedPolicy(pol, certificate);

            Assert.Equal(pol, SignPolicy.ParseSignedPolicy(signed, true, (RSACryptoServiceProvider)certificate.PublicKey.Key).ToArray());
            Assert.ThrowsAny<Exception>(() => SignPolicy.ParseSignedPolicy(signed, true, new RSACryptoServiceProvider(2048)));
        }

        [Fact]
        public void PolicyEditorXmlReadsBackWithItsSections()
        {
            var publisher = new PolicyPublisher();
            var readBack = publisher.Deserialize<ManagementNode>(publisher.Serialize(publisher.ProfileEditorEnvelope.Management));

            Assert.Equal(ClientPolicySchema.numOfXMLSections, readBack.ManagedElement.MFAPolicy.HostPolicy.HostPolicySchema.Sections.Count);
        }

        private static X509Certificate2 SigningCertificate()
        {
            var key = new RSACryptoServiceProvider(2048, new CspParameters(24) { KeyContainerName = Guid.NewGuid().ToString(), Flags = CspProviderFlags.UseArchivableKey });
            key.PersistKeyInCsp = false;
            var keyId = new System.Collections.ArrayList { new byte[] { 1, 0, 0, 0 } };
            var attributes = new System.Collections.Hashtable { { "1.2.840.113549.1.9.21", keyId } };
            var pkcs12 = new Mono.Security.X509.PKCS12 { Password = "policy" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(TestCertificate.SelfSigned("Policy Test", key)), attributes);
            pkcs12.AddPkcs8ShroudedKeyBag(key, attributes);
            return new X509Certificate2(pkcs12.GetBytes(), "policy", X509KeyStorageFlags.Exportable);
        }
    }
}
