using System.IO;
using DFe.Utils;
using NFe.Classes;
using NFe.Exceptions;
using NFe.Servicos;
using NFe.Utils;
using Xunit;

namespace rennolix.Tests
{
    public class DanfeTests
    {
        [Fact]
        public void DanfeDaNFeEmPdfNosDoisModelos()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta);
            // The key comes back with the "NFe" prefix. Substring(3) leaves the 44 digits printed
            // on the DANFE.
            string chave = Ambiente.GerarNota(util, 55, true, out string arquivo, out string assinado);
            string pdf0 = Path.Combine(pasta, "danfe0.pdf"), pdf1 = Path.Combine(pasta, "danfe1.pdf");

            // The same signed note is rendered into two files, once with the numeric argument 0
            // and once with 1. Both must print the key and the total.
            util.DANFeImprimir(assinado, false, "", true, pdf0, 0, somentePDF: true);
            util.DANFeImprimir(assinado, false, "", true, pdf1, 1, web: true);

            foreach (string pdf in new[] { pdf0, pdf1 })
            {
                string texto = Ambiente.TextoPdf(pdf);
                Assert.StartsWith("%PDF-", texto);
                Assert.Contains(chave.Substring(3), texto);
                // 165 is the total GerarNota produces for this note, the same vNF checked in
                // NotaTests.
                Assert.Contains("165", texto);
            }
        }

        [Fact]
        public void DanfeDaNFCeEEmContingencia()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta, 65);
            string chave = Ambiente.GerarNota(util, 65, true, out string arquivo, out string assinado);
            string pdf = Path.Combine(pasta, "danfce.pdf"), pdfOff = Path.Combine(pasta, "danfce-off.pdf");

            util.DANFCeImprimir(assinado, false, "", true, pdf, 0, somentePDF: true);
            // The offline DANFCe is built from the unsigned file. Its text must still carry the QR
            // code query "?p=" followed by the key.
            util.DANFCeOFFImprimir(arquivo, false, "", true, pdfOff, 0, somentePDF: true);

            Assert.Contains(chave.Substring(3), Ambiente.TextoPdf(pdf));
            // The online DANFCe prints urlChave, the address set on infNFeSupl.
            Assert.Contains(util.nfe.infNFeSupl.urlChave, Ambiente.TextoPdf(pdf));
            Assert.Contains(chave.Substring(3), Ambiente.TextoPdf(pdfOff));
            Assert.Contains("?p=" + chave.Substring(3), Ambiente.TextoPdf(pdfOff));
        }

        [Fact]
        public void EventoDeCancelamentoEmPdf()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta);
            string chave = Ambiente.GerarNota(util, 55, true, out string arquivo, out string assinado).Substring(3);
            string proc = Path.Combine(pasta, chave + "-procNFe.xml"), evento = Path.Combine(pasta, chave + "-canc.xml");
            string pdf = Path.Combine(pasta, "evento.pdf");
            // EventoImprimir reads a procNFe and an event file. Both are built here from a
            // protocol query and a cancellation request against the configured service.
            using (var sefaz = new ServicosNFe(ConfiguracaoServico.Instancia))
            {
                FuncoesXml.ClasseParaArquivoXml(new nfeProc { versao = "4.00", NFe = util.nfe, protNFe = sefaz.NfeConsultaProtocolo(chave).Retorno.protNFe }, proc);
                FuncoesXml.ClasseParaArquivoXml(sefaz.RecepcaoEventoCancelamento(1, 1, "135260000000001", chave, "Cancelamento por erro de digitacao", Ambiente.CnpjEmitente).ProcEventosNFe[0], evento);
            }

            util.EventoImprimir(proc, evento, false, "", true, pdf, true);

            string texto = Ambiente.TextoPdf(pdf);
            Assert.Contains(chave, texto);
            Assert.Contains("Cancelamento por erro de digitacao", texto);
        }

        [Fact]
        public void ModeloErradoParaComAMensagem()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta, 65);
            Ambiente.GerarNota(util, 65, true, out string nfce, out string nfceAssinada);
            // Reconfiguring the same folder for model 55 gives an NF-e next to the NFC-e. Each
            // printer then gets the other model's XML and must stop with its own message.
            util = Ambiente.Configurar(pasta);
            Ambiente.GerarNota(util, 55, true, out string nfe, out string nfeAssinada);

            Assert.Contains("O XML informado não é um NFe!", Assert.Throws<NFeException>(() => util.DANFeImprimir(nfceAssinada, false, "", true, Path.Combine(pasta, "x.pdf"), somentePDF: true)).Message);
            Assert.Contains("O XML informado não é um NFCe!", Assert.Throws<NFeException>(() => util.DANFCeImprimir(nfeAssinada, false, "", true, Path.Combine(pasta, "y.pdf"), somentePDF: true)).Message);
        }
    }
}
