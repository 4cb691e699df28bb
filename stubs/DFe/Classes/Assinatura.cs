// Stand-in for the DFe.NET/Zeus NF-e library (DFe.Classes.Assinatura): holds the XML-DSig <Signature> element as raw XML.
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DFe.Classes.Assinatura
{
    /// <summary>
    /// This stub keeps the whole signature as raw XML, whereas the library class maps SignedInfo,
    /// SignatureValue and KeyInfo as properties.
    /// </summary>
    public class Signature : IXmlSerializable
    {
        public XmlElement Xml { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Xml = (XmlElement)new XmlDocument().ReadNode(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            Xml.WriteContentTo(writer);
        }
    }
}
