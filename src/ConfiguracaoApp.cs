using NFe.Classes.Informacoes.Emitente;
using NFe.Danfe.Base.NFCe;
using NFe.Danfe.Base.NFe;
using NFe.Utils;
using NFe.Utils.Email;

namespace rennolix
{
    /// <summary>
    /// Configurações em uso pela DLL: serviço, e-mail, DANFE e emitente, todas criadas prontas para uso
    /// </summary>
    public class ConfiguracaoApp
    {
        public ConfiguracaoApp()
        {
            CfgServico = ConfiguracaoServico.Instancia;
            ConfiguracaoEmail = new ConfiguracaoEmail("", "", "", "", "", "", "", 0, false, false, 0, false);
            ConfiguracaoDanfeNfce = new ConfiguracaoDanfeNfce();
            ConfiguracaoDanfeNfe = new ConfiguracaoDanfeNfe();
            Emitente = new emit();
            EnderecoEmitente = new enderEmit();
        }

        public ConfiguracaoServico CfgServico { get; set; }

        public ConfiguracaoEmail ConfiguracaoEmail { get; set; }

        public ConfiguracaoDanfeNfce ConfiguracaoDanfeNfce { get; set; }

        public ConfiguracaoDanfeNfe ConfiguracaoDanfeNfe { get; set; }

        public emit Emitente { get; set; }

        public enderEmit EnderecoEmitente { get; set; }
    }
}
