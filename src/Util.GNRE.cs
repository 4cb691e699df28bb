/*
 * Builds, sends, queries and prints GNRE guides derived from an NF-e through the GNRE web
 * services. Every public method first calls CarregarConfiguracao, copies the configured
 * environment into the shared ConfiguracaoServico.Instancia and checks the license, stopping with
 * "LICENÇA INVÁLIDA" when that check fails. GeraXMLGNREdaNFe writes a TLote_GNRE file whose path
 * is the input of GNREEnviar; the receipt number GNREEnviar returns is the input of GNREConsulta,
 * which serializes a GuiaGNRE to a -GNREImp.xml file that GNREImpressaoGuia loads. GNREConfigUF
 * instead stores the parsed state configuration in the retConfigUF field. All files go under the
 * configured XML folder in arquivos\GNRE, named by the NF-e key.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using NFe.Extensions;
using DFe.Classes.Flags;
using NFe.Utils;
using NFe.Servicos;
using NFe.Classes;
using NFe.Danfe.Fast;
using NFe.Danfe.Fast.GNRE;
using rennolix;

namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Gera XML para pode fazer o envio da GNRE pelo webservice
        /// </summary>
        /// <param name="pathArquivo">NFe autorizada</param>
        /// <param name="Receita">GNRE_Receita.xml</param>
        /// <returns>Path do XML gerado</returns>
        public string GeraXMLGNREdaNFe(string pathArquivo, string Receita)
        {
            // Runs before any config.Get call, the same first step used by every method in this
            // file.
            CarregarConfiguracao();
            // The document model is set to NFe on the shared service settings before the output
            // folder is read from them.
            ConfiguracaoServico.Instancia.ModeloDocumento = DFe.Classes.Flags.ModeloDocumento.NFe;
            // This method takes the folder from ConfiguracaoServico.Instancia, while GNREEnviar
            // and GNREConsulta read it from _configuracoes.CfgServico.
            var filePath = ConfiguracaoServico.Instancia.DiretorioSalvarXml;
            // Holds the file path on success, the license message on a failed check, or "ERRO"
            // when an exception with an empty message is caught.
            string retorno = string.Empty;

            var emit = config.Get<string>("CNPJEmitente", "");
            var LicencaDLL = config.Get<string>("LicencaDLL", "");
            // Falls back to Homologacao when the setting is absent.
            var ambiente = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            // Copies the configured environment into the shared singleton so that later calls see
            // the same value; GNREEnviar and GNREConsulta pick the homologation or production URL
            // from it.
            if (ambiente != ConfiguracaoServico.Instancia.tpAmb)
                ConfiguracaoServico.Instancia.tpAmb = ambiente;

            // The license is checked with the emitter CNPJ, the license string and the
            // environment; on false nothing is read or written and only the message is returned.
            bool valid = false;
            valid = NFe.Extras.Funcoes.validaLicenca(emit, LicencaDLL, ambiente, "");
            if (valid == false)
            {
                retorno = "LICENÇA INVÁLIDA";
            }
            else
            {
                try
                {
                    // Loads the NF-e with its protocol; protNFe is needed later for the access key
                    // used in the file name and in the extra field.
                    var nfeCarregada = new nfeProc().CarregarDeArquivoXml(pathArquivo);

                    // A document of another model is rejected before any file is created.
                    if (nfeCarregada.NFe.infNFe.ide.mod != ModeloDocumento.NFe)
                        throw new Exception("O XML informado não é um NFe!");

                    // A GNRE is only built when the NF-e carries a destination-state ICMS total; a
                    // zero total raises an exception that ends up in the catch below.
                    if (nfeCarregada.NFe.infNFe.total.ICMSTot.vICMSUFDest == 0)
                        throw new Exception("O XML informado não tem valor de ICMS UF Destinatário para emissão de GNRE!");

                    // Destinations ES, RJ and SP are refused here, before the file is opened.
                    if (nfeCarregada.NFe.infNFe.dest.enderDest.UF == "ES" || nfeCarregada.NFe.infNFe.dest.enderDest.UF == "RJ" || nfeCarregada.NFe.infNFe.dest.enderDest.UF == "SP")
                        throw new Exception("O Estado de " + nfeCarregada.NFe.infNFe.dest.enderDest.UF + " não oferece o serviço de GNRE via WEBSERVICE!");

                    // The file is named after the NF-e access key plus "-GNRE.xml"; the
                    // arquivos\GNRE folder must already exist or the StreamWriter constructor
                    // throws.
                    string destino = filePath + @"\arquivos\GNRE\" + nfeCarregada.protNFe.infProt.chNFe + "-GNRE.xml";
                    // The false argument overwrites an earlier file for the same key; the default
                    // StreamWriter encoding is UTF-8, which matches the declaration written next.
                    StreamWriter arquivoR = new StreamWriter(destino, false);
                    try
                    {
                        // The lot is assembled as text line by line, so element order and nesting
                        // depend entirely on the order of these WriteLine calls.
                        arquivoR.WriteLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                        arquivoR.WriteLine(@"   <TLote_GNRE xmlns=""http://www.gnre.pe.gov.br"">");
                        arquivoR.WriteLine(@"       <guias>");
                        arquivoR.WriteLine(@"           <TDadosGNRE>");
                        // The favored state is the destination state of the NF-e.
                        arquivoR.WriteLine(@"               <c01_UfFavorecida>" + nfeCarregada.NFe.infNFe.dest.enderDest.UF + @"</c01_UfFavorecida>");
                        // The receipt code is written exactly as passed by the caller.
                        arquivoR.WriteLine(@"               <c02_receita>" + Receita + @"</c02_receita>");
                        // MT receives a different revenue detail code from every other state; the
                        // codes are kept as literal text.
                        if (nfeCarregada.NFe.infNFe.dest.enderDest.UF == "MT")
                            arquivoR.WriteLine(@"               <c25_detalhamentoReceita>000055</c25_detalhamentoReceita>");
                        else
                            arquivoR.WriteLine(@"               <c25_detalhamentoReceita>101010</c25_detalhamentoReceita>");

                        // Only AC writes a c26_produto element; every other case adds nothing, so
                        // the element is absent for those states.
                        switch (nfeCarregada.NFe.infNFe.dest.enderDest.UF)
                        {
                            case "AC": //--> ACRE
                                arquivoR.WriteLine(@"               <c26_produto>33</c26_produto>");
                                break;
                            case "AL": //--> ALAGOAS
                                break;
                            case "AM": //--> AMAZONAS
                                break;
                            case "AP": //--> AMAPÁ
                                break;
                            case "BA": //--> BAHIA
                                break;
                            case "CE": //--> CEARÁ
                                break;
                            case "DF": //--> DISTRITO FEDERAL
                                break;
                            case "ES": //--> ESPÍRITO SANTO
                                break;
                            case "GO": //--> GOIÁS
                                break;
                            case "MA": //--> MARANHÃO
                                break;
                            case "MG": //--> MINAS GERAIS
                                break;
                            case "MS": //--> MATO GROSSO DO SUL
                                break;
                            case "MT": //--> MATO GROSSO
                                break;
                            case "PA": //--> PARÁ
                                break;
                            case "PB": //--> PARAÍBA
                                break;
                            case "PE": //--> PERNAMBUCO
                                break;
                            case "PI": //--> PIAUÍ
                                break;
                            case "PR": //--> PARANÁ
                                break;
                            case "RJ": //--> RIO DE JANEIRO
                                break;
                            case "RN": //--> RIO GRANDE DO NORTE
                                break;
                            case "RO": //--> RONDÔNIA 
                                break;
                            case "RR": //--> RORAIMA
                                break;
                            case "RS": //--> RIO GRANDE DO SUL
                                break;
                            case "SC": //--> SANTA CATARINA
                                break;
                            case "SE": //--> SERGIPE
                                break;
                            case "SP": //--> SÃO PAULO
                                break;
                            case "TO": //--> TOCANTINS
                                break;
                        }

                        arquivoR.WriteLine(@"               <c27_tipoIdentificacaoEmitente>1</c27_tipoIdentificacaoEmitente>"); //--> Sempre CNPJ pois é emitido por uma empresa e não CPF
                        arquivoR.WriteLine(@"               <c03_idContribuinteEmitente>");
                        // The emitter CNPJ is copied as stored in the NF-e, without reformatting.
                        arquivoR.WriteLine(@"                    <CNPJ>" + nfeCarregada.NFe.infNFe.emit.CNPJ + @"</CNPJ>");
                        arquivoR.WriteLine(@"               </c03_idContribuinteEmitente>");
                        arquivoR.WriteLine(@"               <c28_tipoDocOrigem>10</c28_tipoDocOrigem>"); //--> O Código '10' informa que o documento de origem da GNRE é uma NF-e.
                        arquivoR.WriteLine(@"               <c04_docOrigem>" + nfeCarregada.NFe.infNFe.ide.nNF.ToString() + @"</c04_docOrigem>");
                        // vICMSUFDest is a decimal formatted with the current culture, so a comma
                        // separator is replaced with a dot; for example 123,45 becomes 123.45. The
                        // same value is used as principal and total.
                        arquivoR.WriteLine(@"               <c06_valorPrincipal>" + nfeCarregada.NFe.infNFe.total.ICMSTot.vICMSUFDest.ToString().Replace(",", ".") + @"</c06_valorPrincipal>");
                        arquivoR.WriteLine(@"               <c10_valorTotal>" + nfeCarregada.NFe.infNFe.total.ICMSTot.vICMSUFDest.ToString().Replace(",", ".") + @"</c10_valorTotal>");
                        // The due date is always the local date at generation time, formatted as
                        // yyyy-MM-dd.
                        arquivoR.WriteLine(@"               <c14_dataVencimento>" + DateTime.Now.ToString("yyyy-MM-dd") + @"</c14_dataVencimento>");
                        arquivoR.WriteLine(@"               <c15_convenio>546456</c15_convenio>");
                        // SecurityElement.Escape turns <, >, &, quotes and apostrophes into
                        // entities, so a name such as "A & B" still produces well-formed XML; the
                        // other inserted values are written without escaping.
                        arquivoR.WriteLine(@"               <c16_razaoSocialEmitente>" + System.Security.SecurityElement.Escape(nfeCarregada.NFe.infNFe.emit.xNome) + @"</c16_razaoSocialEmitente>");
                        arquivoR.WriteLine(@"               <c18_enderecoEmitente>" + System.Security.SecurityElement.Escape(nfeCarregada.NFe.infNFe.emit.enderEmit.xLgr) + @"</c18_enderecoEmitente>");
                        // The municipality code is turned into text and passed through Right(5)
                        // before being written; the same is done for the destination municipality.
                        arquivoR.WriteLine(@"               <c19_municipioEmitente>" + nfeCarregada.NFe.infNFe.emit.enderEmit.cMun.ToString().Right(5) + @"</c19_municipioEmitente>");
                        arquivoR.WriteLine(@"               <c20_ufEnderecoEmitente>" + nfeCarregada.NFe.infNFe.emit.enderEmit.UF + @"</c20_ufEnderecoEmitente>");
                        arquivoR.WriteLine(@"               <c21_cepEmitente>" + nfeCarregada.NFe.infNFe.emit.enderEmit.CEP + @"</c21_cepEmitente>");
                        arquivoR.WriteLine(@"               <c22_telefoneEmitente>" + nfeCarregada.NFe.infNFe.emit.enderEmit.fone.ToString() + @"</c22_telefoneEmitente>");

                        #region Preenchendo do Destinatario
                        // A non-null CNPJ selects identification type 1; otherwise type 2 with the
                        // CPF. If the CPF is also null, concatenation yields an empty CPF element.
                        if (nfeCarregada.NFe.infNFe.dest.CNPJ != null)
                        {
                            arquivoR.WriteLine(@"               <c34_tipoIdentificacaoDestinatario>1</c34_tipoIdentificacaoDestinatario>");
                            arquivoR.WriteLine(@"               <c35_idContribuinteDestinatario>");
                            arquivoR.WriteLine(@"                    <CNPJ>" + nfeCarregada.NFe.infNFe.dest.CNPJ + @"</CNPJ>");
                            arquivoR.WriteLine(@"               </c35_idContribuinteDestinatario>");
                        }
                        else
                        {
                            arquivoR.WriteLine(@"               <c34_tipoIdentificacaoDestinatario>2</c34_tipoIdentificacaoDestinatario>");
                            arquivoR.WriteLine(@"               <c35_idContribuinteDestinatario>");
                            arquivoR.WriteLine(@"                    <CPF>" + nfeCarregada.NFe.infNFe.dest.CPF + @"</CPF>");
                            arquivoR.WriteLine(@"               </c35_idContribuinteDestinatario>");
                        }
                        // The state registration element is written only when IE is not null.
                        if (nfeCarregada.NFe.infNFe.dest.IE != null)
                            arquivoR.WriteLine(@"               <c36_inscricaoEstadualDestinatario>" + nfeCarregada.NFe.infNFe.dest.IE + @"</c36_inscricaoEstadualDestinatario>");
                        arquivoR.WriteLine(@"               <c37_razaoSocialDestinatario>" + System.Security.SecurityElement.Escape(nfeCarregada.NFe.infNFe.dest.xNome) + @"</c37_razaoSocialDestinatario>");
                        arquivoR.WriteLine(@"               <c38_municipioDestinatario>" + nfeCarregada.NFe.infNFe.dest.enderDest.cMun.ToString().Right(5) + @"</c38_municipioDestinatario>");
                        #endregion

                        // Payment date and the month/year reference are also taken from the local
                        // clock when the file is written.
                        arquivoR.WriteLine(@"               <c33_dataPagamento>" + DateTime.Now.ToString("yyyy-MM-dd") + @"</c33_dataPagamento>");
                        arquivoR.WriteLine(@"               <c05_referencia>");
                        arquivoR.WriteLine(@"                    <mes>" + DateTime.Now.ToString("MM") + @"</mes>");
                        arquivoR.WriteLine(@"                    <ano>" + DateTime.Now.ToString("yyyy") + @"</ano>");
                        arquivoR.WriteLine(@"               </c05_referencia>");

                        // For every destination outside these eight states the c39_camposExtras
                        // and campoExtra elements are opened here; the condition at the matching
                        // close must stay identical to this one, or the document ends with
                        // unbalanced tags.
                        if (nfeCarregada.NFe.infNFe.dest.enderDest.UF != "CE" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "DF" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "ES" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "MG" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "PA" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "PI" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "RJ" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "SP")
                        {
                            arquivoR.WriteLine(@"               <c39_camposExtras>");
                            arquivoR.WriteLine(@"                    <campoExtra>");
                        }
                        // Writes the state-specific extra-field code inside the block opened
                        // above; the states excluded from that block have empty cases, so no stray
                        // codigo element appears outside it.
                        switch (nfeCarregada.NFe.infNFe.dest.enderDest.UF)
                        {
                            case "AC": //--> ACRE
                                arquivoR.WriteLine(@"                       <codigo>76</codigo>");
                                break;
                            case "AL": //--> ALAGOAS
                                arquivoR.WriteLine(@"                       <codigo>90</codigo>");
                                break;
                            case "AM": //--> AMAZONAS
                                arquivoR.WriteLine(@"                       <codigo>12</codigo>");
                                break;
                            case "AP": //--> AMAPÁ
                                arquivoR.WriteLine(@"                       <codigo>47</codigo>");
                                break;
                            case "BA": //--> BAHIA
                                arquivoR.WriteLine(@"                       <codigo>86</codigo>");
                                break;
                            case "CE": //--> CEARÁ
                                break;
                            case "DF": //--> DISTRITO FEDERAL

                                break;
                            case "ES": //--> ESPÍRITO SANTO

                                break;
                            case "GO": //--> GOIÁS
                                arquivoR.WriteLine(@"                       <codigo>60</codigo>");
                                break;
                            case "MA": //--> MARANHÃO
                                arquivoR.WriteLine(@"                       <codigo>94</codigo>");
                                break;
                            case "MG": //--> MINAS GERAIS

                                break;
                            case "MS": //--> MATO GROSSO DO SUL
                                arquivoR.WriteLine(@"                       <codigo>88</codigo>");
                                break;
                            case "MT": //--> MATO GROSSO
                                arquivoR.WriteLine(@"                       <codigo>17</codigo>");
                                break;
                            case "PA": //--> PARÁ

                                break;
                            case "PB": //--> PARAÍBA
                                arquivoR.WriteLine(@"                       <codigo>30</codigo>");
                                break;
                            case "PE": //--> PERNAMBUCO
                                arquivoR.WriteLine(@"                       <codigo>92</codigo>");
                                break;
                            case "PI": //--> PIAUÍ

                                break;
                            case "PR": //--> PARANÁ
                                arquivoR.WriteLine(@"                       <codigo>87</codigo>");
                                break;
                            case "RJ": //--> RIO DE JANEIRO

                                break;
                            case "RN": //--> RIO GRANDE DO NORTE
                                arquivoR.WriteLine(@"                       <codigo>97</codigo>");
                                break;
                            case "RO": //--> RONDÔNIA 
                                arquivoR.WriteLine(@"                       <codigo>83</codigo>");
                                break;
                            case "RR": //--> RORAIMA
                                arquivoR.WriteLine(@"                       <codigo>36</codigo>");
                                break;
                            case "RS": //--> RIO GRANDE DO SUL
                                arquivoR.WriteLine(@"                       <codigo>74</codigo>");
                                break;
                            case "SC": //--> SANTA CATARINA
                                arquivoR.WriteLine(@"                       <codigo>84</codigo>");
                                break;
                            case "SE": //--> SERGIPE
                                arquivoR.WriteLine(@"                       <codigo>77</codigo>");
                                break;
                            case "SP": //--> SÃO PAULO

                                break;
                            case "TO": //--> TOCANTINS
                                arquivoR.WriteLine(@"                       <codigo>80</codigo>");
                                break;
                        }

                        // Same state list as the opening condition; writes the extra field type T
                        // with the NF-e access key as its value and closes both elements.
                        if (nfeCarregada.NFe.infNFe.dest.enderDest.UF != "CE" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "DF" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "ES" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "MG" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "PA" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "PI" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "RJ" && nfeCarregada.NFe.infNFe.dest.enderDest.UF != "SP")
                        {
                            arquivoR.WriteLine(@"                       <tipo>T</tipo>");
                            arquivoR.WriteLine(@"                       <valor>" + nfeCarregada.protNFe.infProt.chNFe + @"</valor>");

                            arquivoR.WriteLine(@"                    </campoExtra>");
                            arquivoR.WriteLine(@"               </c39_camposExtras>");

                        }
                        arquivoR.WriteLine(@"           </TDadosGNRE>");
                        arquivoR.WriteLine(@"       </guias>");
                        arquivoR.WriteLine(@"   </TLote_GNRE>");
                    }
                    finally
                    {
                        // Closing in finally releases the file handle even when a write throws;
                        // the exception then reaches the outer catch, and retorno is not set to
                        // the path.
                        arquivoR.Close();
                    }
                    // The path is returned only after the file has been fully written and closed.
                    retorno = destino;
                }
                catch (Exception ex)
                {
                    // A non-empty message is passed to Guard.Against together with the inner
                    // exception and the exception is rethrown; only an empty message leads to the
                    // "ERRO" return.
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        NFe.Exceptions.Guard.Against<NFe.Exceptions.NFeException>(true, "Erro ao gerar XML da GNRE\r\n" + ex.Message + "\n\r" + ex.InnerException);
                        throw ex;
                    }
                    retorno = "ERRO";
                }
            }
            return retorno;
        }

        /// <summary>
        /// Solicita os campos que serão preenchidos para emissão de Guia GNRE
        /// </summary>
        /// <param name="UF">Sigla do Estado que vai emitir Guia GNRE</param>
        /// <param name="Receita">Código da Receita</param>
        /// <returns></returns>
        public string GNREConfigUF(string UF, string Receita)
        {
            // Stays empty on success, because the result is stored in retConfigUF rather than
            // returned.
            string retorno = "";

            CarregarConfiguracao();

            var emit = config.Get<string>("CNPJEmitente", "");
            var LicencaDLL = config.Get<string>("LicencaDLL", "");
            var ambiente = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (ambiente != ConfiguracaoServico.Instancia.tpAmb)
                ConfiguracaoServico.Instancia.tpAmb = ambiente;

            bool valid = false;
            valid = NFe.Extras.Funcoes.validaLicenca(emit, LicencaDLL, ambiente, "");
            if (valid == false)
            {
                retorno = "LICENÇA INVÁLIDA";
            }
            else
            {
                try
                {
                    // The model is set before the ServicosNFe instance is created, so the service
                    // is built with NFe as the current model.
                    ConfiguracaoServico.Instancia.ModeloDocumento = DFe.Classes.Flags.ModeloDocumento.NFe;
                    ServicosNFe ws = new ServicosNFe(ConfiguracaoServico.Instancia, null);
                    // The configured emitter CNPJ is passed through OnlyNumbers before the call,
                    // together with the state and receipt code from the caller.
                    var resposta = ws.GNREConfigUF(emit.OnlyNumbers(), UF, Receita); //--> Parâmetros: CNPJ Emitente,UF da GNRE,Número da Receita

                    // The full response text is deserialized into TConfigUf and kept in the
                    // retConfigUF field, where other code in the class can read it after this
                    // method returns.
                    retConfigUF = DFe.Utils.FuncoesXml.XmlStringParaClasse<NFe.Classes.GNRE.TConfigUf>(resposta.RetornoCompletoStr);
                }
                catch (Exception ex)
                {
                    // Same error handling as the generator: a non-empty message is passed to
                    // Guard.Against and rethrown, an empty one returns "ERRO".
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        NFe.Exceptions.Guard.Against<NFe.Exceptions.NFeException>(true, "Erro no Config da GNRE\r\n" + ex.Message + "\n\r" + ex.InnerException);
                        throw ex;
                    }
                    retorno = "ERRO";
                }
            }
            return retorno;
        }

        /// <summary>
        /// Envia XML da GNRE para os webserices
        /// </summary>
        /// <param name="ChaveNFe">Chave da NFe que emitiu a GNRE</param>
        /// <param name="pathArquivo">Path do XML da GNRE</param>
        /// <returns></returns>
        public string GNREEnviar(string ChaveNFe, string pathArquivo)
        {
            // On success this becomes a #-separated string built from the recepção status; see the
            // composition below.
            string retorno = "";
            // Starts as null and is assigned only when the web service answers.
            System.Xml.XmlNode resposta = null;
            // Set to true to see the sent and received XML in message boxes.
            bool debug = false; //--> Somente para debugar no Access, se true mostra o XML que foi transmitido

            CarregarConfiguracao();

            var emit = config.Get<string>("CNPJEmitente", "");
            var LicencaDLL = config.Get<string>("LicencaDLL", "");
            var ambiente = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (ambiente != ConfiguracaoServico.Instancia.tpAmb)
                ConfiguracaoServico.Instancia.tpAmb = ambiente;

            bool valid = false;
            valid = NFe.Extras.Funcoes.validaLicenca(emit, LicencaDLL, ambiente, "");
            if (valid == false)
            {
                retorno = "LICENÇA INVÁLIDA";
            }
            else
            {
                try
                {
                    // The output folder comes from _configuracoes.CfgServico here, not from
                    // ConfiguracaoServico.Instancia.
                    var filePath = _configuracoes.CfgServico.DiretorioSalvarXml;
                    // The response is saved as the NF-e key plus "-retLote_GNRE.xml".
                    string retGNRE = filePath + @"\arquivos\GNRE\" + ChaveNFe + "-retLote_GNRE.xml";

                    CertDigital cert = new CertDigital();
                    // Uses the lot reception proxy directly rather than ServicosNFe.
                    rennolix.GnreLoteRecepcao.GnreLoteRecepcao ws = new rennolix.GnreLoteRecepcao.GnreLoteRecepcao();
                    rennolix.GnreLoteRecepcao.gnreCabecMsg cabec = new rennolix.GnreLoteRecepcao.gnreCabecMsg();
                    // The header carries data version "1.00", attached to the proxy below.
                    cabec.versaoDados = "1.00";
                    // The endpoint depends on the environment copied into the singleton at the
                    // start of the method: homologation gets the test host, anything else the
                    // production host.
                    if (ConfiguracaoServico.Instancia.tpAmb == DFe.Classes.Flags.TipoAmbiente.Homologacao)
                        ws.Url = "https://www.testegnre.pe.gov.br/gnreWS/services/GnreLoteRecepcao"; //--> homologação
                    else
                        ws.Url = "https://www.gnre.pe.gov.br/gnreWS/services/GnreLoteRecepcao";
                    ws.gnreCabecMsgValue = cabec;
                    // Timeout is in milliseconds, so calls wait up to 30 seconds.
                    ws.Timeout = 30000;
                    // The certificate returned for the configured serial number is attached as a
                    // client certificate for the HTTPS call.
                    ws.ClientCertificates.Add(cert.BuscaNroSerie(ConfiguracaoServico.Instancia.Certificado.Serial));
                    // The file produced by GeraXMLGNREdaNFe is loaded and its root element is sent
                    // as the request body.
                    var doc = new XmlDocument();
                    doc.Load(pathArquivo);
                    if (debug)
                        MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - GNRE Enviar");
#pragma warning disable 612                    
                    resposta = ws.processar(doc.DocumentElement);
#pragma warning restore 612                
                    // The proxy is disposed right after the call; the XmlNode response stays
                    // usable.
                    ws.Dispose();
                    if (debug)
                        MessageBox.Show(resposta.InnerXml, "Retorno de Msg - GNRE Enviar");
                    // Holds the raw inner XML until it is written to disk, then it is replaced by
                    // the parsed summary.
                    retorno = resposta.InnerXml;

                    // Overwrites any earlier response file for the same key; the inner XML is
                    // rewrapped in a TretLote_GNRE root with the GNRE namespace.
                    StreamWriter arquivoR = new StreamWriter(retGNRE);
                    arquivoR.WriteLine("<TretLote_GNRE xmlns=\"http://www.gnre.pe.gov.br\">" + retorno + "</TretLote_GNRE>");
                    arquivoR.Close();

                    // Parses the whole response element, including its root, into TRetLote_GNRE.
                    var msgRetorno = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.GNRE.TRetLote_GNRE>(resposta.OuterXml);
                    // The result always starts with code and description joined by #, for example
                    // "code#description".
                    retorno = msgRetorno.situacaoRecepcao.codigo + "#" + msgRetorno.situacaoRecepcao.descricao;
                    // Only status code "100" appends the receipt number, receipt date and time,
                    // the saved response path and the raw inner XML; the receipt number is what
                    // GNREConsulta expects as its Recibo argument.
                    if (msgRetorno.situacaoRecepcao.codigo == "100")
                        retorno += "#" + msgRetorno.recibo.numero + "#" + msgRetorno.recibo.dataHoraRecibo + "#" + retGNRE + "#" + resposta.InnerXml;

                }
                catch (Exception ex)
                {
                    // A non-empty message is passed to Guard.Against and rethrown; only an empty
                    // message produces the "999#ERRO" string.
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        NFe.Exceptions.Guard.Against<NFe.Exceptions.NFeException>(true, "Erro no GNRE Enviar\r\n" + ex.Message + "\n\r" + ex.InnerException);
                        throw ex;
                    }
                    retorno = "999#ERRO - " + ex.Message + "#" + resposta.InnerXml;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Faz a consulta da GNRE no webservice
        /// </summary>
        /// <param name="Recibo">Número do Recibo da GNRE</param>
        /// <param name="ChaveNFe">Chave da NFe que foi emitida GNRE</param>
        /// <returns></returns>
        public string GNREConsulta(string Recibo, string ChaveNFe)
        {
            string retorno = "";
            System.Xml.XmlNode resposta = null;
            bool debug = false; //--> Somente para debugar no Access, se true mostra o XML que foi transmitido
            // Both dates arrive as eight-character fields and are rebuilt in yyyy-MM-dd form
            // below.
            string dataVencimento = string.Empty;
            string dataLimitePagamento = string.Empty;
            CarregarConfiguracao();

            var emit = config.Get<string>("CNPJEmitente", "");
            var LicencaDLL = config.Get<string>("LicencaDLL", "");
            var ambiente = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (ambiente != ConfiguracaoServico.Instancia.tpAmb)
                ConfiguracaoServico.Instancia.tpAmb = ambiente;

            bool valid = false;
            valid = NFe.Extras.Funcoes.validaLicenca(emit, LicencaDLL, ambiente, "");
            if (valid == false)
            {
                retorno = "LICENÇA INVÁLIDA";
            }
            else
            {
                try
                {
                    var filePath = _configuracoes.CfgServico.DiretorioSalvarXml;
                    // Request and response files are named by NF-e key and receipt number, so each
                    // query of a receipt overwrites the earlier files of that same receipt.
                    string consGNRE = filePath + @"\arquivos\GNRE\" + ChaveNFe + "_" + Recibo + "-consLote_GNRE.xml";

                    CertDigital cert = new CertDigital();
                    rennolix.GnreResultadoLote.GnreResultadoLote ws = new rennolix.GnreResultadoLote.GnreResultadoLote();
                    rennolix.GnreResultadoLote.gnreCabecMsg cabec = new rennolix.GnreResultadoLote.gnreCabecMsg();
                    cabec.versaoDados = "1.00";
                    if (ConfiguracaoServico.Instancia.tpAmb == DFe.Classes.Flags.TipoAmbiente.Homologacao)
                        ws.Url = "https://www.testegnre.pe.gov.br/gnreWS/services/GnreResultadoLote"; //--> homologação
                    else
                        ws.Url = "https://www.gnre.pe.gov.br/gnreWS/services/GnreResultadoLote";
                    ws.gnreCabecMsgValue = cabec;
                    ws.Timeout = 30000;
                    ws.ClientCertificates.Add(cert.BuscaNroSerie(ConfiguracaoServico.Instancia.Certificado.Serial));
                    // The TConsLote_GNRE request carries only the environment, converted with
                    // AmbienteParaString, and the receipt number.
                    string mensagem = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + "<TConsLote_GNRE xmlns=\"http://www.gnre.pe.gov.br\">" + "<ambiente>" + NFe.Internals.Auxiliar.AmbienteParaString(ConfiguracaoServico.Instancia.tpAmb) + @"</ambiente>"
                    + "<numeroRecibo>" + Recibo + @"</numeroRecibo>" + @"</TConsLote_GNRE>";
                    // The request is written to disk first and then loaded back, so the sent
                    // element is exactly what is stored in the file.
                    StreamWriter arquivoR = new StreamWriter(consGNRE, false);
                    arquivoR.WriteLine(mensagem);
                    arquivoR.Close();
                    var doc = new XmlDocument();
                    doc.Load(consGNRE);
                    if (debug)
                        MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - TConsLote_GNRE");
#pragma warning disable 612
                    resposta = ws.consultar(doc.DocumentElement);

#pragma warning restore 612
                    ws.Dispose();
                    if (debug)
                        MessageBox.Show(resposta.InnerXml, "Retorno de Msg - TconsLote_GNRE");
                    retorno = resposta.InnerXml;
                   
                    // consGNRE is reused for the response file; from here until the reassignment
                    // below it holds this -retconsLote_GNRE.xml path, which is the path placed in
                    // the returned string.
                    consGNRE = filePath + @"\arquivos\GNRE\" + ChaveNFe + "_" + Recibo + "-retconsLote_GNRE.xml";
                    arquivoR = new StreamWriter(consGNRE, false);
                    arquivoR.WriteLine("<TResultLote_GNRE xmlns=\"http://www.gnre.pe.gov.br\">" + retorno + "</TResultLote_GNRE>");
                    arquivoR.Close();

                    // The whole response element is parsed into TResultLote_GNRE; the fields read
                    // below come from this object.
                    var msgRetorno = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.GNRE.TResultLote_GNRE>(resposta.OuterXml);

                    // Every answer starts with status code, description and receipt number joined
                    // by #.
                    retorno = msgRetorno.situacaoProcess.codigo + "#" + msgRetorno.situacaoProcess.descricao + "#" + msgRetorno.numeroRecibo;

                    // Only status 402 parses resultado and writes the guide file; for any other
                    // code the caller receives only the three-part string.
                    if (msgRetorno.situacaoProcess.codigo == "402") //--> 402 = Lote Processado
                    {
                        // This object is serialized at the end of the branch even when resultado
                        // does not start with "0", in which case its fields stay unset and
                        // GNREImpressaoGuia refuses the file.
                        NFe.Classes.GNRE.GuiaGNRE guiaGNRE = new NFe.Classes.GNRE.GuiaGNRE();
                        // resultado is a fixed-width text record; positions are zero-based offsets
                        // into it, and a string shorter than an offset read makes Substring throw,
                        // which is handled by the catch.
                        if (msgRetorno.resultado.Substring(0, 1) == "0") //--> 0 = Recepção OK'
                        {
                            // Header layout: position 1 solicitor type, 2 to 15 identifier (14
                            // characters), 16 to 25 lot protocol (10), 26 environment.
                            guiaGNRE.FTipoIdentificadoSolicitante = msgRetorno.resultado.Substring(1, 1);
                            guiaGNRE.FIdentificadorSolicitante = msgRetorno.resultado.Substring(2, 14);
                            guiaGNRE.FNumeroProtocoloLote = msgRetorno.resultado.Substring(16, 10);
                            guiaGNRE.FAmbiente = msgRetorno.resultado.Substring(26, 1);
                            // A "1" at offset 28 marks a guide record spanning offsets 28 to 1251;
                            // only one guide record is read.
                            if (msgRetorno.resultado.Substring(28, 1) == "1") //--> 1 = Guias
                            {
                                guiaGNRE.Guias = new NFe.Classes.GNRE.GuiaGNRE_Guias();
                                guiaGNRE.Guias.Identificador = msgRetorno.resultado.Substring(28, 1);
                                guiaGNRE.Guias.SequencialGuia = msgRetorno.resultado.Substring(29, 4);
                                guiaGNRE.Guias.SituacaoGuia = msgRetorno.resultado.Substring(33, 1);
                                guiaGNRE.Guias.UFFavorecida = msgRetorno.resultado.Substring(34, 2);
                                guiaGNRE.Guias.CodReceita = msgRetorno.resultado.Substring(36, 6);
                                guiaGNRE.Guias.TipoDocEmitente = msgRetorno.resultado.Substring(42, 1);
                                guiaGNRE.Guias.DocEmitente = msgRetorno.resultado.Substring(43, 16);
                                // Text fields are right-padded in the record, so Trim strips the
                                // padding; codes and fixed-size fields are kept as received.
                                guiaGNRE.Guias.RazaoSocialEmitente = msgRetorno.resultado.Substring(59, 60).Trim();
                                guiaGNRE.Guias.EnderecoEmitente = msgRetorno.resultado.Substring(119, 60).Trim();
                                guiaGNRE.Guias.MunicipioEmitente = msgRetorno.resultado.Substring(179, 50).Trim();
                                guiaGNRE.Guias.UFEmitente = msgRetorno.resultado.Substring(229, 2);
                                guiaGNRE.Guias.CEPEmitente = msgRetorno.resultado.Substring(231, 8);
                                guiaGNRE.Guias.TelefoneEmitente = msgRetorno.resultado.Substring(239, 11).Trim();
                                guiaGNRE.Guias.TipoDocDestinatario = msgRetorno.resultado.Substring(250, 1).Trim();
                                guiaGNRE.Guias.DocDestinatario = msgRetorno.resultado.Substring(251, 16).Trim();
                                guiaGNRE.Guias.MunicipioDestinatario = msgRetorno.resultado.Substring(267, 50).Trim();
                                guiaGNRE.Guias.Produto = msgRetorno.resultado.Substring(317, 255).Trim();
                                guiaGNRE.Guias.NumDocOrigem = msgRetorno.resultado.Substring(572, 18).Trim();
                                guiaGNRE.Guias.Convenio = msgRetorno.resultado.Substring(590, 30).Trim();
                                guiaGNRE.Guias.InfoComplementares = msgRetorno.resultado.Substring(620, 300).Trim();

                                // The date field is read as day, month, year: characters 0 to 1, 2
                                // to 3 and 4 to 7, so "AABBCCCC" is rebuilt as "CCCC-BB-AA".
                                dataVencimento = msgRetorno.resultado.Substring(920, 8);
                                guiaGNRE.Guias.DataVencimento = dataVencimento.Substring(4, 4) + "-" + dataVencimento.Substring(2, 2) + "-" + dataVencimento.Substring(0, 2);
                                dataLimitePagamento = msgRetorno.resultado.Substring(928, 8);
                                guiaGNRE.Guias.DataLimitePagamento = dataLimitePagamento.Substring(4, 4) + "-" + dataLimitePagamento.Substring(2, 2) + "-" + dataLimitePagamento.Substring(0, 2);
                                guiaGNRE.Guias.PeriodoReferencia = msgRetorno.resultado.Substring(936, 1).Trim();
                                guiaGNRE.Guias.MesAnoReferencia = msgRetorno.resultado.Substring(937, 6).Trim();
                                guiaGNRE.Guias.Parcela = msgRetorno.resultado.Substring(943, 3);
                                // Amounts are 15 digits with two implied decimals; for example
                                // "000000000012345" becomes 12345 and then 123.45. Non-digit
                                // content makes Convert.ToInt64 throw.
                                guiaGNRE.Guias.ValorPrincipal = Convert.ToDecimal(Convert.ToInt64(msgRetorno.resultado.Substring(946, 15))) / 100;
                                guiaGNRE.Guias.AtualizacaoMonetaria = Convert.ToDecimal(Convert.ToInt64(msgRetorno.resultado.Substring(961, 15))) / 100;
                                guiaGNRE.Guias.Juros = Convert.ToDecimal(Convert.ToInt64(msgRetorno.resultado.Substring(976, 15))) / 100;
                                guiaGNRE.Guias.Multa = Convert.ToDecimal(Convert.ToInt64(msgRetorno.resultado.Substring(991, 15))) / 100;
                                guiaGNRE.Guias.RepresentacaoNumerica = msgRetorno.resultado.Substring(1006, 48);
                                guiaGNRE.Guias.CodigoBarras = msgRetorno.resultado.Substring(1054, 44);
                                guiaGNRE.Guias.QtdeVias = msgRetorno.resultado.Substring(1098, 1);
                                guiaGNRE.Guias.NumeroControle = msgRetorno.resultado.Substring(1099, 16);
                                guiaGNRE.Guias.IdentificadorGuia = msgRetorno.resultado.Substring(1115, 10).Trim();
                                guiaGNRE.Guias.GuiaGeradaContingencia = msgRetorno.resultado.Substring(1125, 1);
                                // The reserved field ends at offset 1251, so the next record, if
                                // any, starts at 1252.
                                guiaGNRE.Guias.Reservado = msgRetorno.resultado.Substring(1126, 126).Trim();

                            }
                            // With a guide parsed the rejection record follows it at 1252; without
                            // one it would sit at offset 28, right after the header.
                            int inicioRejeicao = guiaGNRE.Guias != null ? 1252 : 28; //--> registro de rejeição após a guia, ou logo após o cabeçalho
                            // A "2" at that offset marks a rejection record: 4-character guide
                            // sequence, 30-character field name, 3-character reason code and
                            // 355-character description. Only one rejection record is read.
                            if (msgRetorno.resultado.Substring(inicioRejeicao, 1) == "2") //--> 2 = Guias Rejeitadas
                            {
                                guiaGNRE.GuiasRejeicao = new NFe.Classes.GNRE.GuiaGNRE_GuiasRejeicao();
                                guiaGNRE.GuiasRejeicao.Identificador = msgRetorno.resultado.Substring(inicioRejeicao, 1);
                                guiaGNRE.GuiasRejeicao.SequencialGuia = msgRetorno.resultado.Substring(inicioRejeicao + 1, 4);
                                guiaGNRE.GuiasRejeicao.NomeCampo = msgRetorno.resultado.Substring(inicioRejeicao + 5, 30).Trim();
                                guiaGNRE.GuiasRejeicao.CodMotivoRejeicao = msgRetorno.resultado.Substring(inicioRejeicao + 35, 3).Trim();
                                guiaGNRE.GuiasRejeicao.DescMotivoRejeicao = msgRetorno.resultado.Substring(inicioRejeicao + 38, 355).Trim();
                            }
                        }

                        // Appends the raw resultado, the path of the saved response file and the
                        // raw inner XML; the -GNREImp.xml path built next is not part of the
                        // returned string.
                        retorno = retorno + "#" + msgRetorno.resultado + "#" + consGNRE + "#" + resposta.InnerXml;

                        consGNRE = filePath + @"\arquivos\GNRE\" + ChaveNFe + "_" + Recibo + "-GNREImp.xml";
                        // Serializes the guide to chave_recibo-GNREImp.xml, the file
                        // GNREImpressaoGuia expects as its pathArquivo.
                        DFe.Utils.FuncoesXml.ClasseParaArquivoXml(guiaGNRE, consGNRE);
                    }

                }
                catch (Exception ex)
                {
                    // A non-empty message is passed to Guard.Against and rethrown; only an empty
                    // message produces the "999#ERRO" string.
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        NFe.Exceptions.Guard.Against<NFe.Exceptions.NFeException>(true, "Erro no GNRE Consulta\r\n" + ex.Message + "\n\r" + ex.InnerException);
                        throw ex;
                    }
                    retorno = "999#ERRO - " + ex.Message + "#" + resposta.InnerXml;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Faz a impressão da guia GNRE 
        /// </summary>
        /// <param name="pathArquivo">Path do XML da GNRE</param>
        /// <param name="impressaoDireta">Se variável for True será impresso sem janela de visualizar. A impressora a ser impresso será o impressora Padrão do Windows.</param>
        /// <param name="nomeImpressora">Nome da impressora utilizada para impressão, caso nomeImpressora for vazio a impressão será exibida para usuario escolher a impressora</param>
        /// <param name="geraPDF">Se a variável for True será gerado o PDF da guia GNRE</param>
        /// <param name="pathPDF">Path aonde o arquivo PDF irá ficar na pasta local, se estiver vazio ele deposita na pasta aonde o XML estiver</param>
        public void GNREImpressaoGuia(string pathArquivo, bool impressaoDireta, string nomeImpressora, bool geraPDF = false, string pathPDF = "")
        {
            // Unlike the other methods this one returns nothing, so a failed license check is
            // reported to the user with a message box.
            CarregarConfiguracao();

            var emit = config.Get<string>("CNPJEmitente", "");
            var LicencaDLL = config.Get<string>("LicencaDLL", "");
            var ambiente = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (ambiente != ConfiguracaoServico.Instancia.tpAmb)
                ConfiguracaoServico.Instancia.tpAmb = ambiente;

            bool valid = false;
            valid = NFe.Extras.Funcoes.validaLicenca(emit, LicencaDLL, ambiente, "");
            if (valid == false)
            {
                MessageBox.Show("LICENÇA INVÁLIDA", "AVISO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                // Records the current stage so that the error message below names where the
                // failure happened.
                string etapa = string.Empty;
                string pNumGNRE = "";
                try
                {
                    etapa = "Carregando XML";
                    // Loads the GuiaGNRE file written by GNREConsulta.
                    var guiaGNRE = new NFe.Classes.GNRE.GuiaGNRE().CarregarDeArquivoXml(pathArquivo);

                    // A missing lot protocol is treated as "not a GNRE guide"; GNREConsulta sets
                    // it only when resultado starts with "0". The protocol is then used as the
                    // print job identifier.
                    if (guiaGNRE.FNumeroProtocoloLote == null)
                        throw new Exception("O XML informado não é uma Guia GNRe!");
                    else
                        pNumGNRE = guiaGNRE.FNumeroProtocoloLote;
                    etapa = "Carregando XML na variável guia";
                    
                    var guia = new GuiaFrGNRE(guiaGNRE);
                    // PDF generation happens before, and independently of, preview or printing; an
                    // empty pathPDF is passed on as is.
                    if (geraPDF)
                    {
                        etapa = "Gerar PDF";
                        guia.GerarPDF(pathPDF);
                    }

                    // When impressaoDireta is false the guide is only previewed, with the
                    // developer name read from config or the built-in default.
                    if (!impressaoDireta)
                    {
                        etapa = "Visualizando!";
                        guia.Visualizar(config.Get<string>("Desenvolvedor", "Exemplo Informática - Desenvolvimento de Sistemas"), false);
                    }
                    else
                    {
                        // Only an exactly empty name opens the printer selection; a null name is
                        // not equal to string.Empty and goes to the direct branch with null.
                        if (nomeImpressora == string.Empty)
                        {
                            etapa = "Imprimir com janela para escolher";
                            guia.Imprimir(pNumGNRE, true, "");
                        }
                        else
                        {
                            etapa = "Imprimir Direto";
                            guia.Imprimir(pNumGNRE, false, nomeImpressora);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A non-empty message is passed to Guard.Against with the stage and inner
                    // exception and rethrown; an exception with an empty message is swallowed and
                    // the method simply returns.
                    if (!String.IsNullOrEmpty(ex.Message))
                    {
                        NFe.Exceptions.Guard.Against<NFe.Exceptions.NFeException>(true, "Erro - GNREImpressaoGuia\r\n" + ex.Message + "\n\r>> Erro: " + etapa + "\n\r" + ex.InnerException);
                        throw ex;
                    }
                }
            }
        }

    }
}
