// Stand-in for the FastReport NF-e DANFE (NFe.Danfe.Fast.NFe): builds the DANFE and event pages as text lines for the PDF, window and printer stand-ins.
using NFe.Classes;
using NFe.Classes.Servicos.Consulta;
using NFe.Danfe.Base;
using NFe.Danfe.Base.NFe;
using static System.FormattableString;

namespace NFe.Danfe.Fast.NFe
{
    public class DanfeFrNfe
    {
        private readonly DocumentoPdf _documento;

        /// <summary>
        /// desenvolvedor, emailResposta and arquivoFrx are not read, and the emitter's trade name
        /// is never preferred. The result is text lines, not the FastReport DANFE layout.
        /// </summary>
        public DanfeFrNfe(nfeProc proc, ConfiguracaoDanfeNfe configuracao, string desenvolvedor, string emailResposta, string arquivoFrx)
        {
            _documento = new DocumentoPdf(DocumentoPdf.LinhasNota("DANFE - Documento Auxiliar da Nota Fiscal Eletrônica", proc.NFe, proc.protNFe,
                configuracao.DocumentoCancelado, configuracao.MensagemRodape, false, configuracao.ExibeEnderecoEntrega, configuracao.ExibeEnderecoRetirada));
        }

        public void ExportarPdf(string arquivo) => _documento.Salvar(arquivo);

        public void Visualizar(string titulo, bool modal, bool usaFastReport) => _documento.Visualizar(titulo, modal);

        /// <summary>
        /// exibirDialogo is ignored; the PDF is written under the temp folder instead of being sent
        /// to a printer.
        /// </summary>
        public void Imprimir(string documento, bool exibirDialogo, string impressora = null) => _documento.Imprimir(documento, impressora);
    }

    public class DanfeFrEvento
    {
        private readonly DocumentoPdf _documento;

        public DanfeFrEvento(nfeProc proc, procEventoNFe procEvento, ConfiguracaoDanfeNfe configuracao, string desenvolvedor, string arquivoFrx)
        {
            var evento = procEvento.evento.infEvento;
            var retorno = procEvento.retEvento?.infEvento;
            var linhas = DocumentoPdf.LinhasNota("Evento da NF-e: " + evento.detEvento.descEvento, proc.NFe, proc.protNFe, false, configuracao.MensagemRodape);
            linhas.InsertRange(1, new[]
            {
                Invariant($"Evento {evento.tpEvento} sequência {evento.nSeqEvento} em {evento.dhEvento:dd/MM/yyyy HH:mm:ss}"),
                retorno == null ? null : Invariant($"Protocolo do evento: {retorno.nProt} {retorno.dhRegEvento:dd/MM/yyyy HH:mm:ss} ({retorno.cStat} {retorno.xMotivo})"),
                evento.detEvento.xJust == null ? null : "Justificativa: " + evento.detEvento.xJust,
                evento.detEvento.xCorrecao == null ? null : "Correção: " + evento.detEvento.xCorrecao
            });
            _documento = new DocumentoPdf(linhas);
        }

        public void ExportarPdf(string arquivo) => _documento.Salvar(arquivo);

        public void Visualizar(string titulo, bool modal, bool usaFastReport) => _documento.Visualizar(titulo, modal);

        public void Imprimir(string documento, bool exibirDialogo, string impressora = null) => _documento.Imprimir(documento, impressora);
    }
}
