namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// The connection string handed to each connection type's constructor by the connection builder.
    /// </summary>
    public class ConnectionInfo
    {
        private readonly string myData;

        internal ConnectionInfo(string myData)
        {
            this.myData = myData;
        }

        /// <summary>
        /// Returns the connection string, for the connection type to parse.
        /// </summary>
        public string GetMyData()
        {
            return myData;
        }
    }
}
