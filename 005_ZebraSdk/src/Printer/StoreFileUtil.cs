/*
 * Stores, deletes and lists files on a printer over one connection, and every public method except
 * the constructor first checks that this connection is open. Storing goes to the FileStorer built
 * in the constructor, while deleting and network reset write one-line "! U1 setvar" commands
 * directly. Listing sends a "file.dir" query through SGD.DO, parses the reply with one of two
 * regexes chosen by a keyword, and narrows the names with a wildcard filter turned into an
 * anchored regex.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Device;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Printer.Operations.Internal;

namespace Zebra.Sdk.Printer
{
	public class StoreFileUtil
	{
		/// <summary>
		/// The parser is chosen by which keyword the reply contains, and "DIR" is tested first.
		/// </summary>
		private const string LEGACY_FILE_DIR_KEYWORD = "Directory";
		private const string EPOCH_FILE_DIR_KEYWORD = "DIR";

		/// <summary>
		/// The connection given to this instance's constructor; each instance keeps its own.
		/// </summary>
		private Connection connection;
		/// <summary>
		/// This class only passes the list to the FileStorer in the constructor and never reads it
		/// itself.
		/// </summary>
		private List<PrinterFileDescriptor> fileDescriptors;
		private FileStorer storer;

		public StoreFileUtil(Connection connection)
		{
			this.connection = connection;
			this.fileDescriptors = new List<PrinterFileDescriptor>();
			this.storer = new FileStorer(fileDescriptors, connection);
		}

		public void StoreFileOnPrinter(String filePath)
		{
			IsOkToProceed();
			this.storer.StoreFileOnPrinter(filePath, connection);
		}

		public void StoreFileOnPrinter(String filePath, String fileNameOnPrinter)
		{
			IsOkToProceed();
			this.storer.StoreFileOnPrinter(filePath, fileNameOnPrinter, connection);
		}

		public void StoreFileOnPrinter(byte[] fileContents, String fileNameOnPrinter)
		{
			IsOkToProceed();
			this.storer.StoreFileOnPrinter(fileContents, fileNameOnPrinter, connection);
		}

		public void ResetNetwork()
		{
			IsOkToProceed();
			// No reply is read, so the reset is not confirmed here.
			String data = "! U1 setvar \"device.prompted_network_reset\" \"y\"\r\n";
			connection.Write(Encoding.UTF8.GetBytes(data));
		}

		public void DeleteFile(String filePath)
		{
			IsOkToProceed();
			// A null path becomes empty, and quotes, CR and LF are removed so the path cannot
			// close the quoted value or start another command line.
			String safePath = (filePath ?? "").Replace("\"", "").Replace("\r", "").Replace("\n", "");
			String data = "! U1 setvar \"file.delete\" \"" + safePath + "\"\r\n";
			connection.Write(Encoding.UTF8.GetBytes(data));
		}

		public String[] DeleteFileReportDeleted(String filePath)
		{
			IsOkToProceed();

			// Each name still listed after the delete removes one entry, so what remains is what
			// the delete took away, e.g. before {E:A.ZPL, E:B.ZPL} and after {E:B.ZPL} returns
			// {E:A.ZPL}.
			List<String> deletedFiles = new List<String>();
			deletedFiles.AddRange(new List<String>(RetrieveFileNames()));

			DeleteFile(filePath);

			String[] currentFileNames = RetrieveFileNames();
			foreach (String fileName in currentFileNames)
			{
				deletedFiles.Remove(fileName);
			}

			return deletedFiles.ToArray();
		}

		public String[] ListFiles(String filter)
		{
			IsOkToProceed();

			String[] fileNames = null;
			String[] printerFileList = RetrieveFileNames();
			fileNames = FilterFileList(printerFileList, filter);
			return fileNames;
		}

		private String[] RetrieveFileNames()
		{
			PrinterFilePropertiesList printerFiles = RetrieveFilePropertiesFromPrinter();
			return printerFiles.GetFileNamesFromProperties();
		}

		/// <summary>
		/// Return the properties of all the files on the current printer.
		/// </summary>
		private PrinterFilePropertiesList RetrieveFilePropertiesFromPrinter()
		{
			return ExtractFilePropertiesFromDirResult(SGD.DO("file.dir", "", connection));
		}

		private static PrinterFilePropertiesList ExtractFilePropertiesFromDirResult(String dirResult)
		{
			// A null reply and a reply containing neither keyword end in the same "No files
			// found." exception.
			if (dirResult == null)
			{
				throw new ZebraIllegalArgumentException("No files found.");
			}

			PrinterFilePropertiesList filePropertiesList = new PrinterFilePropertiesList();

			if (dirResult.Contains(EPOCH_FILE_DIR_KEYWORD)) //Epoch
			{
				// An Epoch line such as "* E:A.B.ZPL 512" gives drive "E:" with its colon, name
				// "A.B" (the greedy group stops at the last dot), extension "ZPL" and size 512.
				Regex epochRegex = new Regex("\\*\\s+([^\\s]+\\:)([^\\s]+)\\.([^\\s]+)\\s+(\\d+)", RegexOptions.Multiline);
				MatchCollection matches = epochRegex.Matches(dirResult);

				foreach (Match match in matches)
				{
					GroupCollection groups = match.Groups;
					filePropertiesList.Add(new PrinterFilePropertiesZpl(groups[1].ToString(), groups[2].ToString(), groups[3].ToString(), long.Parse(groups[4].ToString())));
				}
			}
			else if (dirResult.Contains(LEGACY_FILE_DIR_KEYWORD)) //Legacy
			{
				// Legacy lines have no drive and put the extension in its own column, e.g. " LABEL
				// .ZPL 512", so the drive is stored as "".
				Regex epochRegex = new Regex("\\s+([^\\s]+)\\s+\\.([^\\s]+)\\s+(\\d+)", RegexOptions.Multiline);
				MatchCollection matches = epochRegex.Matches(dirResult);

				foreach (Match match in matches)
				{
					GroupCollection groups = match.Groups;
					filePropertiesList.Add(new PrinterFilePropertiesZpl("", groups[1].ToString(), groups[2].ToString(), long.Parse(groups[3].ToString())));
				}
			}
			else
			{
				throw new ZebraIllegalArgumentException("No files found.");
			}

			return filePropertiesList;
		}

		/// <summary>Filters the fileList by the filter (optional). If filter isn't set, it doesn't filter anything.
		/// Filter format: DRIVE:FILENAME.EXTENSION
		/// where DRIVE = a single drive letter, e.g. R, B, A
		/// FILENAME = no need for regex. Filters accept these wildcards: *.
		/// EXTENSION = no need for regex. Filters accept these wildcards: *</summary>
		private static String[] FilterFileList(String[] fileList, String filter)
		{
			if (string.IsNullOrEmpty(filter))
			{
				filter = "*:*.*";
			}

			// The filter is an optional letter or '*' with a colon, then a name and an extension
			// made of letters, digits, '-', '_' and '*'. Anything else, such as "LABEL" with no
			// dot, returns an empty array rather than throwing.
			Regex filterPattern = new Regex("^(([A-Za-z\\*]{1}):)?([A-Za-z0-9\\-_\\*]+)\\.([A-Za-z0-9\\-_\\*]+)$");
			MatchCollection matches = filterPattern.Matches(filter);
			Match matcher = filterPattern.Match(filter);

			if (!matcher.Success)
			{
				return new String[] { };
			}

			Regex fileNameRegex = new Regex(CreateFileNameRegex(matcher));
			List<String> filteredFiles = new List<String>();

			foreach (String file in fileList)
			{
				Match fileMatcher = fileNameRegex.Match(file);

				if (fileMatcher.Success)
				{
					filteredFiles.Add(file);
				}
			}

			return filteredFiles.ToArray();
		}

		private static String CreateFileNameRegex(Match matcher)
		{
			String defaultDrive = "([A-Za-z]{1}:)?";

			String defaultName = "[A-Za-z0-9\\-_]*";

			String drive = matcher.Groups[1].Value;
			// Group 1 includes the colon, so "R:" stays a literal drive, while "*:" and an absent
			// drive both become the optional drive pattern.
			drive = string.IsNullOrEmpty(drive) ? defaultDrive : Regex.Replace(drive, "\\*:", defaultDrive);

			// Each '*' becomes zero or more allowed characters, so it also matches an empty name.
			String name = Regex.Replace(matcher.Groups[3].Value, "\\*", defaultName);

			String extension = Regex.Replace(matcher.Groups[4].Value, "\\*", defaultName);

			// Example: "R:*.ZPL" becomes "^R:[A-Za-z0-9\-_]*\.ZPL$": the whole name must match, so
			// "ONE.ZPL" does not take "E:LABEL_ONE.ZPL". The match is case-sensitive.
			return "^" + drive + name + "\\." + extension + "$";
		}

		private void IsOkToProceed()
		{
			// If the connection is closed, this throws before anything is written or queried.
			if (!connection.Connected)
			{
				throw new ConnectionException("Connection is not open.");
			}
		}
	}
}
