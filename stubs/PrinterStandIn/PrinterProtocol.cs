// Stands in for the printer device: what the stand-in printer understands of the data it receives.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    /// <summary>
    /// The printer's side of one connection: splits the received bytes into SGD lines
    /// (<c>! U1 getvar/setvar/do</c>), JSON SGD (<c>{}{"name":null}</c> reads, <c>{}{"name":"value"}</c>
    /// sets), label formats (<c>^XA...^XZ</c>) and other data, and answers from the
    /// <see cref="PrinterState"/>. New commands are added in <see cref="Handle"/>, new SGD "do"
    /// actions in <see cref="Actions"/>.
    /// </summary>
    public partial class PrinterProtocol
    {
        private static readonly Regex SgdLine = new Regex("^! U1 (getvar|setvar|do)\\s+\"([^\"]*)\"(\\s+\"(.*)\")?\\s*$", RegexOptions.IgnoreCase);
        private static readonly string[] CommandStarts = { "! U1 ", "{", "^XA", "~" };

        private readonly PrinterState state;
        private readonly bool printingChannel;
        private readonly TextWriter log;
        private readonly List<byte> pending = new List<byte>();

        /// <summary>
        /// The SGD "do" actions, by setting name: each takes the value sent and returns the reply.
        /// </summary>
        public Dictionary<string, Func<string, string>> Actions { get; }

        /// <summary>
        /// Creates the protocol of one connection to the printing port (<paramref name="printingChannel"/>
        /// true: formats and data are kept) or to the status port.
        /// </summary>
        public PrinterProtocol(PrinterState state, bool printingChannel, TextWriter log)
        {
            this.state = state;
            this.printingChannel = printingChannel;
            this.log = log;
            Actions = new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase)
            {
                ["file.dir"] = _ => FileDirectory(),
            };
            AddDeviceActions();
        }

        /// <summary>
        /// Takes <paramref name="count"/> received bytes and returns the replies to the commands they complete.
        /// </summary>
        public byte[] Receive(byte[] data, int count)
        {
            MemoryStream replies = new MemoryStream();
            lock (state.SyncRoot)
            {
                if (printingChannel)
                {
                    state.Received.Write(data, 0, count);
                }
                pending.AddRange(data.Take(count));
                while (pending.Count > 0)
                {
                    // Latin-1 keeps one char per byte, so text indexes are byte indexes.
                    int used = Handle(Encoding.Latin1.GetString(pending.ToArray()), replies);
                    if (used == 0)
                    {
                        break;
                    }
                    pending.RemoveRange(0, used);
                }
            }
            return replies.ToArray();
        }

        /// <summary>
        /// Handles the command at the start of <paramref name="text"/>; returns how many chars it
        /// used, 0 while the command is incomplete.
        /// </summary>
        private int Handle(string text, MemoryStream replies)
        {
            int blank = text.Length - text.TrimStart().Length;
            if (blank > 0)
            {
                return blank;
            }
            int files = HandleFiles(text, replies);
            if (files >= 0)
            {
                return files;
            }
            int downloads = HandleDownloads(text);
            if (downloads >= 0)
            {
                return downloads;
            }
            int backup = HandleBackup(text, replies);
            if (backup >= 0)
            {
                return backup;
            }
            if (text.StartsWith("! U1 "))
            {
                int end = text.IndexOf('\n');
                if (end < 0)
                {
                    return 0;
                }
                Reply(replies, Sgd(Utf8(text.Substring(0, end).TrimEnd('\r'))));
                return end + 1;
            }
            if (text.StartsWith("{"))
            {
                int start = text.StartsWith("{}") ? 2 : 0;
                if (start == 2 && text.Length == 2)
                {
                    return 0;
                }
                int end = JsonEnd(text, start);
                if (end < 0)
                {
                    return 0;
                }
                Reply(replies, Json(Utf8(text.Substring(start, end - start))));
                return end;
            }
            if (text.StartsWith("^XA"))
            {
                int end = text.IndexOf("^XZ");
                if (end < 0)
                {
                    return 0;
                }
                string format = Utf8(text.Substring(0, end + 3));
                if (printingChannel)
                {
                    state.Formats.Add(format);
                    log?.WriteLine("Printed format: " + format);
                    PrintFormat(format);
                }
                return end + 3;
            }
            int firmware = HandleFirmware(text);
            if (firmware >= 0)
            {
                return firmware;
            }
            int device = HandleDevice(text, replies);
            if (device >= 0)
            {
                return device;
            }
            int next = CommandStarts.Select(s => text.IndexOf(s, 1)).Where(i => i > 0).DefaultIfEmpty(text.Length).Min();
            log?.WriteLine("Received data: " + Utf8(text.Substring(0, next)).Trim());
            return next;
        }

        /// <summary>
        /// Answers one SGD line; null when there is no reply.
        /// </summary>
        private string Sgd(string line)
        {
            Match match = SgdLine.Match(line);
            if (!match.Success)
            {
                return null;
            }
            string verb = match.Groups[1].Value.ToLowerInvariant();
            string name = match.Groups[2].Value;
            string value = match.Groups[3].Success ? match.Groups[4].Value : null;
            if (verb == "setvar")
            {
                if (value != null)
                {
                    state.Settings[name] = value;
                    SettingSet(name, value);
                }
                return null;
            }
            if (verb == "do")
            {
                if (Actions.TryGetValue(name, out Func<string, string> action))
                {
                    return "\"" + action(value ?? "") + "\"";
                }
                if (!string.IsNullOrEmpty(value) && state.Settings.ContainsKey(name))
                {
                    state.Settings[name] = value;
                }
            }
            return "\"" + (state.Settings.TryGetValue(name, out string current) ? current : "?") + "\"";
        }

        /// <summary>
        /// Answers a JSON object: a null value reads the setting, any other value sets it; the reply
        /// holds the current value of each name (null when unknown).
        /// </summary>
        private string Json(string json)
        {
            JsonObject request;
            try
            {
                request = JsonNode.Parse(json) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
            if (request == null)
            {
                return null;
            }
            JsonObject reply = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> property in request)
            {
                if (property.Value != null)
                {
                    state.Settings[property.Key] = property.Value.ToString();
                }
                reply[property.Key] = state.Settings.TryGetValue(property.Key, out string current) ? current : null;
            }
            return reply.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>
        /// Lists the file store: a "- DIR" line, then "* drive:NAME.EXT size" for each file.
        /// </summary>
        private string FileDirectory()
        {
            StringBuilder listing = new StringBuilder("- DIR R:*.*\r\n");
            foreach (KeyValuePair<string, byte[]> file in state.Files)
            {
                listing.Append("* " + file.Key + " " + file.Value.Length + "\r\n");
            }
            return listing.ToString();
        }

        /// <summary>
        /// Returns the index just past the JSON object that starts at <paramref name="start"/>, or -1
        /// while it is incomplete.
        /// </summary>
        private static int JsonEnd(string text, int start)
        {
            int depth = 0;
            bool inString = false;
            for (int i = start; i < text.Length; i++)
            {
                char c = text[i];
                if (inString)
                {
                    if (c == '\\')
                    {
                        i++;
                    }
                    else if (c == '"')
                    {
                        inString = false;
                    }
                }
                else if (c == '"')
                {
                    inString = true;
                }
                else if (c == '{')
                {
                    depth++;
                }
                else if (c == '}' && --depth == 0)
                {
                    return i + 1;
                }
            }
            return -1;
        }

        private static string Utf8(string latin1)
        {
            return Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(latin1));
        }

        private static void Reply(MemoryStream replies, string reply)
        {
            if (reply != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                replies.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
