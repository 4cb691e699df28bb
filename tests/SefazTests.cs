/*
 * Checks the web-service wrappers on Util. One test queries status with the configured
 * certificate, one covers the certificate file vanishing after configuration, and one covers every
 * licensed service run without a license. The third test generates a real note first, so the
 * service calls receive a valid key and signed file. Refusals come in two styles: a thrown
 * NFeException, or a returned marker string or false.
 */
using System;
using System.IO;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Exceptions;
using Xunit;

namespace rennolix.Tests
{
    public class SefazTests
    {
        [Fact]
        public void StatusDoServicoComCertificadoConfigurado()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());

            // 107 with this text is the success reply, and the receive time must be within a
            // minute of now, so the reply has to come from this run.
            Assert.True(util.ConsultarStatusServico());
            Assert.Equal(107, util.cStat);
            Assert.Equal("Servico em Operacao", util.xMotivo);
            Assert.Equal(Estado.SP, util.retStatusWS.cUF);
            Assert.Equal(TipoAmbiente.Homologacao, util.retStatusWS.tpAmb);
            Assert.True(DateTimeOffset.Now - util.retStatusWS.dhRecbto < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void StatusSemCertificadoParaComOMotivo()
        {
            // The copy sits in its own folder and is deleted right after Configurar, so
            // configuration succeeds but the status call cannot open the file.
            string copia = Path.Combine(Ambiente.NovaPasta(), "certificado.pfx");
            File.Copy(Ambiente.Certificado, copia);
            var util = Ambiente.Configurar(Ambiente.NovaPasta(), certificado: copia);
            File.Delete(copia);

            var ex = Assert.Throws<NFeException>(() => util.ConsultarStatusServico());
            // The Util still gets 9998 and the file path in xMotivo even though the call throws.
            Assert.Equal(9998, util.cStat);
            Assert.Contains(copia, util.xMotivo);
            Assert.Contains("Erro ao Consultar Status WS", ex.Message);
        }

        [Fact]
        public void ServicosLicenciadosParamNaLicenca()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta);
            Ambiente.GerarNota(util, 55, true, out string arquivo, out string assinado);
            // The services take the key without its "NFe" prefix.
            string chave = util.nfe.infNFe.Id.Substring(3), xml = "", ret = "", url;

            foreach (Action chamada in new Action[]
            {
                () => util.EnviarNFe(1, 1),
                () => util.ConsultaCadastro("SP", "1", Ambiente.CnpjEmitente),
                () => util.ConsultarReciboDeEnvio("351000000000001"),
                () => util.ConsultarProtocolo(chave),
                () => util.CancelarNFe(Ambiente.CnpjEmitente, 1, 1, chave, "135260000000001", "Cancelamento por erro de digitacao", ref xml),
                () => util.CartaCorrecao(Ambiente.CnpjEmitente, 1, 1, chave, "Correcao do endereco de entrega", ref xml),
                () => util.InutilizarNumeracao(26, Ambiente.CnpjEmitente, "Numeracao pulada por erro do sistema", 10, 12, 1, ref xml),
                () => util.ManifestacaoDestinatario("0", 1, Ambiente.CnpjEmitente, chave, "2026-12-10", "", 1, ref ret, ref xml),
            })
            {
                // Each call must throw with exactly this message, exclamation mark included.
                Assert.Equal("LICENÇA INVÁLIDA!", Assert.Throws<NFeException>(chamada).Message);
            }

            // These calls report the missing license through return values instead: false with the
            // text in retXML, "ERRO", or a code prefixed with "9#".
            Assert.False(util.DistribuicaoDFe("0", out int retornoWS, out int quantidade, out string retXML, out ret));
            Assert.Equal("LICENÇA INVÁLIDA", retXML);
            Assert.False(util.DownloadXML(chave, pasta, out ret, out xml));
            Assert.Equal("ERRO", ret);
            Assert.Equal("9#LICENÇA INVÁLIDA", util.GeraArqQRCode("http://qr", chave, "png"));
            Assert.Equal("9#LICENÇA INVÁLIDA", util.GeraUrlNFCe(assinado, out url));
            Assert.Equal("9#LICENÇA INVÁLIDA", util.LeArquivoANSI(assinado));
            Assert.Equal("LICENÇA INVÁLIDA", util.GeraXMLGNREdaNFe(assinado, "100099"));
            Assert.Equal("LICENÇA INVÁLIDA", util.GNREConfigUF("BA", "100099"));
            Assert.Equal("LICENÇA INVÁLIDA", util.GNREEnviar(chave, assinado));
            Assert.Equal("LICENÇA INVÁLIDA", util.GNREConsulta("1234567890", chave));
            // GerarLicenca throws, and its message only has to contain the text.
            Assert.Contains("LICENÇA INVÁLIDA", Assert.Throws<NFeException>(() => util.GerarLicenca("11222333000181", Ambiente.CnpjEmitente)).Message);
        }
    }
}
