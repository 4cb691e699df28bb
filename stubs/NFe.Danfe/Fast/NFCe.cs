// Stand-in for the FastReport NFC-e DANFE (NFe.Danfe.Fast.NFCe): builds the DANFE NFC-e as text lines, with the QR code URL, for the PDF, window and printer stand-ins.
using System.Collections.Generic;
using NFe.Classes;
using NFe.Classes.Protocolo;
using NFe.Danfe.Base;
using NFe.Danfe.Base.NFCe;
using NotaFiscal = NFe.Classes.NFe;

namespace NFe.Danfe.Fast.NFCe
{
    public class DanfeFrNfce
    {
        private readonly DocumentoPdf _documento;

        /// <summary>
        /// idToken, csc, arquivoFrx and desenvolvedor are never read, so no .frx layout is loaded.
        /// The output is plain text lines, not the library's FastReport report.
        /// </summary>
        public DanfeFrNfce(nfeProc proc, ConfiguracaoDanfeNfce configuracao, string idToken, string csc, string arquivoFrx, string desenvolvedor)
        {
            _documento = new DocumentoPdf(Linhas(proc.NFe, proc.protNFe, configuracao));
        }

        public DanfeFrNfce(NotaFiscal nfe, ConfiguracaoDanfeNfce configuracao, string idToken, string csc, string arquivoFrx, string desenvolvedor)
        {
            _documento = new DocumentoPdf(Linhas(nfe, null, configuracao));
        }

        internal static List<string> Linhas(NotaFiscal nfe, protNFe protocolo, ConfiguracaoDanfeNfce configuracao)
        {
            var linhas = DocumentoPdf.LinhasNota("DANFE NFC-e - Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica", nfe, protocolo,
                configuracao.DocumentoCancelado, configuracao.MensagemRodape);
            linhas.Add("Consulte pela chave de acesso em: " + nfe.infNFeSupl?.urlChave);
            linhas.Add("QR Code: " + nfe.infNFeSupl?.qrCode);
            return linhas;
        }

        public void ExportarPdf(string arquivo) => _documento.Salvar(arquivo);

        /// <summary>
        /// usaFastReport is ignored; the same text window is always shown.
        /// </summary>
        public void Visualizar(string titulo, bool modal, bool usaFastReport) => _documento.Visualizar(titulo, modal);

        public void Imprimir(string documento, bool exibirDialogo, string impressora = null) => _documento.Imprimir(documento, impressora);
    }
}
