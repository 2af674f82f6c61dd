namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An act saved on this terminal (ActToSendCache).
    /// </summary>
    public class NewActCache
    {
        /// <summary>
        /// The act's id, also its key in the cache.
        /// </summary>
        public Guid GuidCache { get; set; }

        /// <summary>
        /// The products the act produced.
        /// </summary>
        public List<ProductionDocumentItem> Products { get; set; } = new List<ProductionDocumentItem>();
    }
}
