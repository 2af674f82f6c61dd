using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Base class of the connections. It opens a socket through its <see cref="ZebraConnector"/> and
    /// reads and writes the socket's streams; transports with their own I/O override the virtual members.
    /// </summary>
    public abstract class ConnectionA : Connection
    {
        /// <summary>
        /// The default maximum time, in milliseconds, to wait for any data to be received.
        /// </summary>
        public static readonly int DEFAULT_MAX_TIMEOUT_FOR_READ = 5000;

        /// <summary>
        /// The default maximum time, in milliseconds, to wait between reads after the initial read.
        /// </summary>
        public static readonly int DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA = 500;

        /// <summary>
        /// The maximum time, in milliseconds, to wait for any data to be received.
        /// </summary>
        protected int maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;

        /// <summary>
        /// The maximum time, in milliseconds, to wait between reads after the initial read.
        /// </summary>
        protected int timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;

        /// <summary>
        /// The time, in milliseconds, a transport waits after sending one part of a multipart job.
        /// </summary>
        protected int multipartTimeToWaitAfterSend = 0;

        /// <summary>
        /// Whether the connection is open.
        /// </summary>
        protected bool isDeviceConnected = false;

        /// <summary>
        /// Opens the socket to the device.
        /// </summary>
        protected ZebraConnector zebraConnector;

        /// <summary>
        /// The socket opened by <see cref="zebraConnector"/>, while the connection is open.
        /// </summary>
        protected ZebraSocket commLink;

        /// <summary>
        /// The socket's input, while the connection is open.
        /// </summary>
        protected BinaryReader inputStream;

        /// <summary>
        /// The socket's output, while the connection is open.
        /// </summary>
        protected BinaryWriter outputStream;

        /// <summary>
        /// Where written data is copied, when set.
        /// </summary>
        internal Stream LogStream { get; set; }

        /// <inheritdoc/>
        public virtual bool Connected => isDeviceConnected;

        /// <inheritdoc/>
        public virtual int MaxTimeoutForRead
        {
            get { return maxTimeoutForRead; }
            set { maxTimeoutForRead = value; }
        }

        /// <inheritdoc/>
        public virtual int TimeToWaitForMoreData
        {
            get { return timeToWaitForMoreData; }
            set { timeToWaitForMoreData = value; }
        }

        /// <inheritdoc/>
        public virtual string SimpleConnectionName => ToString();

        /// <summary>
        /// Gets the device's manufacturer, where the transport reports it; otherwise null.
        /// </summary>
        public virtual string Manufacturer => null;

        /// <inheritdoc/>
        public virtual void Open()
        {
            if (isDeviceConnected)
            {
                return;
            }
            try
            {
                commLink = zebraConnector.Open();
                if (commLink == null)
                {
                    throw new ConnectionException("Could not connect to device");
                }
                inputStream = commLink.GetInputStream();
                outputStream = commLink.GetOutputStream();
                isDeviceConnected = true;
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        /// <inheritdoc/>
        public virtual void Close()
        {
            isDeviceConnected = false;
            try
            {
                if (commLink != null)
                {
                    commLink.Close();
                }
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message, e);
            }
            finally
            {
                commLink = null;
                inputStream = null;
                outputStream = null;
            }
        }

        /// <inheritdoc/>
        public virtual void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        /// <inheritdoc/>
        public virtual void Write(byte[] data, int offset, int length)
        {
            CheckConnected();
            try
            {
                outputStream.Write(data, offset, length);
                outputStream.Flush();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                throw new ConnectionException("Error writing to connection: " + e.Message, e);
            }
            WriteToLogStream(data, offset, length);
        }

        /// <summary>
        /// Copies written data to <see cref="LogStream"/>, when one is set.
        /// </summary>
        protected void WriteToLogStream(byte[] data, int offset, int length)
        {
            if (LogStream != null)
            {
                LogStream.Write(data, offset, length);
            }
        }

        /// <inheritdoc/>
        public virtual byte[] Read()
        {
            int available = BytesAvailable();
            byte[] data = available > 0 ? Read(available) : null;
            return data ?? new byte[0];
        }

        /// <summary>
        /// Reads at most <paramref name="maxBytesToRead"/> bytes of the data available now, without blocking.
        /// </summary>
        /// <returns>The data read; empty when nothing is available.</returns>
        /// <exception cref="ConnectionException">If the connection is not open or cannot be read from.</exception>
        public virtual byte[] Read(int maxBytesToRead)
        {
            int count = Math.Min(maxBytesToRead, BytesAvailable());
            if (count <= 0)
            {
                return new byte[0];
            }
            try
            {
                return inputStream.ReadBytes(count);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                throw new ConnectionException("Error reading from connection: " + e.Message, e);
            }
        }

        /// <inheritdoc/>
        public virtual int ReadChar()
        {
            WaitForData(maxTimeoutForRead);
            if (BytesAvailable() <= 0)
            {
                return -1;
            }
            try
            {
                return inputStream.BaseStream.ReadByte();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                throw new ConnectionException("Error reading from connection: " + e.Message, e);
            }
        }

        /// <inheritdoc/>
        public virtual int BytesAvailable()
        {
            CheckConnected();
            try
            {
                Stream stream = inputStream.BaseStream;
                if (stream is NetworkStream networkStream)
                {
                    return networkStream.Socket.Available;
                }
                return stream.CanSeek ? (int)(stream.Length - stream.Position) : 0;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                throw new ConnectionException("Error reading from connection: " + e.Message, e);
            }
        }

        /// <inheritdoc/>
        public virtual void WaitForData(int maxTimeout)
        {
            long end = Environment.TickCount64 + maxTimeout;
            while (BytesAvailable() <= 0 && Environment.TickCount64 < end)
            {
                Sleeper.Sleep(10);
            }
        }

        /// <inheritdoc/>
        public virtual byte[] SendAndWaitForResponse(byte[] dataToSend, int initialResponseTimeout, int responseCompletionTimeout, string terminator)
        {
            Write(dataToSend);
            WaitForData(initialResponseTimeout);
            MemoryStream response = new MemoryStream();
            while (BytesAvailable() > 0)
            {
                byte[] chunk = Read();
                response.Write(chunk, 0, chunk.Length);
                if (terminator != null && Encoding.UTF8.GetString(response.ToArray()).Contains(terminator))
                {
                    break;
                }
                WaitForData(responseCompletionTimeout);
            }
            return response.ToArray();
        }

        /// <inheritdoc/>
        public virtual ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            throw new ConnectionException("Connection reestablishment is not supported for " + ToString());
        }

        /// <summary>
        /// Throws unless the connection is open.
        /// </summary>
        protected void CheckConnected()
        {
            if (!Connected)
            {
                throw new ConnectionException("The connection is not open");
            }
        }
    }
}
