// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Intermediador): the <infIntermed> block.
namespace NFe.Classes.Informacoes.Intermediador
{
    public class infIntermed
    {
        public string CNPJ { get; set; }
        public string idCadIntTran { get; set; }
    }
}
