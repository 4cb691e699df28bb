// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos.Tipos): service enums (layout version, sync indicator, recipient-manifestation events).
using System.Xml.Serialization;

namespace NFe.Classes.Servicos.Tipos
{
    public enum VersaoServico
    {
        [XmlEnum("1.00")] ve100 = 0,
        [XmlEnum("1.01")] ve101 = 1,
        [XmlEnum("2.00")] ve200 = 2,
        [XmlEnum("3.10")] ve310 = 3,
        [XmlEnum("4.00")] ve400 = 4
    }

    public enum IndicadorSincronizacao
    {
        [XmlEnum("0")] Assincrono = 0,
        [XmlEnum("1")] Sincrono = 1
    }

    public enum TipoEventoManifestacaoDestinatario
    {
        [XmlEnum("210200")] TeMdConfirmacaoDaOperacao = 210200,
        [XmlEnum("210210")] TeMdCienciaDaOperacao = 210210,
        [XmlEnum("210220")] TeMdDesconhecimentoDaOperacao = 210220,
        [XmlEnum("210240")] TeMdOperacaoNaoRealizada = 210240
    }
}
