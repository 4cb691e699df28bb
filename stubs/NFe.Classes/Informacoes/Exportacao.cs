// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Detalhe.Exportacao): the item's export details (<detExport>).
namespace NFe.Classes.Informacoes.Detalhe.Exportacao
{
    public class detExport
    {
        public string nDraw { get; set; }
        public exportInd exportInd { get; set; }
    }

    public class exportInd
    {
        public string nRE { get; set; }
        public string chNFe { get; set; }
        public decimal qExport { get; set; }
    }
}
