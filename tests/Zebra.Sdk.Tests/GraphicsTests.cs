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
using Zebra.Sdk.CommandLine.Internal;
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
            png.Position = 0;
            return png;
        }

        private static bool IsBlack(int x, int y) => (x + 2 * y) % 3 == 0;

        [Fact]
        public void ImageToGrfAndBackKeepsPixelsWhenWidthIsNotAMultipleOf8()
        {
            byte[] grf = PngToGrfConverter.PngToGrf(Png(10, 3, (x, y) => IsBlack(x, y) ? Color.Black : Color.White));
            Assert.Equal(4, grf.Length);

            using Bitmap back = new Bitmap(new MemoryStream(GrfToPngConverter.GrfToPng(new MemoryStream(grf), 10, 3)));
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 10; x++)
                {
                    Assert.Equal(IsBlack(x, y), back.GetPixel(x, y).GetBrightness() < 0.5f);
                }
            }

            // Into a plain stream (the ~DG form) each row is padded to whole bytes.
            MemoryStream rows = new MemoryStream();
            DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(Png(10, 3, (x, y) => Color.Black)), rows);
            Assert.Equal(new byte[] { 0xFF, 0xC0, 0xFF, 0xC0, 0xFF, 0xC0 }, rows.ToArray());
        }

        [Theory]
        [InlineData(unchecked((int)0xFFFFFFFF), 0, 0)]
        [InlineData(unchecked((int)0xFF000000), 128, 128)]
        [InlineData(0x00000000, 0, 0)]
        [InlineData(unchecked((int)0xFF808080), 56, 72)]
        public void DitheringPrintsDotsInProportionToDarkness(int argb, int minDots, int maxDots)
        {
            byte[] grf = PngToGrfConverter.PngToGrf(Png(16, 8, (x, y) => Color.FromArgb(argb)));
            int dots = grf.Sum(b => System.Numerics.BitOperations.PopCount(b));
            Assert.InRange(dots, minDots, maxDots);
        }

        [Fact]
        public void TextFileIsNotAnImage()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not an image");
            ArgumentException e = Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage(path));
            Assert.Equal("Invalid image", e.Message);
            File.Delete(path);
        }

        [Theory]
        [InlineData(true, "E:ASDF.TTF", "~DYE:ASDF,B,T,5,,")]
        [InlineData(false, "R:MY.TTE", "~DYR:MY,B,E,5,,")]
        [InlineData(true, "FONT", "~DYE:FONT,B,T,5,,")]
        public void FontIsWrappedInDownloadCommand(bool ttf, string name, string header)
        {
            byte[] font = { 0, 1, 0, 0, 0xFF };
            MemoryStream output = new MemoryStream();
            if (ttf)
            {
                FontConverterZpl.SaveAsTtfPrinterFont(new MemoryStream(font), output, name);
            }
            else
            {
                FontConverterZpl.SaveAsTtePrinterFont(new MemoryStream(font), output, name);
            }
            Assert.Equal(Encoding.ASCII.GetBytes(header).Concat(font), output.ToArray());
        }

        /// <summary>
        /// Runs the command line, ADDRESS standing for a new printer stand-in, and returns the
        /// stand-in's state once <paramref name="done"/> holds for it.
        /// </summary>
        private static PrinterState RunAgainstPrinter(string line, Func<PrinterState, bool> done)
        {
            using StandInPrinter printer = new StandInPrinter(PrinterState.Load(PrinterState.DefaultSettingsFile));
            printer.Start(0, 0);
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                ZebraCommandLine.Main(line.Replace("ADDRESS", "127.0.0.1:" + printer.RawPort).Split(' '));
                Assert.True(Environment.ExitCode == 0, output.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Environment.ExitCode = 0;
            }
            for (int i = 0; i < 40; i++)
            {
                lock (printer.State.SyncRoot)
                {
                    if (done(printer.State))
                    {
                        return printer.State;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("The printer stand-in did not get what the command sent.");
        }

        [Fact]
        public void GraphicCommandStoresTheScaledGraphicOnThePrinter()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Png(10, 3, (x, y) => Color.Black).ToArray());

            PrinterState state = RunAgainstPrinter("graphic " + path + " -p ADDRESS -n R:LOGO.GRF -x 12 -y 2", s => s.Files.ContainsKey("R:LOGO.GRF"));

            Assert.Equal(new byte[] { 0xFF, 0xF0, 0xFF, 0xF0 }, state.Files["R:LOGO.GRF"]);
            File.Delete(path);
        }

        [Fact]
        public void ConvertFontCommandStoresTheFontOnThePrinterAsTteByItsExtension()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tte");
            byte[] font = Encoding.Latin1.GetBytes("\0\u0001~DG^XA! U1 \r\n\u00ff");
            File.WriteAllBytes(path, font);

            PrinterState state = RunAgainstPrinter("convertfont " + path + " -p ADDRESS", s => s.Files.ContainsKey("E:FONT.TTE"));

            Assert.Equal(font, state.Files["E:FONT.TTE"]);
            File.Delete(path);
        }

        private static readonly RSA CaKey = RSA.Create(2048);
        private static readonly X509Certificate2 Ca = CreateCa();

        private static X509Certificate2 CreateCa()
        {
            CertificateRequest request = new CertificateRequest("CN=test ca", CaKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
        }

        private static X509Certificate2 Client(string name, RSA key)
        {
            CertificateRequest request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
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
            PbeParameters pbe = new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000);
            Pkcs12SafeContents keys = new Pkcs12SafeContents();
            Pkcs12SafeContents certificates = new Pkcs12SafeContents();
            certificates.AddCertificate(Ca);
            clientB = null;
            foreach (string alias in new[] { "a", "b" })
            {
                RSA key = RSA.Create(2048);
                X509Certificate2 client = Client("client " + alias, key);
                AsnWriter name = new AsnWriter(AsnEncodingRules.DER);
                name.WriteCharacterString(UniversalTagNumber.BMPString, alias);
                keys.AddShroudedKey(key, password, pbe).Attributes.Add(new Pkcs9AttributeObject("1.2.840.113549.1.9.20", name.Encode()));
                certificates.AddCertificate(client);
                clientB = client;
            }
            Pkcs12Builder builder = new Pkcs12Builder();
            builder.AddSafeContentsEncrypted(certificates, password, pbe);
            builder.AddSafeContentsUnencrypted(keys);
            builder.SealWithMac(password, HashAlgorithmName.SHA256, 1000);
            return builder.Encode();
        }

        [Fact]
        public void Pkcs12GivesKeyOfAliasWithItsCertificateAndTheRestAsChain()
        {
            ZebraCertificateInfo info = Parse(Pkcs12("secret", out X509Certificate2 clientB), "b", "secret");

            Assert.Equal(clientB.ExportCertificatePem(), info.ClientCertificate);
            Assert.StartsWith("-----BEGIN ENCRYPTED PRIVATE KEY-----", info.PrivateKey);
            Assert.NotNull(X509Certificate2.CreateFromEncryptedPem(info.ClientCertificate, info.PrivateKey, "secret"));
            Assert.Contains(Ca.ExportCertificatePem(), info.GetCaChain());
            Assert.DoesNotContain(clientB.ExportCertificatePem(), info.GetCaChain());
        }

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
            ZebraCertificateInfo info = Parse(Encoding.ASCII.GetBytes(Ca.ExportCertificatePem() + "\n" + key + "\n"), null, null);

            Assert.Equal(Ca.ExportCertificatePem(), info.ClientCertificate);
            Assert.Equal(key, info.PrivateKey);
            Assert.Null(info.GetCaChain());
        }

        [Fact]
        public void Pkcs7WithoutKeyTakesTheNonCaCertificateAsClient()
        {
            X509Certificate2 client = Client("client", RSA.Create(2048));
            byte[] p7b = new X509Certificate2Collection { Ca, client }.Export(X509ContentType.Pkcs7);
            ZebraCertificateInfo info = Parse(p7b, null, null);

            Assert.Equal(client.ExportCertificatePem(), info.ClientCertificate);
            Assert.Equal(Ca.ExportCertificatePem(), info.GetCaChain());
            Assert.Null(info.PrivateKey);
        }

        [Fact]
        public void CertificateCommandStoresCertificatesKeyAndKeyPasswordOnThePrinter()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Pkcs12("secret", out X509Certificate2 clientB));

            PrinterState state = RunAgainstPrinter("certificate -c " + path + " -p ADDRESS -k secret -a b",
                s => s.Settings.GetValueOrDefault("wlan.private_key_password") == "secret");

            Assert.Equal(clientB.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CLIENTCERT.NRD"]));
            Assert.NotNull(X509Certificate2.CreateFromEncryptedPem(clientB.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CLIENTKEY.NRD"]), "secret"));
            Assert.Contains(Ca.ExportCertificatePem(), Encoding.UTF8.GetString(state.Files["E:CACERT.NRD"]));
            File.Delete(path);
        }
    }
}
