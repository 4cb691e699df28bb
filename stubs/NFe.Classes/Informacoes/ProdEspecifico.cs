// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Detalhe.ProdEspecifico): fuel (<comb>), medicine (<med>) and vehicle (<veicProd>) details.
using System;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Detalhe.ProdEspecifico
{
    public abstract class ProdutoEspecifico
    {
    }

    public class comb : ProdutoEspecifico
    {
        public string cProdANP { get; set; }
        public decimal? pMixGN { get; set; }
        public string descANP { get; set; }
        public decimal? pGLP { get; set; }
        public decimal? pGNn { get; set; }
        public decimal? pGNi { get; set; }
        public decimal? vPart { get; set; }
        public string CODIF { get; set; }
        public decimal? qTemp { get; set; }
        public string UFCons { get; set; }
        public CIDE CIDE { get; set; }
        public encerrante encerrante { get; set; }

        public bool ShouldSerializepMixGN() => pMixGN.HasValue;
        public bool ShouldSerializepGLP() => pGLP.HasValue;
        public bool ShouldSerializepGNn() => pGNn.HasValue;
        public bool ShouldSerializepGNi() => pGNi.HasValue;
        public bool ShouldSerializevPart() => vPart.HasValue;
        public bool ShouldSerializeqTemp() => qTemp.HasValue;
    }

    public class CIDE
    {
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vCIDE { get; set; }
    }

    public class encerrante
    {
        public int nBico { get; set; }
        public int nBomba { get; set; }
        public int nTanque { get; set; }
        public decimal vEncIni { get; set; }
        public decimal vEncFin { get; set; }
    }

    public class med : ProdutoEspecifico
    {
        public string cProdANVISA { get; set; }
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
        public decimal vPMC { get; set; }
    }

    public class veicProd : ProdutoEspecifico
    {
        public TipoOperacao tpOp { get; set; }
        public string chassi { get; set; }
        public string cCor { get; set; }
        public string xCor { get; set; }
        public string pot { get; set; }
        public string cilin { get; set; }
        public decimal pesoL { get; set; }
        public decimal pesoB { get; set; }
        public string nSerie { get; set; }
        public string tpComb { get; set; }
        public string nMotor { get; set; }
        public decimal CMT { get; set; }
        public string dist { get; set; }
        public int anoMod { get; set; }
        public int anoFab { get; set; }
        public string tpPint { get; set; }
        public string tpVeic { get; set; }
        public int espVeic { get; set; }
        public CondicaoVin VIN { get; set; }
        public CondicaoVeiculo condVeic { get; set; }
        public string cMod { get; set; }
        public string cCorDENATRAN { get; set; }
        public int lota { get; set; }
        public TipoRestricao tpRest { get; set; }
    }

    public enum TipoOperacao
    {
        [XmlEnum("0")] Outros = 0,
        [XmlEnum("1")] VendaConcessionaria = 1,
        [XmlEnum("2")] FaturamentoDireto = 2,
        [XmlEnum("3")] VendaDireta = 3
    }

    public enum CondicaoVin
    {
        [XmlEnum("R")] Remarcado = 0,
        [XmlEnum("N")] Normal = 1
    }

    public enum CondicaoVeiculo
    {
        [XmlEnum("1")] Acabado = 1,
        [XmlEnum("2")] Inacabado = 2,
        [XmlEnum("3")] SemiAcabado = 3
    }

    public enum TipoRestricao
    {
        [XmlEnum("0")] NaoHa = 0,
        [XmlEnum("1")] AlienacaoFiduciaria = 1,
        [XmlEnum("2")] ArrendamentoMercantil = 2,
        [XmlEnum("3")] ReservaDominio = 3,
        [XmlEnum("4")] PenhorVeiculos = 4,
        [XmlEnum("9")] Outras = 9
    }
}
