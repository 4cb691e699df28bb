// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes): the authorized NF-e (nfeProc = NFe plus its protNFe), XML-serializable.
using System.Xml.Serialization;
using NFe.Classes.Protocolo;

namespace NFe.Classes
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class nfeProc
    {
        [XmlAttribute]
        public string versao { get; set; }

        public NFe NFe { get; set; }

        public protNFe protNFe { get; set; }
    }
}
