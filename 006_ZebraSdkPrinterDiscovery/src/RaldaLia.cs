/*
 * Finds Bluetooth printers among the accessories attached through the iOS External Accessory
 * framework, opens byte streams to them, and converts images between PNG and packed one-bit
 * rasters. Discovery reports each accessory that lists the "com.zebra.rawport" protocol and
 * exposes a macAddress value, and its GetConnection yields a BluetoothConnection. That connection
 * stores a BluetoothZebraConnectorImpl in its inherited zebraConnector field. The connector's Open
 * picks the accessory whose MAC matches, wraps it in ZebraBluetoothSocket and connects it. Connect
 * must succeed before GetInputStream or GetOutputStream, since both use the session it creates.
 * The graphics half wraps Bitmap objects in ZebraImage, dithers them to one bit per pixel and
 * packs or unpacks rows of bits with the most significant bit first.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;

using System.Drawing;
using System.Linq;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Util.Internal;
using ExternalAccessory;
using Foundation;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Printer.Discovery
{
    public class BluetoothDiscoverer
    {
        /// <summary>
        /// Scans a snapshot of the connected accessories and compares each protocol string
        /// case-insensitively. A printer is reported once for each matching protocol string it
        /// lists. DiscoveryFinished runs after the whole scan. An exception thrown by the scan or
        /// by any handler callback, DiscoveryFinished included, reaches DiscoveryError as its
        /// message only.
        /// </summary>
        public static void FindPrinters(DiscoveryHandler discoveryHandler)
        {
            try
            {
                // ToList copies the current accessory set, so accessories that attach or detach
                // during the loop do not change the iteration.
                foreach (EAAccessory accessory in EAAccessoryManager.SharedAccessoryManager.ConnectedAccessories.ToList())
                {
                    foreach (string protocolString in accessory.ProtocolStrings)
                    {
                        if (protocolString.Equals("com.zebra.rawport", StringComparison.OrdinalIgnoreCase))
                        {
                            // The MAC is read by key-value lookup on the accessory. An accessory
                            // with a matching protocol but no macAddress value is skipped
                            // silently.
                            NSObject value = accessory.ValueForKey(new NSString("macAddress"));
                            if (value != null)
                            {
                                DiscoveredPrinterBluetooth printer = new DiscoveredPrinterBluetooth(value.ToString(), accessory.Name);
                                discoveryHandler.FoundPrinter(printer);
                            }
                        }
                    }
                }
                discoveryHandler.DiscoveryFinished();
            }
            catch (Exception e)
            {
                discoveryHandler.DiscoveryError(e.Message);
            }
        }
    }
    public class DiscoveredPrinterBluetooth : DiscoveredPrinter
    {
        public string FriendlyName { get; set; }

        /// <summary>
        /// The MAC goes to the base constructor, and Address is read back after the base has set
        /// it. This way the MAC_ADDRESS setting always equals the address the printer reports.
        /// </summary>
        public DiscoveredPrinterBluetooth(string macAddress, string friendlyName) : base(macAddress)
        {
            FriendlyName = friendlyName;
            discoSettings.Add("MAC_ADDRESS", Address);
            discoSettings.Add("FRIENDLY_NAME", friendlyName);
        }

        /**
         * Returns a connection used to communicate with this printer.
         *
         * @return a connection to the printer via Bluetooth.
         */
        public override Connection GetConnection()
        {
            // Only Address is passed on, so FriendlyName from discovery does not reach the
            // connection, whose own friendly name stays empty.
            return new BluetoothConnection(Address);
        }
    }
}
namespace Zebra.Sdk.Comm
{
    public class BluetoothConnection : ConnectionA
    {
        /// <summary>
        /// Default read timeout used by the MAC-only constructor and by the connection-string
        /// constructor.
        /// </summary>
        private const int MAX_TIMEOUT_FOR_READ = 10000;
        protected string macAddress;

        private static string GetConnectionBuilderPrefix()
        {
            return "BT";
        }


        /// <summary>
        /// Delay that Close sleeps before closing an open connection. The reestablisher copies it
        /// to the replacement connection.
        /// </summary>
        public int TimeToWaitBeforeClose { get; set; } = 5000;
        /// <summary>
        /// Starts empty, and Close sets it back to empty. No shown code assigns any other value, so
        /// ToString and SimpleConnectionName end with an empty name.
        /// </summary>
        protected string friendlyName = "";

        protected BluetoothConnection() { }

