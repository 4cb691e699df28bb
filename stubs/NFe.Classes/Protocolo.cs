// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Protocolo): the SEFAZ authorization protocol (protNFe/infProt), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Flags;

namespace NFe.Classes.Protocolo
{
    public class protNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public infProt infProt { get; set; }
    }

    public class infProt
    {
        [XmlAttribute]
        public string Id { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string verAplic { get; set; }

        public string chNFe { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhRecbto { get; set; }

        [XmlElement("dhRecbto")]
        public string ProxydhRecbto { get => Informacoes.FormatoXml.DataHora(dhRecbto); set => dhRecbto = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public string nProt { get; set; }

        public string digVal { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }
    }
}
