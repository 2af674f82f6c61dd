// Stands in for the printer device: what the printer layer asks of it (status, counters, defaults, restarts).
namespace PrinterStandIn
{
    public partial class PrinterState
    {
        private static readonly string[] NetworkPrefixes = { "ip.", "wlan.", "bluetooth.", "internal_wired." };
        private static readonly string[] KeptPrefixes = { "appl.", "odometer." };

        /// <summary>
        /// The settings the printer started with: what restoring defaults goes back to.
        /// </summary>
        public Dictionary<string, string> Defaults { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every label printed, in order: the formats received and the printer's own labels
        /// (configuration, network configuration, directory).
        /// </summary>
        public List<string> Labels { get; } = new List<string>();

        /// <summary>
        /// How often the printer was calibrated.
        /// </summary>
        public int Calibrations { get; set; }

        /// <summary>
        /// How often the printer restarted (<see cref="Restart"/>).
        /// </summary>
        public int Restarts { get; private set; }

        /// <summary>
        /// How often the network restarted (<see cref="RestartNetwork"/>).
        /// </summary>
        public int NetworkRestarts { get; private set; }

        /// <summary>
        /// Raised on a restart of the printer or its network: every connection is dropped.
        /// </summary>
        public event Action Restarting;

        /// <summary>
        /// Gives the port table, one "tcp PORT REMOTE_ADDRESS:REMOTE_PORT STATE" line each.
        /// </summary>
        public Func<string> PortTable { get; set; } = () => "";

        /// <summary>
        /// Prints <paramref name="label"/>: keeps it and counts it in the odometer settings.
        /// </summary>
        public void PrintLabel(string label)
        {
            Labels.Add(label);
            foreach (string counter in new[] { "odometer.total_label_count", "odometer.user_label_count" })
            {
                Settings[counter] = (int.Parse(Settings.GetValueOrDefault(counter, "0")) + 1).ToString();
            }
        }

        /// <summary>
        /// Sets the printer settings (<paramref name="printer"/>) and/or the network settings
        /// (<paramref name="network"/>) back to <see cref="Defaults"/>; firmware and counters stay.
        /// </summary>
        public void RestoreDefaults(bool printer, bool network)
        {
            foreach (KeyValuePair<string, string> setting in Defaults)
            {
                bool isNetwork = IsNetworkSetting(setting.Key);
                if (!KeptPrefixes.Any(setting.Key.StartsWith) && (isNetwork ? network : printer))
                {
                    Settings[setting.Key] = setting.Value;
                }
            }
        }

        /// <summary>
        /// True for the settings of the network (ip., wlan., ...).
        /// </summary>
        public static bool IsNetworkSetting(string name)
        {
            return NetworkPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The host status (~HS): three STX...ETX strings. Paper out comes from "media.status"
        /// ("out"), head open from "head.latch" ("open").
        /// </summary>
        public string HostStatus()
        {
            string paperOut = Flag("media.status", "out");
            string headOpen = Flag("head.latch", "open");
            return "\x02" + "030," + paperOut + ",0,0000,000,0,0,0,000,0,0,0\x03\r\n"
                + "\x02" + "001,0," + headOpen + ",0,1,2,6,0,00000000,1," + Files.Count.ToString("000") + "\x03\r\n"
                + "\x02" + "0000,0\x03\r\n";
        }

        /// <summary>
        /// Restarts the printer: its connections drop.
        /// </summary>
        public void Restart()
        {
            Restarts++;
            Restarting?.Invoke();
        }

        /// <summary>
        /// Restarts the network: the connections drop.
        /// </summary>
        public void RestartNetwork()
        {
            NetworkRestarts++;
            Restarting?.Invoke();
        }

        private string Flag(string setting, string faultValue)
        {
            return string.Equals(Settings.GetValueOrDefault(setting), faultValue, StringComparison.OrdinalIgnoreCase) ? "1" : "0";
        }
    }
}
