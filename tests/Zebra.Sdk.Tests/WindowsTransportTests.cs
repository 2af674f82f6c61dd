/*
 * Checks the Windows-only transports on a machine where they are refused. Command lines must fail
 * with an OS message, and each connection class must either claim a connection string and then
 * refuse it for the OS, or decline it with NotMyConnectionDataException. The remaining tests reach
 * the parsing and filtering these transports rely on, calling private static members of
 * UsbDiscoverer through reflection and unwrapping TargetInvocationException so the assertions see
 * the real exception. Driver records, USB device ID strings, Zmotif serial numbers, MAC addresses
 * and card printer filtering are each checked against fixed inputs.
 */
using System.Reflection;
using Xunit;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Tests
{
    /// <summary>
    /// USB direct, print driver and Bluetooth: the logic they rest on, and their own OS checks,
    /// which decline them on this (non-Windows) machine.
    /// </summary>
    [Collection("Console")]
    public class WindowsTransportTests
    {
        /// <summary>
        /// Cli.Line splits on single spaces. The driver case shows --driver turning the bare
        /// printer name into a USB: connection string before it is refused.
        /// </summary>
        [Theory]
        [InlineData("status BT:11:22:33:44:55:66", "Operating system not supported for Bluetooth connections")]
        [InlineData("status MyPrinter --driver", "Connection string 'USB:MyPrinter' is not a supported connection type")]
        [InlineData("discover -u", "Unsupported OS")]
        [InlineData("discover -d", "Invalid OS")]
        [InlineData("discover -b", "Operating system not supported for Bluetooth discovery")]
        public void WindowsTransportsAreDeclinedHere(string line, string message)
        {
            (string output, int code) = Cli.Line(line);

            Assert.Contains(message, output);
            Assert.Equal(1, code);
        }

        /// <summary>
        /// A null message means the type is expected to decline the string. For example,
        /// BluetoothConnection declines BT_STATUS: while BluetoothStatusConnection declines BT:,
        /// and a bare name is claimed by BluetoothConnection.
        /// </summary>
        [Theory]
        [InlineData(typeof(UsbConnection), @"USB_DIRECT:\\?\usb#vid_0a5f&pid_00f2#xxb1234#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}", "Unsupported OS")]
        [InlineData(typeof(UsbConnection), "USB:MyPrinter", null)]
        [InlineData(typeof(BluetoothConnection), "BT:11:22:33:44:55:66", "Operating system not supported for Bluetooth connections")]
        [InlineData(typeof(BluetoothConnection), "MyPrinter", "Operating system not supported for Bluetooth connections")]
        [InlineData(typeof(BluetoothConnection), "BT_STATUS:11:22:33:44:55:66", null)]
        [InlineData(typeof(BluetoothStatusConnection), "BT_STATUS:11:22:33:44:55:66", "Operating system not supported for Bluetooth connections")]
        [InlineData(typeof(BluetoothStatusConnection), "BT:11:22:33:44:55:66", null)]
        [InlineData(typeof(MultichannelBluetoothConnection), "BT_MULTI:11:22:33:44:55:66", "Operating system not supported for Bluetooth connections")]
        [InlineData(typeof(MultichannelBluetoothConnection), "TCP:1.2.3.4", null)]
        [InlineData(typeof(DriverPrinterConnection), "USB:MyPrinter", null)]
        public void ConnectionStringsAreClaimedOrDeclined(Type type, string description, string claimedMessage)
        {
            // ThrowsAny accepts any exception type, so the exact type is asserted separately
            // below.
            Exception thrown = Assert.ThrowsAny<Exception>(() => Construct(type, description));

            if (claimedMessage == null)
            {
                Assert.IsType<NotMyConnectionDataException>(thrown);
            }
            else
            {
                Assert.IsType<ConnectionException>(thrown);
                Assert.Contains(claimedMessage, thrown.Message);
            }
        }

        [Fact]
        public void DriverRecordIsParsedIntoADiscoveredDriverPrinter()
        {
            // The tags come in the order DRIVERNAME, PORTNAMES, PRINTERNAME. The empty entry
            // between the two commas is dropped from PortNames, and the map joins the remaining
            // names with a comma.
            DiscoveredPrinterDriver printer = ParseDriverRecord("&&&DRIVERNAME:ZDesigner ZD420-203dpi ZPL&&&PORTNAMES:USB001,,USB002&&&PRINTERNAME:Front desk");

            Assert.Equal("Front desk", printer.PrinterName);
            Assert.Equal(new[] { "USB001", "USB002" }, printer.PortNames);
            Assert.Equal("ZDesigner ZD420-203dpi ZPL", printer.DiscoveryDataMap["DRIVER_NAME"]);
            Assert.Equal("USB001,USB002", printer.DiscoveryDataMap["PORT_NAMES"]);
        }

        /// <summary>
        /// Only the first port decides, and case does not matter. A lowercase usb003 in first place
        /// counts as USB, while USB003 after LPT1: does not.
        /// </summary>
        [Theory]
        [InlineData("&&&DRIVERNAME:D&&&PORTNAMES:usb003,LPT1:&&&PRINTERNAME:P", true)]
        [InlineData("&&&DRIVERNAME:D&&&PORTNAMES:LPT1:,USB003&&&PRINTERNAME:P", false)]
        public void OnlyTheFirstPortDecidesWhetherADriverPrinterIsOnUsb(string record, bool onUsb)
        {
            MethodInfo isOnUsb = typeof(UsbDiscoverer).GetMethod("PrinterIsOnUsbPort", BindingFlags.Static | BindingFlags.NonPublic);

            Assert.Equal(onUsb, (bool)isOnUsb.Invoke(null, new object[] { ParseDriverRecord(record) }));
        }

        [Fact]
        public void DriverRecordWithTagsOutOfOrderIsRefused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => ParseDriverRecord("&&&PRINTERNAME:P&&&PORTNAMES:USB001&&&DRIVERNAME:D"));
        }

        [Fact]
        public void DeviceIdMapTakesSymbolicNameThenDeviceIdAttributes()
        {
            UsbUtils usbUtils = new UsbUtils();
            string symbolicName = @"\\?\usb#vid_0a5f&pid_0085#xxb1234#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";

            // The device cannot be opened here, so the map holds what the symbolic name gives.
            Dictionary<string, string> map = usbUtils.LoadDeviceIdMap(symbolicName);
            // The expected map holds exactly seven keys. SN and CLASS add no entry, and the SERIAL
            // NUMBER value stops at its second colon, giving D4J2. The pid and vid come from the
            // symbolic name.
            usbUtils.AddDeviceIdArtributesToMap("MANUFACTURER:Zebra Technologies;COMMAND SET:ZPL;MDL:ZTC ZD420;SN:D4J1;SERIAL NUMBER:D4J2:x;CLASS:PRINTER;", ref map);

            Assert.Equal(new Dictionary<string, string>
            {
                ["SERIAL_NUMBER"] = "D4J2",
                ["ADDRESS"] = symbolicName,
                ["pid"] = "0085",
                ["vid"] = "0a5f",
                ["MFG"] = "Zebra Technologies",
                ["CMD"] = "ZPL",
                ["MODEL"] = "ZTC ZD420",
            }, map);
        }

        /// <summary>
        /// Only the first value is expected to change; 1234 and XXB1234 come back as given.
        /// </summary>
        [Theory]
        [InlineData("36200490", "06A050300042")]
        [InlineData("1234", "1234")]
        [InlineData("XXB1234", "XXB1234")]
        public void ZmotifSerialNumbersAreDecoded(string serialNumber, string decoded)
        {
            Assert.Equal(decoded, new UsbUtils().DecodeZmotifSerialNumber(serialNumber));
        }

        /// <summary>
        /// Twelve bare hex digits get colons and upper case, surrounding spaces are trimmed, and
        /// null stays null.
        /// </summary>
        [Theory]
        [InlineData("0022583c1a2b", "00:22:58:3C:1A:2B")]
        [InlineData(" 00:22:58:3c:1a:2b ", "00:22:58:3C:1A:2B")]
        [InlineData(null, null)]
        public void MacAddressesAreFormatted(string macAddress, string formatted)
        {
            Assert.Equal(formatted, new BluetoothHelper().FormatMacAddress(macAddress));
        }

        [Fact]
        public void MacAddressConvertsToItsNumber()
        {
            // The six bytes are read as one big-endian number, so 00 22 58 3C 1A 2B gives
            // 0x0022583C1A2B.
            Assert.Equal(0x0022583C1A2BUL, new BluetoothHelper().ConvertMacAddressToUlong("00:22:58:3C:1A:2B"));
        }

        /// <summary>
        /// A card model (ZXP Series 7, ZC300) or the CMD value ZMOTIF drops a printer. A null model
        /// with the lowercase zmotif is expected to be kept, as is ZD420 with ZPL.
        /// </summary>
        [Theory]
        [InlineData("ZXP Series 7", "ZPL", false)]
        [InlineData("ZC300", null, false)]
        [InlineData("ZD420", "ZMOTIF", false)]
        [InlineData(null, "zmotif", true)]
        [InlineData("ZD420", "ZPL", true)]
        public void CardPrintersAreFilteredOut(string model, string cmd, bool kept)
        {
            TestPrinter printer = new TestPrinter();
            printer.DiscoveryDataMap["MODEL"] = model;
            printer.DiscoveryDataMap["CMD"] = cmd;

            Assert.Equal(kept, new ZebraPrinterFilter().ShouldAddPrinter(printer));
        }

        /// <summary>
        /// A null manufacturer means the MFG key is left out of the dictionary rather than stored
        /// as null. Without that key, even zmotif does not make a card printer.
        /// </summary>
        [Theory]
        [InlineData("Zebra Card Printer", "ZPL", true)]
        [InlineData("Zebra Technologies", "zmotif", true)]
        [InlineData("Zebra Technologies", "ZPL", false)]
        [InlineData(null, "zmotif", false)]
        public void UsbCardPrintersAreRecognised(string manufacturer, string cmd, bool isCardPrinter)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string> { ["CMD"] = cmd };
            if (manufacturer != null)
            {
                attributes["MFG"] = manufacturer;
            }

            Assert.Equal(isCardPrinter, new UsbUtils().IsCardPrinter(attributes));
        }

        /// <summary>
        /// The connection constructors are non-public, so they are reached through Activator.
        /// Rethrowing the inner exception lets the test assert the constructor's own exception
        /// type.
        /// </summary>
        private static Connection Construct(Type type, string description)
        {
            try
            {
                return (Connection)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { new ConnectionInfo(description) }, null);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static DiscoveredPrinterDriver ParseDriverRecord(string record)
        {
            MethodInfo parse = typeof(UsbDiscoverer).GetMethod("CreateDiscoveredPrinterDriver", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                return (DiscoveredPrinterDriver)parse.Invoke(null, new object[] { record });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// The filter tests set only its DiscoveryDataMap, so GetConnection just returns null.
        /// </summary>
        private class TestPrinter : DiscoveredPrinter
        {
            public TestPrinter() : base("test")
            {
            }

            public override Connection GetConnection()
            {
                return null;
            }
        }
    }
}
