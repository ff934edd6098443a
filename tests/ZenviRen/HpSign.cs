using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Tests
{
    /// <summary>
    /// Writes a file's ".hpsign" signature file with a new test certificate that it trusts in the
    /// current user's TrustedPublisher store; Dispose takes the trust away again.
    /// </summary>
    internal sealed class HpSign : IDisposable
    {
        private readonly X509Certificate2 m_cert;

        public HpSign(string file)
        {
            var key = new RSACryptoServiceProvider(2048);
            m_cert = new X509Certificate2(TestCertificate.SelfSigned("HPSign Test", key));
            byte[] signature = key.SignData(File.ReadAllBytes(file), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            File.WriteAllText(file + ".hpsign", "<HPSign><Certificate>" + Convert.ToBase64String(m_cert.RawData) +
                "</Certificate><Signature>" + Convert.ToBase64String(signature) + "</Signature></HPSign>");
            TestCertificate.TrustedPublishers(store => store.Add(m_cert));
        }

        public void Dispose()
        {
            TestCertificate.TrustedPublishers(store => store.Remove(m_cert));
        }
    }
}
