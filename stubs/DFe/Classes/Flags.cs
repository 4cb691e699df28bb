// Stand-in for the DFe.NET/Zeus NF-e library (DFe.Classes.Flags): environment and document model, written as their layout codes.
using System.ComponentModel;
using System.Xml.Serialization;

namespace DFe.Classes.Flags
{
    public enum TipoAmbiente
    {
        [Description("Produção"), XmlEnum("1")] Producao = 1,
        [Description("Homologação"), XmlEnum("2")] Homologacao = 2
    }

    public enum ModeloDocumento
    {
        [XmlEnum("55")] NFe = 55,
        [XmlEnum("65")] NFCe = 65
    }
}
