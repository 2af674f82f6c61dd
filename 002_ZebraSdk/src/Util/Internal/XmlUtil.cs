using System.IO;
using System.Xml;

namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// XML helpers.
    /// </summary>
    internal static class XmlUtil
    {
        /// <summary>
        /// Returns <paramref name="element"/> and its content as indented XML text, without an XML declaration.
        /// </summary>
        public static string XmlToString(XmlElement element)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                element.WriteTo(writer);
            }
            return text.ToString();
        }
    }
}
