// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes): the <NFe> root with infNFe, infNFeSupl and the XML-DSig signature.
using System.Xml.Serialization;
using DFe.Classes.Assinatura;
using NFe.Classes.Informacoes;

namespace NFe.Classes
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class NFe
    {
        public infNFe infNFe { get; set; }
        public infNFeSupl infNFeSupl { get; set; }
        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public Signature Signature { get; set; }
    }

    public class infNFeSupl
    {
        public string qrCode { get; set; }
        public string urlChave { get; set; }
    }
}
