namespace Zebra.Sdk.Comm.Internal
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Storage.Streams;

    /// <summary>
    /// Provides background reading of a bluetooth socket stream object that is
    /// readable only.
    /// </summary>
    internal class BluetoothStreamReader : IDisposable
    {
        /// <summary>
        /// Guards dataBufferStream and temporaryReadBuffer between the background reader and
        /// callers.
        /// </summary>
        internal object readLock = new object();
        /// <summary>
        /// Stream object that has bytes available to read
        /// </summary>
        private readonly Stream inputStream = null;

        /// <summary>
        /// Buffer size to read data
        /// </summary>
        private const int STREAM_BUFFER_SIZE = 1024 * 16;

        private Task readTask;
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// buffer to store data from Stream
        /// </summary>
        protected MemoryStream dataBufferStream = null;
        /// <summary>
        /// Holds bytes already drained from dataBufferStream but not yet returned by Read; null
        /// means nothing is pending.
        /// </summary>
        private byte[] temporaryReadBuffer = null;

        /// <summary>
        /// Constructor that stores a stream to read from in the background.  Stream should
        /// only provide bytes to be read
        /// </summary>
        /// <param name="inputStream"></param>
        public BluetoothStreamReader(Stream inputStream)
        {
            this.inputStream = inputStream;
            dataBufferStream = new MemoryStream();
            // Reading starts as soon as the reader is built, so data can arrive before the first
            // Read call.
            readTask = Task.Run(async () =>
            {
                await ReadDataTask();
            }, cts.Token);
        }

        /// <summary>
        /// A negative maxBytesToRead returns everything pending. Returns null when nothing is
        /// pending.
        /// </summary>
        internal byte[] Read(int maxBytesToRead)
        {
            byte[] results = null;
            // Drains newly buffered data into temporaryReadBuffer before copying from it; the
            // count itself is not used.
            var result = BytesAvailable();
            if (temporaryReadBuffer != null)
            {
                if (maxBytesToRead < 0 || maxBytesToRead >= temporaryReadBuffer.Length)
                {
                    results = new byte[temporaryReadBuffer.Length];
                    Array.Copy(temporaryReadBuffer, 0, results, 0, temporaryReadBuffer.Length);
                    temporaryReadBuffer = null;
                }
                else
                {
                    // Partial read: with 10 bytes pending and maxBytesToRead 4, 4 are returned and
                    // 6 stay pending for the next call.
                    results = new byte[maxBytesToRead];
                    Array.Copy(temporaryReadBuffer, 0, results, 0, maxBytesToRead);

                    int size = temporaryReadBuffer.Length - maxBytesToRead;
                    byte[] shorterBuffer = new byte[size];

                    Array.Copy(temporaryReadBuffer, maxBytesToRead, shorterBuffer, 0, size);
                    temporaryReadBuffer = shorterBuffer;
                }
            }
            return results;
        }

        /// <summary>
        /// Moves buffered data into temporaryReadBuffer only when nothing is pending, so pending
        /// bytes keep their order ahead of newer data.
        /// </summary>
        internal int BytesAvailable()
        {
            lock (readLock)
            {
                int bytesAvailable = 0;
                try
                {
                    if (temporaryReadBuffer != null)
                    {
                        bytesAvailable = temporaryReadBuffer.Length;
                        if (bytesAvailable == 0)
                        {
                            temporaryReadBuffer = dataBufferStream.ToArray();
                            ResetDataBuffer();
                            bytesAvailable = temporaryReadBuffer.Length;
                        }
                    }
                    else
                    {
                        // After ToArray the memory stream is emptied, so the same bytes are never
                        // handed out twice.
                        temporaryReadBuffer = dataBufferStream.ToArray();
                        ResetDataBuffer();

                        if (temporaryReadBuffer == null)
                        {
                            bytesAvailable = 0;
                        }
                        else if (temporaryReadBuffer.Length == 1 && temporaryReadBuffer[0] == 0)
                        {
                            bytesAvailable = 0;
                            temporaryReadBuffer = null;
                        }
                        else
                        {
                            bytesAvailable = temporaryReadBuffer.Length;
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.ToString());
                }
                return bytesAvailable;
            }
        }
        /// <summary>
        /// continuously read data from the stream until the socket object
        /// is disposed or the stream read task throws an exception
        /// </summary>
        /// <returns></returns>
        internal async Task ReadDataTask()
        {
            DataReader reader = null;
            try
            {
                reader = new DataReader(this.inputStream.AsInputStream());
                // Partial lets LoadAsync finish with fewer than STREAM_BUFFER_SIZE bytes instead
                // of waiting for a full buffer.
                reader.InputStreamOptions = InputStreamOptions.Partial;
                // Runs until the remote side closes the stream, Close cancels the token, or an
                // exception other than ArgumentException leaves the loop.
                while (true)
                {
                    try
                    {
                        // read data from the socket; zero bytes means the stream has ended
                        if (await reader.LoadAsync(STREAM_BUFFER_SIZE).AsTask(cts.Token) == 0)
                        {
                            break;
                        }
                        if (reader.UnconsumedBufferLength > 0)
                        {
                            byte[] tempBuff = new byte[reader.UnconsumedBufferLength];
                            reader.ReadBytes(tempBuff);

                            // Appending under readLock keeps BytesAvailable from taking a snapshot
                            // and resetting the buffer in the middle of a write.
                            lock (readLock)
                            {
                                System.Diagnostics.Debug.WriteLine(string.Format("Writing {0} bytes to dataBufferStream", tempBuff.Length));
                                this.dataBufferStream.Write(tempBuff, 0, tempBuff.Length);
                            }
                        }
                    }
                    catch (ArgumentException) { }
                }
            }
            catch (Exception) { }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// reset the data buffer to empty
        /// </summary>
        internal virtual void ResetDataBuffer()
        {
            try
            {
                // Truncating and rewinding reuses the same MemoryStream, so readers holding it
                // still see the emptied buffer.
                this.dataBufferStream.SetLength(0);
                this.dataBufferStream.Position = 0;
            }
            catch { }
        }

        #region Implement IDisposable

        /// <summary>
        /// To detect redundant dispose calls
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Stop the background read and close any open streams
        /// </summary>
        internal void Close()
        {
            // The read task is stopped before the buffer is disposed, so it cannot write to a
            // disposed stream.
            this.WaitForReadTask();

            if (this.dataBufferStream != null)
            {
                this.dataBufferStream.Dispose();
                this.dataBufferStream = null;
            }
        }

        private void WaitForReadTask()
        {
            if (readTask != null)
            {
                // Gives the task 100 ms to finish before requesting cancellation, then polls every
                // 10 ms until it completes.
                if (!readTask.Wait(100))
                {
                    try
                    {
                        cts.Cancel();
                        while (!readTask.IsCompleted)
                        {
                            Util.Internal.Sleeper.Sleep(10);
                        }
                    }
                    catch { }
                }
                try
                {
                    // Task.Dispose throws InvalidOperationException if the task has not completed;
                    // that is logged and ignored.
                    readTask.Dispose();
                }
                catch (InvalidOperationException e)
                {
                    System.Diagnostics.Debug.WriteLine(e.ToString());
                }
                readTask = null;
            }
        }
        /// <summary>
        /// Implementation of the dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing; only the first Dispose(true) closes the reader.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose this reader and any streams
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
