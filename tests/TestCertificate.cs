using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Tests
{
    /// <summary>
    /// A self-signed SHA-256 test certificate for the key, valid from yesterday to tomorrow, built
    /// with Mono's own Mono.Security (Mono lacks CertificateRequest); a file signed with it by
    /// Mono's Authenticode signer; the current user's TrustedPublisher store that trusts it.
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

        public static void SignAuthenticode(string file, RSA key, byte[] certificate)
        {
            var formatter = new Mono.Security.Authenticode.AuthenticodeFormatter { Hash = "SHA256", RSA = key };
            formatter.Certificates.Add(new Mono.Security.X509.X509Certificate(certificate));
            formatter.Sign(file);
        }

        public static void TrustedPublishers(Action<X509Store> action)
        {
            var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            action(store);
            store.Close();
        }
    }
}
