/*
 * Exercises note generation end to end: each test builds a Util through Ambiente, fills a note
 * through its block methods, then inspects the in-memory nfe object, the written files or the
 * signed XML read back. IcmsDoItem is the shared path for the tax-group tests. It starts a fresh
 * note in a new folder, adds one item with a given CST or CSOSN and returns the ICMS group that
 * was chosen. DigitoModulo11 recomputes the access key check digit on its own, so the key is not
 * only checked against itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
using NFe.Exceptions;
using NFe.Utils.NFe;
using Xunit;

namespace rennolix.Tests
{
    public class NotaTests
    {
        /// <summary>
        /// Expects digit characters only. Weights run 2 to 9 from the rightmost digit leftwards and
        /// restart at 2 after 9; a remainder of 0 or 1 maps to 0. Example for "12": 2×2 + 1×3 = 7,
        /// 7 % 11 = 7, result 11 − 7 = 4.
        /// </summary>
        private static int DigitoModulo11(string chave)
        {
            int soma = 0, peso = 2;
            for (int i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        [Fact]
        public void NotaDeBlocosViraXmlAssinado()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            string chave = Ambiente.GerarNota(util, 55, true, out string arquivo, out string assinado);

            // The key is "NFe" plus 44 digits, and only the final check digit is left open, so
            // every other digit must come from the fixed test data.
            Assert.Matches(@"^NFe3526121234567800019555001000000123100001234\d$", chave);
            // Substring(3, 43) drops the "NFe" prefix and the check digit; chave[46] is that check
            // digit, compared as a number.
            Assert.Equal(DigitoModulo11(chave.Substring(3, 43)), chave[46] - '0');
            Assert.True(File.Exists(arquivo));
            Assert.True(Ambiente.AssinaturaConfere(assinado));

            // Reading the signed file back shows that signing kept a parseable note with both
            // items, their tax groups, and matching totals, transport, duplicate and payment.
            var lida = new NFe.Classes.NFe().CarregarDeArquivoXml(assinado);
            Assert.Equal(chave, lida.infNFe.Id);
            Assert.Equal(chave[46] - '0', lida.infNFe.ide.cDV);
            Assert.Equal(Ambiente.CnpjEmitente, lida.infNFe.emit.CNPJ);
            Assert.Equal("CLIENTE TESTE", lida.infNFe.dest.xNome);
            Assert.Equal(2, lida.infNFe.det.Count);
            Assert.IsType<ICMS00>(lida.infNFe.det[0].imposto.ICMS.TipoICMS);
            Assert.IsType<ICMS60>(lida.infNFe.det[1].imposto.ICMS.TipoICMS);
            Assert.IsType<PISAliq>(lida.infNFe.det[0].imposto.PIS.TipoPIS);
            Assert.IsType<IPITrib>(lida.infNFe.det[1].imposto.IPI.TipoIPI);
            // The same 165 total must carry through to the duplicate and to the payment.
            Assert.Equal(165m, lida.infNFe.total.ICMSTot.vNF);
            Assert.Equal(2, lida.infNFe.transp.vol[0].qVol);
            Assert.Equal(165m, lida.infNFe.cobr.dup[0].vDup);
            Assert.Equal(165m, lida.infNFe.pag[0].detPag[0].vPag);
        }

        [Fact]
        public void NfceRecebeUrlEQrCodeComHash()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta(), 65);
            string chave = Ambiente.GerarNota(util, 65, true, out string arquivo, out string assinado);

            // The QR query is the 44-digit key followed by |2|2|1. The hash is uppercase hex SHA-1
            // of that query with the CSC appended, and qrCode must end with both.
            string consulta = chave.Substring(3) + "|2|2|1";
            string hash = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(consulta + "CSC-TESTE-0001")).Select(b => b.ToString("X2")));
            Assert.EndsWith("?p=" + consulta + "|" + hash, util.nfe.infNFeSupl.qrCode);
            Assert.False(string.IsNullOrEmpty(util.nfe.infNFeSupl.urlChave));
            // The model 65 note is expected to have no IPI group on its item.
            Assert.Null(util.nfe.infNFe.det[0].imposto.IPI);
            // The hash must also be present in the signed file, not only in memory.
            Assert.Contains(hash, File.ReadAllText(assinado));
        }

        /// <summary>
        /// CST 41 maps to ICMSST only when a destination ST base is given, so that row passes 80
        /// and every other row passes 0.
        /// </summary>
        [Theory]
        [InlineData("00", 0, typeof(ICMS00))]
        [InlineData("10", 0, typeof(ICMS10))]
        [InlineData("20", 0, typeof(ICMS20))]
        [InlineData("30", 0, typeof(ICMS30))]
        [InlineData("40", 0, typeof(ICMS40))]
        [InlineData("41", 80, typeof(ICMSST))]
        [InlineData("51", 0, typeof(ICMS51))]
        [InlineData("60", 0, typeof(ICMS60))]
        [InlineData("70", 0, typeof(ICMS70))]
        [InlineData("90", 0, typeof(ICMS90))]
        public void CstDoIcmsEscolheOGrupo(string cst, double vBCSTDest, Type grupo)
        {
            Assert.IsType(grupo, IcmsDoItem(3, 0, cst, vBCSTDest));
        }

        [Theory]
        [InlineData("00", true, false)]
        [InlineData("10", true, true)]
        [InlineData("20", true, false)]
        [InlineData("30", false, true)]
        [InlineData("51", true, false)]
        [InlineData("70", true, true)]
        [InlineData("90", true, true)]
        public void FcpDoItemEntraNoGrupoDoIcms(string cst, bool fcp, bool fcpSt)
        {
            // fcp 2 is applied to the item, and the expected 2 and 0.8 equal 2% of the 100 and 40
            // that IcmsDoItem passes to Item. A row with a false flag skips that check rather than
            // asserting the value is absent.
            var grupo = IcmsDoItem(3, 0, cst, 0, 2);
            if (fcp)
                Assert.Equal(2m, grupo.GetType().GetProperty("vFCP").GetValue(grupo));
            if (fcpSt)
                Assert.Equal(0.8m, grupo.GetType().GetProperty("vFCPST").GetValue(grupo));
        }

        /// <summary>
        /// CRT 1 switches from CST to CSOSN; 103 and 203 reuse the groups of 102 and 202.
        /// </summary>
        [Theory]
        [InlineData("101", typeof(ICMSSN101))]
        [InlineData("103", typeof(ICMSSN102))]
        [InlineData("201", typeof(ICMSSN201))]
        [InlineData("203", typeof(ICMSSN202))]
        [InlineData("900", typeof(ICMSSN900))]
        public void CsosnDoSimplesEscolheOGrupo(string csosn, Type grupo)
        {
            Assert.IsType(grupo, IcmsDoItem(1, 0, csosn, 0));
        }

        [Fact]
        public void Csosn500RetidoSoParaQuemNaoEConsumidorFinal()
        {
            // consumidorFinal 0 versus 1: both get a retained ST base of 40, but vICMSSubstituto
            // is 0 for resale and stays null for the final consumer.
            var revenda = (ICMSSN500)IcmsDoItem(1, 0, "500", 0);
            var consumidor = (ICMSSN500)IcmsDoItem(1, 1, "500", 0);

            Assert.Equal(40m, revenda.vBCSTRet);
            Assert.Equal(0m, revenda.vICMSSubstituto);
            Assert.Equal(40m, consumidor.vBCSTRet);
            Assert.Null(consumidor.vICMSSubstituto);
        }

        [Fact]
        public void Cst75DePisECofinsGeraOsGruposSt()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            Ambiente.IniciarNota(util, 55);
            Ambiente.Item(util, 1, "00", 100);
            string alerta = "", erro = "";
            // Three groups of CST, base and rates: the first group's 3 ends up in COFINSST, the
            // second's 0.65 in PISST, and CST 99 in the third still yields IPITrib. The item only
            // appears in det after GerarItensIncluir.
            util.GerarItensImpostoFederal("75", 100, 3, 3, 0, 0, "75", 100, 0.65, 0.65, 0, 0, "99", 0, 0, 0, 0, 0, "999", "", "", "", 0, ref alerta, ref erro);
            util.GerarItensIncluir(ref alerta, ref erro);

            var imposto = util.nfe.infNFe.det[0].imposto;
            Assert.IsType<PISOutr>(imposto.PIS.TipoPIS);
            Assert.Equal(0.65m, imposto.PISST.vPIS);
            Assert.Equal(100m, imposto.PISST.vBC);
            Assert.Equal(0.65m, imposto.PISST.pPIS);
            Assert.Equal(3m, imposto.COFINSST.vCOFINS);
            Assert.Equal(100m, imposto.COFINSST.vBC);
            Assert.Equal(3m, imposto.COFINSST.pCOFINS);
            Assert.IsType<IPITrib>(imposto.IPI.TipoIPI);
        }

        [Fact]
        public void DataDeEmissaoInvalidaParaNoBlocoDeIdentificacao()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            string alerta = "", erro = "";
            // IncluirNF runs first so that the only failure under test is the invalid date with
            // month 31.
            util.IncluirNF(ref alerta, ref erro);

            var ex = Assert.Throws<NFeException>(() => util.GeraIdentificacao("1", "VENDA", 55, 1, 1, "31/31/2026", "", 1, 1, 1, 3550308, 1, 1, 1, 0, 1,
                "1.0", "", "", 0, ref alerta, ref erro));
            Assert.Contains("Erro ao Gerar Bloco de Identificação", ex.Message);
        }

        /// <summary>
        /// Each call uses its own folder and Util, so items from earlier calls never land in
        /// det[0]. crt selects CST or CSOSN groups, and consumidorFinal sets the final-consumer
        /// flag.
        /// </summary>
        private static ICMSBasico IcmsDoItem(int crt, int consumidorFinal, string cst, double vBCSTDest, double fcp = 0)
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            Ambiente.IniciarNota(util, 55, crt, consumidorFinal);
            Ambiente.Item(util, 1, cst, 100, 40, 7.2, vBCSTDest, fcp);
            string alerta = "", erro = "";
            util.GerarItensIncluir(ref alerta, ref erro);
            return util.nfe.infNFe.det[0].imposto.ICMS.TipoICMS;
        }
    }
}
