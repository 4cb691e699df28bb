// Stand-in for the FastReport GNRE guide (NFe.Danfe.Fast.GNRE): builds the guide as text lines for the PDF, window and printer stand-ins.
using NFe.Classes.GNRE;
using NFe.Danfe.Base;
using static System.FormattableString;

namespace NFe.Danfe.Fast.GNRE
{
    public class GuiaFrGNRE
    {
        private readonly DocumentoPdf _documento;

        public GuiaFrGNRE(GuiaGNRE guia)
        {
            var g = guia.Guias;
            _documento = new DocumentoPdf(new[]
            {
                "GNRE - Guia Nacional de Recolhimento de Tributos Estaduais",
                "Protocolo do lote: " + guia.FNumeroProtocoloLote,
                "UF favorecida: " + g.UFFavorecida + "  Receita: " + g.CodReceita + "  Documento de origem: " + g.NumDocOrigem,
                "Emitente: " + g.RazaoSocialEmitente + "  Documento: " + g.DocEmitente + "  " + g.MunicipioEmitente + "/" + g.UFEmitente,
                "Destinatário: " + g.DocDestinatario + "  " + g.MunicipioDestinatario,
                "Vencimento: " + g.DataVencimento + "  Referência: " + g.PeriodoReferencia + " " + g.MesAnoReferencia,
                Invariant($"Valor principal: {g.ValorPrincipal:0.00}  Atualização: {g.AtualizacaoMonetaria:0.00}  Juros: {g.Juros:0.00}  Multa: {g.Multa:0.00}"),
                Invariant($"Total a recolher: {g.ValorPrincipal + g.AtualizacaoMonetaria + g.Juros + g.Multa:0.00}"),
                "Representação numérica: " + g.RepresentacaoNumerica
            });
        }

        public void GerarPDF(string arquivo) => _documento.Salvar(arquivo);

        public void Visualizar(string titulo, bool modal) => _documento.Visualizar(titulo, modal);

        /// <summary>
        /// exibirDialogo is ignored and no print dialog is shown, unlike the FastReport guide,
        /// which prints to the printer.
        /// </summary>
        public void Imprimir(string documento, bool exibirDialogo, string impressora) => _documento.Imprimir(documento, impressora);
    }
}
