/*
 * Reads a local image, optionally resizes it, and converts it with PrinterUtil.ConvertGraphic into
 * a graphic stored under a printer file name. The result goes to a printer connection, a local
 * file or standard output. Run first checks that width and height come as a pair and resolves the
 * remote name. It then gets the output stream from GetOutputStream, which hands printer
 * destinations to CreatePrinterOutputStream. A printer stream is opened before conversion and is
 * closed and disposed in the finally block, so it is released on every exit path, including thrown
 * exceptions.
 */
using System;
using System.IO;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class ConvertGraphicCommand : Command {
        /// <summary>
        /// Position of the graphic file path among the positional arguments; ExpectedArgRange
        /// declares the one-argument range this index relies on.
        /// </summary>
        private const int GRAPHIC_FILE_INDEX = 0;
        /// <summary>
        /// Returned by GetRemoteFilePath whenever the name option is absent; no drive letter or
        /// extension check is done on either this or a user-given name in this file.
        /// </summary>
        private const string DEFAULT_REMOTE_FILE = "E:IMG.GRF";
        private static Option HEIGHT_OPTION = new Option("y", "height", "Image height in pixels").AddArg("height", true);
        private static Option WIDTH_OPTION = new Option("x", "width", "Image width in pixels").AddArg("width", true);
        private static Option REMOTE_NAME_OPTION = new Option("n", "name", "Name to save on the printer, if not given, will default to E:IMG.GRF").AddArg("fileName", true);
        private static Option SAVE_OPTION = new Option("s", "save", "Save to a local file").AddArg("filePath", true);
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer to send the graphic to.").AddArg("destination", true);

        public ConvertGraphicCommand() {
            options.Add(HEIGHT_OPTION);
            options.Add(WIDTH_OPTION);
            options.Add(REMOTE_NAME_OPTION);
            options.Add(SAVE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // Groups the save and printer destinations together; if both still reach Run,
            // GetOutputStream takes the printer and ignores the save path.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { SAVE_OPTION, PRINTER_OPTION }));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName {
            get {
                return "graphic";
            }
        }

        public override string Description {
            get {
                return "Converts a graphic for storage on a printer.";
            }
        }

        public override void Run(ParsedArguments opts) {
            // XOR is true only when exactly one size option is present: --height 80 alone throws,
            // while both or neither pass on.
            if (opts.ContainsOption(HEIGHT_OPTION) ^ opts.ContainsOption(WIDTH_OPTION)) {
                throw new ArgumentException("Must specify both width and height or neither.");
            }
            string remotePath = GetRemoteFilePath(opts);
            // The output stream is created only for an existing image, so a missing image leaves
            // an existing save file as it was.
            Stream outputStream = new FileInfo(opts.GetArg(GRAPHIC_FILE_INDEX)).Exists ? GetOutputStream(opts) : null;
            try {
                // The connection is opened before the image is read, so an unreachable printer
                // fails before any conversion work is done.
                if (outputStream is PrinterConnectionOutputStream) {
                    ((PrinterConnectionOutputStream)outputStream).OpenPrinterConnection();
                }
                String filePath = opts.GetArg(GRAPHIC_FILE_INDEX);
                if (new FileInfo(filePath).Exists) {
                    VerbosePrint("Reading image file " + filePath);
                    ZebraImageI image = ZebraImageFactory.GetImage(filePath);
                    // Int32.Parse throws FormatException on non-numeric text; an absent option
                    // becomes 0, which the check below treats as keeping the image size.
                    int height = opts.ContainsOption(HEIGHT_OPTION) ? Int32.Parse(opts.GetOptionArgument(HEIGHT_OPTION)) : 0;
                    int width = opts.ContainsOption(WIDTH_OPTION) ? Int32.Parse(opts.GetOptionArgument(WIDTH_OPTION)) : 0;
                    // Zero on either side counts as keeping the size, so --height 0 --width 80
                    // logs "Keeping current image dimensions"; both values are still passed on as
                    // given.
                    if (height == 0 || width == 0) {
                        VerbosePrint("Keeping current image dimensions");
                    } else {
                        VerbosePrint(String.Format("Resizing image to height: {0}, width {1}", height, width));
                    }
                    VerbosePrint("Converting Graphic");
                    // Width is passed before height here; the stream may be the console, a file or
                    // a printer connection, chosen earlier.
                    PrinterUtil.ConvertGraphic(remotePath, image, width, height, outputStream);
                } else {
                    // Reached only when the image file is missing; outputStream is then null, so
                    // the finally block matches neither type and does nothing.
                    throw new ArgumentException("Image file " + filePath + " not found ");
                }
            } finally {
                // The printer stream and a FileStream from the save option are closed and
                // disposed; the console stream is left open by this method.
                if (outputStream is PrinterConnectionOutputStream) {
                    ((PrinterConnectionOutputStream)outputStream).ClosePrinterConnection();
                    outputStream.Dispose();
                } else if (outputStream is FileStream) {
                    outputStream.Dispose();
                }
            }
        }

        private Stream GetOutputStream(ParsedArguments opts) {
            VerbosePrint("Determining output");
            // Printer takes precedence over save; with neither option, output goes to standard
            // output.
            if (opts.ContainsOption(PRINTER_OPTION)) {
                return CreatePrinterOutputStream(opts);
            } else if (opts.ContainsOption(SAVE_OPTION)) {
                String filePath = opts.GetOptionArgument(SAVE_OPTION);
                VerbosePrint("Outputting to " + filePath);
                // FileMode.Create makes a new file or truncates an existing one, so an earlier
                // save at the same path is overwritten.
                return new FileStream(filePath, FileMode.Create);
            } else {
                VerbosePrint("Outputting to system out");
                return Console.OpenStandardOutput();
            }
        }

        private Stream CreatePrinterOutputStream(ParsedArguments opts) {
            String connection = opts.GetOptionArgument(PRINTER_OPTION);
            // Only the driver option changes the connection built here; the TCP, USB and Bluetooth
            // options are not read by this method, and a plain destination string goes straight to
            // the PrinterConnectionOutputStream constructor.
            if (opts.ContainsOption(ZebraCommandConstants.DRIVER_OPTION)) {
                VerbosePrint("Creating ZDesigner Driver connection to " + connection);
                return new PrinterConnectionOutputStream(new DriverPrinterConnection(connection));
            } else {
                VerbosePrint("Creating connection to " + connection);
                return new PrinterConnectionOutputStream(connection);
            }
        }

        private String GetRemoteFilePath(ParsedArguments opts) {
            String remoteName;
            if (opts.ContainsOption(REMOTE_NAME_OPTION)) {
                remoteName = opts.GetOptionArgument(REMOTE_NAME_OPTION);
            } else {
                remoteName = DEFAULT_REMOTE_FILE;
            }
            // Logged in verbose mode whether the name came from the option or from the default.
            VerbosePrint("Remote name " + remoteName);
            return remoteName;
        }

        protected override Range ExpectedArgRange {
            get {
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        public override String HelpMessage {
            get {
                return GetDefaultHelpWithCustomUsage("usage: " + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " <graphicFile> [<options>]\n");
            }
        }

        /// <summary>
        /// Each example is a description line followed by a tab-indented command line; the last
        /// command has no trailing newline.
        /// </summary>
        public override String GetExamples() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("Convert myPic.png and output to commandline\n");
            builder.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " /path/to/myPic.png\n");
            builder.Append("Convert myPic.jpg, rename to E:PIC.GRF, and store it to the printer\n");
            builder.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " /path/to/myPic.png --" + REMOTE_NAME_OPTION.LongName +
                " E:PIC.GRF --" + PRINTER_OPTION.LongName + " 1.2.3.4\n");
            builder.Append("Convert myPic.gif via port 6101, change its size, rename to myPic.png, using verbose mode\n");
            builder.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " /path/to/myPic.gif --" + HEIGHT_OPTION.LongName + " 80 --" +
                WIDTH_OPTION.LongName + " 80 --" + REMOTE_NAME_OPTION.LongName + " E:PIC.GRF --" + PRINTER_OPTION.LongName + " 1.2.3.4:6101 --" +
                ZebraCommandConstants.VERBOSE_OPTION.LongName + "\n");
            builder.Append("Convert myPic.bmp via ZDesigner Driver connection\n");
            builder.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " /path/to/myPic.bmp --" +
                PRINTER_OPTION.LongName + " \"ZDesigner QLn320\" --" + ZebraCommandConstants.DRIVER_OPTION.LongName + "\n");
            builder.Append("Convert myPic.bmp via Bluetooth connection\n");
            builder.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName + " /path/to/myPic.bmp --" +
                PRINTER_OPTION.LongName + " 11:22:33:44:55:66 --" + ZebraCommandConstants.BLUETOOTH_OPTION.LongName);
            return builder.ToString();
        }
    }
}
