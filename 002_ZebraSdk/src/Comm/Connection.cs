namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to a device, usually a printer, that data can be written to and read from.
    /// </summary>
    public interface Connection
    {
        /// <summary>
        /// Gets whether the connection is open.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Gets or sets the maximum time, in milliseconds, to wait for any data to be received.
        /// </summary>
        int MaxTimeoutForRead { get; set; }

        /// <summary>
        /// Gets or sets the maximum time, in milliseconds, to wait between reads after the initial read.
        /// </summary>
        int TimeToWaitForMoreData { get; set; }

        /// <summary>
        /// Gets the connection's address in a short form, without the connection type prefix.
        /// </summary>
        string SimpleConnectionName { get; }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection cannot be opened.</exception>
        void Open();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection cannot be closed.</exception>
        void Close();

        /// <summary>
        /// Returns the number of bytes that can be read without blocking.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection cannot be read from.</exception>
        int BytesAvailable();

        /// <summary>
        /// Reads all the data available now, without blocking.
        /// </summary>
        /// <returns>The data read; empty when nothing is available.</returns>
        /// <exception cref="ConnectionException">If the connection is not open or cannot be read from.</exception>
        byte[] Read();

        /// <summary>
        /// Reads the next byte, waiting up to <see cref="MaxTimeoutForRead"/> for it.
        /// </summary>
        /// <returns>The byte read (0 to 255), or -1 when none came.</returns>
        /// <exception cref="ConnectionException">If the connection is not open or cannot be read from.</exception>
        int ReadChar();

        /// <summary>
        /// Writes all of <paramref name="data"/> to the connection.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or cannot be written to.</exception>
        void Write(byte[] data);

        /// <summary>
        /// Writes <paramref name="length"/> bytes of <paramref name="data"/>, starting at <paramref name="offset"/>.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or cannot be written to.</exception>
        void Write(byte[] data, int offset, int length);

        /// <summary>
        /// Waits until data can be read or <paramref name="maxTimeout"/> milliseconds have passed.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection cannot be read from.</exception>
        void WaitForData(int maxTimeout);

        /// <summary>
        /// Sends <paramref name="dataToSend"/> and reads the reply. The reply must start within
        /// <paramref name="initialResponseTimeout"/> milliseconds; reading ends when
        /// <paramref name="terminator"/> (if not null) has been received, or when no more data comes
        /// within <paramref name="responseCompletionTimeout"/> milliseconds.
        /// </summary>
        /// <returns>The reply received; empty when none came.</returns>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        byte[] SendAndWaitForResponse(byte[] dataToSend, int initialResponseTimeout, int responseCompletionTimeout, string terminator);

        /// <summary>
        /// Returns an object that reconnects to the device after it has been restarted.
        /// </summary>
        /// <param name="thresholdTime">How long, in milliseconds, to keep trying.</param>
        /// <exception cref="ConnectionException">If no reestablisher can be made for this connection.</exception>
        ConnectionReestablisher GetConnectionReestablisher(long thresholdTime);
    }
}
