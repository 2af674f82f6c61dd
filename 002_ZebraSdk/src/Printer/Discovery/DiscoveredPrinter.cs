using System;
using System.Collections.Generic;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A printer found by a discoverer: its address and the data it reported when it was found.
    /// </summary>
    public abstract class DiscoveredPrinter
    {
        /// <summary>
        /// The address the printer was found at (IP address, symbolic name, MAC address...).
        /// </summary>
        protected String address;

        /// <summary>
        /// The discovery data, by name; each kind of printer fills it with what it found.
        /// </summary>
        protected Dictionary<String, String> discoSettings = new Dictionary<String, String>();

        /// <summary>
        /// Creates a discovered printer found at <paramref name="address"/>.
        /// </summary>
        protected DiscoveredPrinter(String address)
        {
            this.address = address;
        }

        /// <summary>
        /// The address the printer was found at.
        /// </summary>
        public String Address
        {
            get { return address; }
        }

        /// <summary>
        /// The data the printer reported when it was discovered, by name (e.g. "MODEL",
        /// "HARDWARE_ADDRESS").
        /// </summary>
        public Dictionary<String, String> DiscoveryDataMap
        {
            get { return discoSettings; }
        }

        /// <summary>
        /// Returns a new connection to the printer.
        /// </summary>
        public abstract Connection GetConnection();

        /// <summary>
        /// The address of the printer.
        /// </summary>
        public override String ToString()
        {
            return address;
        }
    }
}
