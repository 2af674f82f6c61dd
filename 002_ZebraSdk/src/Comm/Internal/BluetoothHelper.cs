/*
 * Normalizes and parses Bluetooth MAC address strings, checks whether the OS description starts
 * its numbers at 10 or higher, and recognizes Bluetooth connection strings by their prefix.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;

namespace Zebra.Sdk.Comm.Internal
{
    internal class BluetoothHelper
    {
        private const int WINDOWS_10_MAJOR_VERSION = 10;

        /// <summary>
        /// Returns null for null input. After trimming, a 12-character string is split into six
        /// colon-separated pairs, and anything else is kept as is. Both results are upper-cased, so
        /// "0011aabbccdd" becomes "00:11:AA:BB:CC:DD".
        /// </summary>
        public string FormatMacAddress(string initialMacAddress)
        {
            if (initialMacAddress == null)
            {
                return null;
            }
            else
            {
                initialMacAddress = initialMacAddress.Trim();
                StringBuilder macAddress = new StringBuilder();
                if (initialMacAddress.Length == 12)
                {
                    // must format macAdress
                    macAddress.Append(initialMacAddress.Substring(0, 2));
                    macAddress.Append(":");
                    macAddress.Append(initialMacAddress.Substring(2, 2));
                    macAddress.Append(":");
                    macAddress.Append(initialMacAddress.Substring(4, 2));
                    macAddress.Append(":");
                    macAddress.Append(initialMacAddress.Substring(6, 2));
                    macAddress.Append(":");
                    macAddress.Append(initialMacAddress.Substring(8, 2));
                    macAddress.Append(":");
                    // The constant is used here only for its value 10, which is the offset of the
                    // last pair.
                    macAddress.Append(initialMacAddress.Substring(WINDOWS_10_MAJOR_VERSION, 2));
                }
                else
                {
                    macAddress.Append(initialMacAddress);
                }

                return macAddress.ToString().ToUpper();
            }
        }

        /// <summary>
        /// Strips the colons and parses the rest as hexadecimal, so "00:11:22:33:44:55" yields
        /// 0x001122334455. Null input throws, as does text that is not hexadecimal.
        /// </summary>
        public ulong ConvertMacAddressToUlong(string macAddress)
        {
            string hex = macAddress.Replace(":","");
            return Convert.ToUInt64(hex, 16);
        }

        public bool IsWindows10()
        {
            bool result = false;
            // Only the first run of digits in the OS description counts, so "Microsoft Windows
            // 10.0..." gives 10 and true. With no digits the result stays false.
            Regex rx = new Regex(@"(\d+)");
	      	MatchCollection osMatches = rx.Matches(RuntimeInformation.OSDescription);
	      	if (osMatches.Count > 0)
	      	{
		      	result = (Convert.ToInt32(osMatches[0].Value) >= WINDOWS_10_MAJOR_VERSION);
	      	}
	      	return result;
        }

    	public bool IsBluetoothConnectionString(string descriptionString)
    	{
    		return Regex.IsMatch(descriptionString, "(BT_MULTI:|BT:|BT_STATUS:)", RegexOptions.IgnoreCase);
    	}
    }
}
