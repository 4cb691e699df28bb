// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Servicos): internal helper writing/reading the layout's date-time text.
using System;
using System.Globalization;

namespace NFe.Classes.Servicos
{
    internal static class DataHoraXml
    {
        public const string Formato = "yyyy-MM-ddTHH:mm:sszzz";

        public static string Texto(DateTimeOffset? data)
        {
            return data?.ToString(Formato, CultureInfo.InvariantCulture);
        }

        public static string Texto(DateTime data)
        {
            return data.ToString(Formato, CultureInfo.InvariantCulture);
        }

        public static DateTimeOffset? Ler(string texto)
        {
            return string.IsNullOrEmpty(texto) ? (DateTimeOffset?)null : DateTimeOffset.Parse(texto, CultureInfo.InvariantCulture);
        }
    }
}
