// Stand-in for the NF-e library's NFe.Utils (NFe.Utils): service configuration singleton, conversions, access key and nfeProc/GNRE file loading.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Classes;
using NFe.Classes.GNRE;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Servicos.Tipos;
using NFe.Extensions;

namespace NFe.Utils
{
    public class ConfiguracaoServico
    {
        private static ConfiguracaoServico _instancia;

        private ConfiguracaoServico()
        {
            Certificado = new ConfiguracaoCertificado();
            tpAmb = TipoAmbiente.Homologacao;
            tpEmis = TipoEmissao.teNormal;
            ModeloDocumento = ModeloDocumento.NFe;
            VersaoLayout = VersaoServico.ve400;
            VersaoNFeAutorizacao = VersaoServico.ve400;
            TimeOut = 30000;
            ProtocoloDeSeguranca = SecurityProtocolType.Tls12;
        }

        public static ConfiguracaoServico Instancia
        {
            get { return _instancia ?? (_instancia = new ConfiguracaoServico()); }
        }

        public static void LimparIntancia()
        {
            _instancia = null;
        }

        public ConfiguracaoCertificado Certificado { get; set; }
        public Estado cUF { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public TipoEmissao tpEmis { get; set; }
        public ModeloDocumento ModeloDocumento { get; set; }
        public string DiretorioSalvarXml { get; set; }
        public string DiretorioSchemas { get; set; }
        public bool SalvarXmlServicos { get; set; }
        public int TimeOut { get; set; }
        public SecurityProtocolType ProtocoloDeSeguranca { get; set; }
        public string CSRT { get; set; }
        public string cnpjSoftHouse { get; set; }
        public string desenvolvedor { get; set; }
        public string licencaDLL { get; set; }
        public VersaoServico VersaoLayout { get; set; }
        public VersaoServico VersaoNFeAutorizacao { get; set; }
        public VersaoServico VersaoNFeRetAutorizacao { get; set; }
        public VersaoServico VersaoNfeRecepcao { get; set; }
        public VersaoServico VersaoNfeRetRecepcao { get; set; }
        public VersaoServico VersaoNfeStatusServico { get; set; }
        public VersaoServico VersaoNfeConsultaCadastro { get; set; }
        public VersaoServico VersaoNfeConsultaProtocolo { get; set; }
        public VersaoServico VersaoNfeConsultaDest { get; set; }
        public VersaoServico VersaoNfeDownloadNF { get; set; }
        public VersaoServico VersaoNFeDistribuicaoDFe { get; set; }
        public VersaoServico VersaoNfeInutilizacao { get; set; }
        public VersaoServico VersaoNfceAministracaoCSC { get; set; }
        public VersaoServico VersaoRecepcaoEventoCceCancelamento { get; set; }
        public VersaoServico VersaoRecepcaoEventoManifestacaoDestinatario { get; set; }
    }

    public static class Conversao
    {
        // ve100 -> "1.00", ve310 -> "3.10", ve400 -> "4.00"
        public static string VersaoServicoParaString(VersaoServico versao)
        {
            var digitos = versao.ToString().Substring(2);
            return digitos.Substring(0, 1) + "." + digitos.Substring(1);
        }

        public static int EstadoParaID(Estado uf)
        {
            return (int)uf;
        }

        public static string ModeloDocumentoParaStringNumero(ModeloDocumento modelo)
        {
            return ((int)modelo).ToString();
        }

        public static string ObterHexSha1DeString(string texto)
        {
            using (var sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(texto)).Select(b => b.ToString("X2")));
            }
        }
    }

    public class DadosChaveFiscal
    {
        public string Chave { get; set; }
        public int DigitoVerificador { get; set; }
    }

    public static class ChaveFiscal
    {
        // cUF(2) AAMM(4) CNPJ/CPF(14) mod(2) serie(3) nNF(9) tpEmis(1) cNF(8) + modulus-11 digit.
        public static DadosChaveFiscal ObterChave(Estado uf, DateTime dataEmissao, string cnpj, ModeloDocumento modelo, int serie, int nNF, int tpEmis, int cNF)
        {
            var chave = ((int)uf).ToString("00") + dataEmissao.ToString("yyMM") + cnpj.OnlyNumbers().ZeroFill(14)
                + ((int)modelo).ToString("00") + serie.ToString("000") + nNF.ToString("000000000")
                + tpEmis.ToString("0") + cNF.ToString("00000000");
            var soma = 0;
            for (int i = chave.Length - 1, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            var resto = soma % 11;
            var digito = resto < 2 ? 0 : 11 - resto;
            return new DadosChaveFiscal { Chave = chave + digito, DigitoVerificador = digito };
        }
    }

    public static class ExtNfeProc
    {
        public static nfeProc CarregardeStream(this nfeProc nfeProc, StreamReader leitor)
        {
            return FuncoesXml.XmlStringParaClasse<nfeProc>(leitor.ReadToEnd());
        }

        public static nfeProc CarregarDeArquivoXml(this nfeProc nfeProc, string arquivo)
        {
            return FuncoesXml.ArquivoXmlParaClasse<nfeProc>(arquivo);
        }

        public static string ObterXmlString(this nfeProc nfeProc)
        {
            return FuncoesXml.ClasseParaXmlString(nfeProc);
        }
    }

    public static class ExtGuiaGNRE
    {
        public static GuiaGNRE CarregarDeArquivoXml(this GuiaGNRE guia, string arquivo)
        {
            return FuncoesXml.ArquivoXmlParaClasse<GuiaGNRE>(arquivo);
        }
    }
}
