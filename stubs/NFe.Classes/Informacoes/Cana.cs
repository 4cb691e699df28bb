// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes.Cana): the <cana> block type, which the project only passes along.
namespace NFe.Classes.Informacoes.Cana
{
    /// <summary>
    /// Empty here, unlike the library's cana, which carries the harvest and daily-supply fields.
    /// </summary>
    public class cana
    {
    }
}
