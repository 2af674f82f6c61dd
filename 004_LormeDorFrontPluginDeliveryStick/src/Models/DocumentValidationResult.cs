namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// The server's answer to a document import (XML).
    /// </summary>
    [XmlRoot("documentValidationResult")]
    public class DocumentValidationResult
    {
        /// <summary>
        /// Whether the server took the document.
        /// </summary>
        [XmlElement("valid")]
        public bool Valid { get; set; }

        /// <summary>
        /// The number the document has on the server.
        /// </summary>
        [XmlElement("documentNumber")]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Why the server refused it.
        /// </summary>
        [XmlElement("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
