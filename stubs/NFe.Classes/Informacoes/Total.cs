// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Total): the <total> block (ICMS and ISSQN totals).
using System.Xml.Serialization;

namespace NFe.Classes.Informacoes.Total
{
    /// <summary>
    /// This stub's total holds only ICMSTot and ISSQNtot; the library's total also carries the
    /// retTrib group of retained federal taxes.
    /// </summary>
    public class total
    {
        public ICMSTot ICMSTot { get; set; }
        public ISSQNtot ISSQNtot { get; set; }
    }

    public class ICMSTot
    {
        public decimal vBC { get; set; }
        public decimal vICMS { get; set; }
        public decimal vICMSDeson { get; set; }
        public decimal vFCPUFDest { get; set; }
        public decimal vICMSUFDest { get; set; }
        public decimal vICMSUFRemet { get; set; }
        public decimal vFCP { get; set; }
        public decimal vBCST { get; set; }
        public decimal vST { get; set; }
        public decimal vFCPST { get; set; }
        public decimal vFCPSTRet { get; set; }
        public decimal vProd { get; set; }
        public decimal vFrete { get; set; }
        public decimal vSeg { get; set; }
        public decimal vDesc { get; set; }
        public decimal vII { get; set; }
        public decimal vIPI { get; set; }
        public decimal vIPIDevol { get; set; }
        public decimal vPIS { get; set; }
        public decimal vCOFINS { get; set; }
        public decimal vOutro { get; set; }
        public decimal vNF { get; set; }
        public decimal vTotTrib { get; set; }
    }

    public class ISSQNtot
    {
        public decimal vServ { get; set; }
        public decimal vBC { get; set; }
        public decimal vISS { get; set; }
        public decimal vPIS { get; set; }
        public decimal vCOFINS { get; set; }
        public string dCompet { get; set; }
        public decimal vDeducao { get; set; }
        public decimal vOutro { get; set; }
        public decimal vDescIncond { get; set; }
        public decimal vDescCond { get; set; }
        public decimal vISSRet { get; set; }
        public RegTribISSQN cRegTrib { get; set; }

        // Optional in the layout (values never zero there); the project always assigns them.
        public bool ShouldSerializevServ() => vServ > 0;
        public bool ShouldSerializevBC() => vBC > 0;
        public bool ShouldSerializevISS() => vISS > 0;
        public bool ShouldSerializevPIS() => vPIS > 0;
        public bool ShouldSerializevCOFINS() => vCOFINS > 0;
        public bool ShouldSerializevDeducao() => vDeducao > 0;
        public bool ShouldSerializevOutro() => vOutro > 0;
        public bool ShouldSerializevDescIncond() => vDescIncond > 0;
        public bool ShouldSerializevDescCond() => vDescCond > 0;
        public bool ShouldSerializevISSRet() => vISSRet > 0;
    }

    public enum RegTribISSQN
    {
        [XmlEnum("1")] RTISSMicroempresaMunicipal = 1,
        [XmlEnum("2")] RTISSEstimativa = 2,
        [XmlEnum("3")] RTISSSociedadeProfissionais = 3,
        [XmlEnum("4")] RTISSCooperativa = 4,
        [XmlEnum("5")] RTISSMEI = 5,
        [XmlEnum("6")] RTISSMEEPP = 6
    }
}
