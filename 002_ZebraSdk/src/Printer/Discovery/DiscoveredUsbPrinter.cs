using Zebra.Sdk.Comm;
using System;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Internal;
using System.Collections.Generic;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    ///  A discovered printer using USB.
    /// </summary>
    public class DiscoveredUsbPrinter : DiscoveredPrinter
    {
        /// <summary>
        /// Construct a new DiscoveredUsbPrinter from the symbolic name.
        /// </summary>
        /// <param name="symbolicName"> The symbolic name of the printer (unique address).</param>
        public DiscoveredUsbPrinter(String symbolicName) : base(symbolicName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The discovery map is replaced wholesale by what UsbUtils loads for this symbolic
                // name.
                this.discoSettings = new UsbUtils().LoadDeviceIdMap(symbolicName);
            }
            else
            {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }

        }
        public DiscoveredUsbPrinter(String symbolicName, Dictionary<String, String>? attributes) : base(symbolicName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // With null attributes, the map from the base constructor is kept. Otherwise the
                // caller's dictionary is used directly, not copied.
                if(attributes != null)
                {
                    this.discoSettings = attributes;
                }
                // Dictionary.Add throws ArgumentException if the map already holds ADDRESS. When
                // attributes were given, the added entry also appears in the caller's dictionary.
                discoSettings.Add("ADDRESS", symbolicName);
            }
            else
            {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }

        }

        /// <summary>
        /// Returns a new connection.
        /// </summary>
        /// <returns> The new connection .</returns>
        public override Connection GetConnection()
        {
            // Returns null rather than throwing when UsbConnection rejects the address.
            Connection connection = null;
            try
            {
                connection = new UsbConnection(address);
            }
            catch (ConnectionException)
            {
                //This means that the printer is USB discoverable but not compatible through the SDK
                //Return null as a result
            }
            return connection;
        }

    }
}
