using System.Linq;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Danfe.Base;
using NFe.Exceptions;
using NFe.Utils;
using Xunit;

namespace rennolix.Tests
{
    public class ConfiguracaoTests
    {
        [Fact]
        public void ConfigurarGravaEOutroUtilCarrega()
        {
            string pasta = Ambiente.NovaPasta();
            // 65 selects the NFC-e model, checked below as ModeloDocumento.NFCe.
            var util = Ambiente.Configurar(pasta, 65);
            util.ConfigurarEmail("smtp.empresa.example", 2525, 5000, false, "nfe@empresa.example", "x", false, "resposta@empresa.example", "Empresa");
            util.ConfigurarDANFe("", true, true, false, true, 3, 4, 1, "Obrigado");
            util.Finalizar();

            // A separate Util must find everything the first one saved, so these asserts fail if
            // settings live only in the first instance.
            var outro = new Util();
            Assert.True(outro.CarregarConfiguracoes());
            Assert.True(outro.IsConfigurado());
            var servico = ConfiguracaoServico.Instancia;
            Assert.Equal(Estado.SP, servico.cUF);
            Assert.Equal(TipoAmbiente.Homologacao, servico.tpAmb);
            Assert.Equal(ModeloDocumento.NFCe, servico.ModeloDocumento);
            Assert.Equal(pasta, servico.DiretorioSalvarXml);
            Assert.Equal(Ambiente.Schemas, servico.DiretorioSchemas);
            Assert.Equal("smtp.empresa.example", outro._configuracoes.ConfiguracaoEmail.ServidorSmtp);
            Assert.Equal(2525, outro._configuracoes.ConfiguracaoEmail.Porta);
            Assert.False(outro._configuracoes.ConfiguracaoEmail.Ssl);
            Assert.Equal(4, outro._configuracoes.ConfiguracaoDanfeNfe.DecimaisValor);
            Assert.True(outro._configuracoes.ConfiguracaoDanfeNfe.ImprimirISSQN);
            Assert.Equal("Obrigado", outro._configuracoes.ConfiguracaoDanfeNfce.MensagemRodape);
            // The listed path is lowercased, so the expected line compares against
            // pasta.ToLower().
            Assert.Contains(Util.GetConfiguracao(), linha => linha == "Caminho do arquivo XML: " + pasta.ToLower());

            // Finalizar replaces the shared ConfiguracaoServico instance. Afterwards versaoDLL
            // throws with a message mentioning "Versão".
            outro.Finalizar();
            Assert.NotSame(servico, ConfiguracaoServico.Instancia);
            Assert.Contains("Versão", Assert.Throws<NFeException>(() => outro.versaoDLL()).Message);
        }

        /// <summary>
        /// A certificate file gives A1Arquivo. With no file, a serial gives A3. With neither, the
        /// repository type A1Repositorio is used.
        /// </summary>
        [Theory]
        [InlineData(true, "", TipoCertificado.A1Arquivo)]
        [InlineData(false, "2AD66BB9C69A936C73DFE6156C08B9F345B18519", TipoCertificado.A3)]
        [InlineData(false, "", TipoCertificado.A1Repositorio)]
        public void TipoDeCertificadoEscolhido(bool arquivo, string serial, TipoCertificado esperado)
        {
            var util = new Util();
            util.ConfigurarDLL(arquivo ? Ambiente.Certificado : "", serial, Ambiente.Senha, false, Ambiente.NovaPasta(), Ambiente.Schemas,
                "SP", 55, "1", "", 2, "1", 4, Ambiente.CnpjEmitente, "000001", "CSC", "", "Empresa Teste");
            util.CarregarConfiguracoes();

            Assert.Equal(esperado, ConfiguracaoServico.Instancia.Certificado.TipoCertificado);
            // The serial is stored exactly as passed, empty included.
            Assert.Equal(serial, ConfiguracaoServico.Instancia.Certificado.Serial);
        }

        [Fact]
        public void ValoresGravadosVoltamComoEnumeradorETexto()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            // qtdeLinhasImpressao 1 comes back as UmaLinha for both the normal and the contingency
            // sale detail.
            util.ConfigurarDANFe("", true, false, false, false, qtdeLinhasImpressao: 1);
            util.CarregarConfiguracoes();
            Ambiente.IniciarNota(util, 55);

            // The UF given as text "SP" becomes the Estado enum in the service settings but stays
            // text in the emitter address.
            Assert.Equal(Estado.SP, ConfiguracaoServico.Instancia.cUF);
            Assert.Equal("SP", util._configuracoes.EnderecoEmitente.UF);
            Assert.Equal(Ambiente.CnpjEmitente, util._configuracoes.Emitente.CNPJ);
            Assert.Equal(NfceDetalheVendaNormal.UmaLinha, util._configuracoes.ConfiguracaoDanfeNfce.DetalheVendaNormal);
            Assert.Equal(NfceDetalheVendaContigencia.UmaLinha, util._configuracoes.ConfiguracaoDanfeNfce.DetalheVendaContigencia);
        }
    }
}
