namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The server's store-operations report (XML): one row per document line.
    /// </summary>
    [XmlRoot("storeReportItemDtoes")]
    public class StoreReportItemDtoes
    {
        /// <summary>
        /// The report's rows.
        /// </summary>
        [XmlElement("storeReportItemDto")]
        public List<StoreReportItemDto> StoreReportItemDto { get; set; } = new List<StoreReportItemDto>();
    }

    /// <summary>
    /// A row of the store-operations report.
    /// </summary>
    public class StoreReportItemDto
    {
        /// <summary>
        /// The document's number.
        /// </summary>
        [XmlElement("documentNum")]
        public string DocumentNum { get; set; }

        /// <summary>
        /// The document's date.
        /// </summary>
        [XmlElement("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// The product's id.
        /// </summary>
        [XmlElement("product")]
        public string Product { get; set; }
    }
}
