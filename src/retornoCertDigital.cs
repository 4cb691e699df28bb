/*
 * Holds the certificate details gathered by CertDigital as five string properties, exposed to COM
 * through a dual interface. Fields start empty and Dispose resets them to empty.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

// Classes a serem utilizadas para converter o arquivo XML em Objetos, e vice-versa
namespace rennolix
{
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ProgId("retornoCertDigital"),
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    public class retornoCertDigital
    {
        private string strCertificado;
        /// <summary>
        /// CertDigital.Selecionar treats an empty value here as no certificate chosen.
        /// </summary>
        private string strNumeroSerie;
        private string strCNPJ;
        /// <summary>
        /// Dates are kept as text produced by the certificate API, not as DateTime values, so
        /// callers must parse them before comparing.
        /// </summary>
        private string strDataInicio;
        private string strDataExpira;

        public retornoCertDigital()
        {
            strCertificado = "";
            strNumeroSerie = "";
            strCNPJ = "";
            strDataInicio = "";
            strDataExpira = "";
        }

        public string NomeCertificado
        {
            get { return strCertificado; }
            set { strCertificado = value; }
        }
        public string NumeroSerie
        {
            get { return strNumeroSerie; }
            set { strNumeroSerie = value; }
        }
        public string CNPJ
        {
            get { return strCNPJ; }
            set { strCNPJ = value; }
        }
        public string DataInicio
        {
            get { return strDataInicio; }
            set { strDataInicio = value; }
        }
        public string DataExpira
        {
            get { return strDataExpira; }
            set { strDataExpira = value; }
        }
        /// <summary>
        /// Only resets the fields and runs only when called explicitly, as CertDigital does before
        /// each selection.
        /// </summary>
        public void Dispose()
        {
            strCertificado = "";
            strNumeroSerie = "";
            strCNPJ = "";
            strDataInicio = "";
            strDataExpira = "";
        }
    }
}
