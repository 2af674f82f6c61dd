/*
 * Converts a TrueType font, in TTF or TTE form, into a form a printer stores, reading it from a
 * file or from standard input. Run first picks the type and opens the input, then resolves an
 * optional printer connection string. If a printer is given, the font is downloaded to a Link-OS
 * printer. Otherwise it goes to a local file or is printed as hex on the console. Each output
 * method disposes the input stream in its own finally.
 */
using System;
using System.Text;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using System.IO;
using Zebra.Sdk.Comm.Internal;
using System.Text.RegularExpressions;

/// @internal 
namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    class ConvertFontCommand : Command
    {
        /// <summary>
        /// TTF and TTE are registered as an option group in the constructor, as are printer and
        /// save.
        /// </summary>
        private static Option TTF_OPTION = new Option("f", "ttf", "Convert as TTF");
        private static Option TTE_OPTION = new Option("e", "tte", "Convert as TTE");
        private static Option NAME_OPTION = new Option("n", "name", "Name of the font to be stored on the printer. Will default to E:FONT.[TTF|TTE]").AddArg("pathName");
        private static Option SAVE_OPTION = new Option("s", "save", "Save output to local file").AddArg("filePath");
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer to send the font").AddArg("printerName");

        /// <summary>
        /// The font path is the only positional argument. ARG_RANGE allows zero or one argument,
        /// and with zero the font is read from standard input.
        /// </summary>
        private static int FONT_FILEPATH_INDEX = 0;
        private static Range ARG_RANGE = new Range(0, 1);

        /// <summary>
        /// Used both as return values of DetermineTypeToSave and as regex patterns matched against
        /// them.
        /// </summary>
        private static String TTE = "tte";
        private static String TTF = "ttf";

        public ConvertFontCommand() : base()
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

            groups.Add(new OptionGroup().CreateGroup(TTF_OPTION, TTE_OPTION));
            groups.Add(new OptionGroup().CreateGroup(PRINTER_OPTION, SAVE_OPTION));

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "convertfont"; }
        }

        public override string Description
        {
            get { return "Converts a TTF/TTE font for storage on a Zebra Printer."; }
        }

        /// <summary>
        /// A connection string decides the destination; if resolving the printer argument fails,
        /// GetConnectionString throws, and the font goes nowhere.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // The input stream is opened before the connection string is resolved. The chosen
            // output method is then responsible for disposing it.
            string fontTypeToSave = DetermineTypeToSave(opts);
            Stream fontInput = GetFontInputStream(opts);

            string connectionString = GetConnectionString(opts);
            if (connectionString != null)
            {
                SendFontToPrinter(opts, fontTypeToSave, fontInput, connectionString);
            }
            else
            {
                // Reached only without the printer option. When both printer and save are present,
                // the printer path runs and the save option is not consulted.
                SendFontToOutputStream(opts, fontTypeToSave, fontInput);
            }
        }

        /// <summary>
        /// Picks a FileStream when the save option is present, otherwise a MemoryStream, and hands
        /// it to the ZPL converter chosen by type.
        /// </summary>
        private void SendFontToOutputStream(ParsedArguments opts, String fontType, Stream fontInput)
        {
            Stream outStream = null;
            try
            {
                
                if (opts.ContainsOption(SAVE_OPTION))
                {
                    String outputFilePath = opts.GetOptionArgument(SAVE_OPTION);
                    VerboseFormatPrint("Saving font to file {0}\n", outputFilePath);
                    // Create truncates, so a shorter result written over a longer existing file
                    // leaves no stale bytes at the end.
                    outStream = new FileStream(outputFilePath, FileMode.Create);
                }
                else
                {
                    VerbosePrint("Outputting font to system out.");
                    // A MemoryStream buffers the whole converted output so it can be dumped to the
                    // console in one piece afterwards.
                    outStream = new MemoryStream();
                }

                // fontType is always one of the two constants from DetermineTypeToSave, so these
                // unanchored case-insensitive matches pick exactly one branch.
                if (Regex.IsMatch(fontType, TTF, RegexOptions.IgnoreCase))
                {
                    Printer.FontConverterZpl.SaveAsTtfPrinterFont(fontInput, outStream, GetFontName(opts, TTF));
                }
                else if (Regex.IsMatch(fontType, TTE, RegexOptions.IgnoreCase))
                {
                    Printer.FontConverterZpl.SaveAsTtePrinterFont(fontInput, outStream, GetFontName(opts, TTE));
                }
            }
            finally
            {
                // On the console path the hex dump runs in the finally, so partial output is still
                // printed after a conversion failure. The input stream is disposed on this path
                // too.
                if (outStream is FileStream)
                {
                    outStream.Dispose();
                }
                else if (outStream is MemoryStream)
                {
                    // Rewinds to the start, since the converter left the position at the end of
                    // what it wrote. Without this the reader would return no bytes.
                    outStream.Position = 0;
                    using (BinaryReader reader = new BinaryReader(outStream))
                    {
						byte[] bytes = reader.ReadBytes((int)outStream.Length);
                        // Each byte becomes two lowercase hex digits with no separator, so bytes
                        // 0x0A and 0xFF print as 0aff. Disposing the reader also disposes the
                        // MemoryStream.
                        Console.Write(string.Concat(Array.ConvertAll(bytes, x => x.ToString("x2"))));
                    }
                }
                fontInput.Dispose();
            }
           
        }

        /// <summary>
        /// Opens the connection, identifies the printer and converts it to a Link-OS printer. The
        /// font is downloaded under the resolved name only when that conversion yields an object.
        /// </summary>
        private void SendFontToPrinter(ParsedArguments opts, String fontType, Stream fontInput, String connectionString)
        {
            Connection connection = null;
            try
            {
                connection = ConnectionBuilder.Build(connectionString);
                connection.Open();
                ZebraPrinter printer = ZebraPrinterFactory.GetInstance(connection);
                ZebraPrinterLinkOs printerLinkOs = ZebraPrinterFactory.CreateLinkOsPrinter(printer);
                // A null result means the printer is not Link-OS. NotALinkOsPrinterException is
                // thrown, and the finally still closes the connection and the input.
                if (printerLinkOs != null)
                {
                    if (Regex.IsMatch(fontType, TTF, RegexOptions.IgnoreCase))
                    {
                        VerbosePrint("Sending TTF to printer.");
                        printerLinkOs.DownloadTtfFont(fontInput, GetFontName(opts, TTF));
                    }
                    else if (Regex.IsMatch(fontType, TTE, RegexOptions.IgnoreCase))
                    {
                        VerbosePrint("Sending TTE to printer.");
                        printerLinkOs.DownloadTteFont(fontInput, GetFontName(opts, TTE));
                    }
                }
                else
                {
                    throw new NotALinkOsPrinterException();
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                } 
                fontInput.Dispose();
            }
        }

        /// <summary>
        /// Uses the name option when present, otherwise the default built from the type, and logs
        /// the chosen name each time it is called.
        /// </summary>
        private String GetFontName(ParsedArguments opts, String ext)
        {
            string fontName = opts.ContainsOption(NAME_OPTION) ? opts.GetOptionArgument(NAME_OPTION) : GetDefaultFontName(ext);
            VerboseFormatPrint("Font name {0}\n", fontName);
            return fontName;
        }

        private String GetDefaultFontName(String ext)
        {
            // For example, ext "tte" gives E:FONT.TTE.
            return string.Format("E:FONT.{0}", ext.ToUpper());
        } 

        /// <summary>
        /// Returning null without the printer option is what sends Run to the file or console
        /// output.
        /// </summary>
        private String GetConnectionString(ParsedArguments opts)
        {
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                try
                {
                    String connectionName = opts.GetOptionArgument(PRINTER_OPTION);
                    return GetConnectionFromArgs(opts, connectionName);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return null;
        }

        private Stream GetFontInputStream(ParsedArguments opts)
        {
            // A null argument at index 0 means no path was given, so input falls back to standard
            // input.
            String inputFile = opts.GetArg(FONT_FILEPATH_INDEX);
            if (inputFile != null)
            {
                VerboseFormatPrint("Reading from {0}\n", inputFile);
                return new FileStream(inputFile, FileMode.Open, FileAccess.Read);
            }

            VerbosePrint("Reading from Console in\n");
            return Console.OpenStandardInput();
        }

        /// <summary>
        /// Precedence: the TTE option, then the TTF option, then the input file's extension, then
        /// TTF by default.
        /// </summary>
        private String DetermineTypeToSave(ParsedArguments opts)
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
            else if (opts.GetArg(FONT_FILEPATH_INDEX) != null)
            {
                // For "/fonts/Arial.TTE" the extension becomes "TTE" and matches the tte pattern
                // ignoring case. A path with no extension gives an empty string, matches neither
                // pattern, and falls through to TTF.
                String extension = Path.GetExtension(opts.GetArg(FONT_FILEPATH_INDEX)).TrimStart('.');
                if (Regex.IsMatch(extension, TTE, RegexOptions.IgnoreCase))
                {
                    VerboseFormatPrint("Coverting as {0}\n", TTE);
                    return TTE;
                }
                else if (Regex.IsMatch(extension, TTF, RegexOptions.IgnoreCase))
                {
                    VerboseFormatPrint("Coverting as {0}\n", TTF);
                    return TTF;
                }
            }
            // Also reached when reading from standard input, since there is then no extension to
            // inspect.
            VerboseFormatPrint("Coverting as {0}\n", TTF);
            return TTF;
        }

        protected override Range ExpectedArgRange
        {
            get { return ARG_RANGE; }
        }


        public override string HelpMessage
        {
            // The usage line shows the font file as a positional argument, in line with ARG_RANGE
            // allowing one.
            get { return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <fontFile> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        /// <summary>
        /// The first example has neither printer nor save, so the converted font is written to the
        /// console as hex.
        /// </summary>
        public override String GetExamples()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("Convert a font file\n");
            builder.AppendFormat("\t{0} {1} /path/to/my/font.tte\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

            builder.Append("Convert a font file as TTF and store onto a printer, named E:ASDF.TTF\n");
            builder.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} 1.2.3.4 --{4} E:ASDF.TTF\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, NAME_OPTION.LongName);
            
            builder.Append("Convert a font as a TTE and save to local file system\n");
            builder.AppendFormat("\t{0} {1} /path/to/font.tte --{2} --{3} convertedFont.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TTE_OPTION.LongName, SAVE_OPTION.LongName);
            
            builder.Append("Convert a font file as TTF and store onto a printer via ZDesigner Driver, named E:ASDF.TTF\n");
            builder.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} \"ZDesigner QLn420\" --{4} --{5} E:ASDF.TTF\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, NAME_OPTION.LongName);
            
            builder.Append("Convert a font file as TTF and store onto a printer via Driverless USB, named E:ASDF.TTF\n");
            builder.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{4} E:ASDF.TTF\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, NAME_OPTION.LongName);
            
            builder.Append("Convert a font file as TTF and store onto a printer via Bluetooth, named E:ASDF.TTF\n");
            builder.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} 11:22:33:44:55:66 --{4} E:ASDF.TTF", ZebraCommandConstants.CMD_PREFIX, CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, NAME_OPTION.LongName);
            
            return builder.ToString();
        }

    }
}
