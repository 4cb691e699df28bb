// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Identificacao.Tipos): the <ide> code lists, values = layout codes.
using System.ComponentModel;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Identificacao.Tipos
{
    public enum TipoNFe
    {
        [XmlEnum("0")] tnEntrada = 0,
        [XmlEnum("1")] tnSaida = 1
    }

    public enum DestinoOperacao
    {
        [XmlEnum("1")] doInterna = 1,
        [XmlEnum("2")] doInterestadual = 2,
        [XmlEnum("3")] doExterior = 3
    }

    public enum TipoImpressao
    {
        [XmlEnum("0")] tiSemGeracao = 0,
        [XmlEnum("1")] tiRetrato = 1,
        [XmlEnum("2")] tiPaisagem = 2,
        [XmlEnum("3")] tiSimplificado = 3,
        [XmlEnum("4")] tiNFCe = 4,
        [XmlEnum("5")] tiMsgEletronica = 5
    }

    public enum TipoEmissao
    {
        [Description("Normal"), XmlEnum("1")] teNormal = 1,
        [Description("Contingência FS-IA"), XmlEnum("2")] teFSIA = 2,
        [Description("Contingência SCAN"), XmlEnum("3")] teSCAN = 3,
        [Description("Contingência EPEC"), XmlEnum("4")] teEPEC = 4,
        [Description("Contingência FS-DA"), XmlEnum("5")] teFSDA = 5,
        [Description("Contingência SVC-AN"), XmlEnum("6")] teSVCAN = 6,
        [Description("Contingência SVC-RS"), XmlEnum("7")] teSVCRS = 7,
        [Description("Contingência off-line da NFC-e"), XmlEnum("9")] teOffLine = 9
    }

    public enum FinalidadeNFe
    {
        [XmlEnum("1")] fnNormal = 1,
        [XmlEnum("2")] fnComplementar = 2,
        [XmlEnum("3")] fnAjuste = 3,
        [XmlEnum("4")] fnDevolucao = 4
    }

    public enum ConsumidorFinal
    {
        [XmlEnum("0")] cfNao = 0,
        [XmlEnum("1")] cfConsumidorFinal = 1
    }

    public enum PresencaComprador
    {
        [XmlEnum("0")] pcNao = 0,
        [XmlEnum("1")] pcPresencial = 1,
        [XmlEnum("2")] pcInternet = 2,
        [XmlEnum("3")] pcTeleatendimento = 3,
        [XmlEnum("4")] pcEntregaDomicilio = 4,
        [XmlEnum("5")] pcPresencialForaEstabelecimento = 5,
        [XmlEnum("9")] pcOutros = 9
    }

    public enum IndicadorIntermediador
    {
        [XmlEnum("0")] iiSemIntermediador = 0,
        [XmlEnum("1")] iiSitePlataformaTerceiros = 1
    }

    public enum ProcessoEmissao
    {
        [XmlEnum("0")] peAplicativoContribuinte = 0,
        [XmlEnum("1")] peAvulsaFisco = 1,
        [XmlEnum("2")] peAvulsaContribuinteSiteFisco = 2,
        [XmlEnum("3")] peContribuinteAplicativoFisco = 3
    }

    public enum refMod
    {
        [XmlEnum("01")] modelo1e1A = 1,
        [XmlEnum("02")] modelo2 = 2
    }

    public enum IndicadorPagamentoDetalhePagamento
    {
        [XmlEnum("0")] ipDetPgVista = 0,
        [XmlEnum("1")] ipDetPgPrazo = 1
    }
}
