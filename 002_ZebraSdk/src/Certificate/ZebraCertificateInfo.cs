namespace Zebra.Sdk.Certificate
{
    /// <summary>
    /// The parts of a certificate file, each as PEM text or null when the file has none, and the
    /// names under which a printer stores them.
    /// </summary>
    public class ZebraCertificateInfo
    {
        /// <summary>
        /// Printer file name of the client certificate.
        /// </summary>
        public const string CLIENT_CERT_NRD_PRINTER_FILE_NAME = "E:CLIENTCERT.NRD";

        /// <summary>
        /// Printer file name of the certificate authority chain.
        /// </summary>
        public const string CA_CERT_NRD_PRINTER_FILE_NAME = "E:CACERT.NRD";

        /// <summary>
        /// Printer file name of the client private key.
        /// </summary>
        public const string CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME = "E:CLIENTKEY.NRD";

        private readonly string caChain;

        internal ZebraCertificateInfo(string clientCertificate, string caChain, string privateKey)
        {
            ClientCertificate = clientCertificate;
            this.caChain = caChain;
            PrivateKey = privateKey;
        }

        /// <summary>
        /// The client certificate, PEM encoded.
        /// </summary>
        public string ClientCertificate { get; }

        /// <summary>
        /// The client private key, PEM encoded (encrypted with the file's password when one was
        /// given for a PKCS#12 file).
        /// </summary>
        public string PrivateKey { get; }

        /// <summary>
        /// The certificate authority certificates, one PEM block after another.
        /// </summary>
        public string GetCaChain()
        {
            return caChain;
        }
    }
}
