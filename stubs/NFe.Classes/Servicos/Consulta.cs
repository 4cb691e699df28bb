// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.Consulta): SEFAZ's NF-e status answer (retConsSitNFe) and the event file (procEventoNFe), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Classes.Protocolo;
using NFe.Classes.Servicos.Evento;

namespace NFe.Classes.Servicos.Consulta
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsSitNFe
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

        public string chNFe { get; set; }

        /// <summary>
        /// This stub's status answer stops at protNFe, while the library's retConsSitNFe also lists
        /// the note's procEventoNFe events.
        /// </summary>
        public protNFe protNFe { get; set; }
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class procEventoNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public evento evento { get; set; }

        public retEvento retEvento { get; set; }
    }
}
