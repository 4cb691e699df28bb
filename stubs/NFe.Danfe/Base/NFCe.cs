// Stand-in for the NF-e library's NFC-e DANFE settings (NFe.Danfe.Base.NFCe): the options handed to the NFC-e DANFE stand-ins.
namespace NFe.Danfe.Base.NFCe
{
    public class ConfiguracaoDanfeNfce
    {
        public ConfiguracaoDanfeNfce(NfceDetalheVendaNormal detalheVendaNormal = NfceDetalheVendaNormal.DuasLinhas,
            NfceDetalheVendaContigencia detalheVendaContigencia = NfceDetalheVendaContigencia.DuasLinhas, byte[] logomarca = null,
            bool imprimeDescontoItem = true, float margemEsquerda = 3, float margemDireita = 3,
            NfceModoImpressao modoImpressao = NfceModoImpressao.UnicaPagina, bool documentoCancelado = false,
            NfceLayoutQrCode nfceLayoutQrCode = NfceLayoutQrCode.Lateral)
        {
            DetalheVendaNormal = detalheVendaNormal;
            DetalheVendaContigencia = detalheVendaContigencia;
            Logomarca = logomarca;
            ImprimeDescontoItem = imprimeDescontoItem;
            MargemEsquerda = margemEsquerda;
            MargemDireita = margemDireita;
            ModoImpressao = modoImpressao;
            DocumentoCancelado = documentoCancelado;
            NfceLayoutQrCode = nfceLayoutQrCode;
        }

        public NfceDetalheVendaNormal DetalheVendaNormal { get; set; }

        public NfceDetalheVendaContigencia DetalheVendaContigencia { get; set; }

        public byte[] Logomarca { get; set; }

        public bool ImprimeDescontoItem { get; set; }

        public float MargemEsquerda { get; set; }

        public float MargemDireita { get; set; }

        public NfceModoImpressao ModoImpressao { get; set; }

        public bool DocumentoCancelado { get; set; }

        public NfceLayoutQrCode NfceLayoutQrCode { get; set; }

        public string MensagemRodape { get; set; }

        public bool ImprimirTotalLiquido { get; set; }

        public bool somente1Via { get; set; }
    }
}