        /// <summary>
        /// Tries three patterns in order: a colon-separated MAC with an optional "BT:" prefix, then
        /// text containing "mB=...&amp;", then any colon-free token with an optional prefix. In
        /// each pattern, capture group 2 holds the address.
        /// </summary>
        protected BluetoothConnection(Internal.ConnectionInfo connectionInfo)
        {
            // Only this constructor sets the multipart wait. The other constructors leave it at
            // whatever the base class holds.
            multipartTimeToWaitAfterSend = 5000;

            List<string> matches = RegexUtil.GetMatches("^\\s*(" + GetConnectionBuilderPrefix() + ":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\\s*$", connectionInfo.GetMyData());

            if (matches.Count < 3)
            {
                matches = RegexUtil.GetMatches("(.*)mB=(.*?)&(.*)", connectionInfo.GetMyData());

                if (!matches.Any())
                {
                    // Example: "BT:00112200FFBB" fails the first pattern because it has no colons
                    // between the hex pairs. It has no "mB=", so it fails the second too. It
                    // matches here, with group 2 equal to "00112200FFBB".
                    matches = RegexUtil.GetMatches("^\\s*(" + GetConnectionBuilderPrefix() + ":)?([^:]+)\\s*$", connectionInfo.GetMyData());

                    if (!matches.Any())
                    {
                        throw new NotMyConnectionDataException("BT Connection doesn't understand " + connectionInfo.GetMyData());
                    }
                }
            }

            // The connector and the MACAddress property share this formatted value. The
            // connector's accessory lookup compares against exactly this text.
            var hexAddress = BluetoothHelper.FormatMacAddress(matches[2]);
            zebraConnector = new BluetoothZebraConnectorImpl(hexAddress, ConnectionChannel.Printing);
            macAddress = hexAddress;
            // Strings parsed here always get the default timeouts. Custom values are possible only
            // through the three-argument constructor.
            maxTimeoutForRead = MAX_TIMEOUT_FOR_READ;
            timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
        }

        public BluetoothConnection(string macAddress) : this(macAddress, MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /// <summary>
        /// The address is formatted twice, once for the connector and once for the stored field, so
        /// both receive the same normalized text.
        /// </summary>
        public BluetoothConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
            : this(new BluetoothZebraConnectorImpl(BluetoothHelper.FormatMacAddress(macAddress), ConnectionChannel.Printing), BluetoothHelper.FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        /// <summary>
        /// Stores the connector and address exactly as given, without formatting. Callers supplying
        /// their own connector must pass an address in the form they want reported.
        /// </summary>
        protected BluetoothConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            this.zebraConnector = zebraConnector;
            this.macAddress = macAddress;
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
        }

        /// <summary>
        /// Sleeps for TimeToWaitBeforeClose (5000 by default) only while Connected, so closing an
        /// already closed connection returns at once. The friendly name is cleared in both cases
        /// before the base close runs.
        /// </summary>
        public override void Close()
        {
            if (Connected)
            {
                Sleeper.Sleep((long)TimeToWaitBeforeClose);
            }

            friendlyName = "";
            base.Close();
        }

        /// <summary>
        /// Returns "Bluetooth:" + MAC address + ":" + friendly name.
        /// </summary>
        public override string ToString()
        {
            // With the usual empty friendly name, the result is "Bluetooth:" followed by the
            // address and a trailing bare colon.
            return "Bluetooth:" + MACAddress + ":" + FriendlyName;
        }

        public override string SimpleConnectionName
        {
            get
            {
                return MACAddress + ":" + FriendlyName;
            }
        }


        /// <summary>
        /// Get the Mac address for this Bluetooth connection.
        /// </summary>
        public string MACAddress
        {
            get
            {
                return macAddress;
            }
        }

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <returns>the friendly name of the Bluetooth connection.</returns>
        public string FriendlyName
        {
            get
            {
                return friendlyName;
            }
        }

        /// <summary>
        /// The reestablisher keeps this connection only to copy its address and settings into a new
        /// one. The threshold goes to the base reestablisher.
        /// </summary>
        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new BluetoothConnectionReestablisher(this, thresholdTime);
        }

        /// <summary>
        /// Returns one byte as 0 to 255, or -1 when the underlying stream has nothing. Any failure
        /// is rethrown as ConnectionException with the original exception kept as the inner one.
        /// </summary>
        public override int ReadChar()
        {
            try
            {
                return inputStream.BaseStream.ReadByte();
            }
            catch (Exception e)
            {
                throw new Comm.ConnectionException(e.Message, e);
            }
        }

