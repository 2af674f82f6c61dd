// Stands in for the printer device: the state the stand-in printer answers from.
using System.Text;

namespace PrinterStandIn
{
    /// <summary>
    /// What the stand-in printer holds: its settings, the formats and data it received, its file
    /// store and its firmware version. Lock <see cref="SyncRoot"/> around reads and changes.
    /// </summary>
    public partial class PrinterState
    {
        /// <summary>
        /// The setting that holds the firmware version.
        /// </summary>
        public const string FirmwareSetting = "appl.name";

        /// <summary>
        /// Guards every member.
        /// </summary>
        public object SyncRoot { get; } = new object();

        /// <summary>
        /// The SGD settings, by name (names ignore case).
        /// </summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The label formats (^XA...^XZ) received on the printing port, in order: what was printed.
        /// </summary>
        public List<string> Formats { get; } = new List<string>();

        /// <summary>
        /// Everything received on the printing port, byte for byte.
        /// </summary>
        public MemoryStream Received { get; } = new MemoryStream();

        /// <summary>
        /// The file store, by "drive:NAME.EXT" (names ignore case).
        /// </summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The firmware version, kept in the <see cref="FirmwareSetting"/> setting.
        /// </summary>
        public string FirmwareVersion
        {
            get { return Settings.TryGetValue(FirmwareSetting, out string version) ? version : null; }
            set { Settings[FirmwareSetting] = value; }
        }

        /// <summary>
        /// Reads a state whose settings come from <paramref name="settingsFile"/>: "name=value" lines,
        /// "#" starting a comment line.
        /// </summary>
        public static PrinterState Load(string settingsFile)
        {
            PrinterState state = new PrinterState();
            foreach (string line in File.ReadAllLines(settingsFile, Encoding.UTF8))
            {
                int equals = line.IndexOf('=');
                if (!line.TrimStart().StartsWith("#") && equals > 0)
                {
                    state.Settings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return state;
        }

        /// <summary>
        /// The settings file shipped beside the stand-in.
        /// </summary>
        public static string DefaultSettingsFile => Path.Combine(AppContext.BaseDirectory, "settings.txt");
    }
}
