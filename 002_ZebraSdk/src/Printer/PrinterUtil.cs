using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// One-call printer operations for the command-line tool. Each takes a connection string (see
    /// <see cref="ConnectionBuilder.Build"/>), opens its own connection and closes it before returning.
    /// </summary>
    /// <remarks>
    /// Every method throws <see cref="ConnectionException"/> when the connection cannot be built or
    /// opened, or the I/O fails.
    /// </remarks>
    public static class PrinterUtil
    {
        /// <summary>
        /// Sends <paramref name="contents"/> in the transfer <paramref name="encoding"/> (a name such
        /// as "utf-8" or "ASCII").
        /// </summary>
        public static void SendContents(string connectionString, string contents, string encoding)
        {
            byte[] data = Encoding.GetEncoding(encoding).GetBytes(contents);
            Run(connectionString, connection => connection.Write(data));
        }

        /// <summary>
        /// Sends the bytes of <paramref name="contents"/> as they are when the transfer
        /// <paramref name="encoding"/> is UTF-8, else read as UTF-8 text and converted to it;
        /// disposes the stream.
        /// </summary>
        public static void SendContents(string connectionString, Stream contents, string encoding)
        {
            byte[] data;
            using (MemoryStream buffer = new MemoryStream())
            {
                contents.CopyTo(buffer);
                contents.Dispose();
                data = buffer.ToArray();
            }
            Encoding target = Encoding.GetEncoding(encoding);
            if (target.CodePage != Encoding.UTF8.CodePage)
            {
                data = Encoding.Convert(Encoding.UTF8, target, data);
            }
            Run(connectionString, connection => connection.Write(data));
        }

        /// <summary>
        /// Returns the printer's TCP port table, which it gives from its "ip.netstat" setting, one
        /// "tcp PORT REMOTE_ADDRESS:REMOTE_PORT STATE" line each.
        /// </summary>
        public static List<TcpPortStatus> GetPortStatus(string connectionString)
        {
            string table = Query(connectionString, connection => SGD.DO("ip.netstat", "", connection));
            List<TcpPortStatus> ports = new List<TcpPortStatus>();
            foreach (Match line in Regex.Matches(table, "^\\s*tcp\\s+(\\S+)\\s+(\\S+):(\\S+)\\s+(\\S+)", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                ports.Add(new TcpPortStatus(line.Groups[1].Value, line.Groups[2].Value, line.Groups[3].Value, line.Groups[4].Value));
            }
            return ports;
        }

        /// <summary>
        /// Returns the printer's host status, one "name: value" line each.
        /// </summary>
        public static List<string> GetPrinterStatus(string connectionString)
        {
            return Query(connectionString, connection => HostStatus.Read(connection).Lines());
        }

        /// <summary>
        /// Returns the printer's label counters, one "name: value" line each.
        /// </summary>
        /// <exception cref="ConnectionException">If the printer does not answer.</exception>
        public static List<string> GetOdometerStatus(string connectionString)
        {
            return Query(connectionString, connection => new List<string>
            {
                "Total label count: " + GetAnswered("odometer.total_label_count", connection),
                "User label count: " + GetAnswered("odometer.user_label_count", connection),
            });
        }

        /// <summary>
        /// Returns "Ready to print", or "Not ready to print:" followed by the faults.
        /// </summary>
        public static string QuickStatus(string connectionString)
        {
            List<string> faults = Query(connectionString, connection => HostStatus.Read(connection).Faults());
            return faults.Count == 0 ? "Ready to print" : "Not ready to print: " + string.Join(", ", faults);
        }

        /// <summary>
        /// Prints the configuration label (~WC).
        /// </summary>
        public static void PrintConfigLabel(string connectionString)
        {
            SendContents(connectionString, "~WC", "utf-8");
        }

        /// <summary>
        /// Prints the listing of the files on every drive (^WD).
        /// </summary>
        public static void PrintDirectoryLabel(string connectionString)
        {
            SendContents(connectionString, "^XA^WD*:*.*^XZ", "utf-8");
        }

        /// <summary>
        /// Prints the network configuration label (~WL).
        /// </summary>
        public static void PrintNetworkConfigLabel(string connectionString)
        {
            SendContents(connectionString, "~WL", "utf-8");
        }

        /// <summary>
        /// Restarts the printer ("device.reset"); the printer drops its connections.
        /// </summary>
        public static void ResetPrinter(string connectionString)
        {
            SendContents(connectionString, "! U1 do \"device.reset\" \"\"\r\n", "utf-8");
        }

        /// <summary>
        /// Restarts the printer's network ("device.prompted_network_reset").
        /// </summary>
        public static void ResetNetwork(string connectionString)
        {
            Run(connectionString, connection => new StoreFileUtil(connection).ResetNetwork());
        }

        /// <summary>
        /// Restores the printer's factory settings, the network settings excepted (^JUF).
        /// </summary>
        public static void RestorePrinterDefaults(string connectionString)
        {
            SendContents(connectionString, "^XA^JUF^XZ", "utf-8");
        }

        /// <summary>
        /// Restores the printer's network factory settings (^JUN).
        /// </summary>
        public static void RestoreNetworkDefaults(string connectionString)
        {
            SendContents(connectionString, "^XA^JUN^XZ", "utf-8");
        }

        /// <summary>
        /// Sets the printer's clock to <paramref name="time"/>: "MM-dd-yyyy HH:mm:ss", "MM-dd-yyyy" or
        /// "HH:mm:ss". The date goes to "rtc.date", the time to "rtc.time", as given.
        /// </summary>
        public static void SetClock(string connectionString, string time)
        {
            Run(connectionString, connection =>
            {
                foreach (string part in time.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    SGD.SET(part.Contains(':') ? "rtc.time" : "rtc.date", part, connection);
                }
            });
        }

        /// <summary>
        /// Stores the local file <paramref name="filePath"/> on the printer as <paramref name="fileNameOnPrinter"/>
        /// (e.g. "E:LABEL.ZPL"), or, when that is null, under the local file's name, which the printer
        /// shortens and puts on its default drive.
        /// </summary>
        public static void StoreFile(string connectionString, string filePath, string fileNameOnPrinter)
        {
            Run(connectionString, connection =>
            {
                if (fileNameOnPrinter == null)
                {
                    new StoreFileUtil(connection).StoreFileOnPrinter(filePath);
                }
                else
                {
                    new StoreFileUtil(connection).StoreFileOnPrinter(filePath, fileNameOnPrinter);
                }
            });
        }

        /// <summary>
        /// Returns the names ("E:LABEL.ZPL") of the printer's files that match <paramref name="filter"/>
        /// (<c>[DRIVE:]NAME.EXT</c>, "*" a wildcard; all files when empty).
        /// </summary>
        public static string[] ListFiles(string connectionString, string filter)
        {
            return Query(connectionString, connection => new StoreFileUtil(connection).ListFiles(filter));
        }

        /// <summary>
        /// Deletes the printer's files that match <paramref name="filePath"/> ("*" a wildcard).
        /// </summary>
        public static void DeleteFile(string connectionString, string filePath)
        {
            Run(connectionString, connection => new StoreFileUtil(connection).DeleteFile(filePath));
        }

        /// <summary>
        /// As <see cref="DeleteFile"/>, and returns the names of the files that went.
        /// </summary>
        public static string[] DeleteFileReportDeleted(string connectionString, string filePath)
        {
            return Query(connectionString, connection => new StoreFileUtil(connection).DeleteFileReportDeleted(filePath));
        }

        /// <summary>
        /// Returns the contents of the printer's file <paramref name="filePath"/> (e.g. "E:LABEL.ZPL"), which
        /// the printer sends between quotes in answer to "file.type".
        /// </summary>
        /// <exception cref="Device.ZebraIllegalArgumentException">If the printer lists no file of that name.</exception>
        public static byte[] GetObjectFromPrinter(string connectionString, string filePath)
        {
            return Query(connectionString, connection =>
            {
                if (new StoreFileUtil(connection).ListFiles(filePath).Length == 0)
                {
                    throw new Device.ZebraIllegalArgumentException("File not found on the printer: " + filePath);
                }
                return ReadFile(connection, filePath);
            });
        }

        /// <summary>
        /// Returns the contents of the printer's file <paramref name="filePath"/>, fetched from the FTP
        /// server of the printer (port 21 of the host a TCP connection string names) as user "admin" with
        /// <paramref name="password"/>. No printer connection is opened.
        /// </summary>
        /// <exception cref="ConnectionException">If the FTP transfer fails (e.g. a wrong password, no such file).</exception>
        public static byte[] GetObjectFromPrinterViaFtp(string connectionString, string filePath, string password)
        {
            string host = TcpConnection.ParseAddress(new Comm.Internal.ConnectionInfo(connectionString), "TCP", false, 0, out _);
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new UriBuilder(Uri.UriSchemeFtp, host, 21, filePath).Uri);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential("admin", password);
            try
            {
                using (WebResponse response = request.GetResponse())
                using (MemoryStream contents = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(contents);
                    return contents.ToArray();
                }
            }
            catch (WebException e)
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        /// <summary>
        /// Writes <paramref name="image"/> to <paramref name="destination"/> as the download of a graphic
        /// named <paramref name="name"/> (e.g. "E:IMG.GRF"): <c>~DGname,total bytes,bytes a row,</c> and
        /// the dithered rows in hex, each padded to whole bytes, 1 a black dot. When
        /// <paramref name="width"/> and <paramref name="height"/> are both above 0 the image is first
        /// scaled to that size. The destination is flushed and left open.
        /// </summary>
        public static void ConvertGraphic(string name, ZebraImageI image, int width, int height, Stream destination)
        {
            ZebraImageInternal pixels = (ZebraImageInternal)image;
            if (width > 0 && height > 0)
            {
                pixels.ScaleImage(width, height);
            }
            MemoryStream rows = new MemoryStream();
            DitheredImageProvider.GetDitheredImage(pixels, rows);
            byte[] command = Encoding.ASCII.GetBytes("~DG" + name + "," + rows.Length + "," + (pixels.Width + 7) / 8 + ","
                + Convert.ToHexString(rows.GetBuffer(), 0, (int)rows.Length));
            destination.Write(command, 0, command.Length);
            destination.Flush();
        }

        private static string GetAnswered(string setting, Connection connection)
        {
            string value = SGD.GET(setting, connection);
            if (value.Length == 0)
            {
                throw new ConnectionException("The printer did not answer " + setting);
            }
            return value;
        }

        private static void Run(string connectionString, Action<Connection> work)
        {
            Query<object>(connectionString, connection =>
            {
                work(connection);
                return null;
            });
        }

        private static T Query<T>(string connectionString, Func<Connection, T> work)
        {
            Connection connection = ConnectionBuilder.Build(connectionString);
            connection.Open();
            try
            {
                return work(connection);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Saves a backup of the printer to the zip archive <paramref name="path"/>: all its settings
        /// ("settings.txt": the printer's answer to "allconfig", one "name=value" a line) and all its
        /// files (each as "files/DRIVE/NAME.EXT").
        /// </summary>
        public static void CreateBackup(string connectionString, string path)
        {
            SaveProfile(connectionString, path, name => true);
        }

        /// <summary>
        /// Loads the backup <paramref name="path"/> onto the printer: deletes all its files, then stores
        /// the backup's files and sets its settings. With <paramref name="verbose"/> each step is printed.
        /// </summary>
        /// <exception cref="Device.ZebraIllegalArgumentException">If the file is not a backup.</exception>
        public static void LoadBackup(string connectionString, string path, bool verbose)
        {
            LoadProfile(connectionString, path, FileDeletionOption.DELETE_ALL, verbose);
        }

        /// <summary>
        /// Saves a profile of the printer to <paramref name="path"/>: as <see cref="CreateBackup"/>, but only
        /// with the clonable files (see <see cref="FileDeletionOption.DELETE_CLONABLE"/>), so it can be
        /// loaded onto other printers.
        /// </summary>
        public static void CreateProfile(string connectionString, string path)
        {
            SaveProfile(connectionString, path, IsClonable);
        }

        /// <summary>
        /// Loads the profile (or backup) <paramref name="path"/> onto the printer: deletes the files
        /// <paramref name="option"/> names, then stores the profile's files and sets its settings. With
        /// <paramref name="verbose"/> each step is printed.
        /// </summary>
        /// <exception cref="Device.ZebraIllegalArgumentException">If the file is not a profile or backup.</exception>
        public static void LoadProfile(string connectionString, string path, FileDeletionOption option, bool verbose)
        {
            Dictionary<string, byte[]> entries = ProfileArchive.Read(path);
            Run(connectionString, connection =>
            {
                StoreFileUtil fileUtil = new StoreFileUtil(connection);
                foreach (string name in option == FileDeletionOption.DELETE_NONE ? new string[0] : fileUtil.ListFiles(""))
                {
                    if (option == FileDeletionOption.DELETE_ALL || IsClonable(name))
                    {
                        Report(verbose, "Deleting file " + name);
                        fileUtil.DeleteFile(name);
                    }
                }
                foreach (KeyValuePair<string, byte[]> file in ProfileArchive.Files(entries))
                {
                    Report(verbose, "Storing file " + file.Key);
                    fileUtil.StoreFileOnPrinter(file.Value, file.Key);
                }
                foreach (KeyValuePair<string, string> setting in ProfileArchive.Settings(entries))
                {
                    Report(verbose, "Setting " + setting.Key + " to " + setting.Value);
                    SGD.SET(setting.Key, setting.Value, connection);
                }
            });
        }

        private static void SaveProfile(string connectionString, string path, Func<string, bool> takesFile)
        {
            ProfileArchive.Write(path, Query(connectionString, connection =>
            {
                Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
                entries[ProfileArchive.SettingsEntry] = Encoding.UTF8.GetBytes(SGD.GET("allconfig", connection));
                foreach (string name in new StoreFileUtil(connection).ListFiles("").Where(takesFile))
                {
                    entries[ProfileArchive.EntryName(name)] = ReadFile(connection, name);
                }
                return entries;
            }));
        }

        /// <summary>
        /// True unless <paramref name="name"/> is one of the printer's own certificate and key files.
        /// </summary>
        private static bool IsClonable(string name)
        {
            return !new[]
            {
                Certificate.ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME,
                Certificate.ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME,
                Certificate.ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME,
            }.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the contents of the printer's file <paramref name="filePath"/>, which the printer sends
        /// between quotes in answer to "file.type".
        /// </summary>
        private static byte[] ReadFile(Connection connection, string filePath)
        {
            byte[] reply = connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes("! U1 do \"file.type\" \"" + filePath + "\"\r\n"),
                connection.MaxTimeoutForRead, connection.TimeToWaitForMoreData, null);
            return reply.Length < 2 ? new byte[0] : reply.AsSpan(1, reply.Length - 2).ToArray();
        }

        private static void Report(bool verbose, string message)
        {
            if (verbose)
            {
                Console.WriteLine(message);
            }
        }
    }
}
