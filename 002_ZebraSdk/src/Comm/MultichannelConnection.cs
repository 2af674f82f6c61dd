namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection with a printing channel and a status channel to one device. Reads and writes go
    /// to the printing channel when it is open, otherwise to the status channel.
    /// </summary>
    public abstract class MultichannelConnection : Connection
    {
        /// <summary>
        /// The printing channel.
        /// </summary>
        protected Connection raw;

        /// <summary>
        /// The status channel.
        /// </summary>
        protected Connection settings;

        /// <summary>
        /// Opens both channels; succeeds when at least one opens.
        /// </summary>
        /// <exception cref="ConnectionException">If neither channel opens.</exception>
        public virtual void Open()
        {
            ConnectionException failure = null;
            try
            {
                OpenPrintingChannel();
            }
            catch (ConnectionException e)
            {
                failure = e;
            }
            try
            {
                OpenStatusChannel();
            }
            catch (ConnectionException e)
            {
                if (failure != null)
                {
                    throw new ConnectionException("Could not open connection: " + failure.Message, e);
                }
            }
        }

        /// <summary>
        /// Opens the printing channel.
        /// </summary>
        /// <exception cref="ConnectionException">If the channel cannot be opened.</exception>
        public void OpenPrintingChannel()
        {
            raw.Open();
        }

        /// <summary>
        /// Opens the status channel.
        /// </summary>
        /// <exception cref="ConnectionException">If the channel cannot be opened.</exception>
        public void OpenStatusChannel()
        {
            settings.Open();
        }

        /// <summary>
        /// Closes both channels.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                settings.Close();
            }
            finally
            {
                raw.Close();
            }
        }

        /// <summary>
        /// The printing channel when it is open, otherwise the status channel.
        /// </summary>
        private Connection Channel => raw.Connected ? raw : settings;

        /// <inheritdoc/>
        public virtual bool Connected => raw.Connected || settings.Connected;

        /// <inheritdoc/>
        public virtual int MaxTimeoutForRead
        {
            get { return raw.MaxTimeoutForRead; }
            set { raw.MaxTimeoutForRead = value; settings.MaxTimeoutForRead = value; }
        }

        /// <inheritdoc/>
        public virtual int TimeToWaitForMoreData
        {
            get { return raw.TimeToWaitForMoreData; }
            set { raw.TimeToWaitForMoreData = value; settings.TimeToWaitForMoreData = value; }
        }

        /// <inheritdoc/>
        public virtual string SimpleConnectionName => raw.SimpleConnectionName;

        /// <inheritdoc/>
        public virtual int BytesAvailable() => Channel.BytesAvailable();

        /// <inheritdoc/>
        public virtual byte[] Read() => Channel.Read();

        /// <inheritdoc/>
        public virtual int ReadChar() => Channel.ReadChar();

        /// <inheritdoc/>
        public virtual void Write(byte[] data) => Channel.Write(data);

        /// <inheritdoc/>
        public virtual void Write(byte[] data, int offset, int length) => Channel.Write(data, offset, length);

        /// <inheritdoc/>
        public virtual void WaitForData(int maxTimeout) => Channel.WaitForData(maxTimeout);

        /// <inheritdoc/>
        public virtual byte[] SendAndWaitForResponse(byte[] dataToSend, int initialResponseTimeout, int responseCompletionTimeout, string terminator)
        {
            return Channel.SendAndWaitForResponse(dataToSend, initialResponseTimeout, responseCompletionTimeout, terminator);
        }

        /// <inheritdoc/>
        public virtual ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return raw.GetConnectionReestablisher(thresholdTime);
        }
    }
}
