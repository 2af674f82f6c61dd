using System;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Shared part of the reestablishers: the old connection, the time limit, and the wait for the
    /// printer to answer again.
    /// </summary>
    internal abstract class ConnectionReestablisherBase
    {
        /// <summary>
        /// Time between two attempts to reach the printer, in milliseconds.
        /// </summary>
        private static readonly int RETRY_DELAY = 2500;

        /// <summary>
        /// The connection to the printer before it went away.
        /// </summary>
        protected Connection zebraPrinterConnection;

        /// <summary>
        /// How long, in milliseconds, to keep trying.
        /// </summary>
        protected long thresholdTime;

        /// <summary>
        /// When the current wait began, as an absolute <see cref="Environment.TickCount"/>.
        /// </summary>
        protected long startTime;

        protected ConnectionReestablisherBase(Connection c, long thresholdTime)
        {
            zebraPrinterConnection = c;
            this.thresholdTime = thresholdTime;
            startTime = Math.Abs(Environment.TickCount);
        }

        /// <summary>
        /// Waits for the printer to come back and tells <paramref name="handler"/> about it.
        /// </summary>
        public abstract void ReestablishConnection(PrinterReconnectionHandler handler);

        /// <summary>
        /// Throws once more than the threshold time has passed since <see cref="startTime"/>.
        /// </summary>
        /// <exception cref="TimeoutException">If the threshold time has passed.</exception>
        protected void TimeoutCheck()
        {
            if (Math.Abs(Math.Abs(Environment.TickCount) - startTime) > thresholdTime)
            {
                throw new TimeoutException("Timed out waiting for the printer to come back online");
            }
        }

        /// <summary>
        /// Opens <paramref name="connection"/> until the printer answers the "appl.name" setting, and
        /// returns that firmware version with the connection left open.
        /// </summary>
        /// <exception cref="TimeoutException">If the printer does not answer within the threshold time.</exception>
        protected string WaitForPrinterToComeOnlineViaSgdAndGetFwVer(Connection connection)
        {
            startTime = Math.Abs(Environment.TickCount);
            while (true)
            {
                try
                {
                    connection.Open();
                    string firmwareVersion = SGD.GET("appl.name", connection);
                    if (!string.IsNullOrEmpty(firmwareVersion))
                    {
                        return firmwareVersion;
                    }
                }
                catch (ConnectionException)
                {
                }
                try
                {
                    connection.Close();
                }
                catch (ConnectionException)
                {
                }
                Sleeper.Sleep(RETRY_DELAY);
                TimeoutCheck();
            }
        }
    }
}
