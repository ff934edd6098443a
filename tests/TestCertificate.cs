using System;
using System.Security.Cryptography;

namespace Security.Tests
{
    /// <summary>
    /// A self-signed SHA-256 test certificate for the key, valid from yesterday to tomorrow, built
    /// with Mono's own Mono.Security (Mono lacks CertificateRequest).
    /// </summary>
    internal static class TestCertificate
    {
        public static byte[] SelfSigned(string name, RSA key)
        {
            return new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = new byte[] { 1 },
                IssuerName = "CN=" + name,
                SubjectName = "CN=" + name,
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            }.Sign(key);
        }
    }
}
