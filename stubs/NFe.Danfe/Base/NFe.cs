// Stand-in for the NF-e library's NF-e DANFE settings (NFe.Danfe.Base.NFe): the options handed to the NF-e DANFE stand-ins, and the logo.
using System.Drawing;
using System.IO;

namespace NFe.Danfe.Base.NFe
{
    public enum ImprimirUnidQtdeValor
    {
        Comercial
    }

    public class ConfiguracaoDanfeNfe
    {
        public ConfiguracaoDanfeNfe(byte[] logomarca = null, bool duasLinhas = true, bool documentoCancelado = false, bool quebrarLinhasObservacao = false)
        {
            Logomarca = logomarca;
            DuasLinhas = duasLinhas;
            DocumentoCancelado = documentoCancelado;
            QuebrarLinhasObservacao = quebrarLinhasObservacao;
        }

        public byte[] Logomarca { get; set; }

        public bool DuasLinhas { get; set; }

        public bool DocumentoCancelado { get; set; }

        public bool QuebrarLinhasObservacao { get; set; }

        public bool ExibirResumoCanhoto { get; set; }

        public string ResumoCanhoto { get; set; }

        public string ChaveContingencia { get; set; }

        public bool ExibeCampoFatura { get; set; }

        public bool ImprimirISSQN { get; set; }

        public bool ImprimirDescPorc { get; set; }

        public bool ImprimirTotalLiquido { get; set; }

        public ImprimirUnidQtdeValor ImprimirUnidQtdeValor { get; set; }

        public int DecimaisQuantidade { get; set; } = 2;

        public int DecimaisValor { get; set; } = 2;

        public string MensagemRodape { get; set; }

        public bool ExibeEnderecoEntrega { get; set; } = true;

        public bool ExibeEnderecoRetirada { get; set; } = true;

        public Image ObterLogo()
        {
            return Logomarca == null ? null : Image.FromStream(new MemoryStream(Logomarca));
        }
    }
}
