/*
 * Converts a TTF or TTE font for a Zebra printer. It then either downloads the result to a Link-OS
 * printer or writes the converted bytes to a file or, as hex text, to the console. Run first
 * settles the font type from the flags or the file extension, then opens the font from the path
 * argument or standard input, and then asks for a printer connection string. A non-null string
 * sends the font through the Link-OS download calls; a null string makes FontConverterZpl write it
 * locally. Both send paths dispose the font stream in a finally block, and the stored name comes
 * from --name or a default built from the type.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Command that converts a font into something that can be stored on a printer
    /// </summary>
    class ConvertFontCommand : Command
    {
        /// <summary>
        /// The two type flags take no argument. DetermineTypeToSave checks TTE before TTF, so if
        /// both reach it, TTE wins.
        /// </summary>
        private static Option TTF_OPTION        = new Option("f", "ttf", "Convert as TTF");
        private static Option TTE_OPTION        = new Option("e", "tte", "Convert as TTE");
        /// <summary>
        /// Options built with AddArg carry one value, which is read back through GetOptionArgument.
        /// </summary>
        private static Option NAME_OPTION       = new Option("n", "name", "Name of the font to be stored on the printer. Will default to E:FONT.[TTF|TTE]").AddArg("pathName", true);
        private static Option SAVE_OPTION       = new Option("s", "save", "Save output to local file").AddArg("filePath", true);
        private static Option PRINTER_OPTION    = new Option("p", "printer", "Printer to send the font").AddArg("printerName", true);

        /// <summary>
        /// The font path is the only positional argument and may be left out (0 to 1 arguments);
        /// when it is absent, GetFontInputStream reads standard input instead.
        /// </summary>
        private static int FONT_FILEPATH_INDEX  = 0;
        private static CommandRange ARG_RANGE   = new CommandRange(0, 1);

        /// <summary>
        /// Lower-case type keys that DetermineTypeToSave returns and that the send methods match
        /// again with case-insensitive regexes. GetDefaultFontName upper-cases them for the default
        /// printer name.
        /// </summary>
        private static string TTE = "tte";
        private static string TTF = "ttf";

        public ConvertFontCommand()
        {
            options.Add(NAME_OPTION);
            options.Add(TTE_OPTION);
            options.Add(TTF_OPTION);
            options.Add(SAVE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // The two type flags form one group and the printer and save destinations form
            // another, next to the shared TCP/USB group; the group rules are not applied in this
            // class.
            groups.Add(new OptionGroup().CreateGroup(TTF_OPTION, TTE_OPTION));
            groups.Add(new OptionGroup().CreateGroup(PRINTER_OPTION, SAVE_OPTION));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName => "convertfont";

        public override string Description => "Converts a TTF/TTE font for storage on a Zebra Printer.";

        /// <summary>
        /// Convert the font and save to the desired location. Use file system, stdout, or printer. 
        /// </summary>
        /// <param name="opts"></param>
        /// <exception cref="System.IO.IOException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        public override void Run(ParsedArguments opts)
        {
            // The type is decided before any stream is opened, so the verbose output names the
            // type first.
            string fontType = DetermineTypeToSave(opts);
            Stream fontInput = GetFontInputStream(opts);
            // A null here means "no printer option"; a connection string that could not be
            // built fails the command.
            string connectionString = GetConnectionString(opts);

            if (connectionString != null)
            {
                SendFontToPrinter(opts, fontType, fontInput, connectionString);
            }
            else
            {
                SendFontToOutputStream(opts, fontType, fontInput);
            }
        }

        /// <summary>
        /// Send font to output stream
        /// </summary>
        /// <param name="opts">the arguments</param>
        /// <param name="fontType"> type of font to convert to</param>
        /// <param name="fontInput">the font to get info from</param>
        private void SendFontToOutputStream(ParsedArguments opts, string fontType, Stream fontInput)
        {
            Stream outputStream = null;
            try
            {
                // With --save, the file is created or overwritten (FileMode.Create). Without it,
                // the converter writes into memory so the bytes can be printed as hex text once it
                // finishes.
                if (opts.ContainsOption(SAVE_OPTION))
                {
                    string saveFileName = opts.GetOptionArgument(SAVE_OPTION);
                    VerboseFormatPrint("Saving font to file {0}\n", saveFileName);
                    outputStream = new FileStream(saveFileName, FileMode.Create);
                }
                else
                {
                    VerbosePrint("Outputting font to system out.");
                    outputStream = new MemoryStream();
                }
                // fontType is always "ttf" or "tte" here because it comes from
                // DetermineTypeToSave, so exactly one branch runs. IsMatch looks for the key
                // anywhere in the string and ignores case.
                if (Regex.IsMatch(fontType, TTF, RegexOptions.IgnoreCase))
                {
                    FontConverterZpl.SaveAsTtfPrinterFont(fontInput, outputStream, GetFontName(opts, TTF));
                }
                else if (Regex.IsMatch(fontType, TTE, RegexOptions.IgnoreCase))
                {
                    FontConverterZpl.SaveAsTtePrinterFont(fontInput, outputStream, GetFontName(opts, TTE));
                }
            }
            finally
            {
                // This cleanup runs whether or not the conversion threw, so a save file is always
                // closed and whatever reached the memory buffer is still printed.
                if (outputStream is FileStream)
                {
                    outputStream.Dispose();
                }
                else if (outputStream is MemoryStream)
                {
                    // The buffer must be rewound after writing; otherwise ReadBytes would start at
                    // the end and return nothing.
                    outputStream.Position = 0;
                    using (BinaryReader reader = new BinaryReader(outputStream))
                    {
                        // Each byte becomes two lower-case hex digits with no separators; for
                        // example, bytes 0x0A and 0xFF print as "0aff". Disposing the reader also
                        // disposes the memory stream.
                        byte[] readBytes = reader.ReadBytes((int)outputStream.Length);                            
                        Console.Write(string.Concat(Array.ConvertAll(readBytes, x => x.ToString("x2"))));
                    }
                }
                fontInput.Dispose();
            }
        }

        /// <summary>
        /// Send the font to a Zebra Printer
        /// </summary>
        /// <param name="opts">the arguments</param>
        /// <param name="fontType">type of font to convert to</param>
        /// <param name="fontInput">the font to grab info from</param>
        /// <param name="connectionString">the printer connection string</param>

        private void SendFontToPrinter(ParsedArguments opts, string fontType, Stream fontInput, string connectionString)
        {

            Connection printerConnection = null;

            try
            {
                // Build turns the connection string into a Connection, and Open runs before the
                // printer factory calls receive it.
                printerConnection = ConnectionBuilder.Build(connectionString);
                printerConnection.Open();

                ZebraPrinter printer = ZebraPrinterFactory.GetInstance(printerConnection);
                // A null result is treated as a printer that is not Link-OS, and the command fails
                // with NotALinkOsPrinterException rather than writing locally.
                ZebraPrinterLinkOs zebraLinkOsPrinter = ZebraPrinterFactory.CreateLinkOsPrinter(printer);

                if (zebraLinkOsPrinter != null)
                {
                    // As in the output path, exactly one branch runs. The download reads the font
                    // directly from the input stream, with no local conversion step in this class.
                    if (Regex.IsMatch(fontType, TTF, RegexOptions.IgnoreCase))
                    {
                        VerbosePrint("Sending TTF to printer.");
                        zebraLinkOsPrinter.DownloadTtfFont(fontInput, GetFontName(opts, TTF));

                    }
                    else if (Regex.IsMatch(fontType, TTE, RegexOptions.IgnoreCase))
                    {
                        VerbosePrint("Sending TTE to printer.");
                        zebraLinkOsPrinter.DownloadTteFont(fontInput, GetFontName(opts, TTE));
                    }
                }
                else
                {
                    throw new NotALinkOsPrinterException();
                }
            }
            finally
            {
                // Close runs whenever Build returned a connection, even if Open, the factory calls
                // or a download threw afterwards.
                if (printerConnection != null)
                {
                    printerConnection.Close();
                }
                // The font stream is always disposed here, including when it is standard input,
                // as the output path does too.
                fontInput.Dispose();
            }
        }

        /// <summary>
        /// Gives the name the font is stored under: the --name value exactly as typed, otherwise
        /// the default for this type.
        /// </summary>
        private string GetFontName(ParsedArguments opts, string ext)
        {
            string fontName = opts.ContainsOption(NAME_OPTION) ? opts.GetOptionArgument(NAME_OPTION) : GetDefaultFontName(ext);
            VerboseFormatPrint("Font name {0}\n", fontName);
            return fontName;
        }

        /// <summary>
        /// For example, ext "tte" gives "E:FONT.TTE" and ext "ttf" gives "E:FONT.TTF".
        /// </summary>
        private string GetDefaultFontName(string ext)
        {
            return $"E:FONT.{ext.ToUpper()}";
        }

        /// <summary>
        /// Returns null when --printer is absent, and Run takes that as the signal to write
        /// locally. Otherwise the printer name and all parsed options go to GetConnectionFromArgs.
        /// </summary>
        private string GetConnectionString(ParsedArguments opts)
        {
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                // A failure to build the connection string is passed on, so the font is not
                // written to the output stream instead.
                try
                {
                    string printerName = opts.GetOptionArgument(PRINTER_OPTION);
                    return GetConnectionFromArgs(opts, printerName);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// The caller owns the returned stream, and both send methods dispose it when they finish.
        /// </summary>
        private Stream GetFontInputStream(ParsedArguments opts)
        {
            string inputFilePath = opts.GetArg(FONT_FILEPATH_INDEX);

            if (inputFilePath != null)
            {
                VerboseFormatPrint("Reading from {0}\n", inputFilePath);
                return new FileStream(inputFilePath, FileMode.Open, FileAccess.Read);
            }
            else
            {
                VerbosePrint("Reading from Console in\n");
                return Console.OpenStandardInput();
            }
        }

        /// <summary>
        /// The order of precedence is the --tte flag, then the --ttf flag, then the file extension,
        /// and finally TTF as the default.
        /// </summary>
        private string DetermineTypeToSave(ParsedArguments opts)
        {
            if (opts.ContainsOption(TTE_OPTION))
            {
                VerboseFormatPrint("Coverting as {0}\n", TTE);
                return TTE;
            }
            else if (opts.ContainsOption(TTF_OPTION))
            {
                VerboseFormatPrint("Coverting as {0}\n", TTF);
                return TTF;
            }
            else
            {
                if (opts.GetArg(FONT_FILEPATH_INDEX) != null)
                {
                    // Example: "/fonts/Arial.TTE" gives ".TTE", trimmed to "TTE", which matches
                    // tte ignoring case. Since IsMatch finds the key anywhere, any extension
                    // containing "tte" counts. A .ttf file, a file with no extension, or standard
                    // input all end up as ttf.
                    string extension = Path.GetExtension(opts.GetArg(FONT_FILEPATH_INDEX)).TrimStart('.');

                    if (Regex.IsMatch(extension, TTE, RegexOptions.IgnoreCase))
                    {
                        VerboseFormatPrint("Coverting as {0}\n", TTE);
                        return TTE;
                    }
                }
                // Default
                VerboseFormatPrint("Coverting as {0}\n", TTF);
                return TTF;
            }
        }

        protected override CommandRange ExpectedArgRange => ARG_RANGE;

        /// <summary>
        /// Displays the help message as well a the examples
        /// </summary>
        /// <see cref="Zebra.Sdk.CommandLine.Command.HelpMessage"/>
        public override string HelpMessage
        {
            get
            {
                // Only the usage line is custom; it is handed to GetDefaultHelpWithCustomUsage to
                // build the full help text.
                string out_ = $"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <fontFile> [<options>]\n";

                return GetDefaultHelpWithCustomUsage(out_);
            }

        }
        public override string GetExamples()
        {
            // Option names come from the Option objects, so renaming an option keeps these
            // examples in step.
            StringBuilder sb = new StringBuilder();
            sb.Append("Convert a font file\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/my/font.tte\n");
            sb.Append("Convert a font file as TTF and store onto a printer, named E:ASDF.TTF\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/my/font.ttf --{TTF_OPTION.LongName} --{PRINTER_OPTION.LongName} 1.2.3.4 --{NAME_OPTION.LongName} E:ASDF.TTF\n");
            sb.Append("Convert a font as a TTE and save to local file system\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/font.tte --{TTE_OPTION.LongName} --{SAVE_OPTION.LongName} convertedFont.zpl\n");
            sb.Append("Convert a font file as TTF and store onto a printer via ZDesigner Driver, named E:ASDF.TTF\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/my/font.ttf --{TTF_OPTION.LongName} --{PRINTER_OPTION.LongName} \"ZDesigner QLn420\" --{ZebraCommandConstants.DRIVER_OPTION.LongName} --{NAME_OPTION.LongName} E:ASDF.TTF\n");
            sb.Append("Convert a font file as TTF and store onto a printer via Driverless USB, named E:ASDF.TTF\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/my/font.ttf --{TTF_OPTION.LongName} --{PRINTER_OPTION.LongName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{NAME_OPTION.LongName} E:ASDF.TTF\n");
            sb.Append("Convert a font file as TTF and store onto a printer via Bluetooth, named E:ASDF.TTF\n");
            sb.AppendFormat($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} /path/to/my/font.ttf --{TTF_OPTION.LongName} --{PRINTER_OPTION.LongName} 11:22:33:44:55:66 --{NAME_OPTION.LongName} E:ASDF.TTF");
            return sb.ToString();
        }
    }
}
