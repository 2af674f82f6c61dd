/*
 * Runs one kind of printer discovery chosen from command-line flags and reports each printer it
 * finds to a CommandLineDiscoHandler, which also chooses XML, JSON or plain output. The
 * constructor registers the flags and their groups. Run reads the timeout, walks an if/else chain
 * in which the first matching discovery flag wins, and then blocks until the handler says
 * discovery is complete. The network and Bluetooth searches call back into the handler themselves,
 * while the two USB branches feed it the found printers in a loop and end discovery on their own.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class DiscoverPrintersCommand : Command {

        /// <summary>
        /// The hops count is required and parsed with int.Parse, so a non-numeric value throws
        /// before any discovery starts.
        /// </summary>
        private static readonly Option MULTICAST_OPTION = new Option("m", "multicast", "Multicast Discovery").AddArg("hops", true);
        private static readonly Option LOCAL_BROADCAST_OPTION = new Option("l", "local", "Local Broadcast Discovery");
        private static readonly Option SUBNET_OPTION = new Option("s", "subnet", "Subnet Discovery").AddArg("addr", true);
        private static readonly Option DIRECTED_BROADCAST_OPTION = new Option("r", "directed", "Subnet Discovery").AddArg("addr", true);
        private static readonly Option USB_OPTION = new Option("d", "driver", "ZDesigner Driver Discovery");
        private static readonly Option DIRECT_USB_OPTION = new Option("u", "usb", "Direct USB Discovery");
        private static readonly Option BT_OPTION = new Option("b", "bluetooth", "Bluetooth Discovery");
        private static readonly Option JSON_OPTION = new Option("j", "json", "Output JSON");
        private static readonly Option XML_OPTION = new Option("x", "xml", "Output XML");
        /// <summary>
        /// The value is in milliseconds and also parsed with int.Parse. It reaches only the local
        /// broadcast, subnet, directed broadcast and Bluetooth calls, not multicast, the USB scans
        /// or the default search.
        /// </summary>
        private static readonly Option TIMEOUT_OPTION = new Option("t", "timeout", "Discovery Timeout in ms").AddArg("mills", true); 
        
        /// <summary>
        /// Used when no timeout flag is given, except for Bluetooth, which gets -1 instead.
        /// </summary>
        private static readonly int DEFAULT_TIMEOUT = 5000;

        public DiscoverPrintersCommand() {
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

            // Groups the five network and driver discovery flags together, and the output-format
            // flags with the verbose flag. The direct USB and Bluetooth flags are in neither
            // group.
            groups.Add(new OptionGroup().CreateGroup(MULTICAST_OPTION, LOCAL_BROADCAST_OPTION, SUBNET_OPTION, 
                    DIRECTED_BROADCAST_OPTION, USB_OPTION));
            groups.Add(new OptionGroup().CreateGroup(JSON_OPTION, XML_OPTION, ZebraCommandConstants.VERBOSE_OPTION));
        }

        public override string CommandName {
            get { return "discover"; }
        }

        public override string Description {
            get { return "Discover printers."; }
        }

        /// <summary>
        /// The handler is built first because every branch below reports to it, and the wait loop
        /// at the end polls its DiscoveryComplete flag.
        /// </summary>
        public override void Run(ParsedArguments opts) {
            CommandLineDiscoHandler discoHandler = new CommandLineDiscoHandler(opts.ContainsOption(XML_OPTION),
                opts.ContainsOption(JSON_OPTION));

            int timeout = 0;
            if (opts.ContainsOption(TIMEOUT_OPTION)) {
                timeout = int.Parse(opts.GetOptionArgument(TIMEOUT_OPTION));
                VerboseFormatPrint("Discovery timeout set to: {0} ms\n", timeout);
            } else {
                // Example: with --bluetooth and no --timeout the value is -1; with --local and no
                // --timeout it is 5000.
                timeout = opts.ContainsOption(BT_OPTION) ? -1 : DEFAULT_TIMEOUT;
                VerboseFormatPrint("Setting timeout to default of {0} ms\n", timeout);
            }

            // The flags are checked in a fixed order, so if several discovery flags pass parsing
            // only the first one here runs. With none, the default network search in the final
            // else is used.
            if (opts.ContainsOption(MULTICAST_OPTION)) {
                int hops = int.Parse(opts.GetOptionArgument(MULTICAST_OPTION));
                VerboseFormatPrint("Performing multicast with {0} hops\n", hops);
                NetworkDiscoverer.Multicast(discoHandler, hops);
            } else if (opts.ContainsOption(LOCAL_BROADCAST_OPTION)) {
                VerbosePrint("Performing local broadcast");
                NetworkDiscoverer.LocalBroadcast(discoHandler, timeout);
            } else if (opts.ContainsOption(SUBNET_OPTION)) {
                string subnet = opts.GetOptionArgument(SUBNET_OPTION);
                VerboseFormatPrint("Scanning subnet {0}\n", subnet);
                NetworkDiscoverer.SubnetSearch(discoHandler, subnet, timeout);
            } else if (opts.ContainsOption(DIRECTED_BROADCAST_OPTION)) {
                string subnet = opts.GetOptionArgument(DIRECTED_BROADCAST_OPTION);
                VerboseFormatPrint("Performing directed broadcast of {0}\n", subnet);
                NetworkDiscoverer.DirectedBroadcast(discoHandler, subnet, timeout);
            } else if (opts.ContainsOption(USB_OPTION)) {
                VerbosePrint("Scanning Driver USB ports");
                // Driver discovery returns its printers as a collection. Each one is handed to the
                // handler here, and the branch ends discovery itself with DiscoveryFinished.
                var printers = UsbDiscoverer.GetZebraDriverPrinters();
                foreach (var printerAddresses in printers) {
                    discoHandler.FoundPrinter(printerAddresses);
                }
                discoHandler.DiscoveryFinished();
            } else if(opts.ContainsOption(DIRECT_USB_OPTION)) {
                VerbosePrint("Scanning USB ports");
                // Same pattern for direct USB, with a ZebraPrinterFilter passed to the scan.
                var printers = UsbDiscoverer.GetZebraUsbPrinters(new ZebraPrinterFilter());
                foreach (var printerAddress in printers) {
                    discoHandler.FoundPrinter(printerAddress);
                }
                discoHandler.DiscoveryFinished();
            } else if (opts.ContainsOption(BT_OPTION)) {
                VerbosePrint("Performing Bluetooth discovery");
                BluetoothDiscoverer.FindPrinters(discoHandler, timeout);
            } else {
                VerbosePrint("Performing default discovery");
                NetworkDiscoverer.FindPrinters(discoHandler);
            }

            // Checks every 10 ms. The loop has no exit of its own, so Run returns only once the
            // handler reports that discovery has ended.
            while (!discoHandler.DiscoveryComplete) {
                Sleeper.Sleep(10);
            }
        }

        protected override Range ExpectedArgRange {
            get { return ZebraCommandConstants.ZERO_ARG_RANGE; }
        }

        public override string HelpMessage {
            get { return DefaultHelpMessage; }
        }

        /// <summary>
        /// Builds the examples from CommandName and the options' long names, so renaming an option
        /// updates the text. Each example is a description line followed by a tab-indented command;
        /// the last one has no trailing newline.
        /// </summary>
        public override string GetExamples() {
            StringBuilder sb = new StringBuilder();

            sb.Append("Find printers using local search:\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + LOCAL_BROADCAST_OPTION.LongName + "\n");
            sb.Append("Find all printers in a subnet:\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + SUBNET_OPTION.LongName + " 1.2.3.*\n");
            sb.Append("Find all printers in a range:\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + SUBNET_OPTION.LongName + " 1.2.3.4-100\n");
            sb.Append("Find all USB printers:\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + USB_OPTION.LongName + "\n");
            sb.Append("Find printers and return in XML\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + XML_OPTION.LongName + "\n");
            sb.Append("Find printers with 5 hops and return in JSON\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + MULTICAST_OPTION.LongName 
		+ " 5 --" + JSON_OPTION.LongName + "\n");
            sb.Append("Find all Bluetooth printers:\n");
            sb.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " --" + BT_OPTION.LongName);
            return sb.ToString();
        }
    }
}
