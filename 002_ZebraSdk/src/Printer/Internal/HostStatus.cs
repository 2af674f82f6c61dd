using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// The printer's answer to the ZPL host status query (~HS): three STX...ETX framed strings of
    /// comma-separated fields, read here for the flags that keep a printer from printing.
    /// </summary>
    internal class HostStatus
    {
        private HostStatus(string[] first, string[] second)
        {
            FormatsInReceiveBuffer = int.Parse(first[4]);
            PaperOut = first[1] == "1";
            Paused = first[2] == "1";
            ReceiveBufferFull = first[5] == "1";
            PartialFormatInProgress = first[7] == "1";
            HeadCold = first[10] == "1";
            HeadTooHot = first[11] == "1";
            HeadOpen = second[2] == "1";
            RibbonOut = second[3] == "1";
            LabelsRemainingInBatch = int.Parse(second[8]);
        }

        public bool PaperOut { get; }

        public bool Paused { get; }

        public bool HeadOpen { get; }

        public bool RibbonOut { get; }

        public bool HeadCold { get; }

        public bool HeadTooHot { get; }

        public bool ReceiveBufferFull { get; }

        public bool PartialFormatInProgress { get; }

        public int FormatsInReceiveBuffer { get; }

        public int LabelsRemainingInBatch { get; }

        /// <summary>
        /// True when no fault keeps the printer from printing.
        /// </summary>
        public bool IsReadyToPrint => Faults().Count == 0;

        /// <summary>
        /// Sends ~HS over <paramref name="connection"/> (open) and reads the reply.
        /// </summary>
        /// <exception cref="ConnectionException">If the I/O fails or the reply is not a host status.</exception>
        public static HostStatus Read(Connection connection)
        {
            byte[] reply = connection.SendAndWaitForResponse(Encoding.ASCII.GetBytes("~HS"),
                connection.MaxTimeoutForRead, connection.TimeToWaitForMoreData, null);
            string text = Encoding.ASCII.GetString(reply);
            string[][] strings = text.Split('\x03')
                .Select(s => s.Trim('\x02', '\r', '\n').Split(','))
                .ToArray();
            if (strings.Length < 3 || strings[0].Length < 12 || strings[1].Length < 11)
            {
                throw new ConnectionException("The printer sent no host status: '" + text.Trim() + "'");
            }
            return new HostStatus(strings[0], strings[1]);
        }

        /// <summary>
        /// The faults that keep the printer from printing, in words.
        /// </summary>
        public List<string> Faults()
        {
            List<string> faults = new List<string>();
            AddIf(faults, PaperOut, "Paper out");
            AddIf(faults, HeadOpen, "Head open");
            AddIf(faults, RibbonOut, "Ribbon out");
            AddIf(faults, Paused, "Paused");
            AddIf(faults, HeadTooHot, "Head too hot");
            AddIf(faults, HeadCold, "Head cold");
            AddIf(faults, ReceiveBufferFull, "Receive buffer full");
            return faults;
        }

        /// <summary>
        /// Every value, one "name: value" line each.
        /// </summary>
        public List<string> Lines()
        {
            return new List<string>
            {
                "Ready to print: " + IsReadyToPrint,
                "Paper out: " + PaperOut,
                "Head open: " + HeadOpen,
                "Ribbon out: " + RibbonOut,
                "Paused: " + Paused,
                "Head too hot: " + HeadTooHot,
                "Head cold: " + HeadCold,
                "Receive buffer full: " + ReceiveBufferFull,
                "Partial format in progress: " + PartialFormatInProgress,
                "Formats in receive buffer: " + FormatsInReceiveBuffer,
                "Labels remaining in batch: " + LabelsRemainingInBatch,
            };
        }

        private static void AddIf(List<string> faults, bool fault, string name)
        {
            if (fault)
            {
                faults.Add(name);
            }
        }
    }
}
