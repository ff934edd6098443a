using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// Checks the Authenticode signature that a plug-in file carries: the PKCS#7 signature in the
    /// PE certificate table must be valid, the image digest it signs must match the file as it is
    /// now, and the signer must be a trusted publisher: the publisher that signed this assembly, or
    /// one in the user's or the machine's Trusted Publishers store. An unsigned, changed or
    /// foreign-signed file never passes.
    /// </summary>
    internal sealed class AuthenticodeSignatureVerifier : ISignatureVerifier
    {
        private const string SpcIndirectDataOid = "1.3.6.1.4.1.311.2.1.4";
        private const string MessageDigestOid = "1.2.840.113549.1.9.4";

        private readonly HashSet<string> trustedThumbprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public AuthenticodeSignatureVerifier()
        {
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.TrustedPublisher, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    trustedThumbprints.UnionWith(store.Certificates.Cast<X509Certificate2>().Select(p => p.Thumbprint));
                }
                catch (CryptographicException)
                {
                    // A store that does not exist trusts no one.
                }
                finally
                {
                    store.Close();
                }
            }

            var hostPublisher = GetSigner(typeof(AuthenticodeSignatureVerifier).Assembly.Location);
            if (hostPublisher != null) trustedThumbprints.Add(hostPublisher);
        }

        public bool VerifySignature(string fileName)
        {
            var signer = GetSigner(fileName);
            return signer != null && trustedThumbprints.Contains(signer);
        }

        public void Dispose()
        {
            trustedThumbprints.Clear();
        }

        /// <summary>
        /// The thumbprint of the certificate whose valid signature covers the file as it is, or
        /// null for a missing, broken or non-matching signature (any read error counts as such).
        /// </summary>
        internal static string GetSigner(string fileName)
        {
            try
            {
                var file = File.ReadAllBytes(fileName);
                var image = PeImage.Read(file);
                if (image == null) return null;

                // ContentInfo { signedData, [0] SignedData { version, digestAlgorithms, content, [0] certificates, signerInfos } }
                var signedData = Der.Children(Der.Children(Der.Read(image.Signature, 0))[1])[0];
                var parts = Der.Children(signedData);
                var content = Der.Children(parts[2]);
                if (Der.Oid(content[0]) != SpcIndirectDataOid) return null;
                var indirectData = Der.Children(content[1])[0];

                // SpcIndirectDataContent { data, DigestInfo { algorithm, digest } }: the digest must be the file's.
                var digestInfo = Der.Children(Der.Children(indirectData)[1]);
                using (var imageHash = HashAlgorithm.Create(HashName(Der.Oid(Der.Children(digestInfo[0])[0])).Name))
                {
                    if (!image.ComputeHash(imageHash).SequenceEqual(Der.Content(digestInfo[1]))) return null;
                }

                var certificates = parts.FirstOrDefault(p => p.Tag == 0xA0);
                var signerInfo = Der.Children(parts.Last())[0];
                return VerifySignerInfo(signerInfo, indirectData, certificates);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is CryptographicException
                                       || ex is IndexOutOfRangeException || ex is ArgumentException || ex is InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>
        /// SignerInfo { version, issuerAndSerialNumber, digestAlgorithm, [0] authenticatedAttributes,
        /// digestEncryptionAlgorithm, encryptedDigest }: the messageDigest attribute must hash the
        /// signed content, and the signer's key must have signed the attributes.
        /// </summary>
        private static string VerifySignerInfo(Der.Node signerInfo, Der.Node indirectData, Der.Node certificates)
        {
            var fields = Der.Children(signerInfo);
            var serial = Der.Content(Der.Children(fields[1])[1]);
            var algorithm = HashName(Der.Oid(Der.Children(fields[2])[0]));
            var attributes = fields[3];
            if (attributes.Tag != 0xA0 || certificates == null) return null;

            using (var hash = HashAlgorithm.Create(algorithm.Name))
            {
                // Authenticode hashes the content of SpcIndirectDataContent without its own tag and length.
                var contentDigest = hash.ComputeHash(indirectData.Data, indirectData.ContentStart, indirectData.ContentLength);
                var messageDigest = Der.Children(attributes)
                    .Select(Der.Children)
                    .FirstOrDefault(p => Der.Oid(p[0]) == MessageDigestOid);
                if (messageDigest == null || !Der.Content(Der.Children(messageDigest[1])[0]).SequenceEqual(contentDigest)) return null;

                var certificate = Der.Children(certificates)
                    .Select(p => new X509Certificate2(Der.Encoded(p)))
                    .FirstOrDefault(p => p.GetSerialNumber().Reverse().SkipWhile(b => b == 0).SequenceEqual(serial.SkipWhile(b => b == 0)));
                if (certificate == null) return null;

                // The attributes are signed as a SET (tag 0x31), not with their [0] tag.
                var signedAttributes = Der.Encoded(attributes);
                signedAttributes[0] = 0x31;
                var signature = Der.Content(fields[5]);
                using (var key = certificate.GetRSAPublicKey())
                {
                    if (key == null || !key.VerifyHash(hash.ComputeHash(signedAttributes), signature, algorithm, RSASignaturePadding.Pkcs1)) return null;
                }

                return certificate.Thumbprint;
            }
        }

        private static HashAlgorithmName HashName(string oid)
        {
            switch (oid)
            {
                case "1.3.14.3.2.26": return HashAlgorithmName.SHA1;
                case "2.16.840.1.101.3.4.2.1": return HashAlgorithmName.SHA256;
                default: throw new CryptographicException("Unsupported digest algorithm " + oid + ".");
            }
        }

        /// <summary>The parts of a PE file that an Authenticode signature covers and carries.</summary>
        private sealed class PeImage
        {
            private byte[] file;
            private int checksumOffset;
            private int certificateEntryOffset;
            private int certificateTableOffset;
            private int certificateTableSize;

            public byte[] Signature { get; private set; }

            /// <summary>Null for a file that is no PE image or carries no PKCS#7 signature.</summary>
            public static PeImage Read(byte[] file)
            {
                if (file.Length < 0x40 || file[0] != 'M' || file[1] != 'Z') return null;
                var peHeader = BitConverter.ToInt32(file, 0x3C);
                if (BitConverter.ToUInt32(file, peHeader) != 0x4550) return null;

                var optionalHeader = peHeader + 24;
                var isPe32Plus = BitConverter.ToUInt16(file, optionalHeader) == 0x20B;
                var image = new PeImage { file = file, checksumOffset = optionalHeader + 64 };
                image.certificateEntryOffset = optionalHeader + (isPe32Plus ? 112 : 96) + 4 * 8;
                image.certificateTableOffset = BitConverter.ToInt32(file, image.certificateEntryOffset);
                image.certificateTableSize = BitConverter.ToInt32(file, image.certificateEntryOffset + 4);
                if (image.certificateTableSize < 8 || image.certificateTableOffset + image.certificateTableSize > file.Length) return null;

                // WIN_CERTIFICATE { dwLength, wRevision, wCertificateType = PKCS_SIGNED_DATA (2), bCertificate }
                var length = BitConverter.ToInt32(file, image.certificateTableOffset);
                if (BitConverter.ToUInt16(file, image.certificateTableOffset + 6) != 2 || length < 8 || length > image.certificateTableSize) return null;
                image.Signature = new byte[length - 8];
                Array.Copy(file, image.certificateTableOffset + 8, image.Signature, 0, image.Signature.Length);
                return image;
            }

            /// <summary>Hashes the file without its checksum, its certificate table entry and the table itself.</summary>
            public byte[] ComputeHash(HashAlgorithm hash)
            {
                var certificateEnd = certificateTableOffset + certificateTableSize;
                hash.TransformBlock(file, 0, checksumOffset, null, 0);
                hash.TransformBlock(file, checksumOffset + 4, certificateEntryOffset - checksumOffset - 4, null, 0);
                hash.TransformBlock(file, certificateEntryOffset + 8, certificateTableOffset - certificateEntryOffset - 8, null, 0);
                hash.TransformFinalBlock(file, certificateEnd, file.Length - certificateEnd);
                return hash.Hash;
            }
        }

        /// <summary>A reader of the DER encoding that PKCS#7 uses.</summary>
        private static class Der
        {
            public sealed class Node
            {
                public byte[] Data;
                public int Start;
                public byte Tag;
                public int ContentStart;
                public int ContentLength;
                public int End => ContentStart + ContentLength;
            }

            public static Node Read(byte[] data, int offset)
            {
                var node = new Node { Data = data, Start = offset, Tag = data[offset] };
                int length = data[offset + 1];
                var position = offset + 2;
                if (length > 0x7F)
                {
                    var count = length & 0x7F;
                    if (count > 3) throw new InvalidDataException("DER length too long.");
                    length = 0;
                    for (var i = 0; i < count; i++) length = (length << 8) | data[position++];
                }

                node.ContentStart = position;
                node.ContentLength = length;
                if (node.End > data.Length) throw new InvalidDataException("DER value past its end.");
                return node;
            }

            public static IList<Node> Children(Node node)
            {
                var children = new List<Node>();
                for (var position = node.ContentStart; position < node.End; position = children[children.Count - 1].End)
                {
                    children.Add(Read(node.Data, position));
                }
                return children;
            }

            public static byte[] Content(Node node)
            {
                var content = new byte[node.ContentLength];
                Array.Copy(node.Data, node.ContentStart, content, 0, content.Length);
                return content;
            }

            public static byte[] Encoded(Node node)
            {
                var encoded = new byte[node.End - node.Start];
                Array.Copy(node.Data, node.Start, encoded, 0, encoded.Length);
                return encoded;
            }

            public static string Oid(Node node)
            {
                if (node.Tag != 0x06) return null;
                var content = Content(node);
                var parts = new List<string> { (content[0] / 40).ToString(), (content[0] % 40).ToString() };
                long value = 0;
                foreach (var b in content.Skip(1))
                {
                    value = (value << 7) | (uint)(b & 0x7F);
                    if ((b & 0x80) != 0) continue;
                    parts.Add(value.ToString());
                    value = 0;
                }
                return string.Join(".", parts);
            }
        }
    }
}
