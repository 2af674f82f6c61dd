/*
 * Static entry point that turns a connection description string into a Connection by forwarding
 * both type registrations and builds to ConnectionBuilderInternal, after a Bluetooth platform
 * check.
 */
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    public class ConnectionBuilder
    {
        private ConnectionBuilder()
        {

        }

        /// <summary>
        /// TCP types are registered on every platform, driver and USB types only on Windows, and
        /// the five Bluetooth types only when the helper also reports Windows 10.
        /// </summary>
        private static void InitializeClasses()
        {
            AddConnectionType(typeof(MultichannelTcpConnection));
            AddConnectionType(typeof(TcpConnection));
            AddConnectionType(typeof(TcpStatusConnection));

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                AddConnectionType(typeof(DriverPrinterConnection));
                AddConnectionType(typeof(UsbConnection));
                BluetoothHelper bluetoothHelper = new();

                if (bluetoothHelper.IsWindows10())
                {
                    AddConnectionType(typeof(MultichannelBluetoothConnection));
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

        /// <summary>
        /// Bluetooth description strings are refused up front with ConnectionException when the
        /// host is not Windows 10; every other string is handed to ConnectionBuilderInternal
        /// unchanged.
        /// </summary>
        public static Connection Build(string descriptionString)
        {
            BluetoothHelper helper = new();
            if (helper.IsBluetoothConnectionString(descriptionString) && !helper.IsWindows10())
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }

            return ConnectionBuilderInternal.Build(descriptionString);
        }
    }
}
