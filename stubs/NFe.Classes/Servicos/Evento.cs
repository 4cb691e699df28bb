// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.Evento): event request (evento/infEventoEnv) and SEFAZ's event answers (retEnvEvento/retEvento), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Flags;

namespace NFe.Classes.Servicos.Evento
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retEnvEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public long idLote { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string verAplic { get; set; }

        public int cOrgao { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }

        public retEvento retEvento { get; set; }
    }

    public class retEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public infEventoRet infEvento { get; set; }
    }

    public class infEventoRet
    {
        [XmlAttribute]
        public string Id { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string verAplic { get; set; }

        public int cOrgao { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }

        public string chNFe { get; set; }

        public int tpEvento { get; set; }

        public string xEvento { get; set; }

        public int nSeqEvento { get; set; }

        public string CNPJDest { get; set; }

        [XmlIgnore]
        public DateTime dhRegEvento { get; set; }

        [XmlElement("dhRegEvento")]
        public string ProxydhRegEvento { get => Informacoes.FormatoXml.DataHora(dhRegEvento); set => dhRegEvento = Informacoes.FormatoXml.DataHora(value)?.DateTime ?? default; }

        public string nProt { get; set; }
    }

    public class evento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public infEventoEnv infEvento { get; set; }
    }

    public class infEventoEnv
    {
        [XmlAttribute]
        public string Id { get; set; }

        public int cOrgao { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string CNPJ { get; set; }

        public string chNFe { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhEvento { get; set; }

        [XmlElement("dhEvento")]
        public string ProxydhEvento { get => Informacoes.FormatoXml.DataHora(dhEvento); set => dhEvento = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public int tpEvento { get; set; }

        public int nSeqEvento { get; set; }

        public string verEvento { get; set; }

        public detEvento detEvento { get; set; }
    }

    public class detEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public string descEvento { get; set; }

        public string nProt { get; set; }

        public string xJust { get; set; }

        public string xCorrecao { get; set; }

        public string xCondUso { get; set; }
    }
}
