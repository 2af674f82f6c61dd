/*
 * Uploads a profile file to a mirror server over FTP from the command line. Run demands both the
 * username and password options, reads the server (first argument) and the profile path (second
 * argument), and hands them to SendToMirrorServer. The error strings it returns are printed one
 * per line. An empty list prints nothing.
 */
using System;
using System.Collections.Generic;
using Zebra.Sdk.Device;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// UploadProfileToMirrorServerCommand uploads a zprofile to a mirror server.
    /// Requires a username and password to ftp.
    /// </summary>
    internal class UploadProfileToMirrorServerCommand : Command
    {
        /// <summary>
        /// The username and password options each carry one argument that Run reads back with
        /// GetOptionArgument.
        /// </summary>
        private static Option FTP_USERNAME_OPTION = new Option("u", "username", "FTP Username")
            .AddArg("user", true);

        private static Option FTP_PASSWORD_OPTION = new Option("p", "password", "FTP Password")
            .AddArg("pass", true);

        /// <summary>
        /// Positions among the positional arguments: the server comes first (0) and the profile
        /// path second (1).
        /// </summary>
        private static int FTP_SERVER = 0;

        private static int ZPROFILE_INDEX = 1;

        public UploadProfileToMirrorServerCommand() : base()
        {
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
            // Checked before any argument is read, so a missing credential stops the command
            // before the upload is attempted.
            if (!opts.ContainsOption(FTP_USERNAME_OPTION) || !opts.ContainsOption(FTP_PASSWORD_OPTION))
            {
                throw new ArgumentException("Must specify both username and password.");
            }

            String profile = opts.GetArg(ZPROFILE_INDEX);
            String server = opts.GetArg(FTP_SERVER);
            VerbosePrint("Sending " + profile + " to " + server);
            String user = opts.GetOptionArgument(FTP_USERNAME_OPTION);
            String pass = opts.GetOptionArgument(FTP_PASSWORD_OPTION);

            List<String> errors = SendToMirrorServer(profile, server, user, pass);
            if (errors.Count > 0)
            {
                // The header goes through VerbosePrint, while each error line below is written
                // straight to the console.
                VerbosePrint("Errors!");
                foreach (String error in errors)
                {
                    Console.WriteLine(error);
                }
            }
        }

        /// <summary>
        /// Protected and virtual so a subclass can replace the upload. The base version builds a
        /// ProfileToMirrorServer for the file and returns its list of error strings.
        /// </summary>
        protected virtual List<String> SendToMirrorServer(String profileFilePath, String serverName, String userName, String password)
        {
            return new ProfileToMirrorServer(profileFilePath).SendToMirrorServer(serverName, userName, password);
        }

        protected override CommandRange ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <server> <profileFile> [<options>]\n"); }
        }

        public override string GetExamples()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("Store a profile onto an ftp server\n");
            builder.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 /path/to/profile.zprofile --username user --password hunter2");
            return builder.ToString();
        }
    }
}
