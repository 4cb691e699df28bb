/*
 * Selects or finds X.509 certificates and exposes their details to COM clients. Seleciona uses a
 * picker helper from DFe.Utils, and Selecionar shows a window hosting CertificadoLista. Both leave
 * the chosen certificate's name, serial number, CNPJ and dates as text in the public
 * retCertDigital field and return whether a certificate was chosen. BuscaNome and BuscaNroSerie
 * are hidden from COM. They search the current user's personal store for currently valid signing
 * certificates by subject name or serial number, open the system picker when the key is empty, and
 * return the certificate itself.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Mail;
using NFe.Exceptions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WPFJanela;
using System.Windows;

namespace rennolix
{
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ProgId("CertDigital"),
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    public class CertDigital
    {
        /// <summary>
        /// Refilled by Seleciona or replaced by Selecionar; BuscaNome and BuscaNroSerie never touch
        /// it.
        /// </summary>
        public retornoCertDigital retCertDigital = new retornoCertDigital();
        /// <summary>
        /// Copies the picked certificate's details into retCertDigital. The picker call sits
        /// outside the try, so its exceptions reach the caller unchanged.
        /// </summary>
        public bool Seleciona()
        {
            string strNome = string.Empty;
            string strCNPJ = string.Empty;
            string strNroSerie = string.Empty;
            string strDataInicio = string.Empty;
            string strDataExpira = string.Empty;
            retCertDigital.Dispose();
            X509Certificate2 objCertificado = DFe.Utils.Assinatura.CertificadoDigital.ListareObterDoRepositorio();
            try
            {        //obtém certificado de acordo com sua especificação
                strNome = objCertificado.Subject;
                strCNPJ = objCertificado.GetName();
                // Keeps everything after the first colon, so "ABC:123" becomes "123". With no
                // colon, IndexOf gives -1 and the whole name is kept.
                strCNPJ = strCNPJ.Substring(strCNPJ.IndexOf(":") + 1, strCNPJ.Length - (strCNPJ.IndexOf(":") + 1));
                // - Serial Number
                strNroSerie = objCertificado.SerialNumber;
                // - Data de inicio do certificado
                strDataInicio = objCertificado.GetEffectiveDateString();
                // - Data de Expiração do certificado
                strDataExpira = objCertificado.GetExpirationDateString();
            }
            catch (Exception ex)
            {
                // Any exception with a message goes through Guard and is then rethrown. That
                // includes the NullReferenceException raised when objCertificado is null. Only an
                // exception with an empty message clears the result and returns false.
                if (!string.IsNullOrEmpty(ex.Message)) // inclusão para tratar cancelamento do usuario
                {
                    Guard.Against<NFeException>(true, "Nenhum Certificado Selecionado!\n\r" + ex.Message + "\n\r" + ex.InnerException);

                    throw ex;
                }
                else
                {
                    retCertDigital.Dispose();
                    return false;
                }
            }

            // Fields are copied only after every read has succeeded, so a failure leaves
            // retCertDigital cleared rather than half filled.
            retCertDigital.NomeCertificado = strNome;
            retCertDigital.NumeroSerie = strNroSerie;
            retCertDigital.CNPJ = strCNPJ;
            retCertDigital.DataInicio = strDataInicio;
            retCertDigital.DataExpira = strDataExpira;
            return true;
        }


        /// <summary>
        /// Shows the certificate list control in a fixed-size, centred modal window and takes over
        /// the control's result object once the window closes.
        /// </summary>
        public bool Selecionar()
        {
            try
            {

                retCertDigital.Dispose();
                CertificadoLista certDig = new CertificadoLista();
                WPFJanela.Janela janela = new WPFJanela.Janela
                {
                    Width = 780,
                    Height = 490,
                    TituloJanelaBarra = "Selecione o Certificado Digital",
                    EscSai = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.NoResize
                };
                janela.GradeConteudo.Children.Add(certDig);
                // ShowDialog blocks until the window closes, so the list control's result is final
                // when it is read on the next line.
                janela.ShowDialog();
                // Replaces the field's object instead of copying its values. A reference to
                // retCertDigital taken before this call still points to the cleared object.
                retCertDigital = certDig.retCertDigital;

            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message)) // inclusão para tratar cancelamento do usuario
                {
                    Guard.Against<NFeException>(true, "Nenhum Certificado Selecionado!\n\r" + ex.Message + "\n\r" + ex.InnerException);
                    throw ex;
                }
                else
                {
                    retCertDigital.Dispose();
                    return false;
                }
            }
            return retCertDigital.NumeroSerie != ""; // fechada com Esc sem escolher: nada selecionado
        }

        //Function para passar um parametro de texto e receber o certificado
        [ComVisible(false)]
        public X509Certificate2 BuscaNome(string Nome)
        {
            // Starts as an empty certificate, which is returned when nothing matches or any
            // exception occurs. Callers therefore get an empty object, not null.
            X509Certificate2 X509Certificado = new X509Certificate2();
            try
            {
                // Opens the current user's personal store. OpenExistingOnly makes Open fail if the
                // store does not exist, and the catch turns that into the empty result.
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                // Filters in two steps: first certificates valid at this moment, then those whose
                // key usage allows digital signature. Passing false means no chain validation is
                // done.
                X509Certificate2Collection validos = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection paraAssinatura = validos.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                // An empty name opens the system selection dialog over the filtered list;
                // otherwise the subject distinguished name is searched. In both cases the first
                // match is taken.
                if (Nome == "")
                {
                    X509Certificate2Collection selecionados = X509Certificate2UI.SelectFromCollection(paraAssinatura, "Certificado(s) Digital(is) disponível(is)", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (selecionados.Count == 0)
                    {
                        X509Certificado.Reset();
                        Console.WriteLine("Nenhum certificado escolhido", "Atenção");
                    }
                    else
                        X509Certificado = selecionados[0];
                }
                else
                {
                    X509Certificate2Collection selecionados = paraAssinatura.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (selecionados.Count == 0)
                    {
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o nome informado: " + Nome, "Atenção");
                        X509Certificado.Reset();
                    }
                    else
                        X509Certificado = selecionados[0];
                }
                store.Close();
                return X509Certificado;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return X509Certificado;
            }
        }//BuscaNome

        //Function para passar um parametro de texto e receber o certificado
        [ComVisible(false)]
        public X509Certificate2 BuscaNroSerie(string NroSerie)
        {
            // "xxx" is treated as an empty string, so BuscaNroSerie("xxx") opens the selection
            // dialog instead of searching.
            NroSerie = NroSerie == "xxx" ? string.Empty : NroSerie;
            X509Certificate2 X509Certificado = new X509Certificate2();
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                X509Certificate2Collection validos = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection paraAssinatura = validos.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                if (NroSerie == "")
                {
                    X509Certificate2Collection selecionados = X509Certificate2UI.SelectFromCollection(paraAssinatura, "Certificados Digitais", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (selecionados.Count == 0)
                    {
                        X509Certificado.Reset();
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie, "Atenção");
                    }
                    else
                        X509Certificado = selecionados[0];
                }
                else
                {
                    // Searches the already filtered collection, so an expired certificate, or one
                    // without signature usage, is not found even when the serial number is right.
                    X509Certificate2Collection selecionados = paraAssinatura.Find(X509FindType.FindBySerialNumber, NroSerie, false);
                    if (selecionados.Count == 0)
                    {
                        X509Certificado.Reset();
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie, "Atenção");
                    }
                    else
                        X509Certificado = selecionados[0];
                }
                store.Close();
                return X509Certificado;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return X509Certificado;
            }
        }//BuscaNroSerie

    }
}
