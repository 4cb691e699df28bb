// Stand-in for DFe.Utils (DFe.Utils): XML (de)serialization of the NF-e classes, date formatting, certificate settings and enum descriptions.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DFe.Utils
{
    public static class FuncoesXml
    {
        public static string ClasseParaXmlString<T>(T objeto)
        {
            var raiz = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", raiz?.Namespace ?? "");
            var configuracao = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
            using (var texto = new StringWriter())
            {
                using (var escritor = XmlWriter.Create(texto, configuracao))
                {
                    new XmlSerializer(typeof(T)).Serialize(escritor, objeto, namespaces);
                }
                return texto.ToString();
            }
        }

        public static void ClasseParaArquivoXml<T>(T objeto, string arquivo)
        {
            File.WriteAllText(arquivo, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + ClasseParaXmlString(objeto), new UTF8Encoding(false));
        }

        public static T XmlStringParaClasse<T>(string xml)
        {
            using (var leitor = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }

        public static T ArquivoXmlParaClasse<T>(string arquivo)
        {
            using (var leitor = File.OpenRead(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }
    }

    public static class DataHoraOffSet
    {
        public static string ParaDataString(DateTimeOffset dataHora)
        {
            return dataHora.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }
    }

    public enum TipoCertificado
    {
        A1Repositorio,
        A1Arquivo,
        A1ByteArray,
        A3
    }

    public class ConfiguracaoCertificado
    {
        public TipoCertificado TipoCertificado { get; set; }
        public string Serial { get; set; }
        public string Arquivo { get; set; }
        public byte[] ArrayBytesArquivo { get; set; }
        public string Senha { get; set; }
        public bool ManterDadosEmCache { get; set; }
    }

    public static class ExtEnum
    {
        public static string Descricao(this Enum valor)
        {
            var campo = valor.GetType().GetField(valor.ToString());
            var atributo = campo == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(campo, typeof(DescriptionAttribute));
            return atributo == null ? valor.ToString() : atributo.Description;
        }
    }
}
