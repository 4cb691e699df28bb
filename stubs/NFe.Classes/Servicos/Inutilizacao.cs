// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.Inutilizacao): SEFAZ's number-voiding answer (retInutNFe/infInutRet), XML-serializable.
using System;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;

namespace NFe.Classes.Servicos.Inutilizacao
{
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retInutNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public infInutRet infInut { get; set; }
    }

    public class infInutRet
    {
        [XmlAttribute]
        public string Id { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string verAplic { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }

        public Estado cUF { get; set; }

        public int ano { get; set; }

        public string CNPJ { get; set; }

        public ModeloDocumento mod { get; set; }

        public int serie { get; set; }

        public int nNFIni { get; set; }

        public int nNFFin { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhRecbto { get; set; }

        [XmlElement("dhRecbto")]
        public string ProxydhRecbto { get => Informacoes.FormatoXml.DataHora(dhRecbto); set => dhRecbto = Informacoes.FormatoXml.DataHora(value) ?? default; }
    }
}
