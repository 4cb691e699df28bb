/*
 * Drives GeraXMLArray with positional string arrays and checks the XML files it writes. Vetor and
 * Produto build fixed-width arrays in which only selected indices hold values. GerarDeVetores
 * turns them into the rectangular item and billing arrays and calls GeraXMLArray. The tests read
 * the output back through CarregarXML on a fresh Util or as raw text. They check how emitter
 * fields are cleaned, how numbers are formatted and which array fields each tax group picks up.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
using Xunit;

namespace rennolix.Tests
{
    public class XmlArrayTests
    {
        private static string[] Vetor(int tamanho, params string[] inicio)
        {
            // Pads inicio with empty strings up to tamanho. If inicio is longer, Enumerable.Repeat
            // gets a negative count and throws.
            return inicio.Concat(Enumerable.Repeat("", tamanho - inicio.Length)).ToArray();
        }

        /// <summary>One product line: 2 x 50, ICMS with the given CST (100 at 18%), PIS and COFINS 01.</summary>
        private static string[] Produto(string cst)
        {
            // Positions are fixed: 17 to 22 hold the ICMS fields around the CST, 31 to 34 PIS and
            // 35 to 38 COFINS, each with CST 01 and base 100.
            string[] produto = Vetor(133, "P1", "", "PRODUTO", "8471.30.12", "", "5102", "UN", "2", "50", "100", "", "un", "2", "50");
            produto[17] = "0"; produto[18] = cst; produto[19] = "3"; produto[20] = "100"; produto[21] = "18"; produto[22] = "18";
            // The PIS and COFINS values mix comma and dot decimals; the read-back test expects
            // pPIS 1.65 and vCOFINS 7.6.
            produto[31] = "01"; produto[32] = "100"; produto[33] = "1,65"; produto[34] = "1.65";
            produto[35] = "01"; produto[36] = "100"; produto[37] = "7.6"; produto[38] = "7,6"; produto[76] = "1";
            return produto;
        }

        /// <summary>GeraXMLArray as a caller fills its arrays: NF-e 55 number 321, emitter with the given CRT, one line per product.</summary>
        private static string GerarDeVetores(Util util, string crt, string[][] produtos, string[] autXML, bool assinar)
        {
            // ide sets model 55, number 321 and the emission time at fixed slots. ide[28] and
            // ide[29] are assigned separately because they lie past the initial values.
            string[] ide = Vetor(30, "35", "1234", "VENDA", "0", "55", "1", "321", "2026-12-10T10:00:00-03:00", "", "1", "3550308", "1", "1", "", "", "", "", "1", "0", "1");
            ide[28] = "rennolix 1.0";
            ide[29] = "0";
            // The accented, ampersand-bearing name, the accented street and the 70-character
            // fantasy name feed the cleaning checks in NotaDeVetoresGravadaEAssinada.
            string[] emit = Vetor(15, "EMPRESA AÇÃO & CIA LTDA", new string('F', 70), "RUA SÃO JOÃO", "100", "", "CENTRO", "3550308", "SAO PAULO", "01001000",
                "(11) 3333-4444", "111.222.333.444", "", "", "", crt);
            string[] dest = Vetor(45, "11.222.333/0001-81", "CLIENTE TESTE", "AV BRASIL", "200", "", "JARDIM", "3550308", "SAO PAULO", "SP", "01310-100",
                "1058", "BRASIL", "", "", "", "cliente@teste.example", "9", "", "0");
            // GeraXMLArray takes items as a rectangular [rows, 133] array, so each jagged product
            // row is copied in; a row shorter than 133 would throw here.
            var detProd = new string[produtos.Length, 133];
            for (int f = 0; f < produtos.Length; f++)
                for (int i = 0; i < 133; i++)
                    detProd[f, i] = produtos[f][i];
            string[] total = Vetor(40, "100", "18", "0", "0", "100", "0", "0", "0", "0", "0", "1.65", "7.60", "0", "100");
            string[] transp = Vetor(17, "9", "", "", "", "", "", "", "", "", "1", "CAIXA");
            // One billing row of 12 fields, copied in the same way.
            var cobr = new string[1, 12];
            string[] fatura = Vetor(12, "001", "100", "100", "001", "2027-01-10", "100");
            for (int i = 0; i < 12; i++)
                cobr[0, i] = fatura[i];
            string[] infAdic = Vetor(8, "", "PEDIDO 42"), infIntermed = new string[0];

            // Every array goes by ref, and infIntermed stays empty.
            return util.GeraXMLArray(ref ide, ref emit, ref dest, ref detProd, ref total, ref transp, ref cobr, ref infAdic, ref autXML, ref infIntermed, assinar);
        }

        [Fact]
        public void NotaDeVetoresGravadaEAssinada()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta);

            // With assinar true, files go under arquivos/gerados and arquivos/assinado, named by
            // the returned Id.
            string id = GerarDeVetores(util, "3", new[] { Produto("00") }, new[] { "" }, true);

            Assert.Matches(@"^NFe3526121234567800019555001000000321100001234\d$", id);
            string assinado = Path.Combine(pasta, "arquivos", "assinado", id + "-assinado.xml");
            Assert.True(Ambiente.AssinaturaConfere(assinado));
            Assert.True(File.Exists(Path.Combine(pasta, "arquivos", "gerados", id + ".xml")));

            // A second Util on the same folder loads the generated file, so the checks see only
            // what was written to disk.
            var outro = Ambiente.Configurar(pasta);
            Assert.True(outro.CarregarXML(Path.Combine(pasta, "arquivos", "gerados", id + ".xml"), true));
            var nota = outro.nfe.infNFe;
            Assert.Equal(id, nota.Id);
            Assert.Equal(321, nota.ide.nNF);
            Assert.Equal(Ambiente.CnpjEmitente, nota.emit.CNPJ);
            // Expected cleaning: accents stripped, & turned into "e", fantasy name cut to 60
            // characters, phone and IE reduced to digits, NCM dots removed.
            Assert.Equal("EMPRESA ACAO e CIA LTDA", nota.emit.xNome);
            Assert.Equal(new string('F', 60), nota.emit.xFant);
            Assert.Equal("RUA SAO JOAO", nota.emit.enderEmit.xLgr);
            Assert.Equal(1133334444, nota.emit.enderEmit.fone);
            Assert.Equal("111222333444", nota.emit.IE);
            Assert.Equal("84713012", nota.det[0].prod.NCM);
            Assert.Equal(100m, nota.det[0].prod.vProd);
            Assert.IsType<ICMS00>(nota.det[0].imposto.ICMS.TipoICMS);
            Assert.Equal(1.65m, ((PISAliq)nota.det[0].imposto.PIS.TipoPIS).pPIS);
            Assert.Equal(7.6m, ((COFINSAliq)nota.det[0].imposto.COFINS.TipoCOFINS).vCOFINS);
            // The file holds two decimals even though the array gave "7,6".
            Assert.Contains("<vCOFINS>7.60</vCOFINS>", File.ReadAllText(Path.Combine(pasta, "arquivos", "gerados", id + ".xml")));
        }

        [Fact]
        public void VetoresEscolhemOsCamposDeCadaGrupo()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta);
            string[] st = Produto("10"), reducao = Produto("30"), ipi = Produto("00");
            foreach (var produto in new[] { st, reducao })
            {
                // ST base 40, rate 18 and value 7.2 go on both the CST 10 line and the CST 30
                // line.
                produto[49] = "40"; produto[50] = "18"; produto[51] = "7.2";
            }
            // reducao gets 20 at index 48 and 10 at index 52, and only 20 may appear as pRedBCST.
            reducao[48] = "20"; reducao[52] = "10";
            ipi[23] = "50"; ipi[25] = "0.5"; ipi[26] = "1"; ipi[128] = "2";

            // Unsigned output goes straight into arquivos under the Id. Two autXML documents are
            // passed, one CNPJ and one CPF.
            string id = GerarDeVetores(util, "3", new[] { st, reducao, ipi }, new[] { "11222333000181", "12345678909" }, false);
            string arquivo = Path.Combine(pasta, "arquivos", id + ".xml");
            string xml = File.ReadAllText(arquivo);

            Assert.Contains("<modBCST>5</modBCST>", xml); // no ST base mode and no MVA
            Assert.Contains("<pRedBCST>20.00</pRedBCST>", xml);
            Assert.DoesNotContain("<pRedBCST>10.00</pRedBCST>", xml);
            // ipi[25] = "0.5" comes out as vUnid with four decimals.
            Assert.Contains("<vUnid>0.5000</vUnid>", xml);
            Assert.Equal(2, Regex.Matches(xml, @"<autXML>\s*<(CNPJ|CPF)>\d+</\1>\s*</autXML>").Count); // one document per block

            // A second note on the same Util uses CRT 1 and CSOSN 201, and the 3.5 at index 78
            // must appear as vCredICMSSN with two decimals.
            string[] simples = Produto("201");
            simples[49] = "40"; simples[50] = "18"; simples[51] = "7.2"; simples[77] = "2"; simples[78] = "3.5"; simples[88] = "9";
            id = GerarDeVetores(util, "1", new[] { simples }, new[] { "" }, false);
            Assert.Contains("<vCredICMSSN>3.50</vCredICMSSN>", File.ReadAllText(Path.Combine(pasta, "arquivos", id + ".xml")));
        }
    }
}
