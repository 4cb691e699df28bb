// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.Recepcao): SEFAZ's authorization answer (retEnviNFe), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Classes.Protocolo;

namespace NFe.Classes.Servicos.Recepcao
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retEnviNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string verAplic { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }

        public Estado cUF { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhRecbto { get; set; }

        [XmlElement("dhRecbto")]
        public string ProxydhRecbto { get => Informacoes.FormatoXml.DataHora(dhRecbto); set => dhRecbto = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public protNFe protNFe { get; set; }
    }
}
