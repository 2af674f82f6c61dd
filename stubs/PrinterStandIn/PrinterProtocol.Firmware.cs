// Stands in for the printer device: a firmware download (the printer installs the file, restarts and runs its version).
namespace PrinterStandIn
{
    public partial class PrinterProtocol
    {
        private const string FirmwareHeader = "~FIRMWARE";

        /// <summary>
        /// Handles a firmware file: the line "~FIRMWARE VERSION LENGTH", then LENGTH bytes of image.
        /// Once the whole file is in, the printer runs VERSION and restarts (its connections drop).
        /// Returns the chars used, 0 while incomplete, -1 for other data.
        /// </summary>
        private int HandleFirmware(string text)
        {
            if (!text.StartsWith(FirmwareHeader))
            {
                return FirmwareHeader.StartsWith(text) ? 0 : -1;
            }
            int end = text.IndexOf('\n');
            if (end < 0)
            {
                return 0;
            }
            string[] words = text.Substring(0, end).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length != 3 || words[0] != FirmwareHeader || !int.TryParse(words[2], out int length) || length < 0)
            {
                log?.WriteLine("Received data: " + text.Substring(0, end).Trim());
                return end + 1;
            }
            if (text.Length < end + 1 + length)
            {
                return 0;
            }
            state.FirmwareVersion = words[1];
            log?.WriteLine("Firmware " + words[1] + " installed (" + length + " bytes), restarting");
            state.Restart();
            return end + 1 + length;
        }
    }
}
