// Stand-in for the NF-e library's NFe.Extras (NFe.Extras): text/value helpers for hand-written XML, the maker's licence check (always refuses) and distribution-service decoding.
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Extensions;

namespace NFe.Extras
{
    public static class Funcoes
    {
        // The maker's licence check: no licence is ever accepted here.
        public static bool validaLicenca(string cnpjEmitente, string licencaDLL, TipoAmbiente tpAmb, string cnpjSoftHouse)
        {
            return false;
        }

        public static string Right(string texto, int tamanho)
        {
            return StringExtensions.Right(texto, tamanho);
        }

        // Keeps letters and digits only (CNPJ, CPF, IE, phone, NCM...).
        public static string LimpaTexto(string texto)
        {
            return new string((texto ?? "").Where(char.IsLetterOrDigit).ToArray());
        }

        public static string CortaTexto(string texto, int tamanhoMaximo)
        {
            texto = texto ?? "";
            return texto.Length > tamanhoMaximo ? texto.Substring(0, tamanhoMaximo) : texto;
        }

        // Cuts on the left: keeps the last characters ("5591988887777" -> "91988887777" for 11).
        public static string CortaTextoEsquerda(string texto, int tamanho)
        {
            return StringExtensions.Right(texto ?? "", tamanho);
        }

        // Removes accents and the characters that would break the XML text.
        public static string TirarAcentos(string texto)
        {
            return texto.RemoveAcentos().Replace("&", "e").Replace("<", "").Replace(">", "");
        }

        public static string FormataValor(string valor, int decimais)
        {
            return StringExtensions.ToDecimal(valor, decimais).ToString("F" + decimais, CultureInfo.InvariantCulture);
        }
    }

    public static class FuncoesNfe
    {
        public static T DeserializarNFe<T>(string xml)
        {
            return FuncoesXml.XmlStringParaClasse<T>(xml);
        }

        public static string DecompressGZip(byte[] compactado)
        {
            using (var zip = new GZipStream(new MemoryStream(compactado), CompressionMode.Decompress))
            using (var leitor = new StreamReader(zip, Encoding.UTF8))
            {
                return leitor.ReadToEnd();
            }
        }
    }
}
