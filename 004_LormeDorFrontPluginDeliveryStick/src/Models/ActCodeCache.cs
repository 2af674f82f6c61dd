namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    using System;

    /// <summary>
    /// A sent act's id and the number the server gave its document (ActToCheckCache).
    /// </summary>
    public class ActCodeCache
    {
        /// <summary>
        /// The act's id.
        /// </summary>
        public Guid GuidCache { get; set; }

        /// <summary>
        /// The server's document number.
        /// </summary>
        public string Code { get; set; }
    }
}
