/*
 * Uploads a profile file to a server over FTP credentials given as options. Run requires both the
 * username and the password options, reads the server and the profile path from the positional
 * arguments, and hands all four values to SendToMirrorServer. Errors come back as a list of
 * strings rather than as exceptions, and each one is written to the console. A successful upload
 * prints nothing beyond verbose messages.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Device;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Command that uploads a profile to a mirror server.
    /// </summary>
    internal class UploadProfileToMirrorServerCommand : Command
    {
        /// <summary>
        /// Username option
        /// </summary>
        private static Option FTP_USERNAME_OPTION = new Option("u", "username", "FTP Username")
                    .AddArg("user", true);

        /// <summary>
        /// Password option
        /// </summary>
        private static Option FTP_PASSWORD_OPTION = new Option("p", "password", "FTP Password")
                    .AddArg("pass", true);

        /// <summary>
        /// Index of the ftp server from the command line.
        /// </summary>
        private static int FTP_SERVER = 0;

        /// <summary>
        /// Index of the zprofile from the command line.
        /// </summary>
        private static int ZPROFILE_INDEX = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public UploadProfileToMirrorServerCommand() : base()
        {
            // The options are added directly to the options collection, with no option group
            // linking them.
            options.Add(FTP_USERNAME_OPTION);
            options.Add(FTP_PASSWORD_OPTION);
        }

        public override string CommandName
        {
            get { return "mirror"; }
        }

        public override string Description
        {
            get { return "Uploads a zprofile to a mirror server."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // Both credentials are checked before any argument is read, so no upload is attempted
            // when either one is missing.
            if (!opts.ContainsOption(FTP_USERNAME_OPTION) || !opts.ContainsOption(FTP_PASSWORD_OPTION))
            {
                throw new ArgumentException("Must specify both username and password.");
            }

            // The profile path is the second positional argument, and the server is the first,
            // matching the usage string.
            String profileFilePath = opts.GetArg(ZPROFILE_INDEX);

            String serverName = opts.GetArg(FTP_SERVER);
            VerbosePrint("Sending " + profileFilePath + " to " + serverName);
            String userName = opts.GetOptionArgument(FTP_USERNAME_OPTION);
            String password = opts.GetOptionArgument(FTP_PASSWORD_OPTION);


            System.Collections.Generic.List<string> errors = SendToMirrorServer(profileFilePath,
                                                                             serverName,
                                                                             userName,
                                                                             password);

            // Errors do not throw, so Run still completes normally; each message is written to
            // standard output after the verbose header.
            if (errors.Count > 0)
            {
                VerbosePrint("Errors!");
                foreach (String error in errors)
                {
                    System.Console.WriteLine(error);
                }
            }
        }

        /// <summary>
        /// A virtual method, so a subclass can replace the upload while Run keeps its argument
        /// checks and error printing.
        /// </summary>
        protected virtual System.Collections.Generic.List<string> SendToMirrorServer(string profileFilePath,
                                                                string serverName,
                                                                string userName,
                                                                string password)
        {
            return new ProfileToMirrorServer(profileFilePath).SendToMirrorServer(serverName,
                                                                                    userName,
                                                                                    password);
        }

        /// <summary>
        /// Uses the same shared range constant as the other commands that take a server or file
        /// pair.
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage("usage: " +
                    ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " <server> <profileFile> [<options>]\n");
            }
        }

        public override string GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Store a profile onto an ftp server\n");
            examples.Append("\t" + ZebraCommandConstants.CMD_PREFIX + " " + CommandName +
                    " 1.2.3.4 /path/to/profile.zprofile --username user --password hunter2");
            return examples.ToString();
        }
    }
}
