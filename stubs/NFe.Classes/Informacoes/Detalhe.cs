// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Detalhe): the item (<det>), its product (<prod>) and returned-tax blocks.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao;
using NFe.Classes.Informacoes.Detalhe.Exportacao;
using NFe.Classes.Informacoes.Detalhe.ProdEspecifico;
using NFe.Classes.Informacoes.Detalhe.Tributacao;

namespace NFe.Classes.Informacoes.Detalhe
{
    public class det
    {
        [XmlAttribute]
        public int nItem { get; set; }
        public prod prod { get; set; }
        public imposto imposto { get; set; }
        public impostoDevol impostoDevol { get; set; }
        public string infAdProd { get; set; }
    }

    public class prod
    {
        public string cProd { get; set; }
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        [XmlElement("NVE")]
        public List<string> NVE { get; set; } = new List<string>();
        public string CEST { get; set; }
        public indEscala? indEscala { get; set; }
        public string CNPJFab { get; set; }
        public string cBenef { get; set; }
        public string EXTIPI { get; set; }
        public int CFOP { get; set; }
        public string uCom { get; set; }
        public decimal qCom { get; set; }
        public decimal vUnCom { get; set; }
        public decimal vProd { get; set; }
        public string cEANTrib { get; set; }
        public string uTrib { get; set; }
        public decimal qTrib { get; set; }
        public decimal vUnTrib { get; set; }
        public decimal vFrete { get; set; }
        public decimal vSeg { get; set; }
        public decimal vDesc { get; set; }
        public decimal vOutro { get; set; }
        public IndicadorTotal indTot { get; set; }
        [XmlElement("DI")]
        public List<DI> DI { get; set; }
        [XmlElement("detExport")]
        public List<detExport> detExport { get; set; }
        public string xPed { get; set; }
        public int? nItemPed { get; set; }
        public string nFCI { get; set; }
        [XmlElement("rastro")]
        public List<rastro> rastro { get; set; } = new List<rastro>();
        [XmlElement("veicProd", typeof(veicProd))]
        [XmlElement("med", typeof(med))]
        [XmlElement("comb", typeof(comb))]
        public ProdutoEspecifico ProdutoEspecifico { get; set; }
        public string nRECOPI { get; set; }

        // Unset nullable fields are left out (XmlSerializer would write them as xsi:nil), here and in every NF-e class.
        public bool ShouldSerializeindEscala() => indEscala.HasValue;
        public bool ShouldSerializenItemPed() => nItemPed.HasValue;
        // Optional in the layout and never zero there; the project always assigns them.
        public bool ShouldSerializevFrete() => vFrete > 0;
        public bool ShouldSerializevSeg() => vSeg > 0;
        public bool ShouldSerializevDesc() => vDesc > 0;
        public bool ShouldSerializevOutro() => vOutro > 0;
    }

    public class rastro
    {
        public string nLote { get; set; }
        public decimal qLote { get; set; }
        [XmlIgnore]
        public DateTime dFab { get; set; }
        [XmlElement("dFab")]
        public string ProxydFab { get => FormatoXml.Data(dFab); set => dFab = FormatoXml.Data(value); }
        [XmlIgnore]
        public DateTime dVal { get; set; }
        [XmlElement("dVal")]
        public string ProxydVal { get => FormatoXml.Data(dVal); set => dVal = FormatoXml.Data(value); }
        public string cAgreg { get; set; }
    }

    public class impostoDevol
    {
        public decimal pDevol { get; set; }
        public IPIDevolvido IPI { get; set; }
    }

    public class IPIDevolvido
    {
        public decimal vIPIDevol { get; set; }
    }

    public enum indEscala
    {
        [XmlEnum("S")] S,
        [XmlEnum("N")] N
    }

    public enum IndicadorTotal
    {
        [XmlEnum("0")] ValorDoItemNaoCompoeTotalNF = 0,
        [XmlEnum("1")] ValorDoItemCompoeTotalNF = 1
    }

    public enum TipoIntermediacao
    {
        [XmlEnum("1")] ContaPropria = 1,
        [XmlEnum("2")] ContaeOrdem = 2,
        [XmlEnum("3")] PorEncomenda = 3
    }

    public enum TipoTransporteInternacional
    {
        [XmlEnum("1")] Maritima = 1,
        [XmlEnum("2")] Fluvial = 2,
        [XmlEnum("3")] Lacustre = 3,
        [XmlEnum("4")] Aerea = 4,
        [XmlEnum("5")] Postal = 5,
        [XmlEnum("6")] Ferroviaria = 6,
        [XmlEnum("7")] Rodoviaria = 7,
        [XmlEnum("8")] CondutoRedeTransmissao = 8,
        [XmlEnum("9")] MeiosProprios = 9,
        [XmlEnum("10")] EntradaSaidaFicta = 10,
        [XmlEnum("11")] Courier = 11,
        [XmlEnum("12")] EmMaos = 12
    }
}
