/*
 * Implements the "discover" command, which finds printers with one discovery method chosen from
 * the options. Results are printed through a CommandLineDiscoHandler as plain text, XML or JSON.
 * Run builds the handler, works out a timeout, then starts one method by checking the options in a
 * fixed order; with none of them, it falls back to NetworkDiscoverer.FindPrinters. The network and
 * Bluetooth methods receive the handler. The USB branches instead pass each printer to it and call
 * DiscoveryFinished themselves. Run then polls the handler's DiscoveryComplete flag every 10 ms
 * and returns once it is set.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util.Internal;
using System;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Represents a discovery command that, when ran, discovers Zebra printers.
    /// </summary>
    internal class DiscoverPrintersCommand : Command
    {
        /// <summary>
        /// Options created with AddArg take a value: multicast takes a hop count, subnet and
        /// directed take an address, and timeout takes milliseconds.
        /// </summary>
        private static readonly Option MULTICAST_OPTION = new Option("m", "multicast", "Multicast Discovery").AddArg("hops", true);
        private static readonly Option LOCAL_BROADCAST_OPTION = new Option("l", "local", "Local Broadcast Discovery");
        private static readonly Option SUBNET_OPTION = new Option("s", "subnet", "Subnet Discovery").AddArg("addr", true);
        private static readonly Option DIRECTED_BROADCAST_OPTION = new Option("r", "directed", "Subnet Discovery").AddArg("addr", true);
        /// <summary>
        /// USB_OPTION is the --driver option and selects ZDesigner driver discovery;
        /// DIRECT_USB_OPTION is the --usb option.
        /// </summary>
        private static readonly Option USB_OPTION = new Option("d", "driver", "ZDesigner Driver Discovery");
        private static readonly Option DIRECT_USB_OPTION = new Option("u", "usb", "Direct USB Discovery");
        private static readonly Option BT_OPTION = new Option("b", "bluetooth", "Bluetooth Discovery");
        private static readonly Option JSON_OPTION = new Option("j", "json", "Output JSON");
        private static readonly Option XML_OPTION = new Option("x", "xml", "Output XML");
        private static readonly Option TIMEOUT_OPTION = new Option("t", "timeout", "Discovery Timeout in ms").AddArg("mills", true);

        /// <summary>
        /// Timeout in milliseconds, used when --timeout is absent and Bluetooth is not selected.
        /// </summary>
        private static readonly int DEFAULT_TIMEOUT = 5000;

        public DiscoverPrintersCommand()
        {
            options.Add(MULTICAST_OPTION);
            options.Add(LOCAL_BROADCAST_OPTION);
            options.Add(SUBNET_OPTION);
            options.Add(DIRECTED_BROADCAST_OPTION);
            options.Add(USB_OPTION);
            options.Add(DIRECT_USB_OPTION);
            options.Add(BT_OPTION);
            options.Add(JSON_OPTION);
            options.Add(XML_OPTION);
            options.Add(TIMEOUT_OPTION);
            
            // Groups the discovery-method options; the Bluetooth and direct USB options are not
            // members of this group.
            this.groups.Add(new OptionGroup().CreateGroup(MULTICAST_OPTION, LOCAL_BROADCAST_OPTION,
                    SUBNET_OPTION, DIRECTED_BROADCAST_OPTION, USB_OPTION));
            // Groups the two output formats with the verbose option.
            this.groups.Add(new OptionGroup().CreateGroup(JSON_OPTION, XML_OPTION, ZebraCommandConstants.VERBOSE_OPTION));
        }

        public override String CommandName => "discover";

        public override void Run(ParsedArguments opts)
        {
            // The XML flag is passed first and the JSON flag second; this handler also exposes the
            // DiscoveryComplete flag that Run waits on.
            CommandLineDiscoHandler handler = new CommandLineDiscoHandler(opts.ContainsOption(XML_OPTION), opts.ContainsOption(JSON_OPTION));
            int timeout = 0;

            if (opts.ContainsOption(TIMEOUT_OPTION))
            {
                // Int32.Parse throws on text that is not a number or is out of range, such as
                // "5s", and nothing here catches it.
                timeout = Int32.Parse(opts.GetOptionArgument(TIMEOUT_OPTION));
                VerboseFormatPrint("Discovery timeout set to: {0} ms\n", timeout);
            }
            else
            {
                // Without --timeout, Bluetooth gets -1 and every other method gets 5000; for
                // example, --bluetooth alone logs "Setting timeout to default of -1 ms". The
                // multicast, driver, USB and default branches never pass this value on.
                timeout = opts.ContainsOption(BT_OPTION) ? -1 : DEFAULT_TIMEOUT;
                VerboseFormatPrint("Setting timeout to default of {0} ms\n", timeout);
            }

            // Only the first matching option in this order runs, so giving both --local and
            // --bluetooth performs local broadcast only.
            if (opts.ContainsOption(MULTICAST_OPTION))
            {
                // The hop count is parsed the same way as the timeout, with the same exceptions on
                // bad input.
                int hops = Int32.Parse(opts.GetOptionArgument(MULTICAST_OPTION));
                VerboseFormatPrint("Performing multicast with {0} hops\n", hops);
                NetworkDiscoverer.Multicast(handler, hops);
            }
            else if (opts.ContainsOption(LOCAL_BROADCAST_OPTION))
            {
                VerbosePrint("Performing local broadcast");
                NetworkDiscoverer.LocalBroadcast(handler, timeout);
            }
            else if (opts.ContainsOption(SUBNET_OPTION))
            {
                String subnet = opts.GetOptionArgument(SUBNET_OPTION);
                VerboseFormatPrint("Scanning subnet {0}\n", subnet);
                NetworkDiscoverer.SubnetSearch(handler, subnet, timeout);
            }
            else if (opts.ContainsOption(DIRECTED_BROADCAST_OPTION))
            {
                String directedBroadcastAddress = opts.GetOptionArgument(DIRECTED_BROADCAST_OPTION);
                VerboseFormatPrint("Performing directed broadcast of {0}\n", directedBroadcastAddress);
                NetworkDiscoverer.DirectedBroadcast(handler, directedBroadcastAddress, timeout);
            }
            else if (opts.ContainsOption(USB_OPTION))
            {
                VerbosePrint("Scanning Driver USB ports");
                // These USB methods return a collection instead of taking the handler, so this
                // branch passes each printer to the handler and then calls DiscoveryFinished
                // itself.
                foreach (DiscoveredPrinterDriver printer in UsbDiscoverer.GetZebraDriverPrinters())
                {
                    handler.FoundPrinter(printer);
                }
                handler.DiscoveryFinished();
            }
            else if (opts.ContainsOption(DIRECT_USB_OPTION))
            {
                VerbosePrint("Scanning USB ports");
                // Only the printers that a new ZebraPrinterFilter selects are returned and passed
                // to the handler.
                foreach (DiscoveredUsbPrinter printer in UsbDiscoverer.GetZebraUsbPrinters(new ZebraPrinterFilter()))
                {
                    handler.FoundPrinter(printer);
                }
                handler.DiscoveryFinished();
            }
            else if (opts.ContainsOption(BT_OPTION))
            {
                VerbosePrint("Performing Bluetooth discovery");
                BluetoothDiscoverer.FindPrinters(handler, timeout);
            }
            else
            {
                VerbosePrint("Performing default discovery");
                // Used when no discovery-method option is given; no timeout is passed.
                NetworkDiscoverer.FindPrinters(handler);
            }
            
            // Blocks until the handler reports completion, checking every 10 ms; the loop has no
            // deadline of its own.
            while (!handler.DiscoveryComplete)
            {
                Sleeper.Sleep(10);
            }
              
        }

        /// <see cref="Zebra.Sdk.CommandLine.Commands.Internal.Command.ExpectedArgRange"/>
        protected override CommandRange ExpectedArgRange => ZebraCommandConstants.ZERO_ARG_RANGE;

        public override String Description => "Discover printers.";

        /// <summary>
        /// Uses the default help text, because discover takes no positional arguments.
        /// </summary>
        public override String HelpMessage =>
            DefaultHelpMessage;

        public override string GetExamples()
        {
            return new System.Text.StringBuilder()
                .Append("Find printers using local search:\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{LOCAL_BROADCAST_OPTION.LongName}\n")
                .Append("Find all printers in a subnet:\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{SUBNET_OPTION.LongName} 1.2.3.*\n")
                .Append("Find all printers in a range:\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{SUBNET_OPTION.LongName} 1.2.3.4-100\n")
                .Append("Find all USB printers:\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{USB_OPTION.LongName}\n")
                .Append("Find printers and return in XML\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{XML_OPTION.LongName}\n")
                .Append("Find printers with 5 hops and return in JSON\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{MULTICAST_OPTION.LongName} 5 --{JSON_OPTION.LongName}\n")
                .Append("Find all Bluetooth printers:\n")
                .Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{BT_OPTION.LongName}")
                .ToString();
        }
    }
}