        /// <summary>
        /// Length is truncated to int. When the base stream is the socket's queue-backed
        /// InputStream, reading Length can pull up to 1024 bytes from the device and pauses
        /// briefly.
        /// </summary>
        public override int BytesAvailable()
        {
            return (int)inputStream.BaseStream.Length;
        }
    }
    /// <summary>
    /// Static facade: the constructor is private, and every public member forwards to
    /// ConnectionBuilderInternal.
    /// </summary>
    public class ConnectionBuilder
    {
        private ConnectionBuilder()
        {

        }


        /// <summary>
        /// Registers the TCP variants and Bluetooth with the internal builder, in that order.
        /// </summary>
        private static void InitializeClasses()
        {
            AddConnectionType(typeof(MultichannelTcpConnection));
            AddConnectionType(typeof(TcpConnection));
            AddConnectionType(typeof(TcpStatusConnection));
            AddConnectionType(typeof(BluetoothConnection));
        }
        /// <summary>
        /// Add a new type of connection to be used with the connection builder.  Be sure that this object
        /// contains a public static string named BUILDER_PREFIX and a constructor that accepts a connectionInfo.  If it does not, the builder
        /// will not be able to construct this connection type
        /// </summary>
        /// <param name="o">The type of connection to be constructed.</param>
        public static void AddConnectionType(object o) { ConnectionBuilderInternal.AddConnectionType(o); }

        /// <summary>
        /// Builds a connection from a connection string.
        ///	There are currently 4 types of Connctions:
        ///	TCP Connection:  ex. "TCP:192.168.1.101:9100"
        ///	TCP Connection with a range of ports:  ex. "TCP:192.168.1.101[9100-9101]"
        ///	TCP Connection with multiple channels:  ex. "TCP:192.168.1.101[9100,9101]" (if printer has printing port set to 9100, and status set to 9101)
        ///	Bluetooth Connection:  ex. "BT:00112200FFBB" (or without "BT:")
        /// </summary>
        /// <param name="descriptionString">The destination address of the connection.</param>
        /// <returns>A new connection based on specified address</returns>

        public static Connection Build(String descriptionString)
        {
            return ConnectionBuilderInternal.Build(descriptionString);
        }


    }
}
namespace Zebra.Sdk.Comm.Internal
{
    internal class BluetoothConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        public BluetoothConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        /// <summary>
        /// Builds a fresh Bluetooth connection with the same address, read timeouts and close
        /// delay; the friendly name is not carried over. It then waits for the printer through the
        /// base helper and passes a Link-OS printer and its firmware version to the handler.
        /// </summary>
        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            // The cast holds when this object came from
            // BluetoothConnection.GetConnectionReestablisher. Any other connection type throws
            // InvalidCastException here.
            BluetoothConnection btPrinterConnection = (BluetoothConnection)zebraPrinterConnection;
            string macAddress = btPrinterConnection.MACAddress;
            int maxTimeOutForRead = btPrinterConnection.MaxTimeoutForRead;
            int timeToWaitForMoreData = btPrinterConnection.TimeToWaitForMoreData;

