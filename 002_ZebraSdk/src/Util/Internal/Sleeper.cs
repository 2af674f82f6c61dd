using System.Threading;

namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// Pauses the calling thread.
    /// </summary>
    internal static class Sleeper
    {
        /// <summary>
        /// Sleeps for <paramref name="milliseconds"/> milliseconds; zero or less returns at once.
        /// </summary>
        public static void Sleep(long milliseconds)
        {
            if (milliseconds > 0)
            {
                Thread.Sleep(System.TimeSpan.FromMilliseconds(milliseconds));
            }
        }
    }
}
