using System.Net;
using System.Net.Sockets;
using BackOfficeStandIn;
using LormeDor.Front.Plugin.DeliveryStick;
using LormeDor.Front.Plugin.DeliveryStick.Models;
using LormeDor.Front.Plugin.DeliveryStick.Properties;
using Newtonsoft.Json;
using Xunit;

namespace DeliveryStick.Tests
{
    /// <summary>
    /// IikoApiClient against the back-office stand-in on 127.0.0.1, with the settings pointing at it.
    /// </summary>
    public sealed class IikoApiClientTests : IDisposable
    {
        private static readonly Guid Product = Guid.NewGuid();

        private readonly BackOfficeServer _server;

        public IikoApiClientTests()
        {
            TestHost.Install();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new BackOfficeServer("cook", "secret", new[]
            {
                new Entity { Id = Guid.NewGuid(), RootType = "Account", Name = "Кухня" },
                new Entity { Id = Guid.NewGuid(), RootType = "MeasureUnit", Name = "кг" }
            }, TextWriter.Null);
            _server.Start(port);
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
            Assert.True(result.Valid, result.ErrorMessage);
            var row = Assert.Single(client.GetStoreReport().StoreReportItemDto);
            Assert.Equal((result.DocumentNumber, Product.ToString()), (row.DocumentNum, row.Product));
        }

        [Fact]
        public void WrongLoginFailsTheCalls()
        {
            Configuration.Default.IikoPassword = "wrong";
            var client = IikoApiClient.Instance;

            Assert.Throws<JsonReaderException>(() => client.GetAccountEntities());
            Assert.Null(client.ProductionDocument(new ProductionDocumentModel
            {
                Items = { new ProductionDocumentItem { ProductId = Product, Amount = 1 } }
            }));
        }
    }
}
