using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using DFe.Utils;
using NFe.Exceptions;
using NFe.Utils;
using Xunit;

namespace rennolix.Tests
{
    public class ArquivoXmlTests
    {
        private static string NotaNaoAssinada(out Util util, out string chave)
        {
            string pasta = Ambiente.NovaPasta();
            util = Ambiente.Configurar(pasta);
            chave = Ambiente.GerarNota(util, 55, false, out string gerado, out string assinado);
            string arquivo = pasta + @"\arquivos\" + chave + ".xml";
            File.Copy(gerado, arquivo);
            File.Delete(gerado);
            return arquivo;
        }

        [Fact]
        public void CarregarXmlLeANota()
        {
            string arquivo = NotaNaoAssinada(out Util util, out string chave);
            var outro = new Util();
            outro.CarregarConfiguracoes();

            Assert.True(outro.CarregarXML(arquivo, true));
            Assert.Equal(1, outro.cStat);
            Assert.Equal("XML Carregado com sucesso!", outro.xMotivo);
            Assert.Equal(chave, outro.nfe.infNFe.Id);
            Assert.Equal(2, outro.nfe.infNFe.det.Count);

            File.WriteAllText(arquivo, "<pedido><numero>1</numero></pedido>");
            Assert.Contains("Erro ao Carregar XML", Assert.Throws<NFeException>(() => outro.CarregarXML(arquivo, true)).Message);
        }

        [Fact]
        public void AssinarArquivoXmlAssinaEGuardaOOriginal()
        {
            string arquivo = NotaNaoAssinada(out Util util, out string chave);
            string pasta = ConfiguracaoServico.Instancia.DiretorioSalvarXml;

            Assert.Equal("NFe número 123 assinada com sucesso!", util.AssinarArquivoXML(arquivo, chave));
            Assert.True(Ambiente.AssinaturaConfere(Path.Combine(pasta, "arquivos", "assinado", chave + "-assinado.xml")));
            Assert.False(File.Exists(arquivo));
            Assert.True(File.Exists(Path.Combine(pasta, "arquivos", "gerados", chave + ".xml")));

            // Already in the generated folder (as GerarXML leaves it): signed where it is.
            Assert.Equal("NFe número 123 assinada com sucesso!", util.AssinarArquivoXML(pasta + @"\arquivos\gerados\" + chave + ".xml", chave));
            Assert.True(File.Exists(Path.Combine(pasta, "arquivos", "gerados", chave + ".xml")));

            ConfiguracaoServico.Instancia.Certificado.Senha = "errada";
            var ex = Assert.Throws<NFeException>(() => util.AssinarArquivoXML(pasta + @"\arquivos\gerados\" + chave + ".xml", chave));
            Assert.Contains("Erro ao Assinar XML", ex.Message);
            Assert.Contains(Ambiente.Certificado, ex.Message);
        }

        [Fact]
        public void ValidarArquivoXmlAceitaANotaERecusaComOMotivo()
        {
            string arquivo = NotaNaoAssinada(out Util util, out string chave);
            Assert.True(util.ValidarArquivoXML(arquivo, false, out string resultado));

            string xml = File.ReadAllText(arquivo);
            int inicio = xml.IndexOf("<emit>"), fim = xml.IndexOf("</emit>") + "</emit>".Length;
            File.WriteAllText(arquivo, xml.Remove(inicio, fim - inicio));
            var ex = Assert.Throws<NFeException>(() => util.ValidarArquivoXML(arquivo, false, out resultado));
            Assert.Contains("Erro na Validação do XML", ex.Message);
            Assert.Contains("emit", ex.Message);

            File.WriteAllText(arquivo, xml.Replace("Id=\"" + chave, "Id=\"NFe123"));
            Assert.Contains("Id", Assert.Throws<NFeException>(() => util.ValidarArquivoXML(arquivo, false, out resultado)).Message);
        }

        [Fact]
        public void CertificadoDoRepositorioPorNomeEPorSerie()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            var certificado = new X509Certificate2(Ambiente.Certificado, Ambiente.Senha);
            var vencido = new X509Certificate2(Path.Combine(Ambiente.Dados, "certificado-vencido.cer"));
            // CertDigital opens the store "MY": Windows ignores the case, Mono keeps one folder per spelling.
            var repositorio = new X509Store("MY", StoreLocation.CurrentUser);
            repositorio.Open(OpenFlags.ReadWrite);
            repositorio.Add(certificado);
            repositorio.Add(vencido);
            try
            {
                var cert = new CertDigital();
                Assert.Equal(certificado.Thumbprint, cert.BuscaNome(certificado.Subject).Thumbprint);
                Assert.Equal(certificado.Thumbprint, cert.BuscaNroSerie(certificado.SerialNumber).Thumbprint);
                Assert.Equal(IntPtr.Zero, cert.BuscaNroSerie("0123456789").Handle);
                Assert.Equal(IntPtr.Zero, cert.BuscaNome("CN=OUTRA EMPRESA:99999999000191").Handle);
                Assert.Equal(IntPtr.Zero, cert.BuscaNome(vencido.Subject).Handle);
                Assert.Equal(IntPtr.Zero, cert.BuscaNroSerie(vencido.SerialNumber).Handle);

                ConfiguracaoServico.Instancia.Certificado.TipoCertificado = TipoCertificado.A1Repositorio;
                ConfiguracaoServico.Instancia.Certificado.Serial = "0123456789";
                var ex = Assert.Throws<NFeException>(() => util.ConsultarStatusServico());
                Assert.Contains("0123456789", ex.Message);
            }
            finally
            {
                repositorio.Remove(certificado);
                repositorio.Remove(vencido);
                repositorio.Close();
            }
        }
    }
}
