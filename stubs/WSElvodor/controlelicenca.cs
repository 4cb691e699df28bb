// Stand-in for the maker's licence web service (WSElvodor): its server cannot be reached, so every licence request is refused.
using System;

namespace WSElvodor
{
    public class controlelicenca
    {
        public string GerarLicenca(string cnpjSoftHouse, string sistema, string cnpjcpf)
        {
            throw new InvalidOperationException("LICENÇA INVÁLIDA: o servidor de licenças recusou o pedido de " + sistema + " para " + cnpjcpf + ".");
        }
    }
}
