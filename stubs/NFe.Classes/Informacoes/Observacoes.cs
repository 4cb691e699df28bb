// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Observacoes): the <infAdic> block.
namespace NFe.Classes.Informacoes.Observacoes
{
    public class infAdic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
    }
}
