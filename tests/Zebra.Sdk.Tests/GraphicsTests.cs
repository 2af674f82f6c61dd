using System.Drawing;
using System.Drawing.Imaging;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PrinterStandIn;
using Xunit;
using Zebra.Sdk.Certificate;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Tests
{
    [Collection("Console")]
    public class GraphicsTests
    {
        private static MemoryStream Png(int width, int height, Func<int, int, Color> pixel)
        {
            using Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bitmap.SetPixel(x, y, pixel(x, y));
                }
            }
            MemoryStream png = new MemoryStream();
            bitmap.Save(png, ImageFormat.Png);
            // The stream is rewound so the converter reads the PNG from its start.
            png.Position = 0;
            return png;
        }

        /// <summary>
        /// Black where x + 2y is divisible by 3, a pattern that shifts from row to row, so every
        /// bit position in a row is tested.
        /// </summary>
        private static bool IsBlack(int x, int y) => (x + 2 * y) % 3 == 0;

        [Fact]
        public void ImageToGrfAndBackKeepsPixelsWhenWidthIsNotAMultipleOf8()
        {
            // The 10-pixel rows do not fill whole bytes, and the result is 4 bytes long; GrfToPng
            // needs the width and height passed back in to rebuild the rows.
            byte[] grf = PngToGrfConverter.PngToGrf(Png(10, 3, (x, y) => IsBlack(x, y) ? Color.Black : Color.White));
            Assert.Equal(4, grf.Length);

            using Bitmap back = new Bitmap(new MemoryStream(GrfToPngConverter.GrfToPng(new MemoryStream(grf), 10, 3)));
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 10; x++)
                {
                    // A pixel with brightness under 0.5 counts as black.
                    Assert.Equal(IsBlack(x, y), back.GetPixel(x, y).GetBrightness() < 0.5f);
                }
            }

            // Into a plain stream (the ~DG form) each row is padded to whole bytes.
            MemoryStream rows = new MemoryStream();
            // Each all-black 10-pixel row becomes 10 set bits and 6 padding bits, 1111 1111 1100
            // 0000, that is 0xFF 0xC0, repeated for the 3 rows.
            DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(Png(10, 3, (x, y) => Color.Black)), rows);
            Assert.Equal(new byte[] { 0xFF, 0xC0, 0xFF, 0xC0, 0xFF, 0xC0 }, rows.ToArray());
        }

        /// <summary>
        /// A fully transparent pixel prints no dots even though its colour is black; opaque
        /// mid-grey on 16 × 8 = 128 pixels should set about half of them, between 56 and 72.
        /// </summary>
        [Theory]
        [InlineData(0x00000000, 0, 0)]
        [InlineData(unchecked((int)0xFF808080), 56, 72)]
        public void DitheringPrintsDotsInProportionToDarkness(int argb, int minDots, int maxDots)
        {
            byte[] grf = PngToGrfConverter.PngToGrf(Png(16, 8, (x, y) => Color.FromArgb(argb)));
            // Dots are counted as set bits across all bytes.
            int dots = grf.Sum(b => System.Numerics.BitOperations.PopCount(b));
            Assert.InRange(dots, minDots, maxDots);
        }

        [Fact]
        public void TextFileIsNotAnImage()
        {
            using TempFolder folder = new TempFolder();
            string path = folder.File("image.txt", "not an image");
            ArgumentException e = Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage(path));
            Assert.Equal("Invalid image", e.Message);
        }

        /// <summary>
        /// The drive E: is added when it is missing, and the extension is dropped. The 5 in the
        /// header matches the 5-byte font, and the font bytes follow the header unchanged.
        /// </summary>
        [Theory]
        [InlineData("E:ASDF.TTF", "~DYE:ASDF,B,T,5,,")]
        [InlineData("FONT", "~DYE:FONT,B,T,5,,")]
        public void FontIsWrappedInDownloadCommand(string name, string header)
        {
            byte[] font = { 0, 1, 0, 0, 0xFF };
            MemoryStream output = new MemoryStream();
            FontConverterZpl.SaveAsTtfPrinterFont(new MemoryStream(font), output, name);
            Assert.Equal(Encoding.ASCII.GetBytes(header).Concat(font), output.ToArray());
        }

        /// <summary>
        /// Runs the command line, ADDRESS standing for a new printer stand-in, and returns the
        /// stand-in's state once <paramref name="done"/> holds for it.
        /// </summary>
        private static PrinterState RunAgainstPrinter(string line, Func<PrinterState, bool> done)
        {
            using StandIn printer = new StandIn();
            (string output, int code) = Cli.Line(line.Replace("ADDRESS", printer.Address));
            Assert.True(code == 0, output);
            printer.Eventually(() => done(printer.State));
            return printer.State;
        }

        [Fact]
        public void GraphicCommandStoresTheScaledGraphicOnThePrinter()
        {
            using TempFolder folder = new TempFolder();
            // A 10 × 3 black image is scaled by -x 12 -y 2 to 12 × 2: each row is 12 set bits plus
            // 4 padding bits, FF F0, and there are two rows.
            string path = folder.File("logo.png", Png(10, 3, (x, y) => Color.Black).ToArray());

            PrinterState state = RunAgainstPrinter("graphic " + path + " -p ADDRESS -n R:LOGO.GRF -x 12 -y 2", s => s.Files.ContainsKey("R:LOGO.GRF"));

            Assert.Equal(new byte[] { 0xFF, 0xF0, 0xFF, 0xF0 }, state.Files["R:LOGO.GRF"]);
        }

        [Fact]
        public void GraphicCommandSavesTheGraphicAndClosesTheFile()
        {
            using TempFolder folder = new TempFolder();
            string path = folder.File("logo.png", Png(10, 3, (x, y) => Color.Black).ToArray());
            string saved = Path.Combine(folder.Path, "logo.grf");

            // The ~DG text shows 6 bytes in all, 2 per row, and three FFC0 rows, the same rows as
            // the stream test above.
            Assert.Equal(0, Cli.Run("graphic", path, "-s", saved).Code);

            using FileStream file = new FileStream(saved, FileMode.Open, FileAccess.Read, FileShare.None);
            Assert.Equal("~DGE:IMG.GRF,6,2,FFC0FFC0FFC0", new StreamReader(file).ReadToEnd());
        }

        [Fact]
        public void ConvertFontCommandStoresTheFontOnThePrinterAsTteByItsExtension()
        {
            using TempFolder folder = new TempFolder();
            // The bytes include command-like text, CR LF and 0xFF, all of which must reach the
            // printer unchanged; Latin1 maps each character to exactly one byte.
            byte[] font = Encoding.Latin1.GetBytes("\0\u0001~DG^XA! U1 \r\n\u00ff");
            string path = folder.File("arial.tte", font);

            // The .tte extension decides the stored name E:FONT.TTE.
            PrinterState state = ReadOnlyFile.While(path, () => RunAgainstPrinter("convertfont " + path + " -p ADDRESS", s => s.Files.ContainsKey("E:FONT.TTE")));

            Assert.Equal(font, state.Files["E:FONT.TTE"]);
        }

        /// <summary>
        /// Static initializers run in textual order, so CaKey must stay above Ca, whose creation
        /// uses it.
        /// </summary>
        private static readonly RSA CaKey = RSA.Create(2048);
        private static readonly X509Certificate2 Ca = CreateCa();

        private static X509Certificate2 CreateCa()
        {
            CertificateRequest request = new CertificateRequest("CN=test ca", CaKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The basic constraints mark the certificate as a CA and are marked critical.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // Starting the validity a day back makes the CA valid as soon as it is created.
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
        }

        private static X509Certificate2 Client(string name, RSA key)
        {
            CertificateRequest request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The client validity of 10 days lies within the CA's 30 days; the 16 bytes of a new
            // Guid serve as the serial number.
            return request.Create(Ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(10), Guid.NewGuid().ToByteArray());
        }

        private static ZebraCertificateInfo Parse(byte[] file, string alias, string password)
        {
            return CertificateParser.ParseCertificate(new MemoryStream(file), alias, password);
        }

        /// <summary>
        /// A PKCS#12 file with two keys named "a" and "b", their certificates and the CA.
        /// </summary>
        private static byte[] Pkcs12(string password, out X509Certificate2 clientB)
        {
            // Keys and the certificate safe are encrypted with AES-256-CBC and a SHA-256 key
            // derivation of 1000 iterations.
            PbeParameters pbe = new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000);
            Pkcs12SafeContents keys = new Pkcs12SafeContents();
            Pkcs12SafeContents certificates = new Pkcs12SafeContents();
            certificates.AddCertificate(Ca);
            clientB = null;
            // The loop ends with alias "b", so clientB is the certificate issued for key "b".
            foreach (string alias in new[] { "a", "b" })
            {
                RSA key = RSA.Create(2048);
                X509Certificate2 client = Client("client " + alias, key);
                AsnWriter name = new AsnWriter(AsnEncodingRules.DER);
                name.WriteCharacterString(UniversalTagNumber.BMPString, alias);
                // The alias is stored as a BMPString in the PKCS#9 friendlyName attribute of each
                // shrouded key.
                keys.AddShroudedKey(key, password, pbe).Attributes.Add(new Pkcs9AttributeObject("1.2.840.113549.1.9.20", name.Encode()));
                certificates.AddCertificate(client);
                clientB = client;
            }
            Pkcs12Builder builder = new Pkcs12Builder();
            // The certificates go into a password-encrypted safe. The keys go into an unencrypted
            // safe, but each key is itself shrouded with the password, and the whole file is
            // sealed with a password MAC.
            builder.AddSafeContentsEncrypted(certificates, password, pbe);
            builder.AddSafeContentsUnencrypted(keys);
            builder.SealWithMac(password, HashAlgorithmName.SHA256, 1000);
            return builder.Encode();
        }

        /// <summary>
        /// A wrong password fails with CryptographicException, while the right password with alias
        /// "c", which the file does not contain, fails with ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(null, "wrong", typeof(CryptographicException))]
        [InlineData("c", "secret", typeof(ArgumentException))]
        public void Pkcs12WithWrongPasswordOrAliasFails(string alias, string password, Type error)
        {
            Assert.Throws(error, () => Parse(Pkcs12("secret", out _), alias, password));
        }

        [Fact]
        public void PemClientCertificateIsTheOneOfTheKeyEvenWhenSelfSigned()
        {
            string key = CaKey.ExportPkcs8PrivateKeyPem();
            // The key in the PEM input belongs to the CA certificate, so the self-signed CA
            // becomes the client certificate and no chain is left.
            ZebraCertificateInfo info = Parse(Encoding.ASCII.GetBytes(Ca.ExportCertificatePem() + "\n" + key + "\n"), null, null);

            Assert.Equal(Ca.ExportCertificatePem(), info.ClientCertificate);
            Assert.Equal(key, info.PrivateKey);
            Assert.Null(info.GetCaChain());
        }

        [Fact]
        public void Pkcs7WithoutKeyTakesTheNonCaCertificateAsClient()
        {
            X509Certificate2 client = Client("client", RSA.Create(2048));
            // The PKCS#7 file holds no key, so the client is picked as the certificate that is not
            // a CA, and the CA becomes the chain.
            byte[] p7b = new X509Certificate2Collection { Ca, client }.Export(X509ContentType.Pkcs7);
            ZebraCertificateInfo info = Parse(p7b, null, null);

            Assert.Equal(client.ExportCertificatePem(), info.ClientCertificate);
            Assert.Equal(Ca.ExportCertificatePem(), info.GetCaChain());
            Assert.Null(info.PrivateKey);
        }

        [Fact]
        public void CertificateCommandStoresCertificatesKeyAndKeyPasswordOnThePrinter()
        {
            using TempFolder folder = new TempFolder();
            string path = folder.File("client.p12", Pkcs12("secret", out X509Certificate2 clientB));

            // The test waits until the key password setting arrives, and the three files are then
            // expected to be stored already.
            PrinterState state = ReadOnlyFile.While(path, () => RunAgainstPrinter("certificate -c " + path + " -p ADDRESS -k secret -a b",
                s => s.Settings.GetValueOrDefault("wlan.private_key_password") == "secret"));

            Assert.Equal(clientB.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CLIENTCERT.NRD"]));
            // This succeeds only if the stored key is encrypted with "secret" and matches
            // clientB's certificate.
            Assert.NotNull(X509Certificate2.CreateFromEncryptedPem(clientB.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CLIENTKEY.NRD"]), "secret"));
            Assert.Contains(Ca.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CACERT.NRD"]));
            // The CA file must hold the CA but not the client certificate.
            Assert.DoesNotContain(clientB.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CACERT.NRD"]));
        }
    }
}
