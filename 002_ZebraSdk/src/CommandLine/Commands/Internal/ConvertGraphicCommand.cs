/*
 * Converts an image file into a printer graphic and writes it to a printer connection, a local
 * file or standard output. Run checks that width and height are given together and chooses the
 * stored name. It opens the output only when the image file exists. A printer stream then has its
 * connection opened, the image is loaded through ZebraImageFactory, and PrinterUtil.ConvertGraphic
 * writes the converted graphic to the chosen stream. The finally block closes printer and file
 * streams whatever happens and leaves standard output open.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Command that converts an image into a graphic and can save to various locations
    /// </summary>
    class ConvertGraphicCommand : Command
    {
        /// <summary>
        /// Width and height are read with int.Parse, so a non-numeric value fails the command with
        /// a FormatException.
        /// </summary>
        private static Option HEIGHT_OPTION         = new Option("y", "height", "Image height in pixels").AddArg("height", true);
        private static Option WIDTH_OPTION          = new Option("x", "width", "Image width in pixels").AddArg("width", true);
        private static Option REMOTE_NAME_OPTION    = new Option("n", "name", "Name to save on the printer, if not given, will default to E:IMG.GRF").AddArg("fileName", true);
        private static Option SAVE_OPTION           = new Option("s", "save", "Save to a local file").AddArg("filePath", true);
        private static Option PRINTER_OPTION        = new Option("p", "printer", "Printer to send the graphic to.").AddArg("destination", true);

        /// <summary>
        /// The image path is the only positional argument.
        /// </summary>
        private const int GRAPHIC_FILE_INDEX        = 0;
        private const string DEFAULT_REMOTE_FILE    = "E:IMG.GRF";

        public ConvertGraphicCommand()
        {
            options.Add(HEIGHT_OPTION);
            options.Add(WIDTH_OPTION);
            options.Add(REMOTE_NAME_OPTION);
            options.Add(SAVE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Save and printer are registered as one group of destinations, alongside the shared
            // TCP/USB group.
            groups.Add(new OptionGroup().CreateGroup(SAVE_OPTION, PRINTER_OPTION));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName => "graphic";

        public override string Description => "Converts a graphic for storage on a printer.";

        public override void Run(ParsedArguments opts)
        {

            // XOR is true only when exactly one of the two options is given. For example, --height
            // 80 alone gives true ^ false, which throws; both options or neither pass.
            if (opts.ContainsOption(HEIGHT_OPTION) ^ opts.ContainsOption(WIDTH_OPTION))
            {
                throw new ArgumentException("Must specify both width and height or neither.");
            }
            // The output is opened only for an existing image, so a missing image leaves an
            // existing save file as it was.
            string sendFileName = GetRemoteFilePath(opts);
            Stream outputStream = File.Exists(opts.GetArg(GRAPHIC_FILE_INDEX)) ? GetOutputStream(opts) : null;
            try
            {
                // A printer destination needs its connection opened before ConvertGraphic writes
                // to it; file and console streams are ready as soon as they are created.
                if (outputStream is PrinterConnectionOutputStream printerConnectionOutputStream)
                {
                    printerConnectionOutputStream.OpenPrinterConnection();
                }

                string inputPath = opts.GetArg(GRAPHIC_FILE_INDEX);
                FileInfo file = new FileInfo(inputPath);
                if (file.Exists)
                {
                    VerbosePrint("Reading image file " + inputPath);
                    ZebraImageI imageToSend = ZebraImageFactory.GetImage(inputPath);

                    // A missing size option becomes 0.
                    int convertHeight = opts.ContainsOption(HEIGHT_OPTION) ? int.Parse(opts.GetOptionArgument(HEIGHT_OPTION)) : 0;
                    int convertWidth = opts.ContainsOption(WIDTH_OPTION) ? int.Parse(opts.GetOptionArgument(WIDTH_OPTION)) : 0;

                    // A zero in either value is reported as keeping the image size, but both
                    // numbers are still passed to ConvertGraphic unchanged, and the handling of
                    // zero is left to it.
                    if (convertHeight == 0 || convertWidth == 0)
                    {
                        VerbosePrint("Keeping current image dimensions");
                    }
                    else
                    {
                        VerbosePrint($"Resizing image to height: {convertHeight}, width {convertWidth}");
                    }

                    VerbosePrint("Converting Graphic");
                    // sendFileName is the name the graphic is stored under, passed along with the
                    // stream that receives the converted data.
                    PrinterUtil.ConvertGraphic(sendFileName, imageToSend, convertWidth, convertHeight, outputStream);
                }
                else
                {
                    // When the image is missing, outputStream is null, so no connection was made
                    // and no save file was created before this error.
                    throw new ArgumentException("Image file " + inputPath + " not found ");
                }
            }
            finally
            {
                // The printer stream and a save-file stream are closed here. Standard output is
                // left to the process to release.
                if (outputStream is PrinterConnectionOutputStream printerConnectionOutputStream)
                {
                    // The printer connection is closed before the stream that wraps it is
                    // disposed.
                    printerConnectionOutputStream.ClosePrinterConnection();
                    printerConnectionOutputStream.Dispose();
                }
                else if (outputStream is FileStream)
                {
                    outputStream.Dispose();
                }
            }
        }

        /// <summary>
        /// The printer destination takes precedence over save when both are present. With neither
        /// option, the bytes go to standard output.
        /// </summary>
        private Stream GetOutputStream(ParsedArguments opts)
        {
            VerbosePrint("Determining output");
            
            // Default to command line
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                return CreatePrinterOutputStream(opts);
            }
            else if (opts.ContainsOption(SAVE_OPTION))
            {
                String saveFileName = opts.GetOptionArgument(SAVE_OPTION);
                VerbosePrint("Outputting to " + saveFileName);
                return new FileStream(saveFileName, FileMode.Create);
            }
            else
            {
                VerbosePrint("Outputting to system out");
                return Console.OpenStandardOutput();
            }
        }

        private Stream CreatePrinterOutputStream(ParsedArguments opts)
        {
            string printerDestination = opts.GetOptionArgument(PRINTER_OPTION);

            // With --driver, the destination is wrapped in a DriverPrinterConnection. Otherwise
            // the destination string itself goes to PrinterConnectionOutputStream.
            if (opts.ContainsOption(ZebraCommandConstants.DRIVER_OPTION))
            {
                VerbosePrint("Creating ZDesigner Driver connection to " + printerDestination);
                return new PrinterConnectionOutputStream(new Comm.DriverPrinterConnection(printerDestination));
            }

            VerbosePrint("Creating connection to " + printerDestination);
            return new PrinterConnectionOutputStream(printerDestination);
        }

        private string GetRemoteFilePath(ParsedArguments opts)
        {
            string remoteName;
            // The --name value is used exactly as typed, with no check of its drive prefix or
            // extension.
            if (opts.ContainsOption(REMOTE_NAME_OPTION))
            {
                remoteName = opts.GetOptionArgument(REMOTE_NAME_OPTION);
            }
            else
            {
                remoteName = DEFAULT_REMOTE_FILE;
            }
            VerbosePrint("Remote name " + remoteName);
            return remoteName;
        }

        protected override CommandRange ExpectedArgRange => ZebraCommandConstants.ONE_ARG_RANGE;

        /// <summary>
        /// Displays the help message as well a the examples
        /// </summary>
        /// <see cref="Zebra.Sdk.CommandLine.Command.HelpMessage"/>
        public override string HelpMessage
        {
            get
            {
                // Only the usage line is custom; it is handed to GetDefaultHelpWithCustomUsage.
                string out_ = $"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <graphicFile> [<options>]\n";

                return GetDefaultHelpWithCustomUsage(out_);
            }
        }

        public override string GetExamples()
        {
            // Option names come from the Option objects, so renaming an option keeps these
            // examples in step.
            StringBuilder sb = new StringBuilder();
            sb.Append("Convert myPic.png and output to commandline\n");
            sb.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/myPic.png\n");
            sb.Append("Convert myPic.jpg, rename to E:PIC.GRF, and store it to the printer\n");
            sb.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/myPic.png --{REMOTE_NAME_OPTION.LongName} E:PIC.GRF --{PRINTER_OPTION.LongName} 1.2.3.4\n");
            sb.Append("Convert myPic.gif via port 6101, change its size, rename to myPic.png, using verbose mode\n");
            sb.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/myPic.gif --{HEIGHT_OPTION.LongName} 80 --{WIDTH_OPTION.LongName} 80 --{REMOTE_NAME_OPTION.LongName} E:PIC.GRF --{PRINTER_OPTION.LongName} 1.2.3.4:6101 --{ZebraCommandConstants.VERBOSE_OPTION.LongName}\n");
            sb.Append("Convert myPic.bmp via ZDesigner Driver connection\n");
            sb.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/myPic.bmp --{PRINTER_OPTION.LongName} \"ZDesigner QLn320\" --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n");
            sb.Append("Convert myPic.bmp via Bluetooth connection\n");
            sb.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/myPic.bmp --{PRINTER_OPTION.LongName} 11:22:33:44:55:66 --{ZebraCommandConstants.BLUETOOTH_OPTION.LongName}");
            return sb.ToString();
        }
    }
}
