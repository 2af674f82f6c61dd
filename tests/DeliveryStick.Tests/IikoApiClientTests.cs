/*
 * Runs IikoApiClient against a BackOfficeServer in this process, over HTTPS on a loopback port.
 * The constructor installs a TestHost, checks that the PEM certificate and key exist, and starts
 * the server with one login and two entities. It then writes the server's address and credentials
 * into Configuration.Default. IikoApiClient.Instance is set to null in both the constructor and
 * Dispose, so no client from an earlier test carries over into the next.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using BackOfficeStandIn;
using LormeDor.Front.Plugin.DeliveryStick;
using LormeDor.Front.Plugin.DeliveryStick.Models;
using LormeDor.Front.Plugin.DeliveryStick.Properties;
using Newtonsoft.Json;
using Xunit;

namespace DeliveryStick.Tests
{
    /// <summary>
    /// IikoApiClient against the back-office stand-in over HTTPS on 127.0.0.1, with the settings
    /// pointing at it; the certificate and its trusted CA come from make-cert.sh.
    /// </summary>
    public sealed class IikoApiClientTests : IDisposable
    {
        private static readonly Guid Product = Guid.NewGuid();

        private readonly BackOfficeServer _server;

        public IikoApiClientTests()
        {
            TestHost.Install();
            // Resolves a certs folder three levels above the test's output folder.
            var certs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "certs"));
            if (!File.Exists(Path.Combine(certs, "server.pem")) || !File.Exists(Path.Combine(certs, "server.key")))
            {
                throw new FileNotFoundException(
                    $"No certificate for the back-office stand-in in {certs}: run stubs/BackOfficeStandIn/make-cert.sh as root first.");
            }
            // Binding port 0 makes the OS pick a free port, and the listener is stopped at once so
            // the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // One Account and one MeasureUnit entity: the first test expects only the Account name
            // back from GetAccountEntities.
            _server = new BackOfficeServer("cook", "secret", new[]
            {
                new Entity { Id = Guid.NewGuid(), RootType = "Account", Name = "Кухня" },
                new Entity { Id = Guid.NewGuid(), RootType = "MeasureUnit", Name = "кг" }
            }, TextWriter.Null);
            _server.Start(port, X509Certificate2.CreateFromPemFile(
                Path.Combine(certs, "server.pem"), Path.Combine(certs, "server.key")));
            Configuration.Default.IikoAddresServer = _server.BaseAddress;
            Configuration.Default.IikoLogin = "cook";
            Configuration.Default.IikoPassword = "secret";
            IikoApiClient.Instance = null;
        }

        public void Dispose()
        {
            _server.Dispose();
            IikoApiClient.Instance = null;
        }

        [Fact]
        public void ImportedDocumentIsListedInTheReport()
        {
            var client = IikoApiClient.Instance;

            Assert.Equal(new[] { "Кухня" }, client.GetAccountEntities().Select(e => e.Name));
            var result = client.ProductionDocument(new ProductionDocumentModel
            {
                DateIncoming = DateTime.Now,
                Items = { new ProductionDocumentItem { ProductId = Product, Amount = 2 } }
            });
            // ErrorMessage is the assertion message, shown when Valid is false.
            Assert.True(result.Valid, result.ErrorMessage);
            var row = Assert.Single(client.GetStoreReport().StoreReportItemDto);
            // The single report row must carry the document number the import returned and the
            // product id as a string.
            Assert.Equal((result.DocumentNumber, Product.ToString()), (row.DocumentNum, row.Product));
        }

        [Fact]
        public void WrongLoginFailsTheCalls()
        {
            // The server was started with "secret", so every call with this password is refused.
            Configuration.Default.IikoPassword = "wrong";
            var client = IikoApiClient.Instance;

            // A refused login shows up as a JSON parse failure in GetAccountEntities, while
            // ProductionDocument returns null.
            Assert.Throws<JsonReaderException>(() => client.GetAccountEntities());
            Assert.Null(client.ProductionDocument(new ProductionDocumentModel
            {
                Items = { new ProductionDocumentItem { ProductId = Product, Amount = 1 } }
            }));
        }
    }
}
