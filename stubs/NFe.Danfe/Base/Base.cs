// Stand-in for the NF-e library's DANFE settings (NFe.Danfe.Base): the NFC-e layout options the project stores and passes on.
namespace NFe.Danfe.Base
{
    public enum NfceDetalheVendaNormal
    {
        UmaLinha = 1,
        DuasLinhas = 2
    }

    public enum NfceDetalheVendaContigencia
    {
        UmaLinha = 1,
        DuasLinhas = 2
    }

    public enum NfceModoImpressao
    {
        MultiplasPaginas,
        UnicaPagina
    }

    public enum NfceLayoutQrCode
    {
        Abaixo,
        Lateral
    }
}
