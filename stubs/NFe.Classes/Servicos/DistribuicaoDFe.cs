// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.DistribuicaoDFe): SEFAZ's DF-e distribution answer (retDistDFeInt with its docZip documents), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Flags;

namespace NFe.Classes.Servicos.DistribuicaoDFe
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retDistDFeInt
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string verAplic { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhResp { get; set; }

        [XmlElement("dhResp")]
        public string ProxydhResp { get => Informacoes.FormatoXml.DataHora(dhResp); set => dhResp = Informacoes.FormatoXml.DataHora(value) ?? default; }

        [XmlArray("loteDistDFeInt")]
        [XmlArrayItem("docZip")]
        public loteDistDFeInt[] loteDistDFeInt { get; set; }
    }

    public class loteDistDFeInt
    {
        [XmlAttribute]
        public long NSU { get; set; }

        [XmlAttribute]
        public string schema { get; set; }

        [XmlText]
        public byte[] XmlNfe { get; set; }
    }
}
