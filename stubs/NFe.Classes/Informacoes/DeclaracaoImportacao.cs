// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao): import declaration (<DI>) and its additions (<adi>).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao
{
    public class DI
    {
        public string nDI { get; set; }
        [XmlIgnore]
        public DateTime dDI { get; set; }
        [XmlElement("dDI")]
        public string ProxydDI { get => FormatoXml.Data(dDI); set => dDI = FormatoXml.Data(value); }
        public string xLocDesemb { get; set; }
        public string UFDesemb { get; set; }
        [XmlIgnore]
        public DateTime dDesemb { get; set; }
        [XmlElement("dDesemb")]
        public string ProxydDesemb { get => FormatoXml.Data(dDesemb); set => dDesemb = FormatoXml.Data(value); }
        public TipoTransporteInternacional tpViaTransp { get; set; }
        public decimal vAFRMM { get; set; }
        public TipoIntermediacao tpIntermedio { get; set; }
        public string CNPJ { get; set; }
        public string UFTerceiro { get; set; }
        public string cExportador { get; set; }
        [XmlElement("adi")]
        public List<adi> adi { get; set; }
    }

    public class adi
    {
        public int nAdicao { get; set; }
        public int nSeqAdic { get; set; }
        public string cFabricante { get; set; }
        public decimal? vDescDI { get; set; }
        public string nDraw { get; set; }

        public bool ShouldSerializevDescDI() => vDescDI.HasValue;
    }
}
