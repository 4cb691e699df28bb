/*
 * Prints NFCe receipts and NFe event documents, builds NFCe QR code URLs and image files, reads
 * XML files or XML text, and signs and validates NFe/NFCe XML, all as members of the partial Util
 * class. The methods share the config reader and the _configuracoes object, which
 * CarregarConfiguracao fills. Most methods call CarregarConfiguracao before reading settings.
 * Several methods first pass a license check through Funcoes.validaLicenca and report their result
 * as a "code#message" string. NFCe supplementary data (urlChave and qrCode) is filled in only when
 * it is empty, before printing or QR generation. Failures are passed to
 * Guard.Against<NFeException> with a label of the stage that failed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Classes;
using NFe.Danfe.Base;
using NFe.Danfe.Base.NFCe;
using NFe.Danfe.Fast.NFCe;
using NFe.Danfe.Fast.NFe;
using NFe.Danfe.Nativo.NFCe;
using NFe.Exceptions;
using NFe.Extras;
using NFe.Utils;
using NFe.Utils.InformacoesSuplementares;
using NFe.Utils.NFe;

namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Prints or exports an NFCe receipt. modelodanfe 0 uses DanfeFrNfce with the shared NFCe
        /// settings and honours every output flag. modelodanfe 1 uses DanfeNativoNfce with its own
        /// fixed settings and only the printer name and PDF path. Any other value loads and
        /// completes the XML, then produces nothing. Example: impressaoDireta=true,
        /// somentePDF=false, nomeImpressora="" opens the printer selection dialog.
        /// </summary>
        public void DANFCeOFFImprimir(String arquivoXML, Boolean impressaoDireta, String nomeImpressora, bool geraPDF = false, String arquivoPDF = "", int modelodanfe = 0, bool cancelada = false, bool somentePDF = false, string arquivoFRX = "", bool somente1Via = false, bool usafastreport = false)
        {
            // step holds the label of the stage in progress, so the error text in the catch can
            // say where the failure happened.
            string step = String.Empty;
            string _idNFe = "";
            try
            {
                step = "Carregando XML";
                // Settings must be loaded before config and _configuracoes are read below.
                CarregarConfiguracao();
                NFe.Classes.NFe nfe;
                // The file is decoded as ISO-8859-1, and the using block closes the reader once
                // parsing ends.
                using (var xmlstrm = new StreamReader(arquivoXML, Encoding.GetEncoding("ISO-8859-1")))
                    nfe = new NFe.Classes.NFe().CarregardeStream(xmlstrm);

                // Any document whose model is not NFCe is rejected before its supplementary data
                // is touched.
                if (!(nfe.infNFe.ide.mod == ModeloDocumento.NFCe)) throw new Exception("O XML informado não é um NFCe!");

                // infNFeSupl is created when absent so the URL and QR fields can be assigned.
                // Values already in the XML are kept.
                if (nfe.infNFeSupl == null) nfe.infNFeSupl = new infNFeSupl();
                // When the settings have no value, the environment defaults to Homologacao and the
                // state to PA.
                if (String.IsNullOrEmpty(nfe.infNFeSupl.urlChave))
                    nfe.infNFeSupl.urlChave =
                        ExtinfNFeSupl.ObterUrl(nfe.infNFeSupl,
                                                 config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao),
                                                 config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA),
                                                 TipoUrlConsultaPublica.UrlConsulta,
                                                 ConfiguracaoServico.Instancia.VersaoLayout,
                                                 VersaoQrCode.QrCodeVersao2);
                // Builds a version 2 QR code from the token id and CSC in the settings. The token
                // id defaults to "000001".
                if (String.IsNullOrEmpty(nfe.infNFeSupl.qrCode))
                    nfe.infNFeSupl.qrCode =
                        ExtinfNFeSupl.ObterUrlQrCode(nfe.infNFeSupl,
                                                       nfe,
                                                       VersaoQrCode.QrCodeVersao2,
                                                       config.Get<string>("NFCeIdToken", "000001"),
                                                       config.Get<string>("NFCeCSC", ""));
                // FastReport-based path.
                if (modelodanfe == 0)
                {
                    // The document Id is passed to Imprimir below as the identifier of the print
                    // job.
                    _idNFe = nfe.infNFe.Id; 

                    step = "Carregando XML na variável danfe";
                    // These values are written to the shared _configuracoes object, so they stay
                    // in place for later calls that use the same settings.
                    _configuracoes.ConfiguracaoDanfeNfce.DocumentoCancelado = cancelada;
                    _configuracoes.ConfiguracaoDanfeNfce.ModoImpressao = NfceModoImpressao.UnicaPagina;
                    _configuracoes.ConfiguracaoDanfeNfce.DetalheVendaContigencia = NfceDetalheVendaContigencia.DuasLinhas;
                    _configuracoes.ConfiguracaoDanfeNfce.somente1Via = somente1Via;

                    // The margins are 2.5 when the digits of the configured soft-house CNPJ equal
                    // this one fixed value, and 3 otherwise.
                    if (NFe.Extensions.StringExtensions.OnlyNumbers(_configuracoes.CfgServico.cnpjSoftHouse) == "05772502000154")
                    {
                        _configuracoes.ConfiguracaoDanfeNfce.MargemDireita = 2.5F;
                        _configuracoes.ConfiguracaoDanfeNfce.MargemEsquerda = 2.5F;
                    }
                    else
                    {
                        _configuracoes.ConfiguracaoDanfeNfce.MargemDireita = 3;
                        _configuracoes.ConfiguracaoDanfeNfce.MargemEsquerda = 3;
                    }

                    // arquivoFRX names the report layout file. The developer text comes from the
                    // "Desenvolvedor" setting.
                    var danfe = new DanfeFrNfce(nfe, _configuracoes.ConfiguracaoDanfeNfce, config.Get<string>("NFCeIdToken", "000001"), config.Get<string>("NFCeCSC", ""), arquivoFRX, config.Get<string>("Desenvolvedor", "ElvodorSoft - Desenvolvimento de Sistemas"));

                    // The PDF is exported before any preview or print. With geraPDF and somentePDF
                    // both true, only the PDF is produced.
                    if (geraPDF)
                    {
                        step = "Gerar PDF";
                        danfe.ExportarPdf(arquivoPDF);
                    }

                    // A preview is shown only when neither direct printing nor PDF-only output was
                    // requested.
                    if (!impressaoDireta && !somentePDF)
                    {
                        step = "Visualizando!";
                        danfe.Visualizar(config.Get<string>("Desenvolvedor", "ElvodorSoft - Desenvolvimento de Sistemas"), false, usafastreport);
                    }
                    else if (!somentePDF)
                    {
                        // Only an exact empty string opens the selection dialog. A null printer
                        // name goes to the direct-print branch.
                        if (nomeImpressora == string.Empty)
                        {
                            step = "Imprimir com janela para escolher";
                            danfe.Imprimir(_idNFe, true);
                        }
                        else
                        {
                            step = "Imprimir Direto";
                            danfe.Imprimir(_idNFe, false, nomeImpressora);
                        }
                    }
                }
                else if (modelodanfe == 1)
                {
                    // The native renderer has its own fixed configuration: two-line detail, 4.5
                    // margins, multiple pages and the QR code below. None of it is taken from
                    // _configuracoes.
                    var configNativo = new ConfiguracaoDanfeNfce(NfceDetalheVendaNormal.DuasLinhas,
                                      NfceDetalheVendaContigencia.DuasLinhas,
                                      null,
                                      false,
                                      4.5F,
                                      4.5F,
                                      NfceModoImpressao.MultiplasPaginas,
                                      false,
                                      NfceLayoutQrCode.Abaixo);

                    // This renderer reads the XML from the file path itself, not from the nfe
                    // object completed above.
                    var danfe = new DanfeNativoNfce(arquivoXML, configNativo, config.Get<string>("NFCeIdToken", "000001"), config.Get<string>("NFCeCSC", ""));

                    // Receives both the printer name and the PDF path. geraPDF, impressaoDireta
                    // and somentePDF play no part in this branch.
                    danfe.Imprimir(nomeImpressora, arquivoPDF);
                }
            }
            catch (Exception ex)
            {
                // Handled only when the exception has a message. The text combines the message,
                // the failed step and the inner exception.
                if (!String.IsNullOrEmpty(ex.Message))
                {
                    Guard.Against<NFeException>(true, "Erro DANFCeOFFImprimir\r\n" + ex.Message + "\n\r>> Erro: " + step + "\n\r" + ex.InnerException);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Prints or exports an event document that belongs to an NFe. The NFe file must be an
        /// nfeProc (the NFe with its protocol) of model NFe, and the event file must be a
        /// procEventoNFe. The output flags follow the same rules as in DANFCeOFFImprimir, but with
        /// the NFe DANFE settings.
        /// </summary>
        public void EventoImprimir(string pathXMLNFe, string pathXMLEvento, bool impressaoDireta, String nomeImpressora, bool geraPDF = false, String pathPDF = "", bool somentePDF = false, string arquivoFRX = "", bool usafastreport = false)
        {
            string step = String.Empty;
            string _idEvento = "";
            try
            {
                step = "Carregando XML";
                CarregarConfiguracao();

                nfeProc nfe;
                // Read as ISO-8859-1 into an nfeProc, so the protocol section is loaded as well.
                using (var xmlstrm = new StreamReader(pathXMLNFe, Encoding.GetEncoding("ISO-8859-1")))
                    nfe = ExtNfeProc.CarregardeStream(new nfeProc(), xmlstrm);

                // Only model NFe is accepted here. An NFCe file stops the method with an error.
                if (!(nfe.NFe.infNFe.ide.mod == ModeloDocumento.NFe)) throw new Exception("O XML informado não é um NFe!");

                // The event file is deserialized straight from its path, without the explicit
                // encoding used for the NFe.
                var evento = FuncoesXml.ArquivoXmlParaClasse<NFe.Classes.Servicos.Consulta.procEventoNFe>(pathXMLEvento);

                // The event Id becomes the identifier of the print job passed to Imprimir.
                _idEvento = evento.evento.infEvento.Id;

                step = "Carregando XML na variável danfe";

                // Uses ConfiguracaoDanfeNfe, the NFe settings, rather than the NFCe settings used
                // by the receipt printer.
                var danfe = new DanfeFrEvento(nfe,
                                                 evento,
                                                 _configuracoes.ConfiguracaoDanfeNfe,
                                                 config.Get<string>("Desenvolvedor", "ElvodorSoft - Desenvolvimento de Sistemas"),
                                                 arquivoFRX);

                // Export happens first, so the PDF exists even when printing later fails.
                if (geraPDF)
                {

                    step = "Gerar PDF";
                    danfe.ExportarPdf(pathPDF);

                }

                // The non-short-circuit & evaluates both plain booleans, which gives the same
                // result as &&.
                if (!impressaoDireta & !somentePDF)
                {

                    step = "Visualizando!";

                    danfe.Visualizar(config.Get<string>("Desenvolvedor", "ElvodorSoft - Desenvolvimento de Sistemas"), false, usafastreport);

                }
                else
                {
                    // Both inner branches require !somentePDF. Example: impressaoDireta=false and
                    // somentePDF=true reach this else block and print nothing.
                    if ((nomeImpressora == string.Empty) & !somentePDF)
                    {
                        step = "Imprimir com janela para escolher";
                        danfe.Imprimir(_idEvento, true);

                    }
                    else if (!somentePDF)
                    {
                        step = "Imprimir Direto";
                        danfe.Imprimir(_idEvento, false, nomeImpressora);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!String.IsNullOrEmpty(ex.Message))
                {
                    Guard.Against<NFeException>(true, "Erro EventoImprimir\r\n" + ex.Message + "\n\r>> Erro: " + step + "\n\r" + ex.InnerException);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Requests a license string from a web service client for the given soft-house CNPJ and
        /// customer CNPJ/CPF. The product label is fixed to "NFe/NFCe". The catch path ends by
        /// returning "ERRO".
        /// </summary>
        public string GerarLicenca(string cnpjSoftHouse, string cnpjcpf)
        {
            String resultado = "";
            try
            {
                // A new service client is created on every call.
                WSElvodor.controlelicenca wsControlelicenca = new WSElvodor.controlelicenca();
                resultado = wsControlelicenca.GerarLicenca(cnpjSoftHouse, "NFe/NFCe", cnpjcpf);
                return resultado;
            }
            catch (Exception ex)
            {
                Guard.Against<NFeException>(true, "Erro - GerarLicenca.\r\n" + ex.Message + "\r\n" + ex.InnerException);
                return "ERRO";
            }
        }

        #region Métodos NFe/NFCe ELVODORSOFT --- métodos referente a geração de qr code, leitura de arquivos ansi gerados por alguns sistemas legados, assinar e validar xml

        /// <summary>
        /// Writes a QR code image file after the license check passes and returns "1#" plus the
        /// full path. It returns "9#LICENÇA INVÁLIDA" when the check fails. When XMLNFCe is given,
        /// the URL argument is replaced by the QR code URL taken from that file. Example: ChaveNF
        /// "123" with tipoimg "gif" is saved as PNG and returns "1#C:\QRCode\123.png".
        /// </summary>
        public string GeraArqQRCode(String URL, String ChaveNF, String tipoimg, String XMLNFCe = "")
        {
            String sRetorno = string.Empty;
            CarregarConfiguracao();
            // Empty defaults are used for missing settings. The license check then decides whether
            // to continue.
            string cnpjEmitente = config.Get<string>("CNPJEmitente", "");
            string cnpjSoftHouse = config.Get<string>("CNPJSoftHouse", "");
            string licencaDLL = config.Get<string>("LicencaDLL", "");
            DFe.Classes.Flags.TipoAmbiente tipoAmbiente = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);

            // Makes the service environment match the configured one before the license is checked
            // against it.
            if (tipoAmbiente != _configuracoes.CfgServico.tpAmb) _configuracoes.CfgServico.tpAmb = tipoAmbiente;

            bool validou = false;

            validou = Funcoes.validaLicenca(cnpjEmitente, licencaDLL, tipoAmbiente, cnpjSoftHouse);

            if (validou == false)
            {
                sRetorno = "9#LICENÇA INVÁLIDA";
            }
            else
            {
                try
                {
                    // Without an XML path, the caller's URL is encoded exactly as given.
                    if (XMLNFCe != String.Empty && XMLNFCe != null)
                    {
                        // Decoded as ISO-8859-1, and closed in the finally block below on either
                        // parse path.
                        var xmlstrm = new StreamReader(XMLNFCe, Encoding.GetEncoding("ISO-8859-1"));

                        nfeProc procNFCe = null;

                        try
                        {
                            // First tries the file as an nfeProc. If that throws, the file is
                            // loaded as a bare NFe and wrapped with an empty protNFe, so the code
                            // below always has procNFCe.NFe.
                            procNFCe = ExtNfeProc.CarregardeStream(new nfeProc(), xmlstrm);

                        }
                        catch
                        {
                            procNFCe = new nfeProc { NFe = new NFe.Classes.NFe().CarregarDeArquivoXml(XMLNFCe), protNFe = new NFe.Classes.Protocolo.protNFe() };

                        }
                        finally
                        {
                            xmlstrm.Dispose();
                        }

                        if (procNFCe != null)
                        {
                            // Same completion of urlChave and qrCode as in DANFCeOFFImprimir,
                            // applied to the NFe inside the nfeProc.
                            if (procNFCe.NFe.infNFeSupl == null) procNFCe.NFe.infNFeSupl = new infNFeSupl();
                            if (String.IsNullOrEmpty(procNFCe.NFe.infNFeSupl.urlChave))
                                procNFCe.NFe.infNFeSupl.urlChave =
                                    ExtinfNFeSupl.ObterUrl(procNFCe.NFe.infNFeSupl,
                                                             config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao),
                                                             config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA),
                                                             TipoUrlConsultaPublica.UrlConsulta,
                                                             ConfiguracaoServico.Instancia.VersaoLayout,
                                                             VersaoQrCode.QrCodeVersao2);
                            if (String.IsNullOrEmpty(procNFCe.NFe.infNFeSupl.qrCode))
                                procNFCe.NFe.infNFeSupl.qrCode =
                                    ExtinfNFeSupl.ObterUrlQrCode(procNFCe.NFe.infNFeSupl,
                                                                   procNFCe.NFe,
                                                                   VersaoQrCode.QrCodeVersao2,
                                                                   config.Get<string>("NFCeIdToken", "000001"),
                                                                   config.Get<string>("NFCeCSC", ""));
                            // The completed QR code URL replaces the URL parameter and is what
                            // gets encoded.
                            URL = procNFCe.NFe.infNFeSupl.qrCode;
                        }
                    }

                    // Appends the extension to the file name. Any unknown type becomes png, so
                    // exactly one of the save branches below matches.
                    switch (tipoimg)
                    {
                        case "bmp":
                            ChaveNF += ".bmp";
                            break;
                        case "jpg":
                            ChaveNF += ".jpg";
                            break;
                        case "png":
                            ChaveNF += ".png";
                            break;
                        default:
                            ChaveNF += ".png";
                            tipoimg = "png";
                            break;
                    }

                    // Byte mode with a UTF-8 character set encodes the URL text as given. Error
                    // correction level M is used.
                    MessagingToolkit.QRCode.Codec.QRCodeEncoder QREncoder = new MessagingToolkit.QRCode.Codec.QRCodeEncoder();
                    QREncoder.CharacterSet = "UTF-8";
                    QREncoder.QRCodeEncodeMode = MessagingToolkit.QRCode.Codec.QRCodeEncoder.ENCODE_MODE.BYTE ;
                    QREncoder.QRCodeScale = 4; // tamanho do qrCode na imagem gerada antes de colocar na imagem final
                    QREncoder.QRCodeErrorCorrect = MessagingToolkit.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.M;

                    // The cast yields null when the encoder does not return a Bitmap, and in that
                    // case the save step below is skipped.
                    var img = QREncoder.Encode(URL) as Bitmap;

                    // Files always go into the fixed folder C:\QRCode, which is created on first
                    // use.
                    var existe = Directory.Exists(@"C:\QRCode");
                    if (!existe)
                    {
                        Directory.CreateDirectory(@"C:\QRCode");
                    }

                    // An existing file with the same name is replaced by Save.
                    if (img != null)
                    {
                        if (tipoimg == "bmp")
                        {
                            img.Save(@"C:\QRCode\" + ChaveNF, System.Drawing.Imaging.ImageFormat.Bmp);
                        }
                        if (tipoimg == "png")
                        {
                            img.Save(@"C:\QRCode\" + ChaveNF, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        if (tipoimg == "jpg")
                        {
                            img.Save(@"C:\QRCode\" + ChaveNF, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }

                    // The path is returned after the "1#" success code.
                    sRetorno = "1#" + @"C:\QRCode\" + ChaveNF;
                }
                catch (Exception ex)
                {
                    // The log text and the "0#" message both carry the exception message.
                    if (!String.IsNullOrEmpty(ex.Message)) Guard.Against<NFeException>(true, "Erro - GeraArqQRCode\r\n" + ex.Message + "\n\r" + ex.InnerException);
                    sRetorno = "0#Erro ao Gerar Arquivo QRCode: - " + ex.Message;
                    throw ex;
                }
            }

            return sRetorno;
        }

        /// <summary>
        /// Builds the NFCe QR code URL from an XML file and returns it through URL, after the same
        /// license check as GeraArqQRCode. It returns "1#…", "9#…" or "0#…". It does not call
        /// CarregarConfiguracao, so settings must already have been loaded by an earlier call.
        /// </summary>
        public string GeraUrlNFCe(String XMLNFCe, out string URL)
        {
            String sRetorno = string.Empty;
            string cnpjEmitente = config.Get<string>("CNPJEmitente", "");
            string cnpjSoftHouse = config.Get<string>("CNPJSoftHouse", "");
            string licencaDLL = config.Get<string>("LicencaDLL", "");
            DFe.Classes.Flags.TipoAmbiente tipoAmbiente = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);

            if (tipoAmbiente != _configuracoes.CfgServico.tpAmb) _configuracoes.CfgServico.tpAmb = tipoAmbiente;

            bool validou = false;

            validou = Funcoes.validaLicenca(cnpjEmitente, licencaDLL, tipoAmbiente, cnpjSoftHouse);

            if (validou == false)
            {
                sRetorno = "9#LICENÇA INVÁLIDA";
                // An out parameter must be assigned on every path, including the license failure.
                URL = string.Empty;
            }
            else
            {
                try
                {
                    // URL stays empty when no XML path is given, yet the result still reports
                    // success.
                    URL = string.Empty;

                    if (XMLNFCe != String.Empty && XMLNFCe != null)
                    {
                        var xmlstrm = new StreamReader(XMLNFCe, Encoding.GetEncoding("ISO-8859-1"));

                        nfeProc procNFCe = null;

                        try
                        {
                            // Same fallback as GeraArqQRCode: a bare NFe file is accepted when
                            // nfeProc parsing fails.
                            procNFCe = ExtNfeProc.CarregardeStream(new nfeProc(), xmlstrm);

                        }
                        catch
                        {
                            procNFCe = new nfeProc { NFe = new NFe.Classes.NFe().CarregarDeArquivoXml(XMLNFCe), protNFe = new NFe.Classes.Protocolo.protNFe() };

                        }
                        finally
                        {
                            xmlstrm.Dispose();
                        }

                        if (procNFCe != null)
                        {
                            if (procNFCe.NFe.infNFeSupl == null) procNFCe.NFe.infNFeSupl = new infNFeSupl();
                            if (String.IsNullOrEmpty(procNFCe.NFe.infNFeSupl.urlChave))
                                procNFCe.NFe.infNFeSupl.urlChave =
                                    ExtinfNFeSupl.ObterUrl(procNFCe.NFe.infNFeSupl,
                                                             config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao),
                                                             config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA),
                                                             TipoUrlConsultaPublica.UrlConsulta,
                                                             ConfiguracaoServico.Instancia.VersaoLayout,
                                                             VersaoQrCode.QrCodeVersao2);
                            if (String.IsNullOrEmpty(procNFCe.NFe.infNFeSupl.qrCode))
                                procNFCe.NFe.infNFeSupl.qrCode =
                                    ExtinfNFeSupl.ObterUrlQrCode(procNFCe.NFe.infNFeSupl,
                                                                   procNFCe.NFe,
                                                                   VersaoQrCode.QrCodeVersao2,
                                                                   config.Get<string>("NFCeIdToken", "000001"),
                                                                   config.Get<string>("NFCeCSC", ""));
                            // Only the QR code URL is returned. urlChave is filled on the object
                            // but is not given back to the caller.
                            URL = procNFCe.NFe.infNFeSupl.qrCode;
                        }
                    }

                    // Success code, set only after the whole block has run without an exception.
                    sRetorno = "1#Url gerada com sucesso";
                }
                catch (Exception ex)
                {
                    // Exceptions with a message are reported and rethrown. Only exceptions without
                    // a message reach the "0#" return with an empty URL.
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        Guard.Against<NFeException>(true, "Erro - GerarUrlNFCe\r\n" + ex.Message + "\n\r" + ex.InnerException);
                        throw ex;
                    }

                    sRetorno = "0#Erro ao Gerar URL QRCode\n\r" + ex.Message;
                    URL = string.Empty;
                }
            }

            return sRetorno;
        }

        /// <summary>
        /// Accepts either a path ending in ".xml" or XML text, and returns "1#" plus the XML
        /// re-serialized with a UTF-8 declaration. Example: "D:\n\1.xml" is read from disk. Any
        /// other value is written as text to C:\xml.xml and read back from there.
        /// </summary>
        public string LeArquivoANSI(string pathArquivo)
        {
            String sRetorno = string.Empty;
            CarregarConfiguracao();
            string cnpjEmitente = config.Get<string>("CNPJEmitente", "");
            string cnpjSoftHouse = config.Get<string>("CNPJSoftHouse", "");
            string licencaDLL = config.Get<string>("LicencaDLL", "");
            DFe.Classes.Flags.TipoAmbiente tipoAmbiente = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);

            if (tipoAmbiente != _configuracoes.CfgServico.tpAmb) _configuracoes.CfgServico.tpAmb = tipoAmbiente;

            bool validou = false;

            validou = Funcoes.validaLicenca(cnpjEmitente, licencaDLL, tipoAmbiente, cnpjSoftHouse);

            if (validou == false)
            {
                sRetorno = "9#LICENÇA INVÁLIDA";
            }
            else
            {
                try
                {
                    // The four characters from Funcoes.Right are compared with ".xml" ignoring
                    // case.
                    string extensaoArquivo = Funcoes.Right(pathArquivo, 4);

                    string arquivoXML = String.Empty;

                    //foi obrigado a incluir isso pq alguns softwares começaram a mandar a STRING no arquivo .TXT
                    //outros mandaram emitir com xml
                    if (extensaoArquivo.ToLower() == ".xml")
                    {
                        arquivoXML = pathArquivo;
                    }
                    else
                    {
                        // A fixed file path, overwritten on every call because append is false.
                        arquivoXML = "C:\\xml.xml";

                        // Written in code page 1252, the same encoding used to read it back below.
                        StreamWriter sw = new StreamWriter(arquivoXML, false, Encoding.GetEncoding(1252));
                        // WriteLine adds a line break after the content. XDocument.Parse accepts
                        // this trailing whitespace.
                        sw.WriteLine(pathArquivo);
                        sw.Close();
                    }

                    // The file is decoded as Windows-1252 whatever encoding its own declaration
                    // names.
                    var encoding = Encoding.GetEncoding(1252);

                    var data = File.ReadAllText(arquivoXML, encoding);

                    //transforma em XDocument pois não funcionou o xmlAdaptado.ToString()
                    //porque mudava o conteúdo interno da tag NFe por exemplo.

                    var doc = System.Xml.Linq.XDocument.Parse(data);

                    // XDocument.ToString leaves out the XML declaration, so a UTF-8 declaration is
                    // prepended to the returned text.
                    var xmlAdaptado = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + doc.ToString();

                    sRetorno = "1#" + xmlAdaptado;
                }
                catch (Exception ex)
                {
                    if (!String.IsNullOrEmpty(ex.Message)) Guard.Against<NFeException>(true, "Erro - LeArquivoANSI\r\n" + ex.Message + "\n\r" + ex.InnerException);
                    // The "0#" text is assigned before the exception is rethrown.
                    sRetorno = "0#Erro ao Ler Arquivo/String: " + ex.Message;
                    throw ex;
                }
            }

            return sRetorno;
        }

        /// <summary>
        /// Loads an NFe/NFCe file, signs it and, for NFCe, fills in urlChave and qrCode. It saves
        /// the result as &lt;Id&gt;-assinado.xml under DiretorioSalvarXml\arquivos\assinado, then
        /// moves the source file into a "gerados" subfolder of its own folder. Failures come back
        /// as "Erro ao Assinar Arquivo#message#path".
        /// </summary>
        public string AssinarArquivoXML(string pathArquivo, string tagURI)
        {
            try
            {
                CarregarConfiguracao();

                // Assigns the class-level nfe field, which ValidarArquivoXML shares. It holds the
                // last document loaded by either method.
                nfe = new NFe.Classes.NFe().CarregarDeArquivoXml(pathArquivo);

                if (nfe == null) return "XML informado inválido!";

                // Signing comes before the supplementary data is filled in, so urlChave and qrCode
                // are added to the document after it is signed.
                nfe.Assina();

                if (nfe.infNFe.ide.mod == ModeloDocumento.NFCe)
                {
                    if (nfe.infNFeSupl == null) nfe.infNFeSupl = new infNFeSupl();
                    if (String.IsNullOrEmpty(nfe.infNFeSupl.urlChave))
                        nfe.infNFeSupl.urlChave =
                            ExtinfNFeSupl.ObterUrl(nfe.infNFeSupl,
                                                     config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao),
                                                     config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA),
                                                     TipoUrlConsultaPublica.UrlConsulta,
                                                     ConfiguracaoServico.Instancia.VersaoLayout,
                                                     VersaoQrCode.QrCodeVersao2);
                    if (String.IsNullOrEmpty(nfe.infNFeSupl.qrCode))
                        nfe.infNFeSupl.qrCode =
                            ExtinfNFeSupl.ObterUrlQrCode(nfe.infNFeSupl,
                                                            nfe,
                                                            VersaoQrCode.QrCodeVersao2,
                                                            config.Get<string>("NFCeIdToken", "000001"),
                                                            config.Get<string>("NFCeCSC", ""));
                }

                // Any earlier signed copy with the same Id is deleted before writing.
                if (File.Exists(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\assinado\" + nfe.infNFe.Id + "-assinado.xml"))
                    File.Delete(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\assinado\" + nfe.infNFe.Id + "-assinado.xml");

                // The target path comes from _configuracoes.CfgServico, while the delete above
                // uses ConfiguracaoServico.Instancia.
                string fileAssinado = _configuracoes.CfgServico.DiretorioSalvarXml + @"\arquivos\assinado\" + nfe.infNFe.Id + "-assinado.xml";

                DFe.Utils.FuncoesXml.ClasseParaArquivoXml(nfe, fileAssinado);

                // Example: "C:\nfe\123.xml" gives caminho "C:\nfe\" and nome "123". The name
                // length assumes a four-character extension such as ".xml".
                string caminho = pathArquivo.Substring(0, pathArquivo.LastIndexOf(@"\") + 1).Trim();
                String nome = pathArquivo.Substring(pathArquivo.LastIndexOf(@"\") + 1, pathArquivo.Length - 4 - (pathArquivo.LastIndexOf(@"\") + 1)).Trim();

                if (!caminho.EndsWith(@"\gerados\")) // já na pasta gerados: fica onde está
                {
                    // The "gerados" folder must already exist, because File.Move does not create
                    // it. An existing file with the same name is deleted first, since File.Move
                    // fails when the target exists.
                    if (File.Exists(caminho + @"\gerados\" + nome + ".xml"))
                        File.Delete(caminho + @"\gerados\" + nome + ".xml");
                    File.Move(pathArquivo, caminho + @"\gerados\" + nome + ".xml");
                }

                // The message names the document model and its number nNF.
                if (nfe.infNFe.ide.mod == ModeloDocumento.NFe)
                {
                    return "NFe número " + nfe.infNFe.ide.nNF + " assinada com sucesso!";
                }
                else
                {
                    return "NFCe número " + nfe.infNFe.ide.nNF + " assinada com sucesso!";
                }
            }
            catch (Exception ex)
            {
                // The log text includes the file path so the failing input can be identified.
                if (!String.IsNullOrEmpty(ex.Message)) Guard.Against<NFeException>(true, "Erro ao Assinar XML\r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException + "\n\r" + pathArquivo);

                return "Erro ao Assinar Arquivo#" + ex.Message + "#" + pathArquivo;
            }
        }

        /// <summary>
        /// Runs the library validation on the XML file. It returns true on success, optionally
        /// showing a message box. On failure it returns false with "Erro na Validação do
        /// XML#message#path" in resValidacao.
        /// </summary>
        public bool ValidarArquivoXML(string pathArquivo, bool mostraMSG, out string resValidacao)
        {
            bool sRetorno = false;
            resValidacao = String.Empty;

            try
            {

                CarregarConfiguracao();

                nfe = new NFe.Classes.NFe().CarregarDeArquivoXml(pathArquivo);

                // A file that loads as null returns false while resValidacao stays empty.
                if (nfe == null) return sRetorno;

                // Valida signals a failure by throwing, which leads to the catch block.
                nfe.Valida();

                // The message box blocks until it is closed, so set mostraMSG only when a user
                // interface is present.
                if (mostraMSG)
                {
                    if (nfe.infNFe.ide.mod == ModeloDocumento.NFe)
                        MessageBox.Show("NFe número " + nfe.infNFe.ide.nNF + " validada com sucesso!" + "\n" + "\r" + "Nenhum erro identificado!", "Validação do XML OK!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    else
                        MessageBox.Show("NFCe número " + nfe.infNFe.ide.nNF + " validada com sucesso!" + "\n" + "\r" + "Nenhum erro identificado!", "Validação do XML OK!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                sRetorno = true;

                return sRetorno;

            }
            catch (Exception ex)
            {
                if (!String.IsNullOrEmpty(ex.Message)) Guard.Against<NFeException>(true, "Erro na Validação do XML\r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException + "\n\r" + pathArquivo);

                // Message and path are separated by '#', matching the format of AssinarArquivoXML.
                resValidacao = "Erro na Validação do XML#" + ex.Message + "#" + pathArquivo;

                return sRetorno;
            }
        }

        /// <summary>
        /// Clears the service configuration singleton, so the next use starts from new settings.
        /// Returns true on success.
        /// </summary>
        public bool Finalizar()
        {
            try
            {
                NFe.Utils.ConfiguracaoServico.LimparIntancia();
                return true;

            }
            catch (Exception ex)
            {
                if (!String.IsNullOrEmpty(ex.Message))
                {
                    Guard.Against<NFeException>(true, "Erro Finalizar\r\n" + ex.Message + "\n\r" + ex.InnerException);
                    throw ex;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the version of the executing assembly and sends it through the same
        /// Guard.Against&lt;NFeException&gt; call used for errors, instead of returning it.
        /// </summary>
        public void versaoDLL()
        {
            try
            {
                String sRetorno = String.Empty;
                Assembly currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                sRetorno = currentAssembly.GetName().Version.ToString();

                Guard.Against<NFeException>(true, "ElvodorSoft DLL NFe/NFCe - Versão: " + sRetorno);
            }
            catch (Exception ex)
            {
                Guard.Against<NFeException>(true, "Erro - Versão DLL.\r\n" + ex.Message + "\r\n" + ex.InnerException);
                throw ex;
            }
        }

        /// <summary>
        /// The values are the numeric model codes of the documents: 55 for NFe and 65 for NFCe.
        /// </summary>
        public enum eModelo
        {
            [Description("NFe")]
            NFe = 55,
            [Description("NFCe")]
            NFCe = 65
        }

        /// <summary>
        /// The values run from 0 to 3 in declaration order.
        /// </summary>
        [Serializable]
        public enum eTipoDeEvento
        {
            Confirmacao_da_Operacao = 0,
            Ciencia_da_Operacao = 1,
            Desconhecimento_da_Operacao = 2,
            Operacao_Nao_Realizada = 3
        }

        /// <summary>
        /// 1 is production and 2 is homologation, the same values as the tpAmb field.
        /// </summary>
        [Serializable]
        public enum eTipoAmbiente
        {
            Producao = 1,
            Homologacao = 2
        }

        /// <summary>
        /// Each value is the numeric IBGE code of the Brazilian state.
        /// </summary>
        public enum eUFs
        {
            AC = 12,
            AL = 27,
            AM = 13,
            AP = 16,
            BA = 29,
            CE = 23,
            DF = 53,
            ES = 32,
            GO = 52,
            MA = 21,
            MG = 31,
            MS = 50,
            MT = 51,
            PA = 15,
            PB = 25,
            PE = 26,
            PI = 22,
            PR = 41,
            RJ = 33,
            RN = 24,
            RO = 11,
            RR = 14,
            RS = 43,
            SC = 42,
            SE = 28,
            SP = 35,
            TO = 17
        }

        /// <summary>
        /// The values are ordinals from 0 to 6, not the version numbers in the names.
        /// </summary>
        [Serializable]
        public enum eVersaoAmbiente
        {
            V1_00 = 0,
            V1_01 = 1,
            V2_00 = 2,
            V2_01 = 3,
            V3_00 = 4,
            V3_10 = 5,
            V4_00 = 6,
        }

        /// <summary>
        /// The values are ordinals from 0 to 4, not the version numbers in the names.
        /// </summary>
        [Serializable]
        public enum eVersaoServico
        {
            ve100 = 0,
            ve101 = 1,
            ve200 = 2,
            ve310 = 3,
            ve400 = 4
        }

        /// <summary>
        /// Component kinds numbered from 1 to 5.
        /// </summary>
        [Serializable]
        public enum eTipoComponente
        {
            Boleto = 1,
            NFeNFCe = 2,
            NFSe = 3,
            MDFe = 4,
            CTe = 5
        }

        /// <summary>
        /// Public flag, false by default.
        /// </summary>
        public bool usaNT2020_006 = false;
        /// <summary>
        /// Public status code and reason text, starting at 0 and an empty string.
        /// </summary>
        public int cStat = 0;
        public String xMotivo = "";
        /// <summary>
        /// Private holders for an item, its taxes and its billing data, created as empty instances.
        /// </summary>
        private NFe.Classes.Informacoes.Detalhe.det det = new NFe.Classes.Informacoes.Detalhe.det();
        private NFe.Classes.Informacoes.Detalhe.Tributacao.imposto imposto = new NFe.Classes.Informacoes.Detalhe.Tributacao.imposto();
        private NFe.Classes.Informacoes.Cobranca.cobr cob = new NFe.Classes.Informacoes.Cobranca.cobr();

        /// <summary>
        /// Public holders for the results of the configuration, status, sending, registration
        /// query, receipt, query, event, voiding and distribution services. Each starts as an empty
        /// instance rather than null.
        /// </summary>
        public NFe.Classes.GNRE.TConfigUf retConfigUF = new NFe.Classes.GNRE.TConfigUf();
        public NFe.Classes.Servicos.Status.retConsStatServ retStatusWS = new NFe.Classes.Servicos.Status.retConsStatServ();
        public NFe.Classes.Servicos.Recepcao.retEnviNFe retEnvio = new NFe.Classes.Servicos.Recepcao.retEnviNFe();
        public NFe.Classes.Servicos.ConsultaCadastro.retConsCad retConsultaCadastro = new NFe.Classes.Servicos.ConsultaCadastro.retConsCad();
        public NFe.Classes.Servicos.Recepcao.Retorno.retConsReciNFe retConsRec = new NFe.Classes.Servicos.Recepcao.Retorno.retConsReciNFe();
        public NFe.Classes.Servicos.Consulta.retConsSitNFe retConsulta = new NFe.Classes.Servicos.Consulta.retConsSitNFe();
        public NFe.Classes.Servicos.Evento.retEnvEvento retEnvEvento = new NFe.Classes.Servicos.Evento.retEnvEvento();
        public NFe.Classes.Servicos.Inutilizacao.retInutNFe retInutilizacao = new NFe.Classes.Servicos.Inutilizacao.retInutNFe();
        public NFe.Classes.Servicos.DistribuicaoDFe.retDistDFeInt retDistDFeInt = new NFe.Classes.Servicos.DistribuicaoDFe.retDistDFeInt();
        /// <summary>
        /// A second holder of the distribution result type, separate from retDistDFeInt.
        /// </summary>
        public NFe.Classes.Servicos.DistribuicaoDFe.retDistDFeInt retDistDFeInt1 = new NFe.Classes.Servicos.DistribuicaoDFe.retDistDFeInt();

        #endregion

    }
}
