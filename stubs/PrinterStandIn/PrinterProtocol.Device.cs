// Stands in for the printer device: the commands of the printer layer (host status, labels, calibration, reset, defaults).
using System.Text;

namespace PrinterStandIn
{
    public partial class PrinterProtocol
    {
        private void AddDeviceActions()
        {
            Actions["device.reset"] = _ => Restart();
            Actions["ip.netstat"] = _ => state.PortTable();
            Actions["media.calibrate"] = _ => Calibrate();
        }

        /// <summary>
        /// Handles the ~ commands the printer knows (~HS host status, ~WC configuration label, ~WL
        /// network configuration label, ~JC calibrate); returns the chars used, 0 while incomplete,
        /// -1 for anything else.
        /// </summary>
        private int HandleDevice(string text, MemoryStream replies)
        {
            if (!text.StartsWith("~"))
            {
                return -1;
            }
            if (text.Length < 3)
            {
                return 0;
            }
            switch (text.Substring(0, 3).ToUpperInvariant())
            {
                case "~HS":
                    byte[] status = Encoding.ASCII.GetBytes(state.HostStatus());
                    replies.Write(status, 0, status.Length);
                    return 3;
                case "~WC":
                    PrintOwnLabel("Configuration label", state.Settings.Keys);
                    return 3;
                case "~WL":
                    PrintOwnLabel("Network configuration label", state.Settings.Keys.Where(PrinterState.IsNetworkSetting));
                    return 3;
                case "~JC":
                    Calibrate();
                    return 3;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Acts on a received format: ^JUF, ^JUN and ^JUA restore the printer, network or all
        /// defaults; a format with ^WD prints the directory label; any other format is printed.
        /// </summary>
        private void PrintFormat(string format)
        {
            string upper = format.ToUpperInvariant();
            if (upper.Contains("^JU"))
            {
                bool all = upper.Contains("^JUA");
                state.RestoreDefaults(all || upper.Contains("^JUF"), all || upper.Contains("^JUN"));
                log?.WriteLine("Defaults restored: " + format);
            }
            else if (upper.Contains("^WD"))
            {
                PrintOwnLabel("Directory label", state.Files.Keys);
            }
            else
            {
                state.PrintLabel(format);
            }
        }

        /// <summary>
        /// Reacts to a setting just set: "device.prompted_network_reset" "y" restarts the network.
        /// </summary>
        private void SettingSet(string name, string value)
        {
            if (name.Equals("device.prompted_network_reset", StringComparison.OrdinalIgnoreCase) && value.Equals("y", StringComparison.OrdinalIgnoreCase))
            {
                log?.WriteLine("Network restarting");
                state.RestartNetwork();
            }
        }

        private void PrintOwnLabel(string title, IEnumerable<string> names)
        {
            StringBuilder label = new StringBuilder(title + "\n");
            foreach (string name in names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList())
            {
                label.Append(name + (state.Settings.TryGetValue(name, out string value) ? " = " + value : "") + "\n");
            }
            state.PrintLabel(label.ToString());
            log?.WriteLine("Printed " + label);
        }

        private string Calibrate()
        {
            state.Calibrations++;
            log?.WriteLine("Calibrated");
            return "";
        }

        private string Restart()
        {
            log?.WriteLine("Restarting");
            state.Restart();
            return "";
        }
    }
}
