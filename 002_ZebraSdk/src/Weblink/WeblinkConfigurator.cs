using System;
using System.Linq;
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Sets a printer's weblink address in one of its two weblink locations, then restarts the
    /// printer so that it takes the address into use.
    /// </summary>
    public class WeblinkConfigurator
    {
        /// <summary>
        /// The settings of weblink locations 1 and 2.
        /// </summary>
        private static readonly string[] LOCATION_SETTINGS = { "weblink.ip.conn1.location", "weblink.ip.conn2.location" };

        /// <summary>
        /// How long, in milliseconds, the printer has to come back after its restart.
        /// </summary>
        private static readonly long RESTART_TIMEOUT = 120000;

        private readonly Connection connection;

        /// <summary>
        /// Creates a configurator for the printer on <paramref name="connection"/>; it opens and
        /// closes the connection itself.
        /// </summary>
        public WeblinkConfigurator(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// How far the configuration has come.
        /// </summary>
        public ConfigurationStatus Status { get; private set; }

        /// <summary>
        /// Sets <paramref name="weblinkAddress"/> (an absolute https URL) in the location
        /// <paramref name="strategy"/> picks, restarts the printer, waits for it and checks that
        /// it holds the address; <paramref name="updater"/> is told each step.
        /// </summary>
        /// <exception cref="ZebraWeblinkException">If the address is malformed, no location can be
        /// used, the printer cannot be reached or does not keep the address.</exception>
        public void Configure(string weblinkAddress, WeblinkAddressStrategy strategy, WeblinkConfigurationStateUpdater updater)
        {
            if (!Uri.TryCreate(weblinkAddress, UriKind.Absolute, out Uri uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new ZebraWeblinkException("Invalid weblink address '" + weblinkAddress + "': an absolute https:// URL is required");
            }
            Status = ConfigurationStatus.CONFIGURING;
            Connection reconnected = null;
            try
            {
                updater.UpdateState(WeblinkConfigurationState.VERIFYING_CONNECTION);
                connection.Open();

                updater.UpdateState(WeblinkConfigurationState.ATTEMPTING_CONFIGURATION);
                string[] locations = LOCATION_SETTINGS.Select(setting => SGD.GET(setting, connection)).ToArray();
                for (int i = 0; i < locations.Length; i++)
                {
                    updater.ProgressUpdate("Weblink location " + (i + 1) + ": " + (locations[i].Length > 0 ? locations[i] : "(empty)"));
                }
                int location = ChooseLocation(strategy, locations, weblinkAddress);

                updater.UpdateState(WeblinkConfigurationState.PERFORMING_CONFIGURATION);
                updater.ProgressUpdate("Setting weblink location " + (location + 1) + " to " + weblinkAddress);
                SGD.SET(LOCATION_SETTINGS[location], weblinkAddress, connection);

                updater.UpdateState(WeblinkConfigurationState.RESTARTING_PRINTER);
                connection.Write(Encoding.UTF8.GetBytes("! U1 do \"device.reset\" \"\"\r\n"));

                updater.UpdateState(WeblinkConfigurationState.RESTABLISHING_CONNECTION);
                ReconnectionHandler handler = new ReconnectionHandler();
                connection.GetConnectionReestablisher(RESTART_TIMEOUT).ReestablishConnection(handler);
                reconnected = handler.Connection;

                updater.UpdateState(WeblinkConfigurationState.VALIDATING_WEBLINK_ADDRESS);
                string kept = SGD.GET(LOCATION_SETTINGS[location], reconnected);
                if (kept != weblinkAddress)
                {
                    throw new ZebraWeblinkException("The printer holds '" + kept + "' in weblink location " + (location + 1) + " after its restart, not " + weblinkAddress);
                }
                Status = ConfigurationStatus.CONFIGURED;
                updater.UpdateState(WeblinkConfigurationState.VALIDATING_WEBLINK_ADDRESS);
            }
            catch (Exception e) when (e is ConnectionException || e is TimeoutException)
            {
                throw new ZebraWeblinkException("Could not configure weblink: " + e.Message, e);
            }
            finally
            {
                Close(reconnected);
                Close(connection);
            }
        }

        /// <summary>
        /// Returns the index of the location to set: the one forced by <paramref name="strategy"/>,
        /// else the one already holding the address, else the first empty one.
        /// </summary>
        /// <exception cref="ZebraWeblinkException">If both locations hold other addresses.</exception>
        private static int ChooseLocation(WeblinkAddressStrategy strategy, string[] locations, string weblinkAddress)
        {
            if (strategy != WeblinkAddressStrategy.USE_EITHER)
            {
                return strategy == WeblinkAddressStrategy.LOCATION_1 ? 0 : 1;
            }
            int location = Array.IndexOf(locations, weblinkAddress);
            if (location < 0)
            {
                location = Array.FindIndex(locations, string.IsNullOrWhiteSpace);
            }
            if (location < 0)
            {
                throw new ZebraWeblinkException("Both weblink locations hold other addresses (" + string.Join(", ", locations) + "); force location 1 or 2 to replace one");
            }
            return location;
        }

        private static void Close(Connection connection)
        {
            try
            {
                connection?.Close();
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Keeps the connection of the printer that came back.
        /// </summary>
        private class ReconnectionHandler : PrinterReconnectionHandler
        {
            public Connection Connection { get; private set; }

            public void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion)
            {
                Connection = printer.Connection;
            }
        }
    }
}
