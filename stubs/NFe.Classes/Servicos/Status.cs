// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.Status): SEFAZ's service-status answer (retConsStatServ), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;

namespace NFe.Classes.Servicos.Status
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsStatServ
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

        public int? tMed { get; set; }

        public bool ShouldSerializetMed() => tMed.HasValue;

        [XmlIgnore]
        public DateTimeOffset? dhRetorno { get; set; }

        [XmlElement("dhRetorno")]
        public string ProxydhRetorno { get => Informacoes.FormatoXml.DataHora(dhRetorno); set => dhRetorno = Informacoes.FormatoXml.DataHora(value); }

        public string xObs { get; set; }
    }
}
