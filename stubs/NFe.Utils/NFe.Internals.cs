// Stand-in for the NF-e library's NFe.Internals (NFe.Internals): conversions between layout codes, names and enums.
using System;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Informacoes.Transporte;
using NFe.Classes.Servicos.Tipos;
using NFe.Utils;

namespace NFe.Internals
{
    public static class Auxiliar
    {
        // "PA" or the IBGE code "15".
        public static Estado EstadoParaEnum(string uf)
        {
            int codigo;
            if (int.TryParse(uf, out codigo))
                return (Estado)codigo;
            return (Estado)Enum.Parse(typeof(Estado), uf.Trim(), true);
        }

        public static string TipoNotaParaString(TipoNFe tipo)
        {
            return tipo == TipoNFe.tnEntrada ? "Entrada" : "Saída";
        }

        public static ModalidadeFrete ModFreteParaEnum(int modFrete)
        {
            return (ModalidadeFrete)modFrete;
        }

        public static string AmbienteParaString(TipoAmbiente ambiente)
        {
            return ((int)ambiente).ToString();
        }

        public static string VersaoServicoParaString(VersaoServico versao)
        {
            return Conversao.VersaoServicoParaString(versao);
        }
    }
}
