// Stand-in for the NF-e library's NFe.Utils.NFe (NFe.Utils.NFe): saves, loads, signs (enveloped XML-DSig) and schema-validates an NF-e.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Schema;
using Signature = DFe.Classes.Assinatura.Signature;
using DFe.Utils;
using DFe.Utils.Assinatura;
using NFe.Utils.Excecoes;
using NotaFiscal = NFe.Classes.NFe;

namespace NFe.Utils.NFe
{
    public static class ExtNFe
    {
        private const string NamespaceNFe = "http://www.portalfiscal.inf.br/nfe";

        public static void SalvarArquivoXml(this NotaFiscal nfe, string arquivo)
        {
            FuncoesXml.ClasseParaArquivoXml(nfe, arquivo);
        }

        // Reads the NFe element of the file, also when it sits inside an nfeProc.
        public static NotaFiscal CarregarDeArquivoXml(this NotaFiscal nfe, string arquivo)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.Load(arquivo);
            var elemento = documento.GetElementsByTagName("NFe", NamespaceNFe)[0];
            if (elemento == null)
                throw new Exception("O arquivo " + arquivo + " não contém uma NF-e");
            return FuncoesXml.XmlStringParaClasse<NotaFiscal>(elemento.OuterXml);
        }

        public static NotaFiscal CarregardeStream(this NotaFiscal nfe, StreamReader leitor)
        {
            return FuncoesXml.XmlStringParaClasse<NotaFiscal>(leitor.ReadToEnd());
        }

        // Enveloped signature over infNFe: reference "#Id", enveloped + C14N transforms, SHA1 digest, RSA-SHA1, X509 data.
        public static void Assina(this NotaFiscal nfe, ConfiguracaoServico configuracao = null, X509Certificate2 certificado = null)
        {
            certificado = certificado ?? CertificadoDigital.ObterCertificado((configuracao ?? ConfiguracaoServico.Instancia).Certificado);
            var chavePrivada = certificado.GetRSAPrivateKey();
            if (chavePrivada == null)
                throw new Exception("O certificado digital " + certificado.Subject + " não tem chave privada");

            nfe.Signature = null;
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(FuncoesXml.ClasseParaXmlString(nfe));

            var referencia = new Reference("#" + nfe.infNFe.Id) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());

            var assinatura = new SignedXml(documento) { SigningKey = chavePrivada };
            assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            assinatura.AddReference(referencia);
            assinatura.KeyInfo = new KeyInfo();
            assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
            assinatura.ComputeSignature();

            nfe.Signature = new Signature { Xml = assinatura.GetXml() };
        }

        // Validates the serialized note against nfe_v4.00.xsd in DiretorioSchemas; every message goes into the exception.
        public static void Valida(this NotaFiscal nfe)
        {
            var esquemas = new XmlSchemaSet();
            esquemas.Add(NamespaceNFe, Path.Combine(ConfiguracaoServico.Instancia.DiretorioSchemas, "nfe_v4.00.xsd"));
            var erros = new List<string>();
            var configuracao = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = esquemas };
            configuracao.ValidationEventHandler += (origem, e) => erros.Add(e.Message);
            using (var leitor = XmlReader.Create(new StringReader(FuncoesXml.ClasseParaXmlString(nfe)), configuracao))
            {
                while (leitor.Read())
                {
                }
            }
            if (erros.Count > 0)
                throw new ValidacaoSchemaException(string.Join(Environment.NewLine, erros));
        }
    }
}
