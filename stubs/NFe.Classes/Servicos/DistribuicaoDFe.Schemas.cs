// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.DistribuicaoDFe.Schemas): the summary documents inside docZip (resNFe, resEvento), XML-serializable.
using System;
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Identificacao.Tipos;

namespace NFe.Classes.Servicos.DistribuicaoDFe.Schemas
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class resNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public string chNFe { get; set; }

        public string CNPJ { get; set; }

        public string xNome { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhEmi { get; set; }

        [XmlElement("dhEmi")]
        public string ProxydhEmi { get => Informacoes.FormatoXml.DataHora(dhEmi); set => dhEmi = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public TipoNFe tpNF { get; set; }

        public decimal vNF { get; set; }

        public string digVal { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhRecbto { get; set; }

        [XmlElement("dhRecbto")]
        public string ProxydhRecbto { get => Informacoes.FormatoXml.DataHora(dhRecbto); set => dhRecbto = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public string nProt { get; set; }

        public int cSitNFe { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class resEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public string CNPJ { get; set; }

        public string chNFe { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhEvento { get; set; }

        [XmlElement("dhEvento")]
        public string ProxydhEvento { get => Informacoes.FormatoXml.DataHora(dhEvento); set => dhEvento = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public int tpEvento { get; set; }

        public int nSeqEvento { get; set; }

        public string xEvento { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhRecbto { get; set; }

        [XmlElement("dhRecbto")]
        public string ProxydhRecbto { get => Informacoes.FormatoXml.DataHora(dhRecbto); set => dhRecbto = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public string nProt { get; set; }
    }
}
