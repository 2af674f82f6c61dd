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
        /// message for each part that could not be stored (only the first when the login fails); empty
        /// when all arrived.
        /// </summary>
        /// <exception cref="ZebraIllegalArgumentException">If the file is not a profile.</exception>
        public List<string> SendToMirrorServer(string serverName, string userName, string password)
        {
            NetworkCredential credentials = new NetworkCredential(userName, password);
            List<string> errors = new List<string>();
            foreach (KeyValuePair<string, byte[]> part in ProfileArchive.Read(profilePath))
            {
                try
                {
                    string[] folders = part.Key.Split('/');
                    for (int i = 1; i < folders.Length; i++)
                    {
                        MakeFolder(serverName, string.Join("/", folders, 0, i), credentials);
                    }
                    Send(serverName, part.Key, WebRequestMethods.Ftp.UploadFile, part.Value, credentials);
                }
                catch (WebException e)
                {
                    errors.Add("Could not send " + part.Key + ": " + e.Message);
                    if (NotLoggedIn(e))
                    {
                        break;
                    }
                }
            }
            return errors;
        }

        private static void MakeFolder(string serverName, string path, NetworkCredential credentials)
        {
            try
            {
                Send(serverName, path, WebRequestMethods.Ftp.MakeDirectory, null, credentials);
            }
            catch (WebException e) when (!NotLoggedIn(e))
            {
                // A folder already there cannot be made again; storing the part reports what really fails.
            }
        }

        private static bool NotLoggedIn(WebException e)
        {
            return (e.Response as FtpWebResponse)?.StatusCode == FtpStatusCode.NotLoggedIn;
        }

        /// <summary>
        /// Runs the FTP <paramref name="method"/> on <paramref name="path"/>, sending <paramref name="contents"/>
        /// when given.
        /// </summary>
        private static void Send(string serverName, string path, string method, byte[] contents, NetworkCredential credentials)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + serverName + "/" + path);
            request.Method = method;
            request.Credentials = credentials;
            if (contents != null)
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(contents, 0, contents.Length);
                }
            }
            request.GetResponse().Dispose();
        }
    }
}
