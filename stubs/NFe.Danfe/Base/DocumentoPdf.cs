// Stand-in for the DANFE report engines' output (NFe.Danfe.Base): a document of text lines written as a one-page PDF, shown in a window or "printed".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NFe.Classes.Protocolo;
using static System.FormattableString;
using NotaFiscal = NFe.Classes.NFe;

namespace NFe.Danfe.Base
{
    internal class DocumentoPdf
    {
        internal DocumentoPdf(IEnumerable<string> linhas)
        {
            Linhas = linhas.Where(l => l != null).ToList();
        }

        internal List<string> Linhas { get; }

        internal static List<string> LinhasNota(string titulo, NotaFiscal nfe, protNFe protocolo, bool cancelado, string rodape,
            bool nomeFantasia = false, bool exibeEntrega = false, bool exibeRetirada = false)
        {
            var inf = nfe.infNFe;
            var linhas = new List<string>
            {
                titulo,
                cancelado ? "DOCUMENTO CANCELADO" : null,
                "Chave de acesso: " + inf.Id?.Replace("NFe", ""),
                Invariant($"Número: {inf.ide.nNF}  Série: {inf.ide.serie}  Emissão: {inf.ide.dhEmi:dd/MM/yyyy HH:mm:ss}"),
                "Emitente: " + (nomeFantasia && !string.IsNullOrEmpty(inf.emit.xFant) ? inf.emit.xFant : inf.emit.xNome) + "  CNPJ/CPF: " + (inf.emit.CNPJ ?? inf.emit.CPF),
                inf.dest == null ? "Destinatário: CONSUMIDOR NÃO IDENTIFICADO" : "Destinatário: " + inf.dest.xNome + "  CNPJ/CPF: " + (inf.dest.CNPJ ?? inf.dest.CPF),
                exibeEntrega && inf.entrega != null ? $"Local de entrega: {inf.entrega.xLgr}, {inf.entrega.nro} - {inf.entrega.xBairro} - {inf.entrega.xMun}/{inf.entrega.UF}" : null,
                exibeRetirada && inf.retirada != null ? $"Local de retirada: {inf.retirada.xLgr}, {inf.retirada.nro} - {inf.retirada.xBairro} - {inf.retirada.xMun}/{inf.retirada.UF}" : null,
                "Itens (código, descrição, quantidade, valor unitário, valor):"
            };
            linhas.AddRange(inf.det.Select(d => Invariant($"{d.nItem} {d.prod.cProd} {d.prod.xProd}  {d.prod.qCom:0.00##} {d.prod.uCom} x {d.prod.vUnCom:0.00##} = {d.prod.vProd:0.00}")));
            linhas.Add(Invariant($"Valor total da nota (vNF): {inf.total.ICMSTot.vNF:0.00}"));
            linhas.Add(inf.infAdic?.infCpl == null ? null : "Informações complementares: " + inf.infAdic.infCpl);
            linhas.Add(protocolo?.infProt?.nProt == null ? "Sem protocolo de autorização" : Invariant($"Protocolo de autorização: {protocolo.infProt.nProt} {protocolo.infProt.dhRecbto:dd/MM/yyyy HH:mm:ss}"));
            linhas.Add(string.IsNullOrEmpty(rodape) ? null : rodape);
            return linhas;
        }

        internal void Salvar(string caminho)
        {
            var texto = new StringBuilder(Invariant($"BT 40 805 Td {Math.Min(12.0, 770.0 / Linhas.Count):0.##} TL\n"));
            foreach (var linha in Linhas)
            {
                var escapada = linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                var tamanho = Math.Min(Math.Min(9.0, 700.0 / Linhas.Count), 900.0 / Math.Max(1, linha.Length));
                texto.Append(Invariant($"/F1 {tamanho:0.##} Tf ({escapada}) Tj T*\n"));
            }
            texto.Append("ET");
            var winAnsi = Encoding.GetEncoding(1252);
            var conteudo = winAnsi.GetBytes(texto.ToString());
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + conteudo.Length + " >>\nstream\n" + winAnsi.GetString(conteudo) + "\nendstream"
            };
            using (var pdf = new MemoryStream())
            {
                Action<string> escrever = s => pdf.Write(winAnsi.GetBytes(s), 0, winAnsi.GetByteCount(s));
                escrever("%PDF-1.4\n");
                var posicoes = new List<long>();
                for (var i = 0; i < objetos.Length; i++)
                {
                    posicoes.Add(pdf.Position);
                    escrever((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
                }
                var xref = pdf.Position;
                escrever("xref\n0 " + (objetos.Length + 1) + "\n0000000000 65535 f \n" + string.Concat(posicoes.Select(p => p.ToString("D10") + " 00000 n \n")));
                escrever("trailer\n<< /Size " + (objetos.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                File.WriteAllBytes(caminho, pdf.ToArray());
            }
        }

        /// <summary>
        /// Shows the lines as plain text in a read-only text box, not as a laid-out report preview.
        /// </summary>
        internal void Visualizar(string titulo, bool modal)
        {
            var janela = new Form { Text = titulo, Width = 800, Height = 600 };
            janela.Controls.Add(new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                TabStop = false,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9),
                Text = string.Join(Environment.NewLine, Linhas)
            });
            if (modal)
                janela.ShowDialog();
            else
                janela.Show();
        }

        /// <summary>
        /// Nothing reaches a printer. The PDF is written to a subfolder of the temp folder named
        /// after the printer, or to "default" when no printer is given, and its path goes to the
        /// console.
        /// </summary>
        internal void Imprimir(string documento, string impressora)
        {
            var pasta = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(impressora) ? "default" : impressora);
            Directory.CreateDirectory(pasta);
            var arquivo = Path.Combine(pasta, documento + ".pdf");
            Salvar(arquivo);
            Console.WriteLine("Impresso em " + arquivo);
        }
    }
}
