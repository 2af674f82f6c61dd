using System.Collections.Generic;
using System.IO;
using System.Net;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Device
{
    /// <summary>
    /// Sends a profile (see <see cref="Printer.PrinterUtil.CreateProfile"/>) to a mirror server, from
    /// which printers fetch it: each part of the profile (its settings, each of its files) is stored
    /// over FTP under its name in the profile archive ("settings.txt", "files/E/NAME.EXT").
    /// </summary>
    public class ProfileToMirrorServer
    {
        private readonly string profilePath;

        /// <summary>
        /// Creates a sender of the profile file <paramref name="profilePath"/>.
        /// </summary>
        public ProfileToMirrorServer(string profilePath)
        {
            this.profilePath = profilePath;
        }

        /// <summary>
        /// Stores the profile's parts on the FTP server <paramref name="serverName"/> ("HOST", "HOST:PORT",
        /// optionally followed by "/FOLDER"), logged in as <paramref name="userName"/>. Returns an error
        /// message for each part that could not be stored; empty when all arrived.
        /// </summary>
        /// <exception cref="ZebraIllegalArgumentException">If the file is not a profile.</exception>
        public List<string> SendToMirrorServer(string serverName, string userName, string password)
        {
            NetworkCredential credentials = new NetworkCredential(userName, password);
            List<string> errors = new List<string>();
            foreach (KeyValuePair<string, byte[]> part in ProfileArchive.Read(profilePath))
            {
                string[] folders = part.Key.Split('/');
                for (int i = 1; i < folders.Length; i++)
                {
                    // A folder that is already there fails to be made; storing the part reports real failures.
                    Send(serverName, string.Join("/", folders, 0, i), WebRequestMethods.Ftp.MakeDirectory, null, credentials);
                }
                string error = Send(serverName, part.Key, WebRequestMethods.Ftp.UploadFile, part.Value, credentials);
                if (error != null)
                {
                    errors.Add("Could not send " + part.Key + ": " + error);
                }
            }
            return errors;
        }

        /// <summary>
        /// Runs the FTP <paramref name="method"/> on <paramref name="path"/>, sending <paramref name="contents"/>
        /// when given; returns the failure's message, null on success.
        /// </summary>
        private static string Send(string serverName, string path, string method, byte[] contents, NetworkCredential credentials)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + serverName + "/" + path);
            request.Method = method;
            request.Credentials = credentials;
            try
            {
                if (contents != null)
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(contents, 0, contents.Length);
                    }
                }
                request.GetResponse().Dispose();
                return null;
            }
            catch (WebException e)
            {
                return e.Message;
            }
        }
    }
}
