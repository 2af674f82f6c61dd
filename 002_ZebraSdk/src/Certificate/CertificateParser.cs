/*
 * Sorts the certificates and private key of a certificate file into client certificate, CA chain
 * and key, each returned as PEM text. Text containing a PEM header is split block by block. Other
 * data goes by its detected content type to a PKCS#12 reader, a PKCS#7 import or a single DER
 * load. The key found, unencrypted, is then tried against each certificate to pick the client.
 * Every certificate left over joins the CA chain.
 */
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zebra.Sdk.Certificate
{
    /// <summary>
    /// Reads a certificate file: PKCS#12 (.p12/.pfx), PKCS#7 (.p7b), a DER certificate (.cer), or PEM
    /// text holding certificates, PKCS#7 and a private key (.pem/.crt/.key).
    /// </summary>
    public static class CertificateParser
    {
        /// <summary>
        /// This is the PKCS#9 friendlyName attribute, which holds a PKCS#12 bag's alias.
        /// </summary>
        private const string FRIENDLY_NAME_OID = "1.2.840.113549.1.9.20";

        /// <summary>
        /// Splits the file into client certificate, private key and CA chain. The client certificate
        /// is the one the private key belongs to, else the first that is not a CA certificate; all
        /// other certificates form the CA chain. In a PKCS#12 file the alias, when given, selects the
        /// private key by its friendly name.
        /// </summary>
        /// <exception cref="CryptographicException">The file cannot be read, or the password is wrong.</exception>
        /// <exception cref="ArgumentException">No private key has the given alias.</exception>
        public static ZebraCertificateInfo ParseCertificate(Stream certificateStream, string alias, string password)
        {
            MemoryStream buffer = new MemoryStream();
            certificateStream.CopyTo(buffer);
            byte[] data = buffer.ToArray();

            List<X509Certificate2> certificates = new List<X509Certificate2>();
            string keyPem = null;
            string keyToMatch = null;
            string text = Encoding.UTF8.GetString(data);

            // Any PEM header sends the whole input to the PEM reader, even if it also holds binary
            // data.
            if (text.Contains("-----BEGIN "))
            {
                keyPem = keyToMatch = ReadPem(text, certificates);
            }
            else
            {
                switch (X509Certificate2.GetCertContentType(data))
                {
                    case X509ContentType.Pkcs12:
                        byte[] pkcs8 = ReadPkcs12(data, alias, password, certificates);
                        if (pkcs8 != null)
                        {
                            // keyToMatch stays unencrypted so that matching it to a certificate
                            // needs no password.
                            keyToMatch = PemEncoding.WriteString("PRIVATE KEY", pkcs8);
                            // With a password, the returned key is re-encrypted as PKCS#8 with
                            // AES-256-CBC, SHA-256 and 10000 iterations. An empty or null password
                            // returns it unencrypted.
                            keyPem = string.IsNullOrEmpty(password) ? keyToMatch : PemEncoding.WriteString("ENCRYPTED PRIVATE KEY",
                                Pkcs8PrivateKeyInfo.Decode(pkcs8, out _).Encrypt(password,
                                new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 10000)));
                        }
                        break;
                    case X509ContentType.Pkcs7:
                        X509Certificate2Collection collection = new X509Certificate2Collection();
                        collection.Import(data);
                        certificates.AddRange(collection);
                        break;
                    default:
                        certificates.Add(X509CertificateLoader.LoadCertificate(data));
                        break;
                }
            }

            // Certificates are checked in file order and the first one the key belongs to wins.
            // With no key or no match, the first certificate that is not a CA is used, and client
            // stays null if every certificate is a CA.
            X509Certificate2 client = (keyToMatch == null ? null : certificates.FirstOrDefault(c => KeyBelongsTo(c, keyToMatch, password)))
                ?? certificates.FirstOrDefault(c => !IsCa(c));
            // A null client removes nothing, so every certificate then stays in the CA chain.
            certificates.Remove(client);

            // An empty chain gives null rather than an empty string.
            return new ZebraCertificateInfo(client?.ExportCertificatePem(),
                certificates.Count == 0 ? null : string.Join("\n", certificates.Select(c => c.ExportCertificatePem())),
                keyPem);
        }

        /// <summary>
        /// Adds the certificates of the PEM blocks to the list and returns the private key block.
        /// </summary>
        private static string ReadPem(string text, List<X509Certificate2> certificates)
        {
            string key = null;
            int start = 0;
            // TryFind searches the slice from start, so every range in fields is relative to start
            // and must be offset by it.
            while (PemEncoding.TryFind(text.AsSpan(start), out PemFields fields))
            {
                string label = text.Substring(start + fields.Label.Start.Value, fields.Label.End.Value - fields.Label.Start.Value);
                byte[] der = Convert.FromBase64String(text.Substring(start + fields.Base64Data.Start.Value,
                    fields.Base64Data.End.Value - fields.Base64Data.Start.Value));

                if (label == "CERTIFICATE")
                {
                    certificates.Add(X509CertificateLoader.LoadCertificate(der));
                }
                else if (label == "PKCS7")
                {
                    X509Certificate2Collection collection = new X509Certificate2Collection();
                    collection.Import(der);
                    certificates.AddRange(collection);
                }
                else if (label.EndsWith("PRIVATE KEY"))
                {
                    // The whole block, header and footer included, is kept so that later PEM calls
                    // can parse it.
                    key = text.Substring(start + fields.Location.Start.Value, fields.Location.End.Value - fields.Location.Start.Value);
                }
                // This moves past the block just read, e.g. a block ending at 900 in a slice
                // starting at 1200 moves start to 2100.
                start += fields.Location.End.Value;
            }
            return key;
        }

        /// <summary>
        /// Adds the certificates of the PKCS#12 file to the list and returns the selected private key
        /// as unencrypted PKCS#8, or null when the file holds none.
        /// </summary>
        private static byte[] ReadPkcs12(byte[] data, string alias, string password, List<X509Certificate2> certificates)
        {
            Pkcs12Info pfx = Pkcs12Info.Decode(data, out _);
            // The MAC is checked before any decryption, so a wrong password fails here with a
            // clear message.
            if (pfx.IntegrityMode == Pkcs12IntegrityMode.Password && !pfx.VerifyMac(password))
            {
                throw new CryptographicException("The password of the PKCS#12 file is wrong.");
            }

            byte[] key = null;
            foreach (Pkcs12SafeContents contents in pfx.AuthenticatedSafe)
            {
                if (contents.ConfidentialityMode == Pkcs12ConfidentialityMode.Password)
                {
                    // Encrypted contents must be decrypted before GetBags can list their bags.
                    contents.Decrypt(password);
                }

                foreach (Pkcs12SafeBag bag in contents.GetBags())
                {
                    if (bag is Pkcs12CertBag certBag && certBag.IsX509Certificate)
                    {
                        certificates.Add(certBag.GetCertificate());
                    }
                    else if (key == null && (alias == null || alias == GetFriendlyName(bag)))
                    {
                        if (bag is Pkcs12ShroudedKeyBag shroudedKeyBag)
                        {
                            // A shrouded key is decrypted with the file's password and re-encoded
                            // as plain PKCS#8.
                            key = Pkcs8PrivateKeyInfo.DecryptAndDecode(password, shroudedKeyBag.EncryptedPkcs8PrivateKey, out _).Encode();
                        }
                        else if (bag is Pkcs12KeyBag keyBag)
                        {
                            key = keyBag.Pkcs8PrivateKey.ToArray();
                        }
                    }
                }
            }

            // With no alias, a file without keys is allowed and yields null. With an alias,
            // finding no key is an error.
            if (key == null && alias != null)
            {
                throw new ArgumentException("No private key with the alias " + alias + " was found.");
            }
            return key;
        }

        private static string GetFriendlyName(Pkcs12SafeBag bag)
        {
            foreach (CryptographicAttributeObject attribute in bag.Attributes)
            {
                if (attribute.Oid.Value == FRIENDLY_NAME_OID && attribute.Values.Count > 0)
                {
                    // The friendly name is a BMPString, and only the attribute's first value is
                    // read.
                    return new AsnReader(attribute.Values[0].RawData, AsnEncodingRules.BER).ReadCharacterString(UniversalTagNumber.BMPString);
                }
            }
            return null;
        }

        private static bool KeyBelongsTo(X509Certificate2 certificate, string keyPem, string password)
        {
            string certificatePem = certificate.ExportCertificatePem();
            try
            {
                using X509Certificate2 withKey = keyPem.Contains("ENCRYPTED PRIVATE KEY")
                    ? X509Certificate2.CreateFromEncryptedPem(certificatePem, keyPem, password)
                    : X509Certificate2.CreateFromPem(certificatePem, keyPem);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static bool IsCa(X509Certificate2 certificate)
        {
            // A certificate counts as a CA if its basic constraints mark it as one, or if it is
            // self-signed (subject bytes equal issuer bytes).
            return certificate.Extensions.OfType<X509BasicConstraintsExtension>().Any(b => b.CertificateAuthority)
                || certificate.SubjectName.RawData.AsSpan().SequenceEqual(certificate.IssuerName.RawData);
        }
    }
}
