/*
 * Reads a certificate file and parses it once into a client certificate, a CA chain and a private
 * key. Depending on which options are present, it then sends those parts to a printer, writes them
 * to a local file, or does both. Run opens the file, sets the alias field before parsing, and
 * passes the same ZebraCertificateInfo to SendCertificatesToPrinter and then to
 * WriteCertificatesToFile. Both paths handle each non-null part under a fixed printer file name
 * and also apply the private key password when one was given. Failures while extracting the parts
 * are rethrown as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Certificate;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Operations.Internal;
using Zebra.Sdk.Device;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Command that sends a certificate file(s) to a printer.
    /// </summary>
    class ConvertCertificateCommand : Command
    {
        /// <summary>
        /// Run reads this path unconditionally and checks that the file exists before it parses or
        /// connects to anything.
        /// </summary>
        private static Option INPUT_FILE_OPTION = new Option("c", "certificate",
                    "Certificate file to send to printer").AddArg("filePath", true);
        /// <summary>
        /// Whether this option is present decides if Run connects to a printer; its argument
        /// becomes the connection string through GetConnectionFromArgs.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer",
                    "Printer to send the certificate(s)").AddArg("printerName", true);
        /// <summary>
        /// Whether this option is present decides if the parts are written to disk;
        /// WriteCertificatesToFile rejects a path that already exists.
        /// </summary>
        private static Option OUTPUT_FILE_OPTION = new Option("f", "file",
                    "Output file to write the converted certificate(s)").AddArg("outputFile", true);

        /// <summary>
        /// The password goes to the parser and, when not null, is also applied as the
        /// wlan.private_key_password setting on the printer or in the output file.
        /// </summary>
        private static Option PASSWORD_OPTION = new Option("k", "password",
                    "Password for certificate file (if applicable)").AddArg("password", true);
        private static Option ALIAS_OPTION = new Option("a", "alias",
                    "Certificate alias to select (if applicable)").AddArg("alias", false);
        /// <summary>
        /// Assigned only when the alias option is present, so without it the parser receives
        /// whatever value the field already holds, which is null on a fresh instance.
        /// </summary>
        private string alias;

        /// <summary>
        /// Registers the command's own options together with the shared driver, USB, TCP and
        /// Bluetooth options and the TCP/USB group, so that parsing accepts them for this command.
        /// </summary>
        public ConvertCertificateCommand()
        {
            options.Add(INPUT_FILE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(OUTPUT_FILE_OPTION);
            options.Add(PASSWORD_OPTION);
            options.Add(ALIAS_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            groups.Add(TCP_USB_GROUP);
        }

        /// <summary>
        ///  Gets the name for which this command can be invoked.
        /// </summary>
        public override string CommandName => "certificate";
        public override string Description => new StringBuilder().Append("Sends a certificate file directly to a Zebra printer.  ").ToString();

        /// <summary>
        /// Returns null when the printer argument is missing; a failure to resolve it is passed
        /// on.
        /// </summary>
        private string GetConnectionString(ParsedArguments opts)
        {
            try
            {
                String printer = opts.GetOptionArgument(PRINTER_OPTION);
                // The printer argument and the full parsed options both go to
                // GetConnectionFromArgs, which resolves them into the string given to
                // ConnectionBuilder.Build.
                return GetConnectionFromArgs(opts, printer);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Runs the command with the specified options.
        /// </summary>
        /// <param name="opts">
        /// The options to use in running the command.
        /// </param>
        public override void Run(ParsedArguments opts)
        {
            // The existence check comes first, so a bad path fails before the password is read or
            // any connection is built.
            FileInfo certificateFile = new FileInfo(opts.GetOptionArgument(INPUT_FILE_OPTION));
            if (!certificateFile.Exists)
            {
                throw new ArgumentException("The provided certificate file (" + opts.GetOptionArgument(INPUT_FILE_OPTION) + ") cannot be found.");
            }

            // The alias is stored in the field rather than a local, and ParseCertificate reads
            // that field just below.
            if (opts.ContainsOption(ALIAS_OPTION))
            {
                alias = opts.GetOptionArgument(ALIAS_OPTION);
            }

            // Both helpers test this value against null, and only a non-null password causes the
            // key password setting to be sent or written.
            String password = opts.GetOptionArgument(PASSWORD_OPTION);

            VerboseFormatPrint("Accessing certificate file {0}\n", certificateFile.FullName);
            // The stream stays open across both output branches, although only ParseCertificate
            // reads from it.
            using (FileStream fis = new FileStream(certificateFile.FullName, FileMode.Open, FileAccess.Read))
            {
                ZebraCertificateInfo certificateInfo = CertificateParser.ParseCertificate(fis, alias, password);

                // The printer is handled before the file, so if sending fails or the connection
                // cannot be built, the output file is never written even when it was requested.
                if (opts.ContainsOption(PRINTER_OPTION))
                {
                    // Build runs outside the try, so a failure there skips the finally; once a
                    // connection exists, Close runs even when Open or sending throws.
                    Connection connection = ConnectionBuilder.Build(GetConnectionString(opts));

                    try
                    {
                        connection.Open();
                        SendCertificatesToPrinter(connection, certificateInfo, password);
                    }
                    finally
                    {
                        connection?.Close();
                    }
                }

                if (opts.ContainsOption(OUTPUT_FILE_OPTION))
                {
                    WriteCertificatesToFile(certificateInfo, password, opts.GetOptionArgument(OUTPUT_FILE_OPTION));
                }
            }
        }

        /// <summary>
        /// For each part that is present, writes a CISDF header, then the part's UTF-8 text, then a
        /// CRLF. The order is client certificate, CA chain, private key. A key password line
        /// follows when one was given.
        /// </summary>
        private void WriteCertificatesToFile(ZebraCertificateInfo certificateInfo,
             string password, string outputFilePath)
        {
            FileInfo outFile = new FileInfo(outputFilePath);
            // An existing file is refused here, and FileMode.CreateNew below also fails if the
            // file appears between this check and the open.
            if (outFile.Exists)
            {
                throw new ArgumentException("The output file (" + outputFilePath + ") already exists.");
            }

            try
            {
                // The BinaryWriter disposes this stream when its using block ends, including when
                // an exception leaves the block.
                FileStream outStream = new FileStream(outFile.FullName, FileMode.CreateNew);
                using (BinaryWriter writer = new BinaryWriter(outStream))
                {
#pragma warning disable CA1416
                    VerbosePrint("Wrapping the individual components into Zebra-printer friendly file formats.");

                    String clientCert = certificateInfo.ClientCertificate;
                    String caCert = certificateInfo.GetCaChain();
                    String clientKey = certificateInfo.PrivateKey;

                    // The file has already been created at this point, and this exception is
                    // caught below and rethrown as ArgumentException.
                    if (clientCert == null && clientKey == null && caCert == null)
                    {
                        throw new ZebraIllegalArgumentException("No certificate files found.");
                    }

                    if (clientCert != null)
                    {
                        VerbosePrint("Extracting client certificate to file");

                        System.IO.Stream clientCertStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(clientCert));
                        // The metadata and the descriptor are built on the same stream instance,
                        // and the header is produced from that descriptor.
                        PrinterFileMetadata clientCertMetadata = new PrinterFileMetadata(clientCertStream);
                        using (PrinterFileDescriptor clientCertPfd = new PrinterFileDescriptor(clientCertStream,
                            ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME, clientCertMetadata))
                        {
                            // Each block is a header immediately followed by the raw text. The
                            // trailing CRLF keeps the next header on its own line.
                            writer.Write(System.Text.Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(clientCertPfd)));
                            writer.Write(System.Text.Encoding.UTF8.GetBytes(clientCert));
                            writer.Write(System.Text.Encoding.UTF8.GetBytes(StringUtilities.CRLF));
                        }
                    }

                    if (caCert != null)
                    {
                        VerbosePrint("Extracting certificate authority chain to file");
                        // Two separate streams hold the chain bytes: the descriptor holds
                        // caCertsStream, and the metadata is built from originalStream, which is
                        // disposed when this block ends.
                        MemoryStream caCertsStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(caCert));
                        using (MemoryStream originalStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(caCert)))
                        {
                            PrinterFileMetadata caCertsMetadata = new PrinterFileMetadata(originalStream);
                            using (PrinterFileDescriptor caCertsPfd = new PrinterFileDescriptor(caCertsStream,
                                ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME, caCertsMetadata))
                            {
                                writer.Write(System.Text.Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(caCertsPfd)));
                                writer.Write(Encoding.UTF8.GetBytes(caCert));
                                writer.Write(Encoding.UTF8.GetBytes(StringUtilities.CRLF));
                            }
                        }
                    }

                    if (clientKey != null)
                    {
                        VerbosePrint("Extracting private key to file");

                        MemoryStream clientKeyStream = new MemoryStream(Encoding.UTF8.GetBytes(clientKey));
                        PrinterFileMetadata clientKeyMetadata = new PrinterFileMetadata(clientKeyStream);
                        using (PrinterFileDescriptor clientKeyPfd = new PrinterFileDescriptor(clientKeyStream,
                                    ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME,
                                    clientKeyMetadata))
                        {

                            writer.Write(Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(clientKeyPfd)));
                            writer.Write(Encoding.UTF8.GetBytes(clientKey));
                            writer.Write(Encoding.UTF8.GetBytes(StringUtilities.CRLF));

                            if (password != null)
                            {
                                // For a password of abc, this produces ! U1 setvar
                                // "wlan.private_key_password" "abc" followed by CRLF, and it is
                                // written after the key block.
                                String privKeyPassCmd = "! U1 setvar \"wlan.private_key_password\" \"" + password + "\"" + StringUtilities.CRLF;
                                writer.Write(Encoding.UTF8.GetBytes(privKeyPassCmd));
                                // Printed to the console directly, not through VerbosePrint, so it
                                // appears regardless of verbose output.
                                Console.WriteLine("WARNING: The output file (" + outFile.FullName + ") will contain the plaintext password for the encrypted private key.");
                            }
                        }
                    }
#pragma warning restore CA1416
                }
            }
            catch (Exception e)
            {
                // Only the inner exception's message is appended. For example, the "No certificate
                // files found." exception carries no inner exception, so the message ends at "are
                // valid.", with the original exception attached as the inner exception.
                Exception cause = e.InnerException;
                throw new ArgumentException("Failed to extract contents from the certificate file.  " +
                "Make sure the provided certificate file, alias, and password are valid." +
               (cause != null ? "  Cause: " + cause.Message : ""), e);
            }
        }

        /// <summary>
        /// Collects a descriptor for each present part in the order client certificate, private
        /// key, CA chain. It stores them all with one FileStorer.Execute call, then sets the key
        /// password when one was given.
        /// </summary>
        private void SendCertificatesToPrinter(Connection connection, ZebraCertificateInfo certificateInfo, string password)
        {
            // Declared outside the try so that the finally can dispose the streams of every
            // descriptor added, even when extraction or sending throws.
            List<PrinterFileDescriptor> descriptors = new List<PrinterFileDescriptor>();
            try
            {
                // The list passed to FileStorer here is the same instance that is filled below,
                // and Execute is called only after all additions.
                ZebraPrinterLinkOs printer = ZebraPrinterFactory.GetLinkOsPrinter(connection);
                FileStorer fileStorer = new FileStorer(descriptors, connection, printer.PrinterControlLanguage,
                        printer.LinkOsInformation);
                try
                {
                    VerbosePrint("Wrapping the individual components into Zebra-printer friendly file formats.");
                    String clientCert = certificateInfo.ClientCertificate;
                    String caCert = certificateInfo.GetCaChain();
                    String clientKey = certificateInfo.PrivateKey;

                    if (clientCert == null && clientKey == null && caCert == null)
                    {
                        throw new ZebraIllegalArgumentException("No certificate files found.");
                    }

                    if (clientCert != null)
                    {
                        VerbosePrint("Extracting client certificate");

                        Stream clientCertStream = new MemoryStream(Encoding.UTF8.GetBytes(clientCert));
                        PrinterFileMetadata clientCertMetadata = new PrinterFileMetadata(clientCertStream);
                        // Unlike in WriteCertificatesToFile, these descriptors are not wrapped in
                        // using; only their source streams are released, in the finally.
                        var clientCertPfd = new PrinterFileDescriptor(clientCertStream, ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME, clientCertMetadata);
                        descriptors.Add(clientCertPfd);
                    }

                    if (clientKey != null)
                    {
                        VerbosePrint("Extracting private key");

                        Stream clientKeyStream = new MemoryStream(Encoding.UTF8.GetBytes(clientKey));
                        PrinterFileMetadata clientKeyMetadata = new PrinterFileMetadata(clientKeyStream);
                        var clientKeyPfd = new PrinterFileDescriptor(clientKeyStream, ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME, clientKeyMetadata);
                        descriptors.Add(clientKeyPfd);
                    }

                    if (caCert != null)
                    {
                        VerbosePrint("Extracting certificate authority chain");

                        Stream caCertsStream = new MemoryStream(Encoding.UTF8.GetBytes(caCert));
                        PrinterFileMetadata caCertsMetadata = new PrinterFileMetadata(caCertsStream);
                        var caCertsPfd = new PrinterFileDescriptor(caCertsStream,
                            ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME, caCertsMetadata);
                        descriptors.Add(caCertsPfd);
                    }
                }
                catch (Exception e)
                {
                    // This rewrap covers only building the descriptors; exceptions from Execute or
                    // SGD.SET propagate unchanged.
                    Exception cause = e.InnerException;
                    throw new ArgumentException("Failed to extract contents from the certificate file.  " +
                    "Make sure the provided certificate file, alias, and password are valid." +
                   (cause != null ? "  Cause: " + cause.Message : ""), e);
                }

                VerbosePrint("Sending certificate files to printer");
                // Sends every descriptor collected above over the already opened connection that
                // Run provided.
                fileStorer.Execute();

                if (password != null)
                {
                    VerbosePrint("Setting private key password on printer");
                    // Sent after the files are stored, over the same connection, through SGD.SET
                    // rather than a written setvar line.
                    SGD.SET("wlan.private_key_password", password, connection);
                }
            }
            finally
            {
                foreach (PrinterFileDescriptor descriptor in descriptors)
                {
                    // Each descriptor's MemoryStream was created in this method, so it is released
                    // here whether sending succeeded or not.
                    descriptor.SourceStream.Dispose();
                }
            }
        }

        /// <summary>
        /// The command takes no positional arguments; every input arrives through options.
        /// </summary>
        protected override CommandRange ExpectedArgRange => ZERO_ARG_RANGE;

        /// <summary>
        /// The usage line shows only the certificate option as mandatory, and everything else falls
        /// under [&lt;options&gt;].
        /// </summary>
        public override string HelpMessage => GetDefaultHelpWithCustomUsage($"usage: " +
                                    $"{CMD_PREFIX} {CommandName} -{INPUT_FILE_OPTION} <filePath> [<options>]\n");

        /// <summary>
        /// Builds pairs of lines, each a description followed by a tab-indented command line
        /// formatted from the option names. The final command line has no trailing newline.
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder builder = new StringBuilder();

            // Send a p12 
            builder.Append("Send p12 file to printer at IP address 1.2.3.4 with password \"mypassword\"\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.p12 -{3} {4} -{5} mypassword\n",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name,
                PRINTER_OPTION.Name, "1.2.3.4", PASSWORD_OPTION.Name);

            // Send a pfx via driver
            builder.Append("Send pfx file to a printer via ZDesigner Driver with password \"mypassword\"\n");
            // The driver flag uses the option's long name with a double dash, while the other
            // flags use their short names with a single dash.
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} \"ZDesigner QLn420\" --{4} -{5} mypassword\n",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name,
                DRIVER_OPTION.LongName, PASSWORD_OPTION.Name);

            // Convert p7b to file
            builder.Append("Convert a .p7b file to a printer downloadable file (/path/to/outputfile.zpl)\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.p7b -{3} {4}\n",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, OUTPUT_FILE_OPTION.Name, "/path/to/outputfile.zpl");

            // Send certificate
            builder.Append("Send a .cer file to a printer at IP address 1.2.3.4, and save the output to /path/to/outputfile.zpl\n");
            // Combines both outputs in one call, so Run sends to the printer first and then writes
            // the file.
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.cer -{3} {4} --{5} {6}\n",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, "1.2.3.4", OUTPUT_FILE_OPTION.LongName, "/path/to/outputfile.zpl");

            // Key only
            builder.Append("Convert a .key file to a printer downloadable file (/path/to/privateKey.zpl)\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.key -{3} {4}\n",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, OUTPUT_FILE_OPTION.Name, "/path/to/privateKey.zpl");

            // Send pfx via USB
            builder.Append("Send pfx file to a printer via Driverless USB with password \"mypassword\"\n");
            // The doubled backslashes are C# escapes, so the help text shows single backslashes
            // inside the quoted USB_DIRECT path.
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" -{4} mypassword\n",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);

            // Send to Bluetooth
            builder.Append("Send pfx file to a printer via Bluetooth with password \"mypassword\"\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} 11:22:33:44:55:66 -{4} mypassword",
                CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);

            return builder.ToString();
        }
    }
}
