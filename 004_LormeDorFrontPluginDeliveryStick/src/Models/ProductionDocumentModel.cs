namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A production document as the server imports it (XML).
    /// </summary>
    [XmlRoot("document")]
    public class ProductionDocumentModel
    {
        /// <summary>
        /// When the products were made.
        /// </summary>
        [XmlElement("dateIncoming")]
        public DateTime DateIncoming { get; set; }

        /// <summary>
        /// The products made.
        /// </summary>
        [XmlArray("items")]
        [XmlArrayItem("item")]
        public List<ProductionDocumentItem> Items { get; set; } = new List<ProductionDocumentItem>();
    }

    /// <summary>
    /// A product and amount of an act or production document.
    /// </summary>
    public class ProductionDocumentItem
    {
        /// <summary>
        /// The product's id.
        /// </summary>
        [XmlElement("productId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// How much was made.
        /// </summary>
        [XmlElement("amount")]
        public decimal Amount { get; set; }
    }
}
