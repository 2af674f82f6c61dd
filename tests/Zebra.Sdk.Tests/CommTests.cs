/*
 * Tests the Zebra.Sdk connection layer against a StandIn device and bare TcpListeners. It covers
 * how ConnectionBuilderInternal turns a description into a connection, how a multichannel
 * connection falls back to its status channel, and when SendAndWaitForResponse stops reading. The
 * static constructor registers the connection types once for the whole class, with
 * ClaimsOnceConnection first. Each test gets its own StandIn, shut down in Dispose.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Tests
{
    public class CommTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own device.
        /// </summary>
        private readonly StandIn printer = new StandIn();

        static CommTests()
        {
            // A claimant that never opens, ahead of the types and order ConnectionBuilder.InitializeClasses
            // registers on every OS.
            ConnectionBuilderInternal.AddConnectionType(typeof(ClaimsOnceConnection));
            ConnectionBuilderInternal.AddConnectionType(typeof(MultichannelTcpConnection));
            ConnectionBuilderInternal.AddConnectionType(typeof(TcpConnection));
            ConnectionBuilderInternal.AddConnectionType(typeof(TcpStatusConnection));
        }

        public void Dispose()
        {
            printer.Dispose();
        }

        /// <summary>
        /// A bare host means TCP on 9100, and TCP_STATUS defaults to 9200. Multichannel fills in
        /// 9100 and 9200, and an empty first port keeps 9100 while using the given status port.
        /// Case and surrounding spaces are normalised.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", "TCP:127.0.0.1:9100")]
        [InlineData(" tcp:localhost:6101 ", "TCP:localhost:6101")]
        [InlineData("TCP_STATUS:127.0.0.1", "TCP_STATUS:127.0.0.1:9200")]
        [InlineData("MULTICHANNEL_TCP:127.0.0.1", "MULTICHANNEL_TCP:127.0.0.1:9100:9200")]
        [InlineData("multichannel_tcp:127.0.0.1::9201", "MULTICHANNEL_TCP:127.0.0.1:9100:9201")]
        [InlineData("MULTICHANNEL_TCP:127.0.0.1:9101:9201", "MULTICHANNEL_TCP:127.0.0.1:9101:9201")]
        public void BuilderAcceptsEachForm(string description, string built)
        {
            Assert.Equal(built, ConnectionBuilderInternal.Build(description).ToString());
        }

        [Theory]
        [InlineData("BT:11:22:33:44:55:66")]
        [InlineData("TCP_STATUS:")]
        [InlineData("not a printer")]
        public void BuilderRejectsStringNothingClaims(string description)
        {
            Assert.Throws<ConnectionException>(() => ConnectionBuilderInternal.Build(description));
        }

        [Fact]
        public void BuilderTakesFirstClaimantThatOpens()
        {
            string description = "127.0.0.1:" + printer.RawPort;
            // ClaimsOnceConnection claims this exact string and then fails to open, so the builder
            // moves on and returns a TcpConnection, left closed.
            ClaimsOnceConnection.Claimed = description;

            Connection connection = ConnectionBuilderInternal.Build(description);

            Assert.IsType<TcpConnection>(connection);
            Assert.False(connection.Connected);
        }

        [Fact]
        public void MultichannelFallsBackToStatusChannel()
        {
            // The raw port is a free port with nothing listening, so only the status channel can
            // answer the SGD query.
            Connection connection = Open(ConnectionBuilderInternal.Build($"MULTICHANNEL_TCP:127.0.0.1:{Ports.Free()}:{printer.StatusPort}"));

            Assert.Equal("V92.21.39Z", SGD.GET("appl.name", connection));
            connection.Close();
        }

        /// <summary>
        /// Without a terminator and with 100 ms completion, reading stops in the second of silence
        /// after part1. A quote terminator is already met in part1. "2\"" only ends part2, so both
        /// parts are read within 10000 ms.
        /// </summary>
        [Theory]
        [InlineData(null, 100, "\"part1")]
        [InlineData("\"", 10000, "\"part1")]
        [InlineData("2\"", 10000, "\"part1part2\"")]
        public void SendAndWaitForResponseStopsAtTerminatorOrSilence(string terminator, int completionTimeout, string expected)
        {
            using TcpListener device = StartDevice("\"part1", "part2\"");
            Connection connection = Open(new TcpConnection("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port));

            byte[] reply = connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes("query"), 10000, completionTimeout, terminator);

            Assert.Equal(expected, Encoding.UTF8.GetString(reply));
            connection.Close();
        }

        /// <summary>
        /// Timed on Environment.TickCount64, the clock the timeouts are counted on: at least the
        /// initial timeout, and less than the completion timeout.
        /// </summary>
        [Fact]
        public void SendAndWaitForResponseGivesUpAfterInitialTimeout()
        {
            Connection connection = Open(new TcpConnection("127.0.0.1", printer.RawPort));
            long start = Environment.TickCount64;

            // Nothing comes back for a setvar, so the 300 ms initial timeout ends the wait well
            // before the 5000 ms completion timeout.
            byte[] reply = connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes("! U1 setvar \"a.b\" \"1\"\r\n"), 300, 5000, null);

            Assert.Empty(reply);
            Assert.InRange(Environment.TickCount64 - start, 300, 4999);
            connection.Close();
        }

        private static Connection Open(Connection connection)
        {
            connection.TimeToWaitForMoreData = 100;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A device that answers the first data it gets with two parts a second apart: far longer than
        /// the short completion timeout, far shorter than the long one, so no row rests on the machine's speed.
        /// </summary>
        private static TcpListener StartDevice(string first, string second)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts one client and reads one byte before answering. It then holds the socket for
            // two more seconds, so the reader meets silence rather than a closed connection.
            Task.Run(async () =>
            {
                using TcpClient client = await listener.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                stream.ReadByte();
                await stream.WriteAsync(Encoding.UTF8.GetBytes(first));
                await Task.Delay(1000);
                await stream.WriteAsync(Encoding.UTF8.GetBytes(second));
                await Task.Delay(2000);
            });
            return listener;
        }

        /// <summary>
        /// A connection type that claims one string and never opens.
        /// </summary>
        private class ClaimsOnceConnection : ConnectionA
        {
            /// <summary>
            /// Static, so a test sets it before Build constructs the connection.
            /// </summary>
            internal static string Claimed;

            /// <summary>
            /// Any other description throws NotMyConnectionDataException, which lets the builder go
            /// on to the next registered type.
            /// </summary>
            protected ClaimsOnceConnection(ConnectionInfo connectionInfo)
            {
                if (connectionInfo.GetMyData() != Claimed)
                {
                    throw new NotMyConnectionDataException("not claimed");
                }
            }

            public override void Open()
            {
                throw new ConnectionException("never opens");
            }
        }
    }
}
