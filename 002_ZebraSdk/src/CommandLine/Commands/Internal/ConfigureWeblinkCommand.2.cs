/*
 * Sets a printer's weblink server URL from the command line. Run reads the printer from the first
 * positional argument and the URL from the second, and builds a Connection through the overridable
 * CreateConnection. It passes the connection to a WeblinkConfigurator, then calls Configure with
 * the URL and an address strategy chosen from the -1 and -2 flags. Progress comes back through
 * WeblinkStateUpdater, a nested adapter whose overrides call delegate fields. Run fills those
 * fields with lambdas that write verbose output, using the messages table to turn each state into
 * text.
 */
using System;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Weblink;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using Zebra.Sdk.Comm;
using System.Collections.Generic;
using System.Text;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// A class for issuing weblink configuration commands.
    /// </summary>
    internal class ConfigureWeblinkCommand : Command
    {
        /// <summary>
        /// Positional indexes: the printer comes before the URL, matching the usage
        /// "&lt;printer&gt; &lt;URL&gt;".
        /// </summary>
        private const int CONNECTION_ARG_INDEX = 0;
        private const int WEBLINK_ADDRESS_INDEX = 1;

        private static Option FORCE_CONNECTION_1_OPTION = new Option("1", "force_location_1", "Force configuration of weblink location 1");
        private static Option FORCE_CONNECTION_2_OPTION = new Option("2", "force_location_2", "Force configuration of weblink location 2");

        /// <summary>
        /// Maps each configuration state to the line printed when that state is first reported.
        /// STARTING and RECONNECTING share the same text. A state missing from this table would
        /// make the lookup in Run throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<WeblinkConfigurationState, String> messages = new Dictionary<WeblinkConfigurationState, String>{
            { WeblinkConfigurationState.STARTING, "Connecting to printer" },
            { WeblinkConfigurationState.RETRIEVAL, "Retrieving settings" },
            { WeblinkConfigurationState.CONFIGURATION, "Configuring weblink settings" },
            { WeblinkConfigurationState.RESTARTING, "Restarting printer" },
            { WeblinkConfigurationState.RECONNECTING, "Connecting to printer" },
            { WeblinkConfigurationState.VERIFICATION, "Verifying connection to Zebra Weblink server" }
        };

        /// <summary>
        /// Assigned by Run from CreateConnection and passed to the configurator; it stays null
        /// until Run is called.
        /// </summary>
        protected Connection conn;

        #region Constructor
        public ConfigureWeblinkCommand() : base()
        {
            options.Add(FORCE_CONNECTION_1_OPTION);
            options.Add(FORCE_CONNECTION_2_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            groups.Add(TCP_USB_GROUP);
        }
        #endregion

        #region Command implementations

        public override string CommandName
        {
            get { return "weblink"; }
        }

        public override string Description
        {
            get { return "Configures the weblink address."; }
        }

        public override void Run(ParsedArguments opts)
        {
            string weblink = opts.GetArg(WEBLINK_ADDRESS_INDEX);
            // The printer argument goes through the base class's GetConnectionFromArgs, which
            // combines it with the selected connection option into the string that
            // CreateConnection expects.
            string connectionDetails = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));

            conn = CreateConnection(connectionDetails);

            WeblinkConfigurator configurator = new WeblinkConfigurator(conn);

            // NONE applies when neither flag is given. The checks are not exclusive: with both -1
            // and -2, the second assignment wins and location 2 is used.
            WeblinkAddressStrategy weblinkAddressStrategy = WeblinkAddressStrategy.NONE;
            if (opts.ContainsOption(FORCE_CONNECTION_1_OPTION))
            {
                weblinkAddressStrategy = WeblinkAddressStrategy.WEBLINK_LOCATION_1;
            }
            if (opts.ContainsOption(FORCE_CONNECTION_2_OPTION))
            {
                weblinkAddressStrategy = WeblinkAddressStrategy.WEBLINK_LOCATION_2;
            }

            try
            {
                // Holds the last reported state so repeated callbacks for the same state print
                // once. For example, STARTING, STARTING, RETRIEVAL prints "Connecting to printer"
                // and then "Retrieving settings".
                WeblinkConfigurationState? lastState = null;

                configurator.Configure(weblink, weblinkAddressStrategy, new WeblinkStateUpdater()
                {
                    updateState = newState => {
                        // Output depends on the configurator's Status at the moment of each
                        // callback. While it is RUNNING, only state text is printed. Each callback
                        // that arrives while it is COMPLETE prints a blank line and then the
                        // success line. Any other status prints nothing.
                        if (configurator.Status == ConfigurationStatus.RUNNING)
                        {
                            if (lastState == null || !lastState.Equals(newState))
                            {
                                lastState = newState;
                                VerbosePrint(messages[newState]);
                            }
                        }
                        else if (configurator.Status == ConfigurationStatus.COMPLETE)
                        {
                            VerbosePrint("");
                            VerbosePrint("Printer was successfully configured");
                        }
                    },
                    progressUpdate = message => {
                        // Progress messages are printed as they arrive, with no de-duplication.
                        VerbosePrint(message);
                    }
                });
            }
            catch (ZebraWeblinkException)
            {
                throw;
            }
        }

        /// <summary>
        /// Create the connection to the printer.
        /// </summary>
        /// <param name="connectionDetails">Connection string for desired printer, IP address to use TCP, useDriver
        /// if PrinterFactory.USB_DRIVER or if to use Bluetooth.</param>
        protected virtual Connection CreateConnection(string connectionDetails)
        {
            // Virtual so a subclass can supply a different Connection; by default it passes the
            // combined string to ConnectionBuilder.Build.
            return ConnectionBuilder.Build(connectionDetails);
        }

        protected override Range ExpectedArgRange
        {
            // Run reads both index 0 and index 1, so two positional arguments are required.
            get { return TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage("usage: " + CMD_PREFIX + " " + CommandName + " <printer> <URL> [<options>]\n"); }
        }

        #endregion

        /// <inheritdoc/>
        public override String GetExamples()
        {
            // Uses the same layout as the other commands' examples: a description line, then a
            // tab-indented command. The USB example names no connection option, and the last line
            // ends without a newline.
            StringBuilder examples = new StringBuilder();

            examples.Append("Configure weblink via ZDesigner Driver\n");
            examples.Append("\t" + CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" https://myserver/zebra/weblink/ --" + DRIVER_OPTION.LongName + "\n");

            examples.Append("Configure weblink via network\n");
            examples.Append("\t" + CMD_PREFIX + " " + CommandName + " 1.2.3.4 https://myserver/zebra/weblink/ --" + TCP_OPTION.LongName + "\n");

            examples.Append("Configure weblink via network, forcing location 1, with verbose logging\n");
            examples.Append("\t" + CMD_PREFIX + " " + CommandName + " 1.2.3.4 https://myserver/zebra/weblink/ --" + TCP_OPTION.LongName + " -1 --" + VERBOSE_OPTION.LongName + "\n");

            examples.Append("Configure weblink via Driverless USB\n");
            examples.Append("\t" + CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" https://myserver/zebra/weblink/ \n");

            examples.Append("Configure weblink via Bluetooth\n");
            examples.Append("\t" + CMD_PREFIX + " " + CommandName + " 11:22:33:44:55:66 https://myserver/zebra/weblink/ --" + BLUETOOTH_OPTION.LongName);

            return examples.ToString();
        }

        /// <summary>
        /// Adapts the abstract callback class to two delegate fields, so callers can supply lambdas
        /// through an object initializer instead of writing a subclass.
        /// </summary>
        internal class WeblinkStateUpdater : WeblinkConfigurationStateUpdater
        {
            internal Action<WeblinkConfigurationState> updateState;

            internal Action<string> progressUpdate;

            internal WeblinkStateUpdater()
            {
                // These defaults are set in the constructor; the object initializer in Run runs
                // afterwards and replaces both.
                updateState = this.UpdateState;

                progressUpdate = this.ProgressUpdate;
            }

            public override void UpdateState(WeblinkConfigurationState newState)
            {
                // Forwards to whichever delegate is stored in updateState when the configurator
                // calls back.
                updateState(newState);
            }

            public override void ProgressUpdate(string message)
            {
                progressUpdate(message);
            }
        }
    }
}
