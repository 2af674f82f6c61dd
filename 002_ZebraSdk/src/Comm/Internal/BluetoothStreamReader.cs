using System;
using System.IO;
using Zebra.Sdk.Util.Internal;
using System.Threading.Tasks;
using System.Threading;
using Windows.Storage.Streams;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// A background task copies socket data into dataBufferStream. Polling reads move that data
    /// into temporaryReadBuffer under readLock.
    /// </summary>
    internal class BluetoothStreamReader : IDisposable
    {
	    private const int STREAM_BUFFER_SIZE = 16384;
        private Task readTask;
        private readonly Stream inputStream;
        private CancellationTokenSource cts = new CancellationTokenSource();

        internal Object readLock = new Object();
        
        protected MemoryStream dataBufferStream;
        byte[] temporaryReadBuffer;

        public BluetoothStreamReader(Stream inputStream)
        {
            this.inputStream = inputStream;
            dataBufferStream = new MemoryStream();
            readTask = Task.Run(async () => { await ReadDataTask(); }, cts.Token);
        }

        /// <summary>
        /// Returns null when nothing is available. A negative count, or one at least as large as
        /// what is buffered, returns everything; otherwise the remainder is kept for the next call.
        /// </summary>
        internal byte[] Read(int maxBytesToRead)
        {
            byte[] dataRead = null;
            BytesAvailable(); // populates the temporaryReadBuffer
            if (temporaryReadBuffer != null)
            {
                // This block runs outside readLock, so it relies on BytesAvailable for the
                // snapshot and assumes reads come from a single caller.
                if (maxBytesToRead < 0 || maxBytesToRead >= temporaryReadBuffer.Length)
                {
                    // read all available data
                    dataRead = new byte[temporaryReadBuffer.Length];
                    Array.Copy(temporaryReadBuffer, 0, dataRead, 0, temporaryReadBuffer.Length);
					
                    // reset buffers
                    temporaryReadBuffer = null;
                }
                else
                {
                    // read the number of bytes sepecified
                    dataRead = new byte[maxBytesToRead];
                    Array.Copy(temporaryReadBuffer, 0, dataRead, 0, maxBytesToRead);
                    int newTempSize = temporaryReadBuffer.Length - maxBytesToRead;
                    byte[] newTempBuffer = new byte[newTempSize];
                    Array.Copy(temporaryReadBuffer, maxBytesToRead, newTempBuffer, 0, newTempSize);
                    temporaryReadBuffer = newTempBuffer;
                }
            }
            return dataRead;
        }

        /// <summary>
        /// Moves newly received bytes into temporaryReadBuffer only when that buffer is empty or
        /// null, so older bytes are always returned first.
        /// </summary>
        internal int BytesAvailable()
        {
            lock (readLock)
            {
                int availableBytes = 0;

                try
                {
                    if (temporaryReadBuffer != null)
                    {
                        // we already have data to read
                        availableBytes = temporaryReadBuffer.Length;
                        if (availableBytes == 0)
                        {
                            // get data received since last call
                            temporaryReadBuffer = dataBufferStream.ToArray();
                            // The stream is cleared under the same lock the writer takes, so no
                            // incoming bytes are lost between the copy and the clear.
                            ResetDataBuffer();
                            availableBytes = temporaryReadBuffer.Length;
                        }
                    }
                    else
                    {
                        // temp buffer is null; check if any new data came in
                        temporaryReadBuffer = dataBufferStream.ToArray();
                        // reset data buffer to free memory
                        ResetDataBuffer();
                        if (temporaryReadBuffer == null)
                        {
                            availableBytes = 0;
                        }
                        else if (temporaryReadBuffer.Length == 1 && temporaryReadBuffer[0] == 0)
                        {
                            availableBytes = 0;
                            temporaryReadBuffer = null;
                        }
                        else
                        {
                            availableBytes = temporaryReadBuffer.Length;
                        }
                    }
                }
                catch (Exception) { }

                return availableBytes;
            }
        }

        /// <summary>
        /// Loops until the stream ends or throws, for example on disposal, or Close cancels the
        /// token. Each read takes up to STREAM_BUFFER_SIZE bytes.
        /// </summary>
        internal async Task ReadDataTask()
        {
            DataReader dataReader = null;
            try
            {
                // create a data reader and configure it for partial reads
                dataReader = new DataReader(inputStream.AsInputStream());
                // Partial lets LoadAsync return as soon as any bytes arrive instead of waiting for
                // the full count.
                dataReader.InputStreamOptions = InputStreamOptions.Partial;

                while (true)
                {
                    try
                    {
                        if (await dataReader.LoadAsync(STREAM_BUFFER_SIZE).AsTask(cts.Token) == 0)
                        {
                            break; // end of stream
                        }
                        if (dataReader.UnconsumedBufferLength > 0)
                        {
                            var data = new Byte[dataReader.UnconsumedBufferLength];
                            dataReader.ReadBytes(data);
                            lock (readLock)
                            {
                                dataBufferStream.Write(data, 0, data.Length);
                            }
                        }
                    }
                    catch (System.ArgumentException) { }
                }
            }
            catch (Exception) { /*end of stream*/ }
            finally
            {
                dataReader?.Dispose();
            }
        }
        
        internal virtual void ResetDataBuffer()
        {
            try
            {
                // Clearing the length and moving the position back to 0 is what lets the next
                // write start at the beginning of the stream.
                dataBufferStream.SetLength(0);
                dataBufferStream.Position = 0;
            }
            catch { }
        }

        /// <summary>
        /// The read task must finish before the buffer is disposed, because the task writes into
        /// it.
        /// </summary>
        internal void Close()
        {
            // wait for ReadDataTask to complete
            WaitForReadTask();

            if (dataBufferStream != null)
            {
                dataBufferStream.Dispose();
                dataBufferStream = null;
            }
        }

        private void WaitForReadTask()
        {
            if (readTask != null)
            {
                // Waits 100 ms first. After that the task is cancelled and polled until it has
                // completed.
                if (!readTask.Wait(100))
                {
                    try
                    {
						// Cancel and wait for task to handle cancellation
                        cts.Cancel();
                        while (!readTask.IsCompleted)
                        {
                            Sleeper.Sleep(10);
                        }
                    }
                    catch { /* Ignoring exceptions */}
                }

				// Dispose task.
                try
                {
                    readTask.Dispose();
                }
                catch (System.InvalidOperationException) { /* Ignoring exceptions */ }

                readTask = null;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    Close();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
