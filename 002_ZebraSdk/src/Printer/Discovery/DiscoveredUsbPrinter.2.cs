using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// This class represents a printer that has been discovered on the Usb interface.
    /// </summary>
    public class DiscoveredUsbPrinter : DiscoveredPrinter {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="symbolicName">A string that uniquely identifies a printer.</param>
        public DiscoveredUsbPrinter(string symbolicName) : base(symbolicName) {

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                // Device attributes come from the USB device id for this symbolic name; no ADDRESS
                // key is added here, unlike the other constructor.
                discoSettings = new UsbUtils().LoadDeviceIdMap(symbolicName, null);
            } else {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }
        }

        /// <summary>
        /// This constructor allows callers to pass in a pre-filled map of device attributes and add the device address.
        /// </summary>
        /// <param name="symbolicName">The symbolic name for the usb device.</param>
        /// <param name="attributes">A dictionary of attributes for this usb device.</param>
        public DiscoveredUsbPrinter(string symbolicName, Dictionary<string,string> attributes) : base(symbolicName) {

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                // A null attributes map keeps the dictionary the base class created, so ADDRESS is
                // still added to it.
                if (attributes != null) {
                    discoSettings = attributes;
                }

                // Dictionary.Add throws if the supplied attributes already contain ADDRESS.
                discoSettings.Add("ADDRESS", symbolicName);

            } else {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }
        }
        
        /// <summary>
        /// <inheritdoc cref="DiscoveredPrinter.GetConnection()"/>
        /// </summary>
        /// <returns><inheritdoc cref="DiscoveredPrinter.GetConnection()"/></returns>
        public override Connection GetConnection() {

            Connection connection = null;

            try {
                // Returns null rather than throwing when the USB connection fails; the exception
                // is only written to debug output.
                connection = new UsbConnection(address);
            } catch(ConnectionException e) {
                Debug.WriteLine(e.StackTrace);
                // squash this silently, return null.
            }
            return connection;
        }
    }
}
