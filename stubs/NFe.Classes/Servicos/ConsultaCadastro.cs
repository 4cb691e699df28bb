// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.ConsultaCadastro): SEFAZ's taxpayer-register answer (retConsCad/infCons) and the document-type enum.
using System;
using System.Xml.Serialization;
using DFe.Classes.Entidades;

namespace NFe.Classes.Servicos.ConsultaCadastro
{
    public enum ConsultaCadastroTipoDocumento
    {
        IE = 0,
        CNPJ = 1,
        CPF = 2
    }

    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retConsCad
    {
        [XmlAttribute]
        public string versao { get; set; }

        public infCons infCons { get; set; }
    }

    public class infCons
    {
        public string verAplic { get; set; }

        public int cStat { get; set; }

        public string xMotivo { get; set; }

        public string UF { get; set; }

        [XmlIgnore]
        public DateTimeOffset dhCons { get; set; }

        [XmlElement("dhCons")]
        public string ProxydhCons { get => Informacoes.FormatoXml.DataHora(dhCons); set => dhCons = Informacoes.FormatoXml.DataHora(value) ?? default; }

        public Estado cUF { get; set; }
    }
}
