using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// Sends JSON SGD (for example <c>{}{"device.friendly_name":null}</c> to read a setting, or
    /// <c>{}{"device.friendly_name":"name"}</c> to set it) and returns the printer's JSON reply.
    /// </summary>
    internal class SendJsonOperation
    {
        private readonly Connection connection;
        private readonly string json;

        /// <summary>
        /// Creates the operation over an open <paramref name="connection"/>. The JSON form is the
        /// same whatever <paramref name="language"/> the printer is set to.
        /// </summary>
        public SendJsonOperation(Connection connection, PrinterLanguage language, string json)
        {
            this.connection = connection;
            this.json = json;
        }

        /// <summary>
        /// Sends the JSON as UTF-8 and returns the reply, empty when the printer sends none.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public string Execute()
        {
            byte[] reply = connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes(json),
                connection.MaxTimeoutForRead, connection.TimeToWaitForMoreData, null);
            return Encoding.UTF8.GetString(reply);
        }
    }
}
