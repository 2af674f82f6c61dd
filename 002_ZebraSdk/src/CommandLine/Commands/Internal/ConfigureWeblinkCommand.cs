/*
 * Implements the "weblink" subcommand, which configures a printer's weblink address from two
 * positional arguments: the printer and the URL. Run builds a Connection through the overridable
 * CreateConnection, picks an address strategy from the -1 and -2 options, and hands a
 * WeblinkStateUpdater to WeblinkConfigurator.Configure. The updater's delegates are replaced by
 * lambdas in Run. They turn state changes and progress messages into verbose output, using the
 * shared messages table and a captured lastState to drop repeated states.
 */
using System;
using System.Collections.Generic;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Weblink;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /**
     * ConfigureWeblinkCommand defines the behavior for the weblink subcommand.
     */
    class ConfigureWeblinkCommand : Command
    {
        /// <summary>
        /// The printer is the first positional argument and the weblink URL the second, matching
        /// TWO_ARG_RANGE.
        /// </summary>
        private const int CONNECTION_ARG_INDEX = 0;
        private const int WEBLINK_ADDRESS_INDEX = 1;

        private static Option FORCE_CONNECTION_1_OPTION = new Option("1", "force_location_1", "Force configuration of weblink location 1");
        private static Option FORCE_CONNECTION_2_OPTION = new Option("2", "force_location_2", "Force configuration of weblink location 2");

        /// <summary>
        /// Maps each configuration state to the line shown for it; updateState indexes this
        /// directly, so a state without an entry would raise KeyNotFoundException. Two states share
        /// the text "Connecting to printer".
        /// </summary>
        private static readonly Dictionary<WeblinkConfigurationState, string> messages = new()
        {
            { WeblinkConfigurationState.VERIFYING_CONNECTION, "Connecting to printer" },
            { WeblinkConfigurationState.ATTEMPTING_CONFIGURATION, "Retrieving settings"},
            { WeblinkConfigurationState.PERFORMING_CONFIGURATION, "Configuring weblink settings" },
            { WeblinkConfigurationState.RESTARTING_PRINTER, "Restarting printer" },
            { WeblinkConfigurationState.RESTABLISHING_CONNECTION, "Connecting to printer" },
            { WeblinkConfigurationState.VALIDATING_WEBLINK_ADDRESS, "Verifying connection to Zebra Weblink server"}
        };

        /// <summary>
        /// Set in Run from CreateConnection and passed to the configurator; because it is
        /// protected, subclasses can read it.
        /// </summary>
        protected Connection conn;

        public ConfigureWeblinkCommand()
        {
            options.Add(FORCE_CONNECTION_1_OPTION);
            options.Add(FORCE_CONNECTION_2_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            groups.Add(TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get
            {
                return "weblink";
            }
        }

        public override string Description
        {
            get
            {
                return "Configures the weblink address.";
            }
        }

        public override void Run(ParsedArguments opts)
        {
            String weblinkAddress = opts.GetArg(WEBLINK_ADDRESS_INDEX);
            String connectionString = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));

            conn = CreateConnection(connectionString);
            WeblinkConfigurator configurator = new WeblinkConfigurator(conn);
            // USE_EITHER is the default; -1 selects LOCATION_1 and -2 selects LOCATION_2. Both
            // checks run, so when -1 and -2 are given together, the later check wins and
            // LOCATION_2 is used.
            WeblinkAddressStrategy strategy = WeblinkAddressStrategy.USE_EITHER;

            if (opts.ContainsOption(FORCE_CONNECTION_1_OPTION))
            {
                strategy = WeblinkAddressStrategy.LOCATION_1;
            }

            if (opts.ContainsOption(FORCE_CONNECTION_2_OPTION))
            {
                strategy = WeblinkAddressStrategy.LOCATION_2;
            }

            try
            {
                // Captured by the updateState lambda, so it persists across callbacks within this
                // one Configure call; it starts null, so the first reported state is always
                // printed.
                WeblinkConfigurationState? lastState = null;
                configurator.Configure(weblinkAddress, strategy, new WeblinkStateUpdater()
                {
                    // Custom updateState method
                    updateState = (newState) =>
                    {
                        // Status is read from the configurator at each callback. While it is
                        // CONFIGURING, a state equal to lastState is skipped, so
                        // VERIFYING_CONNECTION reported twice prints once. Once it is CONFIGURED,
                        // a blank line and the success message are printed instead of the state
                        // text.
                        if (configurator.Status == ConfigurationStatus.CONFIGURING)
                        {
                            if (lastState == newState)
                            {
                                return;
                            }

                            // The configurator will send out progress updates, but will not trigger an update. Keep track of the state change and log it
                            lastState = newState;
                            VerbosePrint(messages[newState]);
                        } else if (configurator.Status == ConfigurationStatus.CONFIGURED)
                        {
                            VerbosePrint("");
                            VerbosePrint("Printer was successfully configured");
                        }
                    },

                    // Custom progressUpdate method
                    progressUpdate = (message) =>
                    {
                        // Progress messages are printed as received, without the deduplication
                        // applied to states.
                        VerbosePrint(message);
                    },
                });
            }
            catch (ZebraWeblinkException)
            {
                throw;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply its own Connection; the default builds one from the
        /// connection string through ConnectionBuilder.
        /// </summary>
        protected virtual Connection CreateConnection(string connectionDetails)
        {
            return ConnectionBuilder.Build(connectionDetails);
        }

        protected override CommandRange ExpectedArgRange
        {
            get
            {
                return TWO_ARG_RANGE;
            }
        }

        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(
                    $"usage: {CMD_PREFIX} {CommandName} <printer> <URL> [<options>]\n"
                );
            }
        }

        public override String GetExamples()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append("Configure weblink via ZDesigner Driver\n");
            sb.Append($"\t{CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" https://myserver/zebra/weblink/ --{DRIVER_OPTION.LongName}\n");

            sb.Append("Configure weblink via network\n");
            sb.Append($"\t{CMD_PREFIX} {CommandName} 1.2.3.4 https://myserver/zebra/weblink/ --{TCP_OPTION.LongName}\n");

            sb.Append("Configure weblink via network, forcing location 1, with verbose logging\n");
            sb.Append($"\t{CMD_PREFIX} {CommandName} 1.2.3.4 https://myserver/zebra/weblink/ --{TCP_OPTION.LongName} -1 --{VERBOSE_OPTION.LongName}\n");

            sb.Append("Configure weblink via Driverless USB\n");
            // Unlike the other examples, this one passes no connection-type option.
            sb.Append($"\t{CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" https://myserver/zebra/weblink/ \n");

            sb.Append("Configure weblink via Bluetooth\n");
            sb.Append($"\t{CMD_PREFIX} {CommandName} 11:22:33:44:55:66 https://myserver/zebra/weblink/ --{BLUETOOTH_OPTION.LongName}");

            return sb.ToString();
        }

        /// <summary>
        /// Adapts the abstract WeblinkConfigurationStateUpdater to delegates: each override
        /// forwards to a field, and an object initializer, as in Run, replaces those fields after
        /// the constructor has assigned the defaults.
        /// </summary>
        internal class WeblinkStateUpdater : WeblinkConfigurationStateUpdater
        {
            internal Action<WeblinkConfigurationState> updateState;
            internal Action<string> progressUpdate;

            internal WeblinkStateUpdater()
            {
                this.updateState = UpdateState;
                this.progressUpdate = ProgressUpdate;
            }

            override public void UpdateState(WeblinkConfigurationState newState)
            {
                // Calls whichever delegate is in the field at call time, so the lambdas set in Run
                // take effect.
                this.updateState(newState);
            }

            override public void ProgressUpdate(string message)
            {
                // Forwards each progress message unchanged to the progressUpdate delegate.
                this.progressUpdate(message);
            }
        }

    }
}
