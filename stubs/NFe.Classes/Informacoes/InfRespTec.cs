// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.InfRespTec): the <infRespTec> block (technical contact and CSRT hash).
using System.Globalization;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.InfRespTec
{
    public class infRespTec
    {
        public string CNPJ { get; set; }
        public string xContato { get; set; }
        public string email { get; set; }
        public string fone { get; set; }
        [XmlIgnore]
        public int? idCSRT { get; set; }
        // The layout writes idCSRT with two digits ("01").
        [XmlElement("idCSRT")]
        public string ProxyidCSRT { get => idCSRT?.ToString("00", CultureInfo.InvariantCulture); set => idCSRT = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture); }
        public string hashCSRT { get; set; }
    }
}
