// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.GNRE): GNRE web-service answers and the GNRE guide model, XML-serializable in the GNRE namespace.
using System.Xml.Serialization;

namespace NFe.Classes.GNRE
{
    [XmlRoot(Namespace = "http://www.gnre.pe.gov.br")]
    public class TConfigUf
    {
        public string ambiente { get; set; }

        public string uf { get; set; }

        public situacao situacaoConsulta { get; set; }
    }

    [XmlRoot(Namespace = "http://www.gnre.pe.gov.br")]
    public class TRetLote_GNRE
    {
        public string ambiente { get; set; }

        public situacao situacaoRecepcao { get; set; }

        public recibo recibo { get; set; }
    }

    public class situacao
    {
        public string codigo { get; set; }

        public string descricao { get; set; }
    }

    public class recibo
    {
        public string numero { get; set; }

        public string dataHoraRecibo { get; set; }
    }

    [XmlRoot(Namespace = "http://www.gnre.pe.gov.br")]
    public class TResultLote_GNRE
    {
        public string ambiente { get; set; }

        public string numeroRecibo { get; set; }

        public situacao situacaoProcess { get; set; }

        public string resultado { get; set; }
    }

    [XmlRoot(Namespace = "http://www.gnre.pe.gov.br")]
    public class GuiaGNRE
    {
        public string FTipoIdentificadoSolicitante { get; set; }

        public string FIdentificadorSolicitante { get; set; }

        public string FNumeroProtocoloLote { get; set; }

        public string FAmbiente { get; set; }

        public GuiaGNRE_Guias Guias { get; set; }

        public GuiaGNRE_GuiasRejeicao GuiasRejeicao { get; set; }
    }

    public class GuiaGNRE_Guias
    {
        public string Identificador { get; set; }
        public string SequencialGuia { get; set; }
        public string SituacaoGuia { get; set; }
        public string UFFavorecida { get; set; }
        public string CodReceita { get; set; }
        public string TipoDocEmitente { get; set; }
        public string DocEmitente { get; set; }
        public string RazaoSocialEmitente { get; set; }
        public string EnderecoEmitente { get; set; }
        public string MunicipioEmitente { get; set; }
        public string UFEmitente { get; set; }
        public string CEPEmitente { get; set; }
        public string TelefoneEmitente { get; set; }
        public string TipoDocDestinatario { get; set; }
        public string DocDestinatario { get; set; }
        public string MunicipioDestinatario { get; set; }
        public string Produto { get; set; }
        public string NumDocOrigem { get; set; }
        public string Convenio { get; set; }
        public string InfoComplementares { get; set; }
        public string DataVencimento { get; set; }
        public string DataLimitePagamento { get; set; }
        public string PeriodoReferencia { get; set; }
        public string MesAnoReferencia { get; set; }
        public string Parcela { get; set; }
        public decimal ValorPrincipal { get; set; }
        public decimal AtualizacaoMonetaria { get; set; }
        public decimal Juros { get; set; }
        public decimal Multa { get; set; }
        public string RepresentacaoNumerica { get; set; }
        public string CodigoBarras { get; set; }
        public string QtdeVias { get; set; }
        public string NumeroControle { get; set; }
        public string IdentificadorGuia { get; set; }
        public string GuiaGeradaContingencia { get; set; }
        public string Reservado { get; set; }
    }

    public class GuiaGNRE_GuiasRejeicao
    {
        public string Identificador { get; set; }
        public string SequencialGuia { get; set; }
        public string NomeCampo { get; set; }
        public string CodMotivoRejeicao { get; set; }
        public string DescMotivoRejeicao { get; set; }
    }
}
