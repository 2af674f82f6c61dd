using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;

namespace Zebra.Sdk.Comm.Internal
{
	internal class BluetoothHelper
	{
	    private const int WINDOWS_10_MAJOR_VERSION = 10;

	    public string FormatMacAddress(string initialMacAddress)
        {
            if (initialMacAddress == null)
            {
                return null;
            }
            initialMacAddress = initialMacAddress.Trim();
            StringBuilder macAddressBuilder = new StringBuilder();
            // For most scenario auto discovery returns MAC address in simple format( for example: `45445645645`) 
            // Possibility to receive MAC address in proper format( `AB:CD:EF:12:34:56`) in future
            if (initialMacAddress.Length == 12)
            {
                macAddressBuilder.Append(initialMacAddress.Substring(0, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(2, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(4, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(6, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(8, 2));
                macAddressBuilder.Append(":");
                macAddressBuilder.Append(initialMacAddress.Substring(10, 2));
            }
            else
            {
                macAddressBuilder.Append(initialMacAddress);
            }
            return macAddressBuilder.ToString().ToUpper();
        }

		/// <summary>
		/// The address must be hex with or without colons. Convert.ToUInt64 throws on other
		/// characters, and on null input Replace throws first.
		/// </summary>
		public ulong ConvertMacAddressToUlong(string macAddress)
		{
			string noColons = macAddress.Replace(":", "");
			return Convert.ToUInt64(noColons, 16);
		}

	    /// <summary>
	    /// On Windows, uses the first number in the OS description as the major version, so 10 and
	    /// above count. With no digits at all, or on another OS, the result is false.
	    /// </summary>
	    public bool IsWindows10()
	    {
	        bool isWindows10 = false;
            Regex regex = new Regex("(\\d+)");
	        MatchCollection matchCollection = regex.Matches(RuntimeInformation.OSDescription);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && matchCollection.Count > 0)
	        {
	            isWindows10 = Convert.ToInt32(matchCollection[0].Value) >= BluetoothHelper.WINDOWS_10_MAJOR_VERSION;
            }
            return isWindows10;
	    }

	    public bool IsBluetoothConnectionString(string descriptionString)
	    {
	        // Case-insensitive and matches anywhere in the string, not only at its start.
	        return Regex.IsMatch(descriptionString, "(BT_MULTI:|BT:|BT_STATUS:)", RegexOptions.IgnoreCase);
	    }
    }
}
