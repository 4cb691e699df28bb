// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual): the <ICMS> groups and <ICMSUFDest>, with the fields GeraXMLArray writes and Util sets for each.
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;

namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual
{
    public class ICMS
    {
        [XmlElement("ICMS00", typeof(ICMS00))]
        [XmlElement("ICMS10", typeof(ICMS10))]
        [XmlElement("ICMS20", typeof(ICMS20))]
        [XmlElement("ICMS30", typeof(ICMS30))]
        [XmlElement("ICMS40", typeof(ICMS40))]
        [XmlElement("ICMS51", typeof(ICMS51))]
        [XmlElement("ICMS60", typeof(ICMS60))]
        [XmlElement("ICMS70", typeof(ICMS70))]
        [XmlElement("ICMS90", typeof(ICMS90))]
        [XmlElement("ICMSPart", typeof(ICMSPart))]
        [XmlElement("ICMSST", typeof(ICMSST))]
        [XmlElement("ICMSSN101", typeof(ICMSSN101))]
        [XmlElement("ICMSSN102", typeof(ICMSSN102))]
        [XmlElement("ICMSSN201", typeof(ICMSSN201))]
        [XmlElement("ICMSSN202", typeof(ICMSSN202))]
        [XmlElement("ICMSSN500", typeof(ICMSSN500))]
        [XmlElement("ICMSSN900", typeof(ICMSSN900))]
        public ICMSBasico TipoICMS { get; set; }
    }

    public abstract class ICMSBasico
    {
    }

    public class ICMS00 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        /// <summary>
        /// This stub keeps each decimal exactly as assigned, while the library's ICMS classes round
        /// amounts and rates in their property setters, so values here can carry more decimal
        /// places than the library would write.
        /// </summary>
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }

        public bool ShouldSerializepFCP() => pFCP.HasValue;
        public bool ShouldSerializevFCP() => vFCP.HasValue;
    }

    public class ICMS10 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }

        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
        public bool ShouldSerializevBCFCP() => vBCFCP.HasValue;
        public bool ShouldSerializepFCP() => pFCP.HasValue;
        public bool ShouldSerializevFCP() => vFCP.HasValue;
        public bool ShouldSerializevBCFCPST() => vBCFCPST.HasValue;
        public bool ShouldSerializepFCPST() => pFCPST.HasValue;
        public bool ShouldSerializevFCPST() => vFCPST.HasValue;
    }

    public class ICMS20 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }

        public bool ShouldSerializevICMSDeson() => vICMSDeson.HasValue;
        public bool ShouldSerializemotDesICMS() => motDesICMS.HasValue;
        public bool ShouldSerializevBCFCP() => vBCFCP.HasValue;
        public bool ShouldSerializepFCP() => pFCP.HasValue;
        public bool ShouldSerializevFCP() => vFCP.HasValue;
    }

    public class ICMS30 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }

        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
        public bool ShouldSerializevICMSDeson() => vICMSDeson.HasValue;
        public bool ShouldSerializemotDesICMS() => motDesICMS.HasValue;
        public bool ShouldSerializevBCFCPST() => vBCFCPST.HasValue;
        public bool ShouldSerializepFCPST() => pFCPST.HasValue;
        public bool ShouldSerializevFCPST() => vFCPST.HasValue;
    }

    public class ICMS40 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }

        public bool ShouldSerializevICMSDeson() => vICMSDeson.HasValue;
        public bool ShouldSerializemotDesICMS() => motDesICMS.HasValue;
    }

    public class ICMS51 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal? vICMSOp { get; set; }
        public decimal? pDif { get; set; }
        public decimal? vICMSDif { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }

        public bool ShouldSerializevICMSOp() => vICMSOp.HasValue;
        public bool ShouldSerializepDif() => pDif.HasValue;
        public bool ShouldSerializevICMSDif() => vICMSDif.HasValue;
        public bool ShouldSerializevBCFCP() => vBCFCP.HasValue;
        public bool ShouldSerializepFCP() => pFCP.HasValue;
        public bool ShouldSerializevFCP() => vFCP.HasValue;
    }

    public class ICMS60 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public decimal vBCSTRet { get; set; }
        public decimal vICMSSTRet { get; set; }
    }

    public class ICMS70 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }

        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
        public bool ShouldSerializevICMSDeson() => vICMSDeson.HasValue;
        public bool ShouldSerializemotDesICMS() => motDesICMS.HasValue;
        public bool ShouldSerializevBCFCP() => vBCFCP.HasValue;
        public bool ShouldSerializepFCP() => pFCP.HasValue;
        public bool ShouldSerializevFCP() => vFCP.HasValue;
        public bool ShouldSerializevBCFCPST() => vBCFCPST.HasValue;
        public bool ShouldSerializepFCPST() => pFCPST.HasValue;
        public bool ShouldSerializevFCPST() => vFCPST.HasValue;
    }

    public class ICMS90 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal vBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public decimal? vBCFCP { get; set; }
        public decimal? pFCP { get; set; }
        public decimal? vFCP { get; set; }
        public DeterminacaoBaseIcmsSt? modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal? vBCST { get; set; }
        public decimal? pICMSST { get; set; }
        public decimal? vICMSST { get; set; }
        public decimal? vBCFCPST { get; set; }
        public decimal? pFCPST { get; set; }
        public decimal? vFCPST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public MotivoDesoneracaoIcms? motDesICMS { get; set; }

        public bool ShouldSerializepRedBC() => pRedBC.HasValue;
        public bool ShouldSerializemodBCST() => modBCST.HasValue;
        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
        public bool ShouldSerializevBCST() => vBCST.HasValue;
        public bool ShouldSerializepICMSST() => pICMSST.HasValue;
        public bool ShouldSerializevICMSST() => vICMSST.HasValue;
        public bool ShouldSerializevICMSDeson() => vICMSDeson.HasValue;
        public bool ShouldSerializemotDesICMS() => motDesICMS.HasValue;
        public bool ShouldSerializevBCFCP() => vBCFCP.HasValue;
        public bool ShouldSerializepFCP() => pFCP.HasValue;
        public bool ShouldSerializevFCP() => vFCP.HasValue;
        public bool ShouldSerializevBCFCPST() => vBCFCPST.HasValue;
        public bool ShouldSerializepFCPST() => pFCPST.HasValue;
        public bool ShouldSerializevFCPST() => vFCPST.HasValue;
    }

    public class ICMSPart : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public DeterminacaoBaseIcms modBC { get; set; }
        public decimal vBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal pBCOp { get; set; }
        public string UFST { get; set; }

        public bool ShouldSerializepRedBC() => pRedBC.HasValue;
        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
    }

    public class ICMSST : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csticms CST { get; set; }
        public decimal vBCSTRet { get; set; }
        public decimal vICMSSTRet { get; set; }
        public decimal vBCSTDest { get; set; }
        public decimal vICMSSTDest { get; set; }
    }

    public class ICMSSN101 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csosnicms CSOSN { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }
    }

    public class ICMSSN102 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csosnicms CSOSN { get; set; }
    }

    public class ICMSSN201 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcmsSt modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }

        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
    }

    public class ICMSSN202 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcmsSt? modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal? vBCST { get; set; }
        public decimal? pICMSST { get; set; }
        public decimal? vICMSST { get; set; }

        public bool ShouldSerializemodBCST() => modBCST.HasValue;
        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
        public bool ShouldSerializevBCST() => vBCST.HasValue;
        public bool ShouldSerializepICMSST() => pICMSST.HasValue;
        public bool ShouldSerializevICMSST() => vICMSST.HasValue;
    }

    public class ICMSSN500 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csosnicms CSOSN { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public decimal? vBCFCPSTRet { get; set; }
        public decimal? pFCPSTRet { get; set; }
        public decimal? vFCPSTRet { get; set; }
        public decimal? pRedBCEfet { get; set; }
        public decimal? vBCEfet { get; set; }
        public decimal? pICMSEfet { get; set; }
        public decimal? vICMSEfet { get; set; }

        public bool ShouldSerializevBCSTRet() => vBCSTRet.HasValue;
        public bool ShouldSerializepST() => pST.HasValue;
        public bool ShouldSerializevICMSSubstituto() => vICMSSubstituto.HasValue;
        public bool ShouldSerializevICMSSTRet() => vICMSSTRet.HasValue;
        public bool ShouldSerializevBCFCPSTRet() => vBCFCPSTRet.HasValue;
        public bool ShouldSerializepFCPSTRet() => pFCPSTRet.HasValue;
        public bool ShouldSerializevFCPSTRet() => vFCPSTRet.HasValue;
        public bool ShouldSerializepRedBCEfet() => pRedBCEfet.HasValue;
        public bool ShouldSerializevBCEfet() => vBCEfet.HasValue;
        public bool ShouldSerializepICMSEfet() => pICMSEfet.HasValue;
        public bool ShouldSerializevICMSEfet() => vICMSEfet.HasValue;
    }

    public class ICMSSN900 : ICMSBasico
    {
        public OrigemMercadoria orig { get; set; }
        public Csosnicms CSOSN { get; set; }
        public DeterminacaoBaseIcms? modBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal? pICMS { get; set; }
        public decimal? vICMS { get; set; }
        public DeterminacaoBaseIcmsSt? modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal? vBCST { get; set; }
        public decimal? pICMSST { get; set; }
        public decimal? vICMSST { get; set; }
        public decimal? pCredSN { get; set; }
        public decimal? vCredICMSSN { get; set; }

        public bool ShouldSerializemodBC() => modBC.HasValue;
        public bool ShouldSerializevBC() => vBC.HasValue;
        public bool ShouldSerializepRedBC() => pRedBC.HasValue;
        public bool ShouldSerializepICMS() => pICMS.HasValue;
        public bool ShouldSerializevICMS() => vICMS.HasValue;
        public bool ShouldSerializemodBCST() => modBCST.HasValue;
        public bool ShouldSerializepMVAST() => pMVAST.HasValue;
        public bool ShouldSerializepRedBCST() => pRedBCST.HasValue;
        public bool ShouldSerializevBCST() => vBCST.HasValue;
        public bool ShouldSerializepICMSST() => pICMSST.HasValue;
        public bool ShouldSerializevICMSST() => vICMSST.HasValue;
        public bool ShouldSerializepCredSN() => pCredSN.HasValue;
        public bool ShouldSerializevCredICMSSN() => vCredICMSSN.HasValue;
    }

    public class ICMSUFDest
    {
        /// <summary>
        /// These amounts are also plain stored values with no rounding, unlike the library's
        /// setters, so partilha figures can differ in the last places from what the library would
        /// serialize.
        /// </summary>
        public decimal vBCUFDest { get; set; }
        public decimal vBCFCPUFDest { get; set; }
        public decimal pFCPUFDest { get; set; }
        public decimal pICMSUFDest { get; set; }
        public decimal pICMSInter { get; set; }
        public decimal pICMSInterPart { get; set; }
        public decimal vFCPUFDest { get; set; }
        public decimal vICMSUFDest { get; set; }
        public decimal vICMSUFRemet { get; set; }
    }
}
