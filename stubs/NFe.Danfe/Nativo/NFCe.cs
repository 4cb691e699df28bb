// Stand-in for the native NFC-e DANFE printer (NFe.Danfe.Nativo.NFCe): builds the DANFE NFC-e as text lines and "prints" it through the printer stand-in.
using DFe.Utils;
using NFe.Classes;
using NFe.Danfe.Base;
using NFe.Danfe.Base.NFCe;
using NFe.Danfe.Fast.NFCe;
using System.IO;
using System.Xml.Linq;
using static System.FormattableString;
using NotaFiscal = NFe.Classes.NFe;

namespace NFe.Danfe.Nativo.NFCe
{
    public class DanfeNativoNfce
    {
        private readonly DocumentoPdf _documento;
        private readonly string _id;

        /// <summary>
        /// idToken, csc, totalPago and fonte are never read in this stub, whereas the library's
        /// native NFC-e printer uses them when it draws the coupon.
        /// </summary>
        public DanfeNativoNfce(string arquivoOuXml, ConfiguracaoDanfeNfce configuracao, string idToken, string csc, decimal troco = 0, decimal totalPago = 0, string fonte = null)
        {
            var xml = arquivoOuXml.TrimStart().StartsWith("<") ? arquivoOuXml : File.ReadAllText(arquivoOuXml);
            var proc = XDocument.Parse(xml).Root.Name.LocalName == "nfeProc"
                ? FuncoesXml.XmlStringParaClasse<nfeProc>(xml)
                : new nfeProc { NFe = FuncoesXml.XmlStringParaClasse<NotaFiscal>(xml) };
            var linhas = DanfeFrNfce.Linhas(proc.NFe, proc.protNFe, configuracao);
            linhas.Insert(linhas.Count - 2, troco > 0 ? Invariant($"Troco: {troco:0.00}") : null);
            _documento = new DocumentoPdf(linhas);
            _id = proc.NFe.infNFe.Id;
        }

        public void Imprimir(string impressora, string arquivoPdf)
        {
            _documento.Imprimir(_id, impressora);
            if (!string.IsNullOrEmpty(arquivoPdf))
                _documento.Salvar(arquivoPdf);
        }
    }
}
