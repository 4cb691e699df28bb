// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Identificacao): the <ide> block and the referenced documents (NFref).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Classes.Informacoes.Identificacao.Tipos;

namespace NFe.Classes.Informacoes.Identificacao
{
    public class ide
    {
        public Estado cUF { get; set; }
        public string cNF { get; set; }
        public string natOp { get; set; }
        public ModeloDocumento mod { get; set; }
        public int serie { get; set; }
        public long nNF { get; set; }
        [XmlIgnore]
        public DateTimeOffset dhEmi { get; set; }
        [XmlElement("dhEmi")]
        public string ProxydhEmi { get => FormatoXml.DataHora(dhEmi); set => dhEmi = FormatoXml.DataHora(value).GetValueOrDefault(); }
        [XmlIgnore]
        public DateTimeOffset? dhSaiEnt { get; set; }
        [XmlElement("dhSaiEnt")]
        public string ProxydhSaiEnt { get => FormatoXml.DataHora(dhSaiEnt); set => dhSaiEnt = FormatoXml.DataHora(value); }
        public TipoNFe tpNF { get; set; }
        public DestinoOperacao idDest { get; set; }
        public long cMunFG { get; set; }
        [XmlElement("NFref")]
        public List<NFref> NFref { get; set; }
        public TipoImpressao tpImp { get; set; }
        public TipoEmissao tpEmis { get; set; }
        public int cDV { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public FinalidadeNFe finNFe { get; set; }
        public ConsumidorFinal indFinal { get; set; }
        public PresencaComprador indPres { get; set; }
        public IndicadorIntermediador? indIntermed { get; set; }
        public ProcessoEmissao procEmi { get; set; }
        public string verProc { get; set; }
        [XmlIgnore]
        public DateTimeOffset? dhCont { get; set; }
        [XmlElement("dhCont")]
        public string ProxydhCont { get => FormatoXml.DataHora(dhCont); set => dhCont = FormatoXml.DataHora(value); }
        public string xJust { get; set; }

        public bool ShouldSerializeindIntermed() => indIntermed.HasValue;
    }

    public class NFref
    {
        public string refNFe { get; set; }
        public refNF refNF { get; set; }
        public refNFP refNFP { get; set; }
        public string refCTe { get; set; }
        public refECF refECF { get; set; }
    }

    public class refNF
    {
        public Estado cUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public refMod mod { get; set; }
        public int serie { get; set; }
        public int nNF { get; set; }
    }

    public class refNFP
    {
        public Estado cUF { get; set; }
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string IE { get; set; }
        public string mod { get; set; }
        public int serie { get; set; }
        public int nNF { get; set; }
    }

    public class refECF
    {
        public string mod { get; set; }
        public int nECF { get; set; }
        public int nCOO { get; set; }
    }
}
