// Stand-in for DanfeSharp (DanfeSharp, DanfeSharp.Modelo): reads the NF-e XML file and writes its DANFE as a one-page text PDF.
using System.Xml.Linq;
using DFe.Utils;
using DanfeSharp.Modelo;
using NFe.Classes;
using NFe.Danfe.Base;

namespace DanfeSharp.Modelo
{
    public class DanfeViewModel
    {
        internal nfeProc Nota { get; set; }

        public bool PreferirEmitenteNomeFantasia { get; set; } = true;

        public bool ExibirBlocoLocalEntrega { get; set; } = true;

        public bool ExibirBlocoLocalRetirada { get; set; } = true;

        public string ChaveAcesso { get; set; }

        public static DanfeViewModel CreateFromXmlFile(string path)
        {
            var nota = XDocument.Load(path).Root.Name.LocalName == "nfeProc"
                ? FuncoesXml.ArquivoXmlParaClasse<nfeProc>(path)
                : new nfeProc { NFe = FuncoesXml.ArquivoXmlParaClasse<NFe.Classes.NFe>(path) };
            return new DanfeViewModel { Nota = nota, ChaveAcesso = nota.NFe.infNFe.Id.Replace("NFe", "") };
        }
    }
}

namespace DanfeSharp
{
    public class Danfe
    {
        private readonly DanfeViewModel _modelo;
        private string _logo;
        private DocumentoPdf _documento;

        public Danfe(DanfeViewModel modelo)
        {
            _modelo = modelo;
        }

        /// <summary>
        /// Only the path is kept, and Gerar later prints it as a text line, whereas DanfeSharp
        /// draws the image as the logo in its DANFE layout.
        /// </summary>
        public void AdicionarLogoImagem(string caminho)
        {
            _logo = caminho;
        }

        public void Gerar()
        {
            var linhas = DocumentoPdf.LinhasNota("DANFE - Documento Auxiliar da Nota Fiscal Eletrônica", _modelo.Nota.NFe, _modelo.Nota.protNFe, false, null,
                _modelo.PreferirEmitenteNomeFantasia, _modelo.ExibirBlocoLocalEntrega, _modelo.ExibirBlocoLocalRetirada);
            linhas.Insert(1, _logo == null ? null : "Logotipo: " + _logo);
            _documento = new DocumentoPdf(linhas);
        }

        public void Salvar(string path) => _documento.Salvar(path);
    }
}
