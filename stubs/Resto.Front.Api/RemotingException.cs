// Stand-in for System.Runtime.Remoting.RemotingException of .NET Framework, which .NET lacks: the
// exception a call across the host's plug-in boundary throws when that boundary is gone.
namespace System.Runtime.Remoting
{
    /// <summary>
    /// A call across a remoting boundary failed.
    /// </summary>
    public class RemotingException : SystemException
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public RemotingException(string message) : base(message)
        {
        }
    }
}
