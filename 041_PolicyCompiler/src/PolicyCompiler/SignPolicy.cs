/*
 * Signs a compiled policy with the RSA key of an X.509 certificate using SHA-256, and packs
 * policy, public key and signature into a DER structure built by hand. ParseSignedPolicy walks
 * that structure back, picks out the same parts and verifies the signature before returning the
 * policy bytes. GetASN1Length and GetASN1Size are the length encoding both sides share, and
 * GetNextTag does a flat walk over nested elements. The remaining methods look up certificates in
 * the personal stores, export a certificate chain as PKCS#7, and convert between hex and base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PolicyCompiler
{
    public static class SignPolicy
    {
        /// <summary>
        /// Returns null for empty data or when no RSA key can be found. A key whose provider is
        /// neither the AES type nor exportable ends in an exception.
        /// </summary>
        public static byte[] SignData(X509Certificate2 cert, byte[] data)
        {
            if (data == null || !data.Any())
            {
                return null;
            }

            // If the private key is not exposed as an RSACryptoServiceProvider, the certificate is
            // replaced by the first store match for its thumbprint, searched in the current-user
            // store and then in the machine store.
            var privKey = cert.PrivateKey as RSACryptoServiceProvider;
            if (privKey == null)
            {
                //find the machine key cert
                var certificates = GetCertificates(cert.Thumbprint);
                if (certificates.Count > 0)
                {
                    cert = certificates[0];
                }
                privKey = cert.PrivateKey as RSACryptoServiceProvider;
                if (privKey == null)
                {
                    return null;
                }

            }

            // The public key supplies the provider type and name for the copy made below.
            var publicKey = cert.PublicKey.Key as RSACryptoServiceProvider;
            if (publicKey == null)
            {
                return null;
            }

            //PROV_RSA_AES
            if (privKey.CspKeyContainerInfo.ProviderType == 24)
            {
                return privKey.SignData(data, CryptoConfig.MapNameToOID("SHA256"));
            }

            // For other providers, the key is exported with its private parts and imported into a
            // new provider of the public key's type, which then makes the SHA-256 signature.
            if (privKey.CspKeyContainerInfo.Exportable)
            {
                CspParameters cspParameters = new CspParameters(publicKey.CspKeyContainerInfo.ProviderType, publicKey.CspKeyContainerInfo.ProviderName, privKey.CspKeyContainerInfo.UniqueKeyContainerName)
                {
                    KeyNumber = (int)privKey.CspKeyContainerInfo.KeyNumber
                };

                using (RSACryptoServiceProvider privateKey = new RSACryptoServiceProvider(privKey.KeySize, cspParameters))
                {
                    if (privKey.CspKeyContainerInfo.Exportable)
                    {
                        privateKey.ImportParameters(privKey.ExportParameters(includePrivateParameters: true));
                    }

                    if (privateKey.KeySize == privKey.KeySize)
                    {
                        return privateKey.SignData(data, CryptoConfig.MapNameToOID("SHA256"));
                    }
                    else
                    {
                        throw new Exception("");
                    }
                }
            }

            throw new Exception("");
        }

        /// <summary>
        /// Checks to see if the given data matches the signature
        /// </summary>
        public static bool ValidateData(AsymmetricAlgorithm publicKey, byte[] data, byte[] sig)
        {
            // Returns false instead of throwing for a missing key, empty data or an RSA key that
            // is not a CSP provider.
            if (publicKey == null || data == null || !data.Any())
            {
                return false;
            }

            var publicKey2 = publicKey as RSACryptoServiceProvider;
            if (publicKey2 == null)
            {
                return false;
            }

            return publicKey2.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), sig);
        }

        public static string GetHexToBase64(string data)
        {
            // Expects two hex digits per byte, so "0A1B" gives bytes 0x0A and 0x1B and the string
            // "Chs=".
            if (!string.IsNullOrEmpty(data))
            {
                return Convert.ToBase64String(Enumerable.Range(0, data.Length)
                    .Where(x => x % 2 == 0)
                    .Select(x => Convert.ToByte(data.Substring(x, 2), 16))
                    .ToArray());
            }

            return string.Empty;
        }

        public static string GetBase64ToHex(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                byte[] input = Convert.FromBase64String(data);
                // Each byte becomes two upper-case hex digits, so "Chs=" gives "0A1B", the inverse
                // of GetHexToBase64.
                return input.Select(x => x.ToString("X2")).Aggregate((b1, b2) => b1 + b2);
            }
            return string.Empty;
        }

        //Converts the element chain to a collection of certificates.
        public static X509Certificate2Collection ConvertChainToCollection(X509ChainElementCollection Certs)
        {
            // Keeps the chain's order, which starts at the certificate itself and ends at the
            // root.
            X509Certificate2Collection certsCollection = new X509Certificate2Collection();
            X509ChainElementEnumerator certChainEnum = Certs.GetEnumerator();
            while (certChainEnum.MoveNext())
            {
                X509ChainElement chainEle = certChainEnum.Current;
                certsCollection.Add(chainEle.Certificate);
            }

            return certsCollection;
        }


        public static byte[] GetP7B(X509Certificate2 x509Certificate2, X509Certificate2Collection extraCerts = null)
        {
            // validate is the useMachineContext argument of X509Chain. The first build uses the
            // current user's context; if it fails, a second build uses the machine context with
            // the first chain's elements added to the extra store.
            bool validate = false;
            X509Chain chain = null;

            do
            {
                // Skipped on the first pass. On the second pass it folds the chain from the failed
                // build into extraCerts, creating the collection if the caller gave none.
                if (chain != null && chain.ChainElements != null)
                {
                    //Add the chain elements to the extra store for the next run
                    if (extraCerts == null)
                    {
                        extraCerts = new X509Certificate2Collection();
                    }
                    extraCerts.AddRange(SignPolicy.ConvertChainToCollection(chain.ChainElements));
                }
                chain = new X509Chain(validate);
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                // Revocation is checked offline, using only cached data.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                if (extraCerts != null)
                {
                    chain.ChainPolicy.ExtraStore.AddRange(extraCerts);
                }

                if (chain.Build(x509Certificate2))
                {
                    break;
                }
                else
                {
                    // A second failure sets validate back to false, so the loop ends after at most
                    // two builds.
                    validate = !validate;
                }

            } while (validate);


            // The exported bundle holds the chain as built, or just the certificate when there are
            // no chain elements.
            var p7BCert = chain.ChainElements == null ? new X509Certificate2Collection(x509Certificate2) : ConvertChainToCollection(chain.ChainElements);
            return p7BCert.Export(X509ContentType.Pkcs7);
        }


        public static string GetP7BBase64(X509Certificate2 x509Certificate2, X509Certificate2Collection extraCerts = null)
        {
            return Convert.ToBase64String(GetP7B(x509Certificate2, extraCerts));
        }

        public static X509Certificate2Collection GetCertificates(string thumbprint = null, bool? isMachineStore = null)
        {
            // With no store given, the current user's personal store is tried first, and the
            // machine store only when it yields nothing.
            if (isMachineStore == null)
            {
                //trying current user store
                X509Certificate2Collection cert = GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.CurrentUser));
                if (cert == null || cert.Count == 0)
                {
                    cert = GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.LocalMachine));
                }

                return cert;
            }
            else if (isMachineStore.Value)
            {
                return GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.LocalMachine));
            }
            else
            {
                return GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.CurrentUser));
            }

        }

        static X509Certificate2Collection GetCertificatesFromStore(string thumbprint, X509Store store)
        {
            // IncludeArchived carries no write flag, so the store opens read-only and also lists
            // archived certificates.
            store.Open(OpenFlags.IncludeArchived);

            // An empty thumbprint returns the whole store. The search passes validOnly false, so
            // expired or untrusted matches are included.
            var certificates = string.IsNullOrEmpty(thumbprint) ? store.Certificates : store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            store.Close();
            return certificates;

        }

        // ASN.1 Extensions
        static byte[] GetASN1Length(int size)
        {
            // BitConverter's bytes are reversed to big-endian on a little-endian machine, then the
            // length takes its DER form. Below 127 it is one byte (13 gives 0D), below 256 it is
            // 0x81 plus one byte (200 gives 81 C8), otherwise 0x82 plus the two low bytes (300
            // gives 82 01 2C).
            var arr = BitConverter.GetBytes(size).Reverse().ToList();
            if (size < 127)
                return arr.Skip(3).ToArray();
            else if (size < 256)
            {
                arr[2] = (byte)0x81;
                return arr.Skip(2).ToArray();
            }
            arr[1] = (byte)0x82;
            return arr.Skip(1).ToArray();
        }

        static int GetASN1Size(List<byte> arr, ref int pos)
        {
            // Reads the length at pos and leaves pos on the first content byte; returns -1 when
            // pos is past the end.
            if (arr == null || arr.Count <= 0 || arr.Count <= pos)
            {
                return -1;
            }

            switch (arr[pos])
            {
                // With 0x81, the next byte is the length, read by the shared return below.
                case 0x81:
                    {
                        if (arr.Count <= ++pos)
                            return -1;
                        break;
                    }
                case 0x82:
                    {
                        // With 0x82, the two bytes after the marker form the length, so 82 01 2C
                        // gives 300 and moves pos three bytes.
                        pos += 3;
                        if (arr.Count < pos)
                            return -1;
                        return (arr[pos - 2] << 8) + arr[pos - 1];
                    }
            }
            // In the short form, the byte itself is the length.
            return arr[pos++];
        }

        /// <summary>
        /// Wraps the whole buffer built so far, using its current count as the length placed before
        /// it, so elements must be added from the inside out.
        /// </summary>
        static void AddTag(byte tag, ref List<byte> arr)
        {
            arr.InsertRange(0, GetASN1Length(arr.Count));
            arr.Insert(0, tag);
        }

        /// <summary>
        /// Returns the next primitive element in document order. SEQUENCE (48) and SET (49) headers
        /// are entered rather than skipped, with deep raised by one for each, so nested content is
        /// visited as a flat stream.
        /// </summary>
        static bool GetNextTag(List<byte> arr, ref int pos, out byte tag, out byte[] value, ref int deep)
        {
            value = null;
            tag = 0;
            int count = arr.Count;
            if (count <= 0 || count <= pos)
            {
                return false;
            }

            tag = arr[pos++];
            int len = GetASN1Size(arr, ref pos);
            switch (tag)
            {
                case 2:
                case 4:
                case 6:
                    {
                        // INTEGER, OCTET STRING and OBJECT IDENTIFIER values are copied out, and
                        // pos moves past them.
                        value = new byte[len];
                        arr.CopyTo(pos, value, 0, len);
                        pos += len;
                        return true;
                    }
                case 48:
                case 49:
                    {
                        // deep never decreases, so it counts the constructed headers seen so far
                        // rather than the current level.
                        deep++;
                        if (count < pos + len)
                            throw new Exception("Invalid tag");
                        return GetNextTag(arr, ref pos, out tag, out value, ref deep);
                    }
                case 5:
                    {
                        // NULL has no content; its zero length was already consumed by
                        // GetASN1Size.
                        value = new byte[0];
                        return true;
                    }
                default:
                    throw new Exception("Invalid tag");
            }
        }

        public static byte[] GetSignedPolicy(byte[] compiledPolicy, X509Certificate2 cert)
        {
            // A null or empty policy, or a certificate without a private key, throws before any
            // signing.
            if (compiledPolicy == null || !compiledPolicy.Any())
            {
                throw new Exception("Invalid tag");
            }
            if (cert == null || cert.PrivateKey == null)
            {
                throw new Exception("Invalid tag");
            }

            var signature = SignData(cert, compiledPolicy);
            if (signature == null)
            {
                throw new Exception("Unable to sign policy");
            }
            // Built from the innermost part outward, with each AddTag wrapping everything so far.
            // The final layout is SEQUENCE { INTEGER 1, OCTET STRING policy, SET { SEQUENCE {
            // public key, SEQUENCE { algorithm SEQUENCE, OCTET STRING signature } } } }.
            var arr = new List<byte>();
            arr.Add(0x30); //SEQUENCE identifier
            // 13 is the length of the algorithm body: 2 header bytes plus 9 for the OID and 2 for
            // the NULL.
            arr.AddRange(GetASN1Length(13));
            arr.Add(0x6); //OBJECT IDENTIFIER
            arr.AddRange(GetASN1Length(9));
            arr.AddRange(new byte[] { (byte)42, (byte)134, (byte)72, (byte)134, (byte)247, (byte)13, (byte)1, (byte)1, (byte)11 }); //Signature Hashing algorithm //1.2.840.113549.1.1.11 (sha256WithRSAEncryption)
            arr.Add(0x05); //NULL parameters
            arr.AddRange(GetASN1Length(0));

            arr.Add(0x04);
            arr.AddRange(GetASN1Length(signature.Length));
            arr.AddRange(signature);
            AddTag(0x30, ref arr);


            // GetPublicKey returns the RSA key as its own DER SEQUENCE of modulus and exponent,
            // which ParseSignedPolicy later finds as two INTEGERs.
            arr.InsertRange(0, cert.GetPublicKey());
            AddTag(0x30, ref arr); //SEQUENCE identifier
            AddTag(0x31, ref arr); //Wrap in set


            arr.InsertRange(0, compiledPolicy); // Insert Compiled policy
            arr.InsertRange(0, GetASN1Length(compiledPolicy.Length)); //Insert compiled policy length
            arr.Insert(0, 0x04); //OCTET STRING tag
            // Inserted at the front in reverse order, giving 02 01 01 for the version, followed by
            // 04, the length and the policy.
            arr.Insert(0, 0x01); //Version
            arr.InsertRange(0, GetASN1Length(1));
            arr.Insert(0, 0x02); //INTEGER tag

            AddTag(0x30, ref arr);

            return arr.ToArray();

        }

        public static List<byte> ParseSignedPolicy(byte[] signedPolicy, bool validatCertificate = true, RSACryptoServiceProvider csp = null)
        {
            if (signedPolicy.Length < 4)
            {
                throw new Exception("Invalid ASN.1 structure");
            }
            var arr = new List<byte>(signedPolicy);

            // Byte 1 holds the outer SEQUENCE length, which is read before pos is reset to walk
            // from the start.
            int pos = 1;
            byte tag;
            byte[] val;
            int deep = 0;
            int len = GetASN1Size(arr, ref pos);

            pos = 0;
            List<byte> policyBytes = null;
            List<byte> exponent = null;
            List<byte> modulus = null;
            List<byte> arrSignature = null;
            // Walks each primitive element until pos passes the outer length or the input ends.
            while (len > pos && GetNextTag(arr, ref pos, out tag, out val, ref deep))
            {
                if (val == null || ((tag != 0x5) && (val.Length <= 0)) || tag == 0x0)
                {
                    throw new Exception("Unsupported policy ASN.1 structure");
                }

                List<byte> lval = val.ToList();

                switch (tag)
                {
                    case 0x02:
                        // deep 1 means inside the outer SEQUENCE only: the version INTEGER and the
                        // policy OCTET STRING come before the SET.
                        if (deep == 1)
                        {
                            if (val[0] == 0)
                            {
                                throw new Exception("Invalid policy version");
                            }
                        }
                        else
                        {
                            // Deeper INTEGERs belong to the public key. More than four bytes is
                            // taken as the modulus, and up to four as the exponent, such as 01 00
                            // 01.
                            if (4 < val.Length)
                            {
                                modulus = lval;
                            }
                            else
                            {
                                exponent = lval;
                            }
                        }
                        break;
                    case 0x04:
                        if (deep == 1)
                        {
                            policyBytes = lval;
                        }
                        else
                        {
                            // The OCTET STRING after the SET is the signature.
                            arrSignature = lval;
                        }
                        break;
                    case 0x6:
                        break;
                    default:
                        // NULL (tag 5) reaches this case and is ignored.
                        continue;
                }
            }

            if (arrSignature == null || !arrSignature.Any())
            {
                throw new Exception("Missing signature in ASN.1 policy");
            }

            if (modulus == null || exponent == null)
            {
                throw new Exception("Missing public key in ASN.1 policy");
            }

            if (policyBytes == null || !policyBytes.Any())
            {
                throw new Exception("Invalid policy version");
            }

            RSAParameters rsaParams = new RSAParameters();
            rsaParams.Exponent = exponent.ToArray();
            // A leading zero on the modulus is the DER sign byte, so it is dropped before import.
            rsaParams.Modulus = modulus[0] == 0 ? modulus.Skip(1).ToArray() : modulus.ToArray();
            var publicKey = new RSACryptoServiceProvider();
            publicKey.ImportParameters(rsaParams);

            // A csp passed in by the caller replaces the embedded key for verification.
            // validatCertificate false skips the check and returns the bytes unverified.
            if (validatCertificate && !ValidateData(csp ?? publicKey, policyBytes.ToArray(), arrSignature.ToArray()))
            {
                throw new Exception("Failed to verify policy signature");
            }

            return policyBytes;
        }
    }
}
