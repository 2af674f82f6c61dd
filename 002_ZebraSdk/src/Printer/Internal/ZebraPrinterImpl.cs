using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// A printer over a connection, in the language the factory found.
    /// </summary>
    internal class ZebraPrinterImpl : ZebraPrinter
    {
        public ZebraPrinterImpl(Connection connection, PrinterLanguage language)
        {
            Connection = connection;
            PrinterControlLanguage = language;
        }

        /// <inheritdoc/>
        public Connection Connection { get; }

        /// <inheritdoc/>
        public PrinterLanguage PrinterControlLanguage { get; }

        /// <summary>
        /// Sends ~JC to a ZPL printer; in the other languages runs the "media.calibrate" setting
        /// and reads its reply.
        /// </summary>
        public void Calibrate()
        {
            if (PrinterControlLanguage == PrinterLanguage.ZPL)
            {
                Connection.Write(Encoding.UTF8.GetBytes("~JC"));
            }
            else
            {
                SGD.DO("media.calibrate", "", Connection);
            }
        }
    }
}
