/*
 * Implements the "reset" command, which resets either a printer or only its network, over the
 * connection named by the positional argument. The constructor registers the printer and network
 * reset options alongside the TCP, driver, USB and Bluetooth transport options, and puts the two
 * reset kinds in one option group and TCP with USB in another. Run resolves the connection string
 * first, then calls PrinterUtil for the first reset option found, checking printer before network.
 * If neither option is given, it prints a prompt and returns without resetting anything. The help
 * and example text is built from the command prefix, the command name and the options' long names.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class ResetCommand : Command
    {
        /// <summary>
        /// Index of the connection Argument
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResetCommand()
        {

            // Add printer option
            options.Add(PRINTER_OPTION);

            // Add network option
            options.Add(NETWORK_OPTION);

            // Add TCP option
            options.Add(ZebraCommandConstants.TCP_OPTION);

            // Add Driver Option
            options.Add(ZebraCommandConstants.DRIVER_OPTION);

            // Add Usb Option
            options.Add(ZebraCommandConstants.USB_OPTION);

            // Add Bluetooth Option
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Add printer option group            
            groups.Add(new OptionGroup().CreateGroup( new Option[] { PRINTER_OPTION, NETWORK_OPTION }));

            // Add TCP USB option group
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.CommandName"/>
        /// </summary>
        public override string CommandName
        {
            get
            {
                return "reset";
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Description"/>
        /// </summary>
        public override string Description
        {
            get
            {
                return "Resets a printer.";
            }
        }

        /// <summary>
        /// C# initializes these static fields before the constructor first reads them, so declaring
        /// them below the constructor does not leave null entries in the option list or the group.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer", "Reset the printer");

        private static Option NETWORK_OPTION = new Option("n", "network", "Reset the network");

        /// <summary>
        /// <see cref="Zebra.Sdk.CommandLine.Internal.Command.Run"/>.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // Index 0 is the printer argument that the usage line names and that every example
            // puts first.
            string connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
            // The connection is resolved before any option is checked, so this call still runs
            // when neither reset option was given.
            string connection = GetConnectionFromArgs(opts, connectionString);
            // Check which option was specified
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                VerbosePrint("Resetting printer " + connectionString);
                // The printer option is tested first, so if the parsed arguments held both
                // options, only the printer reset would run.
                PrinterUtil.ResetPrinter(connection);
            }
            else if( opts.ContainsOption(NETWORK_OPTION))
            {
                VerbosePrint("Resetting network on " + connectionString);
                PrinterUtil.ResetNetwork(connection);
            }
            else
            {
                // With neither option there is no reset and no exception. Run returns normally,
                // and the prompt below goes to the console even when verbose mode is off.
                VerbosePrint("No option specified.");
                Console.WriteLine("Please specify printer or network reset.");
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.ExpectedArgRange"/>
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get
            {
                // The printer is the one positional argument this command reads, and the reset
                // kind comes from options rather than arguments.
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.HelpMessage"/>
        /// </summary>
        public override string HelpMessage
        {
            get
            {
                // The printer placeholder matches the argument that Run reads at index 0, and the
                // options follow it.
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " <printer> [<options>]\n");
            }
        }

        /// <summary>
        /// <see cref="Zebra.Sdk.Command.Line.Commands.Internal.Command.GetExamples"/>
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Reset a printer:\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 --"
                            + PRINTER_OPTION.LongName + "\n");
            examples.Append("Reset the network on a printer\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " 1.2.3.4 --"
                            + NETWORK_OPTION.LongName + "\n");
            examples.Append("Reset a printer via ZDesigner Driver with verbose mode\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"ZDesigner QLn320\" --"
                            + PRINTER_OPTION.LongName + " --" + ZebraCommandConstants.DRIVER_OPTION.LongName + " --"
                            + ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            examples.Append("Reset a printer via Driverless USB\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --" + PRINTER_OPTION.LongName + "\n");
            examples.Append("Reset a printer via Bluetooth\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " BT:11:22:33:44:55:66 --" + PRINTER_OPTION.LongName);
            // The last example has no trailing newline, unlike the others, so the returned text
            // ends with the Bluetooth command line.
            return examples.ToString();
        }
    }
}
