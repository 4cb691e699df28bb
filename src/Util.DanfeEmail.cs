/*
 * Fetches NF-e documents from the distribution service by access key, builds access keys, lists
 * settings, sends e-mail and prints DANFE and DANFCe documents. Each public method first calls
 * CarregarConfiguracao and then reads the shared config and _configuracoes objects. Most methods
 * record their outcome in the shared cStat and xMotivo fields, so callers read those after a call.
 * ConfiguracaoServico.Instancia is a process-wide singleton, and DownloadXML changes it in place.
 * The print methods load the file into an nfeProc, check its model, and pass it to one of two
 * renderers chosen by modelodanfe. If the file is not a processed document, they wrap a bare NFe
 * with an empty protocol instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Services;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;
using DFe.Classes.Flags;
using DFe.Utils;
using DFe.Classes.Entidades;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Servicos.Tipos;
using NFe.Exceptions;
using NFe.Extensions;
using NFe.Utils;
using DFe.Classes.Assinatura;
using NFe.Classes.Informacoes.Transporte;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal;
using NFe.Servicos;
using NFe.Classes;
using DanfeSharp;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Servicos.Evento;

namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Returns false only when the license check fails. Otherwise it returns true whatever
        /// status the service answers, and failures surface as exceptions. ret holds fields joined
        /// by '#': status, response time and reason. Later steps append the document content, the
        /// saved path, or both, e.g. "138#&lt;time&gt;#&lt;reason&gt;#&lt;path&gt;". arquivoXML is
        /// set only when a full procNFe was saved.
        /// </summary>
        public bool DownloadXML(string chaveNFe, string dirXML, out string ret, out string arquivoXML)
        {

            string Etapa = string.Empty;
            ret = string.Empty;
            arquivoXML = string.Empty;

            string arqXMLtmp = string.Empty;
            string retManifestacao = string.Empty;

            // Settings are loaded first so that config and ConfiguracaoServico.Instancia hold
            // current values before the license check reads them.
            CarregarConfiguracao();

            // Define Modelo Documento
            ConfiguracaoServico.Instancia.ModeloDocumento = ModeloDocumento.NFe;

            string CNPJEmit = config.Get<string>("CNPJEmitente", "");
            string cnpjsofthouse = config.Get<string>("CNPJSoftHouse", "");
            string licDLL = config.Get<string>("LicencaDLL", "");
            TipoAmbiente tpamb = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            // The service configuration is shared, so the environment is written only when it
            // differs from the stored one.
            if (tpamb != ConfiguracaoServico.Instancia.tpAmb)
                ConfiguracaoServico.Instancia.tpAmb = tpamb;

            bool licVALIDA = false;
            // The license check runs before the try block. A failure therefore returns false with
            // cStat 9999 instead of raising an exception.
            licVALIDA = NFe.Extras.Funcoes.validaLicenca(CNPJEmit, licDLL, tpamb, cnpjsofthouse);

            if (!licVALIDA)
            {
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                ret = "ERRO";
                arquivoXML = "";
                return false;
            }

            try
            {
                // OnlyNumbers removes mask characters such as dots, slashes and dashes. Both
                // 11-digit and 14-digit values pass the length check below, although the message
                // mentions only 14.
                string cnpj = CNPJEmit.OnlyNumbers();
                if (string.IsNullOrEmpty(cnpj)) throw new Exception("O CNPJ deve ser informado!");
                if (cnpj.Length != 11 && cnpj.Length != 14) throw new Exception("O CNPJ deve conter 14 caracteres!");

                if (string.IsNullOrEmpty(chaveNFe)) throw new Exception("A Chave deve ser informada!");
                // The key must be exactly 44 characters. Its check digit is not verified here.
                if (chaveNFe.Length != 44) throw new Exception("Chave deve conter 44 caracteres!");

                Etapa = "DownloadNF";
                // Set variables
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.ModeloDocumento = ModeloDocumento.NFe;
                ConfiguracaoServico.Instancia.VersaoNFeDistribuicaoDFe = VersaoServico.ve100;
                ConfiguracaoServico.Instancia.cUF = config.Get<Estado>("EstadoEmitente", Estado.PA);

                // Certificate data is cached only for an A3 certificate that has a stored
                // password. Every other case turns caching off.
                if (ConfiguracaoServico.Instancia.Certificado.TipoCertificado == TipoCertificado.A3 && !string.IsNullOrEmpty(ConfiguracaoServico.Instancia.Certificado.Senha))
                    ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = true;
                else
                    ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = false;


                    using (var svc = new ServicosNFe(ConfiguracaoServico.Instancia))
                    {
                        // Queries the distribution service for the document with this access key.
                        // The UF comes from settings, with "RO" as the fallback.
                        var xml = svc.NfeDistDFeInteresse(config.Get<string>("EstadoEmitente", "RO"), cnpj, "0", "0", chaveNFe);

                        svc.Dispose();
                        // The full raw response is deserialized into the shared retDistDFeInt
                        // field, and its cStat and xMotivo become the class status.
                        retDistDFeInt = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.Servicos.DistribuicaoDFe.retDistDFeInt>(xml.RetornoCompletoStr);
                        cStat = retDistDFeInt.cStat;
                        xMotivo = retDistDFeInt.xMotivo;

                        ret = xml.Retorno.cStat.ToString() + "#" + xml.Retorno.dhResp.ToString() + "#" + xml.Retorno.xMotivo;

                        // Only status 138 leads to further work, and only the first entry of
                        // loteDistDFeInt is examined. Any other status leaves ret holding the
                        // service's answer and returns true.
                        if (xml.Retorno.cStat == 138)
                        {
                            // A resNFe schema means only a summary came back. The code then sends
                            // a recipient manifestation and, if it is accepted, asks for the
                            // document again.
                            if (xml.Retorno.loteDistDFeInt[0].schema.Contains("resNFe"))
                            {
                                Etapa = "ManifestacaoDestinatario";
                                // The event time is local time with its UTC offset in the zzz
                                // part, e.g. ending in -03:00.
                                string dhEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                                string str_ret = string.Empty;
                                ManifestacaoDestinatario("1", 1313, cnpj, chaveNFe, dhEvento, "OK", 1, ref str_ret, ref retManifestacao);
                                // The code reads retEnvEvento right after the call, so it relies
                                // on ManifestacaoDestinatario to fill it. A null infEvento skips
                                // the second query, and nothing is saved.
                                if (retEnvEvento.retEvento.infEvento != null)
                                {
                                    // Event statuses 140 and 135 are the only ones treated as
                                    // accepted. Any other status leaves xml holding the summary
                                    // response, so the procNFe check below fails.
                                    if (retEnvEvento.retEvento.infEvento.cStat == 140 || retEnvEvento.retEvento.infEvento.cStat == 135)        
                                    {

                                        Etapa = "DownloadNF";
                                        using (var svc2 = new ServicosNFe(ConfiguracaoServico.Instancia))
                                        {
                                            // Reassigning xml matters because the procNFe check
                                            // below reads this second response.
                                            xml = svc2.NfeDistDFeInteresse(config.Get<string>("EstadoEmitente", "RO"), cnpj, "0", "0", chaveNFe);

                                            svc2.Dispose();
                                            retDistDFeInt = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.Servicos.DistribuicaoDFe.retDistDFeInt>(xml.RetornoCompletoStr);
                                            ret = xml.Retorno.cStat.ToString() + "#" + xml.Retorno.dhResp.ToString() + "#" + xml.Retorno.xMotivo;

                                            // Here ret gains a fourth field holding the first
                                            // entry's XmlNfe content.
                                            ret = ret + "#" + xml.Retorno.loteDistDFeInt[0].XmlNfe;
                                        }
                                    }
                                }
                            }
                            // The status is checked again because xml may now hold the second
                            // response. A procNFe schema means the full processed document is
                            // present.
                            if (xml.Retorno.cStat == 138 && xml.Retorno.loteDistDFeInt[0].schema.Contains("procNFe"))
                            {
                                // The main copy always goes under
                                // DiretorioSalvarXml\arquivos\DownloadNFe, named after the key.
                                // Any older file with that name is deleted before writing.
                                string filePath = ConfiguracaoServico.Instancia.DiretorioSalvarXml + "\\arquivos\\DownloadNFe\\" + chaveNFe + "-procNFe.xml";
                                if (File.Exists(filePath))
                                {
                                    File.Delete(filePath);
                                }
                                // A second copy is written only when dirXML is given, and any
                                // older file there is removed first.
                                if (!string.IsNullOrEmpty(dirXML))
                                {
                                    arqXMLtmp = dirXML + "\\" + chaveNFe + "-procNFe.xml";
                                    if (File.Exists(arqXMLtmp))
                                    {
                                        File.Delete(arqXMLtmp);
                                    }
                                }

                            XmlDocument xmlDocument = new XmlDocument();
                            // XmlNfe holds gzip-compressed content, which DecompressGZip turns
                            // back into XML text before it is parsed.
                            xmlDocument.LoadXml(NFe.Extras.FuncoesNfe.DecompressGZip(xml.Retorno.loteDistDFeInt[0].XmlNfe));
                            // All attributes of the root element are removed before the text is
                            // deserialized into nfeProc.
                            xmlDocument.DocumentElement.RemoveAllAttributes();
                             nfeProc proc = NFe.Extras.FuncoesNfe.DeserializarNFe<nfeProc>(xmlDocument.OuterXml);
                             // The object is serialized back to disk, so the saved file is the
                             // library's output and not the downloaded text.
                             FuncoesXml.ClasseParaArquivoXml<nfeProc>(proc, filePath);
                            if (!string.IsNullOrEmpty(dirXML))
                                FuncoesXml.ClasseParaArquivoXml<nfeProc>(proc, arqXMLtmp);

                            // When a dirXML copy exists it becomes the reported path. ret,
                            // however, always ends with the DiretorioSalvarXml path.
                            arquivoXML = filePath;
                            if (!string.IsNullOrEmpty(dirXML))
                                arquivoXML = arqXMLtmp;

                            ret = ret + "#" + filePath;
                        }
                        }
                    }                

             }
                catch (NFe.Utils.Excecoes.ComunicacaoException ex)
                {

                    // Each handler sets its own status code (9000 communication, 9100 schema, 9998
                    // anything else) and a ret of the form kind#message#key before the error is
                    // reported and rethrown.
                    cStat = 9000;
                    xMotivo = ex.Message;
                    ret = "Erro Comunicação#" + ex.Message + "#" + chaveNFe;
                    Guard.Against<NFeException>(true, "Erro no DownloadXML Comunicação\r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException);
                 
                    throw ex;

                }
            catch (NFe.Utils.Excecoes.ValidacaoSchemaException ex)
            {

                cStat = 9100;
                xMotivo = ex.Message;
                ret = "Erro Schema#" + ex.Message + "#" + chaveNFe;
                Guard.Against<NFeException>(true, "Erro no DownloadXML Schema\r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException );
                throw ex;

            }
                catch (Exception ex)
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    ret = "Erro#" + ex.Message + "#" + chaveNFe;


                // Guard.Against is called only for a non-empty message. The throw on the next line
                // follows in either case.
                if (!string.IsNullOrEmpty(ex.Message))
                    Guard.Against<NFeException>(true,"Erro - DownloadXML\r\n" + ex.Message + "\n\r" + ex.InnerException + "\r\n" + chaveNFe);
                throw ex;
                }
            return true;        
        }

        /// <summary>
        /// Builds an access key from its parts through ChaveFiscal.ObterChave and returns the check
        /// digit separately in cDV. cUF is a numeric code given as text and goes through Int16
        /// before the cast to Estado, so "15" becomes (Estado)15. A non-numeric code throws
        /// FormatException.
        /// </summary>
        public string ChaveAcessoNFe(string cUF, string dtEmissao, string cnpjEmissor, int modelo, int serie, int noNFe, int tpEmis, int codNum, out int cDV)
        {
            // DateTimeOffset.Parse accepts text with an offset. LocalDateTime then converts it to
            // this machine's time zone before it reaches ObterChave.
            DateTimeOffset dataEmiss = DateTimeOffset.Parse(dtEmissao);

            DadosChaveFiscal chaveFiscal = ChaveFiscal.ObterChave((Estado)Convert.ToInt16(cUF), dataEmiss.LocalDateTime,
                cnpjEmissor, (ModeloDocumento)modelo, serie, noNFe, tpEmis, codNum);

            cDV = chaveFiscal.DigitoVerificador;
            return chaveFiscal.Chave;
        }

        /// <summary>Calcula a chave de acesso pelo método modulo11</summary>
        /// <param name="chave">Chave com 43 dígitos</param>
        /// <returns>DV da chave de acesso</returns>
        private int DigitoModulo11(string chave)
        {
            // The weights run 2 to 9 and repeat, and they are applied from the rightmost digit
            // leftward. There are 43 of them, which is why longer input is rejected. Worked
            // example: for "12", 2×2 + 1×3 = 7, and 70 % 11 = 4, so the digit is 4.
            int[] freqPeso = { 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9,
                                2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9,
                                2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4 };

            if (chave.Length > 43)
                throw new Exception("Número não suportado pela função!");

            var soma = 0;
            var peso = 0;

            for (var i = chave.Length - 1; i >= 0; i--)
            {
                // Any non-digit character makes Convert.ToInt32 throw FormatException.
                soma += Convert.ToInt32(chave[i].ToString()) * freqPeso[peso];
                peso++;
            }

            // (soma × 10) % 11 equals 11 − (soma % 11) for remainders 2 to 10. A remainder of 0
            // gives 0, and a remainder of 1 gives 10, which the next check turns into 0.
            var resto = (soma * 10) % 11;

            if (resto >= 10)
                resto = 0;

            return resto;
        }

        /// <summary>
        /// Returns "label: value" lines built straight from application settings for display. It
        /// does not call CarregarConfiguracao, so it shows stored settings and not the loaded
        /// configuration.
        /// </summary>
        public static IEnumerable<string> GetConfiguracao()
        {
            ModeloDocumento modeloDocumento;

            // The TryParse results are ignored, so a name that does not parse leaves the enum at
            // its zero value.
            Enum.TryParse(rennolix.Properties.Settings.Default.modelo_documento, out modeloDocumento);

            TipoAmbiente tipoAmbiente;

            Enum.TryParse(rennolix.Properties.Settings.Default.tipo_ambiente, out tipoAmbiente);

            TipoEmissao tpEmiss;

            Enum.TryParse(rennolix.Properties.Settings.Default.tipo_emissao, out tpEmiss);

            // Only the exact text "1" counts as "Sim". Anything else, including an empty value,
            // shows "Não".
            var salvar = rennolix.Properties.Settings.Default.salvar_xml_servicos == "1" ? "Sim" : "Não";

            // The password line is a fixed mask and never reads the stored password.
            var result = new List<string>
            {
                "Salvar arquivo XML: " + salvar,
                "Caminho do certificado digital (.pfx): " + rennolix.Properties.Settings.Default.certificado_arquivo,
                "Serial do certificado digital: " + rennolix.Properties.Settings.Default.certificado_serial,
                "Senha certificado digital: **********",
                "Caminho do arquivo XML: " + rennolix.Properties.Settings.Default.diretorio_xml,
                "Caminho dos arquivos .xsd: " + rennolix.Properties.Settings.Default.diretorio_schemas,
                "Estado Emitente: " + rennolix.Properties.Settings.Default.estado_emitente,
                "Modelo do documento: " + modeloDocumento,
                "Tempo de resposta esperado: " + rennolix.Properties.Settings.Default.time_out,
                "Ambiente: " + tipoAmbiente.Descricao(),
                "Tipo de emissão: " + tpEmiss.Descricao()
            };

            return result;
        }


        /// <summary>
        /// Null, empty or whitespace input gives "". Otherwise the text is trimmed and then
        /// lowercased with the current culture, so " SP " gives "sp".
        /// </summary>
        private static string ConvertToLower(string str)
        {
            return string.IsNullOrWhiteSpace(str) ? "" : str.Trim().ToLower();
        }

        /// <summary>
        /// Sends one message to emailDest, with the CC list and any existing attachment files,
        /// using the SMTP settings in _configuracoes. Returns true once Enviar returns. Errors are
        /// reported and rethrown, and only an exception with an empty message yields false. The ref
        /// arrays are read but never replaced.
        /// </summary>
        public bool EmailEnviar(string emailDest, string assunto, string msg, ref string[] anexos, ref string[] emailCC)
        {

            try
            {
                CarregarConfiguracao();

                //Configuração do Email Enviador 
                string smtpEnvio = _configuracoes.ConfiguracaoEmail.ServidorSmtp;
                int portaEnvio = _configuracoes.ConfiguracaoEmail.Porta;
                int timeoutEnvio = _configuracoes.ConfiguracaoEmail.Timeout;
                string emailEnvio = _configuracoes.ConfiguracaoEmail.Email;
                string senhaEnvio = _configuracoes.ConfiguracaoEmail.Senha;
                string emailresposta = _configuracoes.ConfiguracaoEmail.eMailResposta;

                bool ssl = _configuracoes.ConfiguracaoEmail.Ssl;
                bool assincrono = _configuracoes.ConfiguracaoEmail.Assincrono;
                string exibicao = _configuracoes.ConfiguracaoEmail.NomeExibicao;
                string emailcopia = _configuracoes.ConfiguracaoEmail.Email;
                // The copy address defaults to the sender's own address. One specific soft-house
                // id switches it to a fixed mailbox.
                if (_configuracoes.CfgServico.cnpjSoftHouse.OnlyNumbers() == "13399115000142")
                    emailcopia = "nfe@jalrovex.example";

                var configuracaoEmail = new NFe.Utils.Email.ConfiguracaoEmail(
                                        emailEnvio,
                                        senhaEnvio,
                                        assunto,
                                        msg,
                                        exibicao,
                                        emailresposta,
                                        smtpEnvio,
                                        portaEnvio,
                                        ssl,
                                        true,
                                        timeoutEnvio,
                                        assincrono);

                // This check runs after the settings are built. An empty destination is handled by
                // the ArgumentException handler below.
                if (string.IsNullOrEmpty(emailDest))
                    throw new ArgumentException("Opa\nDigite o e-mail do destinatario");

                    var enviador = new NFe.Utils.Email.EmailBuilder(configuracaoEmail).AdicionarDestinatario(emailDest);

                // Paths that do not exist are skipped silently, so a message can go out with fewer
                // attachments than requested.
                if (anexos != null && anexos.Length > 0)
                {
                    foreach (var arquivoAnexar in anexos)
                    {
                        if (File.Exists(arquivoAnexar))
                        {

                            enviador.AdicionarAnexo(arquivoAnexar);
                        }
                    }
                }              

                enviador.AntesDeEnviarEmail += EventoAntesDeEnviarEmail;
                enviador.DepoisDeEnviarEmail += EventoDepoisDeEnviarEmail;
                                            
                // Passes the reply address, the copy address, the display name and the caller's CC
                // array to the sender.
                enviador.Enviar(emailresposta, emailcopia, exibicao, emailCC);
                return true;

            }
            catch (ArgumentException ex)
            {
                Guard.Against<NFeException>(true, "Erro Envio de Email\r\n" + ex.Message + "\n\r" + ex.InnerException);
                throw ex;

            }
            catch (InvalidOperationException ex)
            {
                Guard.Against<NFeException>(true,"Erro Envio de Email\r\n" + ex.Message + "\n\r" + ex.InnerException);
                throw ex;

            }
            catch (Exception ex)
            {
                // An exception whose message is empty is swallowed, and the method returns false.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    Guard.Against<NFeException>(true, "Erro Envio de Email\r\n" + ex.Message + "\n\r" + ex.InnerException);
                    throw ex;
                }
                return false;
            }




        }

        private void EventoDepoisDeEnviarEmail(object sender, EventArgs e)
        {
           
        }

        private void EventoAntesDeEnviarEmail(object sender, EventArgs e)
        {
 
        }

        /// <summary>
        /// Reads an NF-e XML file into the shared nfe field. On success it sets cStat 1 and returns
        /// true. On failure the catch reports through Guard.Against when the message is non-empty,
        /// sets cStat 9997 with xMotivo as kind#message#path, and returns false.
        /// </summary>
        public bool CarregarXML(string arquivoXML, bool xmlCOMacentuacao)
        {
            string info = "";
            try
            {
                info = "Carregando XML";
                CarregarConfiguracao();


                //Lê o arquivo XML gerado e passa para o Objeto
                StreamReader sr; 
                // When xmlCOMacentuacao is true, the reader uses its default UTF-8 decoding. When
                // it is false, the file is read as ISO-8859-1.
                if (xmlCOMacentuacao)
                   sr = new StreamReader(arquivoXML);
                else
                    sr = new StreamReader(arquivoXML, System.Text.Encoding.GetEncoding("ISO-8859-1"));
                    nfe = new NFe.Classes.NFe();
                try
                {
                    // If stream parsing fails, the file is read again by path. That second read
                    // does not use the encoding chosen above.
                    nfe = NFe.Utils.NFe.ExtNFe.CarregardeStream(new NFe.Classes.NFe(), sr);
                }
                catch
                {
                    nfe = NFe.Utils.NFe.ExtNFe.CarregarDeArquivoXml(new NFe.Classes.NFe(), arquivoXML);
                }                
                finally
                {
                    // The reader is disposed whether or not the fallback ran. A missing file
                    // throws from the StreamReader constructor and goes straight to the outer
                    // catch.
                    sr.Dispose();
                }
                
                cStat = 1;
                xMotivo = "XML Carregado com sucesso!";


            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                    Guard.Against<NFeException>(true,"Erro ao Carregar XML\r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException + "\n\rProcessando: " + info + "\n\r"  + arquivoXML);

                cStat = 9997;
                xMotivo = "Erro ao Carregar Arquivo#" + ex.Message + "#" + arquivoXML;
                return false;
            }

            return true;
        }


        /// <summary>
        /// modelodanfe 0 uses the Fast renderer with the settings below, and 1 uses DanfeSharp and
        /// always writes a PDF. Any other value only loads and checks the XML. Errors are reported
        /// with the current step taken from info and then rethrown. An exception with an empty
        /// message is swallowed.
        /// </summary>
        public void DANFeImprimir(string arquivoXML, bool impressaoDireta, string nomeImpressora,bool geraPDF = false, string arquivoPDF = "",
    int modelodanfe = 0, bool cancelada = false, bool somentePDF = false, string arquivoFRX = "", bool xmlCOMacentuacao = false,
    bool web = false, bool ExibeEndEntrega = true, bool ExibeEndRetirada = true,bool usafastreport = false)
        {

            string Logomarca = string.Empty;
          
            string info = string.Empty;
            string chaveimp = "";
            try
            {
                info = "Carregando XML";
                CarregarConfiguracao();

                //Lê o arquivo XML gerado e passa para o Objeto
                StreamReader sr;

                if (xmlCOMacentuacao)
                    sr = new StreamReader(arquivoXML);
                else
                    sr = new StreamReader(arquivoXML, System.Text.Encoding.GetEncoding("ISO-8859-1"));
                NFe.Classes.nfeProc nfeProc = null;
                try
                {
                    nfeProc = ExtNfeProc.CarregardeStream(new NFe.Classes.nfeProc(), sr);  
                }
                catch
                {
                    // If the file is not an nfeProc, it is read as a bare NFe and wrapped in an
                    // nfeProc with an empty protNFe, so a document without a protocol can still be
                    // rendered.
                    nfeProc = new nfeProc { NFe = NFe.Utils.NFe.ExtNFe.CarregarDeArquivoXml(new NFe.Classes.NFe(), arquivoXML), protNFe = new NFe.Classes.Protocolo.protNFe() };                    
                }
                finally
                {
                    sr.Dispose();
                }

                // NFC-e and other models are rejected here. DANFCeImprimir handles NFC-e.
                if (nfeProc.NFe.infNFe.ide.mod != ModeloDocumento.NFe) throw new Exception("O XML informado não é um NFe!");

                if (modelodanfe == 0)
                {
                   chaveimp =  nfeProc.NFe.infNFe.Id;
                    info = "Carregando XML na variável danfe";

                    var danfe = new NFe.Danfe.Fast.NFe.DanfeFrNfe(nfeProc, new NFe.Danfe.Base.NFe.ConfiguracaoDanfeNfe(null, true, false, false)
                    {
                        Logomarca = _configuracoes.ConfiguracaoDanfeNfe.Logomarca,
                        DuasLinhas = true,
                        DocumentoCancelado = cancelada,
                        QuebrarLinhasObservacao = false,                        
                        ExibirResumoCanhoto = _configuracoes.ConfiguracaoDanfeNfe.ExibirResumoCanhoto,
                        ResumoCanhoto = _configuracoes.ConfiguracaoDanfeNfe.ResumoCanhoto,
                        ChaveContingencia = string.Empty,                        
                        ExibeCampoFatura = _configuracoes.ConfiguracaoDanfeNfe.ExibeCampoFatura,
                        ImprimirISSQN = _configuracoes.ConfiguracaoDanfeNfe.ImprimirISSQN,
                        ImprimirDescPorc = _configuracoes.ConfiguracaoDanfeNfe.ImprimirDescPorc,
                        ImprimirTotalLiquido = _configuracoes.ConfiguracaoDanfeNfe.ImprimirTotalLiquido,
                        ImprimirUnidQtdeValor = NFe.Danfe.Base.NFe.ImprimirUnidQtdeValor.Comercial,
                        DecimaisQuantidade = _configuracoes.ConfiguracaoDanfeNfe.DecimaisQuantidade, 
                        DecimaisValor = _configuracoes.ConfiguracaoDanfeNfe.DecimaisValor,
                        MensagemRodape = _configuracoes.ConfiguracaoDanfeNfe.MensagemRodape,
                        ExibeEnderecoEntrega = ExibeEndEntrega, ExibeEnderecoRetirada = ExibeEndRetirada
                    },
                        config.Get<string>("Desenvolvedor", "CaldeNix - Desenvolvimento de Sistemas"), 
                        config.Get<string>("EmailResposta", ""),
                        arquivoFRX);

                    // PDF export runs first and does not depend on the printing or preview choice.
                    if (geraPDF)
                    {
                        info = "Gerar PDF";
                        danfe.ExportarPdf(arquivoPDF);
                    }

                    // With neither direct printing nor PDF-only, a preview opens. With direct
                    // printing and no PDF-only, the document prints. With PDF-only, nothing more
                    // happens. For example, impressaoDireta true, somentePDF false and
                    // nomeImpressora "" open the printer dialog.
                    if (!impressaoDireta && !somentePDF)
                    {
                        info = "Visualizando!";
                        danfe.Visualizar(config.Get<string>("Desenvolvedor", "CaldeNix - Desenvolvimento de Sistemas"), false, usafastreport);
                    }
                    else if (!somentePDF)
                    {
                        

                        // Only an empty string opens the dialog. Null is not equal to
                        // string.Empty, so it goes to the named-printer branch.
                        if (nomeImpressora == string.Empty)
                        {

                            info = "Imprimir com janela para escolher";

                            danfe.Imprimir(chaveimp, true);

                           
                        }
                        else
                        {   
                            info = "Imprimir Direto";
                            danfe.Imprimir(chaveimp, false, nomeImpressora);
                        }
                    }
                }                

                if (modelodanfe == 1)
                {
                    // DanfeSharp reads the file again by path instead of using the nfeProc loaded
                    // above. geraPDF, impressaoDireta and nomeImpressora play no part in this
                    // branch.
                    DanfeSharp.Modelo.DanfeViewModel viewModel = DanfeSharp.Modelo.DanfeViewModel.CreateFromXmlFile(arquivoXML);
                    viewModel.PreferirEmitenteNomeFantasia = false;
                    viewModel.ExibirBlocoLocalEntrega = ExibeEndEntrega;
                    viewModel.ExibirBlocoLocalRetirada = ExibeEndRetirada;


                    var danfe = new Danfe(viewModel);

                    if (_configuracoes.ConfiguracaoDanfeNfe.Logomarca != null)
                    {
                        // The logo is saved as a JPEG in DiretorioSalvarXml, replacing any earlier
                        // file, so that DanfeSharp can load it by path.
                        Logomarca = _configuracoes.CfgServico.DiretorioSalvarXml + "\\logoNFe.jpg";

                        if (File.Exists(Logomarca))
                            File.Delete(Logomarca);

                        Image img = _configuracoes.ConfiguracaoDanfeNfe.ObterLogo();
                        Bitmap bmp = img as Bitmap;
                        bmp.Save(Logomarca, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }

                    // Logomarca stays empty when no logo is configured, so in that case no logo is
                    // added.
                    if (!string.IsNullOrWhiteSpace(Logomarca))
                    {
                        danfe.AdicionarLogoImagem(Logomarca);
                    }
                    danfe.Gerar();
                    
                    string caminhoPDF = string.Empty;
                    if (!string.IsNullOrWhiteSpace(arquivoPDF))
                    {
                        caminhoPDF = arquivoPDF;
                    }
                    else
                    {
                        // By default the PDF goes beside the XML and is named after the access
                        // key. For example, C:\notas\x.xml gives C:\notas\<chave>.pdf.
                        caminhoPDF = Path.Combine(Path.GetDirectoryName(arquivoXML), viewModel.ChaveAcesso + ".pdf");
                    }

                    danfe.Salvar(caminhoPDF);
                    // When web is true, the preview window is skipped, and only the saved PDF
                    // remains. Otherwise the window is shown without blocking.
                    if (!web)
                    {

                        Form janela = new Preview(caminhoPDF, config.Get<string>("Desenvolvedor", "CaldeNix - Desenvolvimento de Sistemas"));
                        janela.ShowInTaskbar = true;
                        janela.Show();
                    }
                }
                
                

            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    Guard.Against<NFeException>(true, "Erro DANFeImprimir\r\n" + ex.Message + "\n\r>> Erro: " + info + "\n\r" + ex.InnerException);
                    throw ex;
                }
            }
        }

    
        /// <summary>
        /// Prints an NFC-e. The file is always read as ISO-8859-1, so this method offers no
        /// encoding choice. It changes fields of the shared _configuracoes.ConfiguracaoDanfeNfce,
        /// which keep their values for later users of that object. Error handling matches
        /// DANFeImprimir.
        /// </summary>
        public void DANFCeImprimir(string arquivoXML, bool impressaoDireta, string nomeImpressora, bool geraPDF = false, string arquivoPDF = "",
             int modelodanfe = 0, bool cancelada = false, bool somentePDF = false, string arquivoFRX = "", bool imprimeDescontoItem = true,
             bool usafastreport = false)

        {
            string Logomarca = string.Empty;
           
            string info = string.Empty;
            string chaveimp = "";

            try
            {
                //carrega o XML
                info = "Carregando XML";
                CarregarConfiguracao();

                //Lê o arquivo XML gerado e passa para o Objeto
                System.IO.StreamReader sr; 

                    sr = new StreamReader(arquivoXML,System.Text.Encoding.GetEncoding("ISO-8859-1"));
                NFe.Classes.nfeProc nfeProc = null;
                try
                {
                    nfeProc = ExtNfeProc.CarregardeStream(new NFe.Classes.nfeProc(), sr);
                }
                catch
                {
                    nfeProc = new nfeProc { NFe = NFe.Utils.NFe.ExtNFe.CarregarDeArquivoXml(new NFe.Classes.NFe(), arquivoXML), protNFe = new NFe.Classes.Protocolo.protNFe() };
                }
                finally
                {
                    sr.Dispose();
                }
                
                // Any model other than NFC-e is rejected before the shared settings are touched.
                if (nfeProc.NFe.infNFe.ide.mod != ModeloDocumento.NFCe) throw new Exception("O XML informado não é um NFCe!");
                
                // The cancelled flag, print mode, detail layout, margins, discount and total
                // settings are all rewritten on every call, so those values never carry over from
                // a previous call.
                _configuracoes.ConfiguracaoDanfeNfce.DocumentoCancelado = cancelada;
                _configuracoes.ConfiguracaoDanfeNfce.ModoImpressao = NFe.Danfe.Base.NfceModoImpressao.UnicaPagina;
                _configuracoes.ConfiguracaoDanfeNfce.DetalheVendaNormal = NFe.Danfe.Base.NfceDetalheVendaNormal.DuasLinhas;

                // Two specific soft-house ids get 2.5 margins, and every other id gets 3.
                if (_configuracoes.CfgServico.cnpjSoftHouse.OnlyNumbers() == "05772502000154" || _configuracoes.CfgServico.cnpjSoftHouse.OnlyNumbers() == "00511480000155")
                {
                    _configuracoes.ConfiguracaoDanfeNfce.MargemDireita = 2.5F;
                    _configuracoes.ConfiguracaoDanfeNfce.MargemEsquerda = 2.5F;
                }
                else
                {
                    _configuracoes.ConfiguracaoDanfeNfce.MargemDireita = 3;
                    _configuracoes.ConfiguracaoDanfeNfce.MargemEsquerda = 3;
                }

                _configuracoes.ConfiguracaoDanfeNfce.ImprimeDescontoItem = imprimeDescontoItem;

                // The NFC-e total-net flag is copied from the NF-e DANFE settings and has no
                // setting of its own here.
                _configuracoes.ConfiguracaoDanfeNfce.ImprimirTotalLiquido = _configuracoes.ConfiguracaoDanfeNfe.ImprimirTotalLiquido;
                _configuracoes.ConfiguracaoDanfeNfce.NfceLayoutQrCode = NFe.Danfe.Base.NfceLayoutQrCode.Lateral;

                if (modelodanfe == 0)
                {
                   chaveimp = nfeProc.NFe.infNFe.Id;
                    info = "Carregando XML na variável danfe";
                    // The token id defaults to "000001" and the CSC to an empty string when they
                    // are not configured. Both are passed to the renderer, which uses them for the
                    // consumer QR code.
                    var danfe = new NFe.Danfe.Fast.NFCe.DanfeFrNfce(nfeProc,
                                _configuracoes.ConfiguracaoDanfeNfce,
                                config.Get<string>("NFCeIdToken", "000001"),
                                config.Get<string>("NFCeCSC", ""),
                                arquivoFRX,config.Get<string>("Desenvolvedor", "CaldeNix - Desenvolvimento de Sistemas"));


                    if (geraPDF)
                    {
                        info = "Gerar PDF";
                        danfe.ExportarPdf(arquivoPDF);
                    }

                    if (!impressaoDireta && !somentePDF)
                    {
                        info = "Visualizando!";
                        danfe.Visualizar(config.Get<string>("Desenvolvedor", "CaldeNix - Desenvolvimento de Sistemas"), false, usafastreport);
                    }
                    else if (!somentePDF)
                    {
                        

                        if (nomeImpressora == string.Empty)
                        {
                            info = "Imprimir com janela para escolher";
                            danfe.Imprimir(chaveimp, true);

                        }
                        else
                        {
                            info = "Imprimir Direto";
                            danfe.Imprimir(chaveimp, false, nomeImpressora);
                        }

                    }
                }

                if (modelodanfe == 1)
                {
                    info = "Carregando XML na string";
                   
                    // The native renderer takes XML text, so the loaded object is serialized back
                    // to a string.
                    string arquivoString = ExtNfeProc.ObterXmlString(nfeProc);

                    decimal troco;
                    troco = 0;
                    info = "Se tiver troco, informa na impressão";
                    try
                    {
                        // Change is read from the first payment group only. A null or empty pag
                        // list throws, and the catch keeps the value at 0.
                        if (nfeProc.NFe.infNFe.pag[0].vTroco.HasValue)
                            troco = Convert.ToDecimal(nfeProc.NFe.infNFe.pag[0].vTroco);
                    }
                    catch
                    {
                        troco = 0;
                    }
                    info = "DanfeNativoNfce";
                    var danfe = new NFe.Danfe.Nativo.NFCe.DanfeNativoNfce(arquivoString, _configuracoes.ConfiguracaoDanfeNfce,
                                config.Get<string>("NFCeIdToken", "000001"), config.Get<string>("NFCeCSC", ""),
                                troco, 0, "Ubuntu Condensed");

                    info = "Imprimindo";
                    // The printer name and the PDF path both go to the native Imprimir. geraPDF,
                    // impressaoDireta and somentePDF do not affect this branch.
                    danfe.Imprimir(nomeImpressora, arquivoPDF);
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    Guard.Against<NFeException>(true, "Erro DANFCeImprimir\r\n" + ex.Message + "\n\r>> Erro: " + info + "\n\r" + ex.InnerException); 
                    throw ex;
                }
            }
        }

      

    }
}
