/*
 * Converts a certificate file into the separate parts a printer stores and sends them to a
 * printer, writes them to a local file, or both. Run checks the input file exists, parses it once
 * with the optional alias and password, and then takes the printer path before the file path when
 * both options are given. Each path takes the client certificate, CA chain and private key from
 * the parsed info and wraps each present one as a printer file descriptor. The printer path gives
 * the descriptors to a file storer and then sets the key password through an SGD call. The file
 * path instead writes a header, the text and CRLF for each part, and adds a setvar line for the
 * password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Operations.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Certificate;
using Zebra.Sdk.Device;
using System.Text;

/// @internal 
namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Takes no positional arguments; the certificate path and every destination come from options.
    /// </summary>
    class ConvertCertificateCommand : Command
    {
        /// <summary>
        /// The file path given with this option is the only input; Run rejects it before opening if
        /// it does not exist.
        /// </summary>
        private static Option INPUT_FILE_OPTION = new Option("c", "certificate", "Certificate file to send to printer").AddArg("filePath");
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer to send the certificate(s)").AddArg("printerName");
        private static Option OUTPUT_FILE_OPTION = new Option("f", "file", "Output file to write the converted certificate(s)").AddArg("outputFile");
        private static Option PASSWORD_OPTION = new Option("k", "password", "Password for certificate file (if applicable)").AddArg("password");
        private static Option ALIAS_OPTION = new Option("a", "alias", "Certificate alias to select (if applicable)").AddArg("alias", false);

        /// <summary>
        /// Stays null unless the alias option is present, and the null is then passed straight to
        /// the certificate parser. Being an instance field, a value set by one Run is still there
        /// on a later Run of the same object.
        /// </summary>
        private string alias;

        /// <summary>
        /// Registers the command-specific options together with the shared driver, USB, TCP and
        /// Bluetooth connection options, and adds the shared TCP/USB option group.
        /// </summary>
        public ConvertCertificateCommand() : base()
        {
            options.Add(INPUT_FILE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(OUTPUT_FILE_OPTION);
            options.Add(PASSWORD_OPTION);
            options.Add(ALIAS_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "certificate"; }
        }

        public override string Description
        {
            get
            {
                StringBuilder descriptionBuilder = new StringBuilder();
                descriptionBuilder.Append("Sends a certificate file directly to a Zebra printer.  ");
                return descriptionBuilder.ToString();
            }
        }

        /// <summary>
        /// Any failure while resolving the printer argument is passed on, so the error surfaces
        /// here rather than later when ConnectionBuilder.Build receives null.
        /// </summary>
        private string GetConnectionString(ParsedArguments opts)
        {
            try
            {
                string tcpString = opts.GetOptionArgument(PRINTER_OPTION);
                return GetConnectionFromArgs(opts, tcpString);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Parsing happens before either destination is handled, so a bad file, alias or password
        /// fails even when neither the printer nor the file option is given. In that case nothing
        /// is sent or written.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            // The existence check gives a clear error message before FileStream is opened on the
            // path.
            FileInfo inputFile = new FileInfo(opts.GetOptionArgument(INPUT_FILE_OPTION));
            if (!inputFile.Exists)
            {
                throw new ArgumentException("The provided certificate file ("+ opts.GetOptionArgument(INPUT_FILE_OPTION) + ") cannot be found.");
            }

            if (opts.ContainsOption(ALIAS_OPTION))
            {
                alias = opts.GetOptionArgument(ALIAS_OPTION);
            }

            string password = opts.GetOptionArgument(PASSWORD_OPTION);

            VerboseFormatPrint("Accessing certificate file {0}\n", inputFile.FullName);


            // The input stream stays open for the rest of Run, although both destinations only use
            // the already parsed certificate info.
            using (FileStream fileInputStream = new FileStream(inputFile.FullName, FileMode.Open, FileAccess.Read))
            {
                ZebraCertificateInfo certificateInfo = CertificateParser.ParseCertificate(fileInputStream, alias, password);

                //Send files
                if (opts.ContainsOption(PRINTER_OPTION))
                {
                    // Build runs outside the try, so if it throws there is no connection to close.
                    // Once it returns, the finally closes the connection whether the send succeeds
                    // or fails.
                    Connection connection = ConnectionBuilder.Build(GetConnectionString(opts));
                    try
                    {
                        connection.Open();
                        SendCertificatesToPrinter(connection, certificateInfo, password);
                    }
                    finally
                    {
                        if (connection != null)
                        {
                            connection.Close();
                        }
                    }
                }

                //Output to file
                if (opts.ContainsOption(OUTPUT_FILE_OPTION))
                {
                    WriteCertificatesToFile(certificateInfo, password, opts.GetOptionArgument(OUTPUT_FILE_OPTION));
                }
            }
        }

        /// <summary>
        /// Writes each present part as a CISDF header, the part's text and CRLF, in the order
        /// client certificate, CA chain, private key. The password line is written only inside the
        /// private key branch.
        /// </summary>
        private void WriteCertificatesToFile(ZebraCertificateInfo certificateInfo, string password, string outputFilePath)
        {
            FileInfo outputFile = new FileInfo(outputFilePath);
            // Refuses to overwrite an existing file. FileMode.CreateNew below also throws if the
            // file appears between this check and the open.
            if (outputFile.Exists)
            {
                throw new ArgumentException("The output file (" + outputFilePath + ") already exists.");
            }

            // Every failure in the block, including the no-parts case, becomes an
            // ArgumentException. The appended cause is the caught exception's InnerException
            // message, not the caught exception's own message, and the caught exception is kept as
            // the inner exception. Nothing here deletes a partly written output file.
            try
            {
                FileStream fileOutputStream = new FileStream(outputFile.FullName, FileMode.CreateNew);

                // Strings are encoded to UTF-8 and written as byte arrays because
                // BinaryWriter.Write(string) would add a length prefix. Written as bytes, the file
                // holds only the header and text bytes.
                using (BinaryWriter fileWriter = new BinaryWriter(fileOutputStream))
                {
                    VerbosePrint("Wrapping the individual components into Zebra-printer friendly file formats.");
                    string clientCertString = certificateInfo.ClientCertificate;
                    string caChain = certificateInfo.GetCaChain();
                    string privateKey = certificateInfo.PrivateKey;

                    if (clientCertString == null && privateKey == null && caChain == null)
                    {
                        throw new ZebraIllegalArgumentException("No certificate files found.");
                    }

                    if (clientCertString != null)
                    {
                        VerbosePrint("Extracting client certificate to file");

                        // The metadata and the descriptor are built over the same in-memory copy
                        // of the text. The descriptor is used only to produce the header; the text
                        // itself is written from the string.
                        Stream clientCertStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(clientCertString));
                        PrinterFileMetadata clientCertMetaData = new PrinterFileMetadata(clientCertStream);

                        using (PrinterFileDescriptor clientCertDescriptor = new PrinterFileDescriptor(clientCertStream, ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME, clientCertMetaData))
                        {
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(clientCertDescriptor)));
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(clientCertString));
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes("\r\n"));
                        }
                    }

                    if (caChain != null)
                    {
                        VerbosePrint("Extracting certificate authority chain to file");

                        MemoryStream caChainStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(caChain));
                        PrinterFileMetadata caChainMetaData = new PrinterFileMetadata(caChainStream);
                        using (PrinterFileDescriptor caChainDescriptor = new PrinterFileDescriptor(caChainStream, ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME, caChainMetaData))
                        {
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(caChainDescriptor)));
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(caChain));
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes("\r\n"));
                        }
                    }

                    if (privateKey != null)
                    {
                        VerbosePrint("Extracting private key to file");

                        MemoryStream privateKeyStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(privateKey));
                        PrinterFileMetadata privateKeyMetaData = new PrinterFileMetadata(privateKeyStream);
                        using (PrinterFileDescriptor privateKeyDescriptor = new PrinterFileDescriptor(privateKeyStream, ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME, privateKeyMetaData))
                        {
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(privateKeyDescriptor)));
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(privateKey));
                            fileWriter.Write(System.Text.Encoding.UTF8.GetBytes("\r\n"));

                            // With password "abc" the line written is ! U1 setvar
                            // "wlan.private_key_password" "abc" followed by CRLF. The password is
                            // written as plain text, hence the console warning.
                            if (password != null)
                            {
                                string privateKeyPasswordString = "! U1 " +
                                    "setvar " +
                                    "\"wlan.private_key_password\" " +
                                    "\"" + password + "\"" +
                                    StringUtilities.CRLF;

                                fileWriter.Write(System.Text.Encoding.UTF8.GetBytes(privateKeyPasswordString));
                                Console.WriteLine("WARNING: The output file (" + outputFile.FullName + ") will contain the plaintext password for the encrypted private key.");

                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Exception inner = e.InnerException;
                throw new ArgumentException("Failed to extract contents from the certificate file.  Make sure the provided certificate file, alias, and password are valid." + (inner != null ? ("  Cause: " + inner.Message) : ""), e);
            }
        }

        /// <summary>
        /// Sends the parts in the order client certificate, private key, CA chain. Each part's
        /// stream stays open until the outer finally disposes it.
        /// </summary>
        private void SendCertificatesToPrinter(Connection connection, ZebraCertificateInfo certificateInfo, string password)
        {
            // The storer receives this list while it is still empty. The descriptors are added to
            // the same list object before Execute is called, and the finally walks it to dispose
            // the streams.
            List<PrinterFileDescriptor> descriptorList = new List<PrinterFileDescriptor>();
            try
            {
                // Getting the printer and building the storer happen outside the inner try, so
                // errors there are not reworded as certificate extraction failures.
                ZebraPrinterLinkOs printer = ZebraPrinterFactory.GetLinkOsPrinter(connection);
                FileStorer fileStorer = new FileStorer(descriptorList, connection, printer.PrinterControlLanguage, printer.LinkOsInformation);
                // Only the extraction steps are wrapped in the extraction-failure
                // ArgumentException. Execute and the SGD call below throw their own exceptions
                // unchanged.
                try
                {
                    VerbosePrint("Wrapping the individual components into Zebra-printer friendly file formats.");
                    string clientCertString = certificateInfo.ClientCertificate;
                    string caChain = certificateInfo.GetCaChain();
                    string privateKey = certificateInfo.PrivateKey;

                    if (clientCertString == null && privateKey == null && caChain == null)
                    {
                        throw new ZebraIllegalArgumentException("No certificate files found.");
                    }

                    if (clientCertString != null)
                    {
                        VerbosePrint("Extracting client certificate");

                        Stream clientCertStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(clientCertString));
                        PrinterFileMetadata clientCertMetaData = new PrinterFileMetadata(clientCertStream);
                        PrinterFileDescriptor clientCertDescriptor = new PrinterFileDescriptor(clientCertStream, ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME, clientCertMetaData);

                        descriptorList.Add(clientCertDescriptor);
                    }

                    if (privateKey != null)
                    {
                        VerbosePrint("Extracting private key");

                        Stream privateKeyStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(privateKey));
                        PrinterFileMetadata privateKeyMetaData = new PrinterFileMetadata(privateKeyStream);
                        PrinterFileDescriptor privateKeyDescriptor = new PrinterFileDescriptor(privateKeyStream, ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME, privateKeyMetaData);

                        descriptorList.Add(privateKeyDescriptor);
                    }

                    if (caChain != null)
                    {
                        VerbosePrint("Extracting certificate authority chain");

                        Stream caChainStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(caChain));
                        PrinterFileMetadata caChainMetaData = new PrinterFileMetadata(caChainStream);
                        PrinterFileDescriptor caChainDescriptor = new PrinterFileDescriptor(caChainStream, ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME, caChainMetaData);

                        descriptorList.Add(caChainDescriptor);
                    }

                }
                catch (Exception e)
                {

                    Exception inner = e.InnerException;
                    throw new ArgumentException("Failed to extract contents from the certificate file.  Make sure the provided certificate file, alias, and password are valid." + (inner != null ? ("  Cause: " + inner.Message) : ""), e);
                }

                VerbosePrint("Sending certificate files to printer");
                fileStorer.Execute();

                // Unlike the file output, the password is set whenever one is non-null, even if
                // the certificate had no private key.
                if (password != null)
                {
                    VerbosePrint("Setting private key password on printer");
                    SGD.SET("wlan.private_key_password", password, connection);
                }
            }
            finally
            {
                // Only descriptors that were actually added are here. A failure partway through
                // extraction therefore disposes just the streams created so far.
                foreach (PrinterFileDescriptor descriptor in descriptorList)
                {
                    descriptor.SourceStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Zero positional arguments are expected because the input file is given through an
        /// option.
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get { return ZebraCommandConstants.ZERO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} -{2} <filePath> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION)); }
        }

        /// <summary>
        /// Examples use the short option name after a single dash and the long name after a double
        /// dash.
        /// </summary>
        public override string GetExamples()
        {

            StringBuilder builder = new StringBuilder();

            builder.Append("Send p12 file to printer at IP address 1.2.3.4 with password \"mypassword\"\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.p12 -{3} 1.2.3.4 -{4} mypassword\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);

            builder.Append("Send pfx file to a printer via ZDesigner Driver with password \"mypassword\"\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} \"ZDesigner QLn420\" --{4} -{5} mypassword\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, ZebraCommandConstants.DRIVER_OPTION.LongName, PASSWORD_OPTION.Name);

            builder.Append("Convert a .p7b file to a printer downloadable file (/path/to/outputfile.zpl)\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.p7b -{3} /path/to/outputfile.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, OUTPUT_FILE_OPTION.Name);

            builder.Append("Send a .cer file to a printer at IP address 1.2.3.4, and save the output to /path/to/outputfile.zpl\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.cer -{3} 1.2.3.4 --{4} /path/to/outputfile.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, OUTPUT_FILE_OPTION.LongName);

            builder.Append("Convert a .key file to a printer downloadable file (/path/to/privateKey.zpl)\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.key -{3} /path/to/privateKey.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, OUTPUT_FILE_OPTION.Name);

            builder.Append("Send pfx file to a printer via Driverless USB with password \"mypassword\"\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" -{4} mypassword\n", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);

            builder.Append("Send pfx file to a printer via Bluetooth with password \"mypassword\"\n");
            builder.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} 11:22:33:44:55:66 -{4} mypassword", ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);

            return builder.ToString();
        }

    }
}
