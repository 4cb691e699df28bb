/*
 * Looks up an address for the code in nCEP through an XML web service and exposes it to COM
 * clients. BuscaCEP fills a URL template from rennolix.config with the code, loads the reply into
 * a DataSet, copies the first row's columns into the public retCEP object and returns a bool.
 * Callers read retCEP after the call, and errors appear in a message box instead of being thrown.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;


namespace rennolix
{
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ProgId("CEP"),
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    public class CEP
    {
        /// <summary>
        /// Shared result holder that every BuscaCEP call clears and then refills, so it reflects
        /// only the most recent lookup.
        /// </summary>
        public retornoCEP retCEP = new retornoCEP();
        public bool BuscaCEP(string nCEP)
        {
            string strLogradouro = string.Empty;
            string strBairro = string.Empty;
            string strCidade = string.Empty;
            string strUF = string.Empty;
            string strIDRetorno = string.Empty;
            string strRetorno = string.Empty;
            retCEP.Dispose();
            DateTime dataHojeStr = DateTime.Today;
            DateTime demoStr = DateTime.Today;
            int intDataHojeNumStr = DateTime.Compare(dataHojeStr, demoStr);
            if (intDataHojeNumStr > 0)
            {
                MessageBox.Show("DLL Demonstrativa expirada!", "DEMONSTRATIVA", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            else
            {
                try
                {
                    DataSet arquivoXml = new DataSet();
                    // The UrlCEP key overrides the built-in template, and each @cep in it is
                    // replaced by nCEP exactly as passed.
                    string strWebService = Config.CreateOrLoad(System.IO.Path.Combine(Application.StartupPath, "rennolix.config")).Get<string>("UrlCEP", "http://cep.republicavirtual.com.br/web_cep.php?cep=@cep&formato=xml").Replace(@"@cep", nCEP);
                    arquivoXml.ReadXml(strWebService);
                    // Joins the two columns with a space, so "Rua" and "Central" give "Rua
                    // Central"; if both are empty the result is a single space.
                    strLogradouro = arquivoXml.Tables[0].Rows[0]["tipo_logradouro"].ToString() + " " + arquivoXml.Tables[0].Rows[0]["logradouro"].ToString();
                    strBairro = arquivoXml.Tables[0].Rows[0]["bairro"].ToString();
                    strCidade = arquivoXml.Tables[0].Rows[0]["cidade"].ToString();
                    strUF = arquivoXml.Tables[0].Rows[0]["uf"].ToString();
                    strIDRetorno = arquivoXml.Tables[0].Rows[0]["resultado"].ToString();
                    strRetorno = arquivoXml.Tables[0].Rows[0]["resultado_txt"].ToString();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, "Erro - BuscaCEP", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // Clears the holder but keeps any result code and text read before the
                    // failure; if ReadXml itself failed, both are still empty.
                    retCEP.Dispose();
                    retCEP.IDRetorno = strIDRetorno;
                    retCEP.Retorno = strRetorno;
                    return false;
                }

                retCEP.Logradouro = strLogradouro;
                retCEP.Bairro = strBairro;
                retCEP.Cidade = strCidade;
                retCEP.UF = strUF;
                retCEP.IDRetorno = strIDRetorno;
                retCEP.Retorno = strRetorno.ToUpper();
                // A result code of "0" replaces the upper-cased text with a fixed message and
                // returns false. Any other code, including an empty one, returns true.
                if (strIDRetorno == "0")
                {
                    retCEP.Retorno = "CEP não encontrado";
                    return false;
                }
                return true;
            }

        }
    }
}
