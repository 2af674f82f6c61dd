using System.Text.RegularExpressions;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The Link-OS version of a printer, as the printer reports it (for example "6.3").
    /// </summary>
    public class LinkOsInformation
    {
        /// <summary>
        /// Reads <paramref name="version"/>, "major.minor".
        /// </summary>
        /// <exception cref="NotALinkOsPrinterException">If <paramref name="version"/> is not a Link-OS version.</exception>
        public LinkOsInformation(string version)
        {
            Match match = Regex.Match(version ?? "", "^\\s*(\\d+)\\.(\\d+)");
            if (!match.Success)
            {
                throw new NotALinkOsPrinterException();
            }
            Major = int.Parse(match.Groups[1].Value);
            Minor = int.Parse(match.Groups[2].Value);
        }

        /// <summary>
        /// The major version.
        /// </summary>
        public int Major { get; }

        /// <summary>
        /// The minor version.
        /// </summary>
        public int Minor { get; }

        /// <summary>
        /// The version as "major.minor".
        /// </summary>
        public override string ToString()
        {
            return Major + "." + Minor;
        }
    }
}
