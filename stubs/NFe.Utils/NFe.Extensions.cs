// Stand-in for the NF-e library's NFe.Extensions (NFe.Extensions): string helpers used while filling the NF-e.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NFe.Extensions
{
    public static class StringExtensions
    {
        public static string OnlyNumbers(this string texto)
        {
            return new string((texto ?? "").Where(char.IsDigit).ToArray());
        }

        public static string ZeroFill(this string texto, int tamanho)
        {
            return (texto ?? "").PadLeft(tamanho, '0');
        }

        public static string Left(this string texto, int tamanho)
        {
            return texto.Length > tamanho ? texto.Substring(0, tamanho) : texto;
        }

        public static string Right(this string texto, int tamanho)
        {
            return texto.Length > tamanho ? texto.Substring(texto.Length - tamanho) : texto;
        }

        // Removes special characters (hyphen, spaces, dots...): "ABC-1234" -> "ABC1234".
        public static string RemoveCe(this string texto)
        {
            return new string((texto ?? "").Where(char.IsLetterOrDigit).ToArray());
        }

        public static string RemoveAcentos(this string texto)
        {
            var semAcentos = (texto ?? "").Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(semAcentos.ToArray()).Normalize(NormalizationForm.FormC);
        }

        // Accepts "1234,56", "1.234,56" or "1234.56": the last ',' or '.' is the decimal point. casas = -1: no rounding.
        public static decimal ToDecimal(this string texto, int casas)
        {
            var numero = (texto ?? "").Trim().Replace(" ", "");
            if (numero == "")
                return 0;
            var ponto = numero.LastIndexOfAny(new[] { ',', '.' });
            if (ponto >= 0)
                numero = numero.Substring(0, ponto).Replace(".", "").Replace(",", "") + "." + numero.Substring(ponto + 1);
            var valor = decimal.Parse(numero, NumberStyles.Number, CultureInfo.InvariantCulture);
            return casas < 0 ? valor : decimal.Round(valor, casas, MidpointRounding.AwayFromZero);
        }
    }
}
