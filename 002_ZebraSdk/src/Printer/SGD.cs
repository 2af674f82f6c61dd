using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Reads, sets and runs printer settings with Set-Get-Do (SGD) commands over an open connection.
    /// </summary>
    public static class SGD
    {
        /// <summary>
        /// Returns the value of <paramref name="setting"/>, without the quotes of the printer's reply.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public static string GET(string setting, Connection printerConnection)
        {
            return SendAndRead("! U1 getvar \"" + setting + "\"" + StringUtilities.CRLF, printerConnection);
        }

        /// <summary>
        /// Sets <paramref name="setting"/> to <paramref name="value"/>; the printer sends no reply.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public static void SET(string setting, string value, Connection printerConnection)
        {
            printerConnection.Write(Encoding.UTF8.GetBytes("! U1 setvar \"" + setting + "\" \"" + value + "\"" + StringUtilities.CRLF));
        }

        /// <summary>
        /// Runs <paramref name="setting"/> with <paramref name="value"/> and returns the printer's
        /// reply, without its quotes (empty when there is none).
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public static string DO(string setting, string value, Connection printerConnection)
        {
            return SendAndRead("! U1 do \"" + setting + "\" \"" + value + "\"" + StringUtilities.CRLF, printerConnection);
        }

        private static string SendAndRead(string command, Connection printerConnection)
        {
            byte[] reply = printerConnection.SendAndWaitForResponse(Encoding.UTF8.GetBytes(command),
                printerConnection.MaxTimeoutForRead, printerConnection.TimeToWaitForMoreData, null);
            return Encoding.UTF8.GetString(reply).StripQuotes();
        }
    }
}