            Connection conn = new BluetoothConnection(macAddress, maxTimeOutForRead, timeToWaitForMoreData);
            ((BluetoothConnection)conn).TimeToWaitBeforeClose = btPrinterConnection.TimeToWaitBeforeClose;
            // This call must come before CreateLinkOsPrinter, because the printer object is built
            // on the same new connection after it answers.
            string fwVer = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(conn);
            ZebraPrinterLinkOs zebraPrinterLink = Printer.ZebraPrinterFactory.CreateLinkOsPrinter(Printer.ZebraPrinterFactory.GetInstance(conn));
            handler.PrinterOnline(zebraPrinterLink, fwVer);
        }
    }
}
namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothZebraConnectorImpl : ZebraConnector
    {
        private readonly String macAddress;
        /// <summary>
        /// Defaults to the printing channel. Only the constructor below can switch it to the status
        /// channel.
        /// </summary>
        private readonly String channelId = BluetoothUuids.PRINTING_CHANNEL_ID;

        public BluetoothZebraConnectorImpl(String macAddress, ConnectionChannel channel)
        {
            this.macAddress = macAddress;
            if (channel == ConnectionChannel.Status)
            {
                channelId = BluetoothUuids.STATUS_CHANNEL_ID;
            }
        }

        private bool Connected { get; set; }

        /// <summary>
        /// Returns null, not an exception, when no connected accessory matches the stored MAC.
        /// IOException from connecting becomes ConnectionException carrying only the message.
        /// </summary>
        public ZebraSocket Open()
        {
            try
            {
                var x = EAAccessoryManager.SharedAccessoryManager;
                List<EAAccessory> accessoryList = EAAccessoryManager.SharedAccessoryManager.ConnectedAccessories.ToList();

                EAAccessory zebraPrinter = GetZebraPrinter(accessoryList);

                if (zebraPrinter != null)
                {
                    ZebraBluetoothSocket socket = new ZebraBluetoothSocket(zebraPrinter);

                    socket.Connect();

                    return socket;
                }
                else
                {
                    return null;
                }
            }
            catch (IOException e)
            {
                throw new ConnectionException(e.Message);
            }
        }

        /// <summary>
        /// Returns the first match in the framework's accessory order, so of two entries with the
        /// same MAC only the first is used.
        /// </summary>
        private EAAccessory GetZebraPrinter(List<EAAccessory> accessoryList)
        {
            foreach (EAAccessory accessory in accessoryList)
            {
                if (IsZebraPrinter(accessory))
                {
                    return accessory;
                }
            }

            return null;
        }

        /// <summary>
        /// Both conditions must hold for the same accessory: the raw port protocol and a macAddress
        /// equal to the stored one, ignoring case. The stored text must therefore match the
        /// accessory's own format apart from case.
        /// </summary>
        private bool IsZebraPrinter(EAAccessory accessory)
        {
            foreach (string protocols in accessory.ProtocolStrings)
            {
                NSObject extMacAddress = accessory.ValueForKey(new NSString("macAddress"));

                if (extMacAddress != null &&
                    protocols.Equals("com.zebra.rawport", StringComparison.OrdinalIgnoreCase)
                    && macAddress.Equals(extMacAddress.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
namespace Zebra.Sdk.Comm.Internal
{
    class ZebraBluetoothSocket : ZebraSocket
    {
        internal const String BLUETOOTH_PROTOCOL_STRING = "com.zebra.rawport";
        /// <summary>
        /// Set from tempZebraPrinter on each Connect. This holds the accessory actually given to
        /// EASession.
        /// </summary>
        private EAAccessory zebraPrinter;
        private readonly EAAccessory tempZebraPrinter;
        private EASession session;

        /// <summary>
        /// Derives from MemoryStream only to be a Stream. Its bytes live in fifo, and Length,
        /// ReadByte and Read are overridden, so the memory buffer itself stays empty.
        /// </summary>
        class InputStream : MemoryStream
        {
            NSInputStream stream;
            /// <summary>
            /// Holds bytes that Length pulled from the device but that no read has consumed yet.
            /// </summary>
            Queue fifo;

            public InputStream(NSInputStream stream)
            {
                this.stream = stream;
                fifo = new Queue();
            }

            /// <summary>
            /// Reading Length refills the queue from the device when it is empty. If no bytes
            /// arrive, the result is -1, which here means nothing is available now rather than end
            /// of stream.
            /// </summary>
            public override int ReadByte()
            {
                int result = -1;

                if (Length > 0)
                {
                    result = 0xFF & (byte)fifo.Dequeue();
                }
                return result;
            }

            public int Read(byte[] destination)
            {
                return this.Read(destination, 0, destination.Length);
            }

            /// <summary>
            /// Queued bytes are served first without touching the device. Example: with 5 bytes
            /// queued and count 10, it returns 5, and the next call reads directly from the
            /// NSInputStream. A -1 from the device is passed through unchanged.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                if (fifo.Count > 0)
                {
                    int read = fifo.Count < count ? fifo.Count : count;

                    for (int i = 0; i < read; i++)
                    {
                        buffer[offset + i] = (byte)fifo.Dequeue();
                    }

                    return read;
                }
                else
                {
                    byte[] temp = new byte[count];

                    nint ibytesread = stream.Read(temp, (nuint)count);
                    int bytesread = (int)ibytesread;
                    if (bytesread == -1)
                    {
                        return -1;
                    }

                    for (int i = 0; i < bytesread; i++)
                    {
                        buffer[offset + i] = temp[i];
                    }
                    return bytesread;
                }
            }

            /// <summary>
            /// A getter with side effects. If the queue is empty, it reads up to 1024 bytes into it
            /// and sleeps 10 ms, then reports the queue size. A read error of -1 is reported as 0.
            /// </summary>
            public override long Length
            {
                get
                {
                    if (fifo.Count > 0)
                        return fifo.Count;

                    int read = 0;
                    byte[] buff = new byte[1024];
                    int result = Read(buff);
                    read += result;
                    for (int i = 0; i < result; i++)
                    {
                        fifo.Enqueue(buff[i]);
                    }
                    Sleeper.Sleep(10);
                    return read >= 0 ? read : 0;
                }
            }
        }

        class OutputStream : MemoryStream
        {
            NSOutputStream stream;

            public OutputStream(NSOutputStream stream)
            {
                this.stream = stream;
            }

            public override void WriteByte(byte value)
            {
                Write(new byte[] { value });
            }

            /// <summary>
            /// Sends the data in chunks of at most 1024 bytes. Before each chunk it polls
            /// HasSpaceAvailable every 100 ms for up to 3000 ms, then writes whether or not space
            /// appeared. Example: 2500 bytes fully accepted go out as 1024, 1024 and 452. A partial
            /// write advances the offset only by the count actually written.
            /// </summary>
            public void Write(byte[] source)
            {
                int offset = 0;

                while (offset < source.Length)
                {
                    int maxTimeout = 3000;
                    int timeout = Math.Abs(Environment.TickCount);

                    while (!stream.HasSpaceAvailable() && Math.Abs(Environment.TickCount) < timeout + maxTimeout)
                    {
                        Sleeper.Sleep(100);
                    }

                    int count = Math.Min(1024, source.Length - offset);

                    int bytesWritten = WriteInternal(source, offset, count);
                    // Every chunk is followed by a 50 ms pause, so a large buffer costs at least
                    // 50 ms per 1024 bytes.
                    Sleeper.Sleep(50);

                    if (bytesWritten <= 0)//exception path here
                    {
                        offset = -1;
                        throw new IOException("Error writing to connection.");
                    }

                    offset += bytesWritten;

                }
            }

            /// <summary>
            /// A negative offset is treated as 0, and an offset past the end selects nothing.
            /// Example: a 10-byte buffer with offset 12 gives an empty array, and the chunk loop
            /// then writes nothing. A negative count also yields an empty array through Take.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                if (offset < 0) { offset = 0; }
                if (offset > buffer.Length - 1) { offset = buffer.Length; }
                int c = count;
                if (c < 0) { c = 0; }
                if (c + offset > buffer.Length - 1) { c = (buffer.Length - offset); }
                Write((buffer.Skip(offset).Take(count)).ToArray());
            }

            /// <summary>
            /// Returns the NSOutputStream result, where zero or a negative value is what Write
            /// turns into an IOException.
            /// </summary>
            public int WriteInternal(byte[] buffer, int offset, int count)
            {
                return (int)stream.Write(buffer, offset, (nuint)count);
            }
        }

        /// <summary>
        /// Only remembers the accessory. No session or stream exists until Connect.
        /// </summary>
        public ZebraBluetoothSocket(EAAccessory zebraPrinter)
        {
            tempZebraPrinter = zebraPrinter;
        }

        /// <summary>
        /// Creates the session for the raw port protocol and schedules both streams on the main run
        /// loop before opening them. It then runs the current run loop for half a second and polls
        /// every 30 ms, for up to 3000 ms, while either stream is still opening. Unless both
        /// streams end up Open, the session is torn down and IOException is thrown.
        /// </summary>
        public void Connect()
        {
            SetupControllerForAccessory();
            session = new EASession(zebraPrinter, BLUETOOTH_PROTOCOL_STRING);
            if (session != null)
            {
                int elapsedTime = 0;

                session.InputStream.Schedule(NSRunLoop.Main, NSRunLoop.NSDefaultRunLoopMode);
                session.InputStream.Open();

                session.OutputStream.Schedule(NSRunLoop.Main, NSRunLoop.NSDefaultRunLoopMode);
                session.OutputStream.Open();

                // When Connect runs on the main thread, this is where the scheduled streams get
                // their run loop time to process open events.
                NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(.5f));

                while ((session.InputStream.Status == NSStreamStatus.Opening || session.OutputStream.Status == NSStreamStatus.Opening) && elapsedTime < 3000)
                {
                    Sleeper.Sleep(30);
                    elapsedTime += 30;
                }

                if (!(session.InputStream.Status == NSStreamStatus.Open && session.OutputStream.Status == NSStreamStatus.Open))
                {
                    Close();
                    // Close sets session to null synchronously, so this loop ends on its first
                    // check.
                    while (session != null)
                    {
                        Sleeper.Sleep(30);
                    }
                    throw new IOException("Could not connect to device.");
                }
            }
            else
            {
                throw new IOException("Create session failed");
            }
        }

        /// <summary>
        /// Disposes any accessory left from a previous Connect, then takes the one given to the
        /// constructor.
        /// </summary>
        private void SetupControllerForAccessory()
        {
            if (zebraPrinter != null)
            {
                zebraPrinter.Dispose();
                zebraPrinter = null;
            }
            zebraPrinter = tempZebraPrinter;
        }

        /// <summary>
        /// Unschedules and closes both streams before disposing the session. Because session
        /// becomes null, a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (session != null)
            {
                session.InputStream.Unschedule(NSRunLoop.Main, NSRunLoop.NSDefaultRunLoopMode);
                session.InputStream.Close();

                session.OutputStream.Unschedule(NSRunLoop.Main, NSRunLoop.NSDefaultRunLoopMode);
                session.OutputStream.Close();

                session.Dispose();
                session = null;
            }
        }

        /// <summary>
        /// Each call wraps a new adapter around the session stream and needs a successful Connect
        /// first.
        /// </summary>
        public BinaryWriter GetOutputStream()
        {
            return new BinaryWriter(new OutputStream(session.OutputStream));
        }

        /// <summary>
        /// Each call makes a new InputStream with its own empty queue, so bytes buffered by an
        /// earlier reader are not visible to a new one.
        /// </summary>
        public BinaryReader GetInputStream()
        {
            return new BinaryReader(new InputStream(session.InputStream));
        }
    }
}
namespace Zebra.Sdk.Graphics
{
    /// <summary>
    /// Every overload builds a ZebraImage, so argument checks and exceptions come from the matching
    /// ZebraImage constructor.
    /// </summary>
    public class ZebraImageFactory
    {
        private ZebraImageFactory() { }
        /// <summary>
        /// Gets a ZebraImageI object that will wrap a Bitmap object.
        /// </summary>
        /// <param name="image">The Bitmap object to be wrapped.</param>
        /// <returns>A ZebraImageI object</returns>
        public static ZebraImageI GetImage(Image image)
        {
            return new ZebraImage(image);
        }
        /// <summary>
        /// Gets a ZebraImageI object that will wrap a Bitmap object.
        /// </summary>
        /// <param name="fullPath">A Path to where the image is stored on disk.</param>
        /// <returns>A ZebraImageI object</returns>
        public static ZebraImageI GetImage(string fullPath)
        {
            return new ZebraImage(fullPath);
        }
        /// <summary>
        /// Gets a ZebraImageI object that will wrap a Bitmap object.
        /// </summary>
        /// <param name="imageData">a stream containing the bytes of the image.</param>
        /// <returns>A ZebraImageI object</returns>
        public static ZebraImageI GetImage(Stream imageData)
        {
            return new ZebraImage(imageData);
        }
    }
}
namespace Zebra.Sdk.Graphics.Internal
{
    class GrfToPngConverter
    {
        /// <summary>
        /// Treats the input as width times height bits packed most significant bit first, and
        /// returns the image encoded as PNG.
        /// </summary>
        public static byte[] GrfToPng(Stream grfData, int width, int height)
        {
            using (Image retval = GetImage(grfData, width, height))
            {
                return ImageToByteArray(retval);
            }
        }
        private static Image GetImage(Stream grfData, int width, int height)
        {
            int bitOffset = 0;
            BitmapData data = null;
            // Bits run on across row boundaries because bitOffset is never reset per line. Example
            // with width 10: row 0 uses byte 0 and the first 2 bits of byte 1, and row 1 starts at
            // bit 2 of byte 1.
            Image retVal = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
            try
            {
                data = ((Bitmap)retVal).LockBits(new Rectangle(0, 0, retVal.Width, retVal.Height),
                                            ImageLockMode.ReadWrite,
                                            retVal.PixelFormat);

                byte[] raster = new byte[data.Height * data.Stride];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, raster, 0, raster.Length);
                // If the stream runs out, ReadByte's -1 becomes 0xFF, so every missing pixel reads
                // as a set bit.
                byte b = (byte)grfData.ReadByte();
                for (int line = 0; line < height; line++)
                {
                    for (int pixel = 0; pixel < width; pixel++)
                    {
                        bool bit = GetBit(b, bitOffset);
                        bitOffset++;
                        if (bitOffset > 7)
                        {
                            bitOffset = 0;
                            b = (byte)grfData.ReadByte();
                        }
                        // Rows in the bitmap are Stride bytes apart, and GDI+ pads rows to a
                        // multiple of 4 bytes. Example: width 10 needs 2 bytes of pixels but is
                        // addressed with a stride of 4.
                        int index = line * data.Stride + pixel / 8;
                        BitArray bits = new BitArray(new byte[] { raster[index] });
                        // BitArray numbers bits from the least significant end, so pixel 0 maps to
                        // BitArray bit 7, the 0x80 bit. A set source bit is stored as index 0, and
                        // a clear bit as index 1.
                        bits.Set(7 - pixel % 8, !bit); // Stupidly, .NET doesn't flip the bits!.
                        bits.CopyTo(raster, index);
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(raster, 0, data.Scan0, raster.Length);

            }
            finally
            {
                // The bits are unlocked even when filling fails, so the bitmap is not left locked
                // when an exception propagates.
                if (data != null)
                {
                    ((Bitmap)retVal).UnlockBits(data);
                }
            }
            return retVal;
        }

        private static byte[] ImageToByteArray(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Index 0 gives mask 0x80 and index 7 gives 0x01. The modulo keeps larger indexes within
        /// one byte.
        /// </summary>
        private static bool GetBit(byte b, int index)
        {
            int mask = 1 << (7 - (index % 8));
            return (b & ((byte)mask)) != 0;
        }
    }
}
namespace Zebra.Sdk.Graphics.Internal
{
    class PngToGrfConverter
    {
        /// <summary>
        /// Buffers the whole input, decodes it, and dithers it through the wrapping ZebraImage into
        /// a memory stream. Any failure, including a bad image format, is rethrown as IOException
        /// with the original as the inner exception.
        /// </summary>
        public static byte[] PngToGrf(Stream pngData)
        {
            try
            {
                using (MemoryStream ms = PngStreamToMemoryStream(pngData))
                {
                    using (Image pngImage = Image.FromStream(ms))
                    {
                        MemoryStream retVal = new MemoryStream();
                        using (NaughtyBitOutputStream nbos = new NaughtyBitOutputStream(retVal))
                        {
                            DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(pngImage), nbos);

                            return retVal.ToArray();
                        }
                    }

                }
            }
            catch (Exception e)
            {
                throw new IOException(e.Message, e);
            }
        }

        /// <summary>
        /// Copies one byte at a time until -1, then rewinds, so Image.FromStream reads from the
        /// start. The caller's using block keeps this stream open for the image's whole lifetime,
        /// which GDI+ requires.
        /// </summary>
        private static MemoryStream PngStreamToMemoryStream(Stream pngData)
        {
            MemoryStream retVal = new MemoryStream();
            int b = 0;
            while ((b = pngData.ReadByte()) != -1)
            {
                retVal.WriteByte((byte)b);
            }
            retVal.Position = 0;
            return retVal;
        }

    }
}
namespace Zebra.Sdk.Graphics.Internal
{
    class ZebraImage : ZebraImageInternal, ZebraImageI, IDisposable
    {
        /// <summary>
        /// Owned by this object. It is disposed by Dispose and replaced, with the old one disposed,
        /// by a successful ScaleImage.
        /// </summary>
        private Image image;
        private bool disposedValue = false; // To detect redundant calls


        /// <summary>
        /// GetRGB and WriteDitheredPng cast this image to Bitmap, so an Image of another kind is
        /// accepted here but fails there.
        /// </summary>
        public ZebraImage(Image image)
        {
            this.image = image ?? throw new ArgumentException("Image arg cannot be null");
        }

        /// <summary>
        /// ArgumentException and IOException, including file-not-found, are rethrown unchanged. Any
        /// other failure, such as denied access, becomes ArgumentException wrapping the original.
        /// </summary>
        public ZebraImage(String imageFilePath)
        {
            if (string.IsNullOrEmpty(imageFilePath))
            {
                throw new ArgumentException("Image path arg cannot be null");
            }
            try
            {
                using (FileStream fs = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
                {
                    image = new Bitmap(fs);
                }
            }
            catch (Exception e)
            {
                if ((e is ArgumentException) || (e is IOException))
                {
                    throw;
                }
                else
                {
                    throw new ArgumentException(e.Message, e);
                }
            }
            if (image == null)
            {
                throw new IOException("Unknown image type");
            }
        }

        public ZebraImage(Stream imageStream)
        {
            if (imageStream == null)
            {
                throw new ArgumentException("Image stream arg cannot be null");
            }
            image = new Bitmap(imageStream);
            if (image == null)
            {
                throw new IOException("Unknown image type");
            }
        }

        public int Height
        {
            get
            {
                return image.Height;
            }
        }

        public int Width
        {
            get
            {
                return image.Width;
            }
        }

        /// <summary>
        /// Only an index at or beyond Height returns null. A negative index reaches GetPixel, which
        /// throws.
        /// </summary>
        public int[] GetRow(int rowIndex)
        {
            if (rowIndex >= Height)
            {
                return null;
            }
            int[] vals = new int[Width];
            GetRGB(0, rowIndex, Width, 1, vals, 0, Width);
            return vals;
        }

        /// <summary>
        /// Copies a width by height block as packed ARGB ints. Rows are scanSize entries apart,
        /// starting at offset. Example: width 3, height 2, offset 1, scanSize 5 fills entries 1 to
        /// 3, then 6 to 8.
        /// </summary>
        public void GetRGB(int startX, int startY, int width, int height, int[] rgbArray, int offset, int scanSize)
        {
            if (rgbArray == null)
            {
                rgbArray = new int[offset + (height * scanSize)];
            }
            int pixelWalker = offset;
            int nextRowInRgbArray = offset;
            for (int y = startY; y < startY + height; y++)
            {
                for (int x = startX; x < startX + width; x++)
                {
                    rgbArray[pixelWalker++] = ((Bitmap)image).GetPixel(x, y).ToArgb();
                }
                nextRowInRgbArray += scanSize;
                pixelWalker = nextRowInRgbArray;
            }
        }

        public bool ScaleImage(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return false;

            // The old image is disposed and replaced, and false is returned for any size that is
            // not positive, leaving the image unchanged.
            Image imageFinal = new Bitmap(width, height);

            using (var g = System.Drawing.Graphics.FromImage(imageFinal))
            {
                // The full source rectangle is drawn into the new size, so the aspect ratio
                // follows the requested dimensions. Example: 100x50 scaled to 50x50 is squashed
                // horizontally.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                Rectangle destinationRectangle = new Rectangle(0, 0, width, height);
                g.DrawImage(image, destinationRectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);

                image.Dispose();
                image = imageFinal;
                return true;
            }
        }

        /// <summary>
        /// Base64 text is pure ASCII, so the UTF-8 result has one byte per character, which is 4
        /// bytes for every started group of 3 PNG bytes.
        /// </summary>
        public byte[] GetDitheredB64EncodedPng()
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                WriteDitheredPng(writer.BaseStream);
                string result = Convert.ToBase64String(((MemoryStream)writer.BaseStream).ToArray(), Base64FormattingOptions.None);
                return Encoding.UTF8.GetBytes(result);
            }
        }

        /// <summary>
        /// The dithered output is expected as rows padded to whole bytes. Example: width 10 gives 1
        /// + 1 = 2 bytes per row. Those rows are then copied into a one-bit bitmap with GDI+ stride
        /// padding, and the bitmap is saved as PNG.
        /// </summary>
        public void WriteDitheredPng(Stream destinationStream)
        {
            using (BinaryWriter bwriter = new BinaryWriter(new MemoryStream()))
            {
                DitheredImageProvider.GetDitheredImage(this, bwriter.BaseStream);
                int rowWidthInBytes = (Width / 8) + ((Width % 8) == 0 ? 0 : 1);
                using (Image convertedToMonoChrome = new Bitmap(image.Width, image.Height, PixelFormat.Format1bppIndexed))
                {
                    RemovePixelPaddingFromRaster(Width, Height, bwriter.BaseStream, convertedToMonoChrome, rowWidthInBytes);
                    convertedToMonoChrome.Save(destinationStream, ImageFormat.Png);
                }
            }
        }

        private void RemovePixelPaddingFromRaster(int width, int height, Stream ditheredBytes, Image bufferedImage, int rowWidthInBytes)
        {
            byte[] ditheredData = ((MemoryStream)ditheredBytes).ToArray();
            BitmapData data = null;
            try
            {
                data = ((Bitmap)bufferedImage).LockBits(new Rectangle(0, 0, bufferedImage.Width, bufferedImage.Height),
                                           ImageLockMode.ReadWrite,
                                           bufferedImage.PixelFormat);

                byte[] raster = new byte[data.Height * data.Stride];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, raster, 0, raster.Length);

                byte bgB = 0;
                for (int line = 0; line < data.Height; line++)
                {
                    for (int pixel = 0; pixel < data.Width; pixel++)
                    {
                        bgB = ditheredData[line * rowWidthInBytes + pixel / 8];
                        bgB = (byte)(((bgB & (1 << (7 - (pixel % 8)))) != 0) ? 1 : 0);
                        int index = line * data.Stride + pixel / 8;
                        BitArray bits = new BitArray(new byte[] { raster[index] });
                        bits.Set(7 - pixel % 8, Convert.ToBoolean(bgB));
                        bits.CopyTo(raster, index);
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(raster, 0, data.Scan0, raster.Length);

            }
            finally
            {
                if (data != null)
                    ((Bitmap)bufferedImage).UnlockBits(data);
            }
        }

        /// <summary>
        /// No finalizer exists, so the image is released only through this call. Repeated calls are
        /// ignored because disposedValue is set on the first.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (image != null)
                        image.Dispose();
                }
                disposedValue = true;
            }
        }
    }
}
