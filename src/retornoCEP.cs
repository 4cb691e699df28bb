/*
 * Holds the result of CEP.BuscaCEP as six string properties, exposed to COM through a dual
 * interface. Every field starts as an empty string, and Dispose sets them all back to empty.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

// Classes a serem utilizadas para converter o arquivo XML em Objetos, e vice-versa
namespace rennolix
{
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ProgId("retornoCEP"),
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    public class retornoCEP
    {
        /// <summary>
        /// Backs the Logradouro property, which BuscaCEP fills with the joined street type and
        /// name.
        /// </summary>
        private string strEndereco;
        private string strBairro;
        private string strCidade;
        private string strUF;
        /// <summary>
        /// Holds the service's resultado column as text; BuscaCEP treats "0" as not found.
        /// </summary>
        private string stridRetorno;
        private string strRetorno;

        public retornoCEP()
        {
            strEndereco = "";
            strBairro = "";
            strCidade = "";
            strUF = "";
            stridRetorno = "";
            strRetorno = "";
        }

        public string Logradouro
        {
            get { return strEndereco; }
            set { strEndereco = value; }
        }
        public string Bairro
        {
            get { return strBairro; }
            set { strBairro = value; }
        }
        public string Cidade
        {
            get { return strCidade; }
            set { strCidade = value; }
        }
        public string UF
        {
            get { return strUF; }
            set { strUF = value; }
        }
        public string IDRetorno
        {
            get { return stridRetorno; }
            set { stridRetorno = value; }
        }
        public string Retorno
        {
            get { return strRetorno; }
            set { strRetorno = value; }
        }
        /// <summary>
        /// Releases nothing and is not IDisposable, so a using block cannot call it. BuscaCEP calls
        /// it at its start and in its error path, after which every property reads "" rather than
        /// null.
        /// </summary>
        public void Dispose()
        {
            strEndereco = "";
            strBairro = "";
            strCidade = "";
            strUF = "";
            stridRetorno = "";
            strRetorno = "";
        }
    }
}
