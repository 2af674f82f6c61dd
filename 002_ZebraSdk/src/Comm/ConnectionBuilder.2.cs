using System;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Class for building connections from connection strings.
    /// <para>
    /// All connection strings are case-insensitive.
    /// </para>
    ///<para>
    /// <c>"TCP:ip[:port]" </c> will return a <c>TcpConnection</c>. The "ip" can be IP <c>or name</c>, and the optional "port" will be the port number to connect to (defaults to 9100).
    /// <example>
    /// Example:
    /// <c>
    /// "1.2.3.4"       <br />
    /// "1.2.3.4:9100"  <br />
    /// "MyServer"      <br />
    /// "MyServer:9100" <br />
    /// "TCP:MyServer"  <br />
    /// "TCP:1.2.3.4:9100" <br />
    /// </c>
    /// </example>
    /// </para>
    /// 
    /// <para>
    /// If your target platform is Windows (.NET Framework).
    /// <c>"USB:printerDriverName" </c> will return a <c>DriverPrinterConnection</c>. The "printerDriverName" is the printer usb driver name.
    /// <example>
    /// example:
    /// "USB:MyPrinter-203dpi ZPL",
    /// </example>
    /// </para>
    /// 
    /// <para>
    /// "bt:MACADDR:FRIENDLYNAME" will return a <c>BluetoothConnection</c>. MACADDR will be in the format 'aa:bb:cc:dd:ee:ff' where aa starts with the 2 least significant byte of the most significant byte. So
    /// an MACADDR of 10:00:20:30:40:50 would mean 10 is the most significant byte, and 20 is the second most significant, etc.. FRIENDLYNAME is not needed, but can be provided if tooling has such a field.<br />
    /// Whitespace NOT desired between sub-fields, just for easy reading for this documentation.<br />
    ///
    /// The format is "BT:MACADDR[:NAME]". Strings beginning with 'BT' are treated as Bluetooth connection strings.
    ///
    /// MACADDR - a six byte MAC address (where each byte is in form '%x' == 'aa:bb:cc:dd:ee:ff') (0-9,a-f)
    /// NAME - an optional name
    /// </para>
    /// 
    /// </summary>
    public class ConnectionBuilder
    {

        /// <summary>
        /// The private constructor means this class is only used through its static members.
        /// </summary>
        private ConnectionBuilder() { }

        /// <summary>
        /// Registers the connection types before the builder is first used.
        /// </summary>
        static ConnectionBuilder()
        {
            InitializeClasses();
        }

        /**
         * A helper function to initialize values for classes in which the <code>Connection</code> objects
         * refer to internally in this Singleton helper based factory pattern.
         * This helps to prevent self-reference, which can cause stack overflow errors at runtime into these
         * classes otherwise.
         */
        private static void InitializeClasses()
        {
            // Registration order matters. Multichannel Bluetooth is added before the plain
            // Bluetooth types so that its connection strings are claimed first.
            AddConnectionType(typeof(MultichannelTcpConnection));
            AddConnectionType(typeof(TcpConnection));
            AddConnectionType(typeof(TcpStatusConnection));
            // Driver, USB and Bluetooth types are registered only on Windows, and Bluetooth only
            // on Windows 10.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                AddConnectionType(typeof(DriverPrinterConnection));
                AddConnectionType(typeof(UsbConnection));

                // Add all bluetooth connection types.
                if ((new BluetoothHelper()).IsWindows10())
                {
                    // This class is both Bluetooth and Multichannel
                    // It must come before a similar BT connection string is added
                    AddConnectionType(typeof(MultichannelBluetoothConnection));

                    // Each insecure variant is added before its secure counterpart, following the
                    // same ordering rule.
                    AddConnectionType(typeof(BluetoothConnectionInsecure));
                    AddConnectionType(typeof(BluetoothConnection));

                    AddConnectionType(typeof(BluetoothStatusConnectionInsecure));
                    AddConnectionType(typeof(BluetoothStatusConnection));
                }
            }
        }

        public static void AddConnectionType(object c)
        {
            ConnectionBuilderInternal.AddConnectionType(c);
        }

        /**
         * Builds a {@link Connection} instance from a connection string. Supported strings are in the following formats:
         *  
         * <pre>
         * TCP:[IP or Domain][:port]
         * e.g. TCP:192.168.1.2
         * e.g. TCP:192.168.1.2:9100
         * e.g. TCP:printer.example:9100
         * 
         * MULTICHANNEL_TCP:[IP or Domain][:printing port][:status port]
         * e.g. MULTICHANNEL_TCP:192.168.1.2
         * e.g. MULTICHANNEL_TCP:192.168.1.2:9100
         * e.g. MULTICHANNEL_TCP:192.168.1.2::9200
         * e.g. MULTICHANNEL_TCP:192.168.1.2:9100:9200
         * e.g. MULTICHANNEL_TCP:printer.example:9100:9200
         * </pre>
         * 
         * @param descriptionString The connection string. Must follow the format given above.
         * @return The built {@link Connection} instance.
         *
         * @throws ConnectionException If the connection string is malformed, or names a Bluetooth connection on an unsupported operating system.
         */
        public static Connection Build(String descriptionString)
        {
            BluetoothHelper bluetoothHelper = new BluetoothHelper();

            // Bluetooth strings fail fast with a clear error on systems other than Windows 10;
            // every other string goes to the internal builder.
            if (bluetoothHelper.IsBluetoothConnectionString(descriptionString) && !bluetoothHelper.IsWindows10())
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }

            return ConnectionBuilderInternal.Build(descriptionString);
        }
    }
}
