// Stand-in for the NF-e library's NFe.Utils.Excecoes (NFe.Utils.Excecoes): communication and schema-validation errors.
using System;

namespace NFe.Utils.Excecoes
{
    public class ComunicacaoException : Exception
    {
        public ComunicacaoException(string message) : base(message)
        {
        }
    }

    public class ValidacaoSchemaException : Exception
    {
        public ValidacaoSchemaException(string message) : base(message)
        {
        }
    }
}
