// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Cobranca): the <cobr> block (invoice and instalments).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Cobranca
{
    public class cobr
    {
        public fat fat { get; set; }
        [XmlElement("dup")]
        public List<dup> dup { get; set; }
    }

    public class fat
    {
        public string nFat { get; set; }
        public decimal vOrig { get; set; }
        public decimal vDesc { get; set; }
        public decimal vLiq { get; set; }
    }

    public class dup
    {
        public string nDup { get; set; }
        [XmlIgnore]
        public DateTime dVenc { get; set; }
        [XmlElement("dVenc")]
        public string ProxydVenc { get => FormatoXml.Data(dVenc); set => dVenc = FormatoXml.Data(value); }
        public decimal vDup { get; set; }
    }
}
