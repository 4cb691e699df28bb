/*
 * Sends fiscal-document requests to the SEFAZ web services and copies the answers into the shared
 * state of the partial Util class: correction letters (CartaCorrecao), voiding of number ranges
 * (InutilizarNumeracao), retrieval of documents addressed to the company (DistribuicaoDFe) and the
 * recipient's acknowledgement events (ManifestacaoDestinatario). Each method reads settings
 * through config, checks the licence with NFe.Extras.Funcoes.validaLicenca, writes emission type,
 * state and service version into the global ConfiguracaoServico.Instancia, and only then builds a
 * ServicosNFe from that instance. Results go to the cStat and xMotivo fields and to fields such as
 * retEnvEvento, retInutilizacao, retDistDFeInt and the retorno* arrays. Failures use the local
 * codes 9999 for licence, 9000 for communication, 9100 for schema and 9998 for anything else.
 */
using System;
using System.Runtime.InteropServices;
using NFe.Exceptions;
using DFe.Utils;
using NFe.Servicos;
using NFe.Utils;
using NFe.Utils.Excecoes;
using NFe.Extensions;
using NFe.Classes.Servicos.Tipos;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.DistribuicaoDFe;
using System.Xml;


namespace rennolix
{
    public partial class Util
    {

        #region DistribuicaoDFe

        /// <summary>
        /// Realiza a carta de correção
        /// </summary>
        /// <param name="cnpjEmitente">CNPJ do emitente da Carta de Correção</param>
        /// <param name="numeroLote">Número do Lote</param>
        /// <param name="sequenciaEvento">Número sequencial do Evento</param>
        /// <param name="chaveAcesso">Chave de acesso da NFe a ser cancelada</param>
        /// <param name="correcao">Correção a ser feita</param>
        /// <param name="arquivoXML">Arquivo XML da Carta de Correção emitida. (Utilizado para imprimir o DANFE do evento)</param>
        /// <returns></returns>
        public bool CartaCorrecao(string cnpjEmitente, int numeroLote, short sequenciaEvento, string chaveAcesso, string correcao, ref string arquivoXML)
        {
            // Clears the ref output first, so a failed call hands back an empty file name and
            // never one from an earlier call. The flow is: read licence settings, sync the
            // environment, check the licence, set the global service configuration, send the
            // event, then copy the status and build the XML file name.
            arquivoXML = "";
            var hidEmp = config.Get<string>("CNPJEmitente", "");
            var cnpj_softhouse = config.Get<string>("CNPJSoftHouse", "");
            var licencaDLL = config.Get<string>("LicencaDLL", "");

            // Environment defaults to Homologacao when the key is missing, and is written into
            // _configuracoes.CfgServico only when it differs. Here the other settings go to
            // ConfiguracaoServico.Instancia, a different object reference.
            var tpamb = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);
            if (tpamb != _configuracoes.CfgServico.tpAmb) _configuracoes.CfgServico.tpAmb = tpamb;

            bool Licenca = false;
            // Licence validity depends on the configured emitter CNPJ, the licence string, the
            // environment and the software-house CNPJ. Any change to TipoAmbiente therefore also
            // changes the licence check.
            Licenca = NFe.Extras.Funcoes.validaLicenca(hidEmp, licencaDLL, tpamb, cnpj_softhouse);
            if (!Licenca)
            {
                // Code 9999 marks a licence failure. Guard.Against is then called with a true
                // condition and the message, before the method returns false.
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                NFe.Exceptions.Guard.Against<NFeException>(true, $"LICENÇA INVÁLIDA!");
                return false;
            }

            try
            {

                // These three settings must be written before ServicosNFe is constructed, because
                // the constructor receives this same shared instance. Defaults are normal
                // emission, version ve100 for the CC-e event and state PA.
                ConfiguracaoServico.Instancia.tpEmis = config.Get<NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao>("TipoEmissao", NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.VersaoRecepcaoEventoCceCancelamento = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve100);
                ConfiguracaoServico.Instancia.cUF = config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA);

                //Envia a Carta de Correcao
                using (var svcNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // Only the digits of cnpjEmitente are sent. The licence check above used the
                    // configured CNPJEmitente instead, so the two values can differ without any
                    // check failing.
                    retEnvEvento = svcNFe.RecepcaoEventoCartaCorrecao(numeroLote, sequenciaEvento, chaveAcesso, correcao, cnpjEmitente.OnlyNumbers()).Retorno;
                    cStat = retEnvEvento.cStat;
                    xMotivo = retEnvEvento.xMotivo;
                    // Name of the event XML: event type text, then the access key, then the
                    // sequence number padded to two digits. With sequence 1 the name ends in the
                    // key followed by "01-procEventoNFe.xml". This line reads retEvento.infEvento
                    // without a null check, so an answer without it raises an exception here,
                    // which the general catch handles.
                    arquivoXML = retEnvEvento.retEvento.infEvento.tpEvento.ToString() + retEnvEvento.retEvento.infEvento.chNFe + retEnvEvento.retEvento.infEvento.nSeqEvento.ToString().PadLeft(2, '0') + "-procEventoNFe.xml";
                    svcNFe.Dispose();
                }

            }
            catch (ComunicacaoException ex)
            {
                // Each catch sets a local status code and the message, calls Guard.Against with a
                // true condition, then rethrows the caught exception. Schema errors get 9100 and
                // communication errors 9000.
                cStat = 9000;
                xMotivo = ex.Message;
                NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Carta de Correção Comunicação\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Carta de Correção Schema\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                throw ex;
            }
            catch (Exception ex)
            {

                // When the caught exception has an empty message, nothing is rethrown and nothing
                // is set. Control falls through to return true with cStat and xMotivo unchanged.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Carta de Correção \r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                    cStat = 9998;
                    xMotivo = ex.Message;
                    throw ex;
                }
            }

            return true;
        }



        /// <summary>
        /// Realiza o processo de Inutilização de numeração da NFe
        /// </summary>
        /// <param name="ano">Ano de referência da inutilização (Mínimo 2008, máximo 2041)</param>
        /// <param name="cnpj">CNPJ do Emitente</param>
        /// <param name="justificativa">Justificativa da inutilização</param>
        /// <param name="numeroInicial">Número Inicial a ser inutilizado</param>
        /// <param name="numeroFinal">Número Final a ser inutilizado</param>
        /// <param name="serie">Série a ser inutilizada</param>
        /// <param name="arquivoXML">Arquivo XML da Inutilização Realizada (Utilizado para imprimir o DANFE do evento)</param>
        /// <returns></returns>
        public bool InutilizarNumeracao(int ano, string cnpj, string justificativa, int numeroInicial, int numeroFinal, int serie, ref string arquivoXML)
        {
            // Same structure as CartaCorrecao: licence check, global configuration, service call.
            // arquivoXML is filled only when the answer status is 102, so any other status leaves
            // it empty.
            arquivoXML = "";

            var hidEmp = config.Get<string>("CNPJEmitente", "");
            var cnpj_softhouse = config.Get<string>("CNPJSoftHouse", "");
            var licencaDLL = config.Get<string>("LicencaDLL", "");

            var tpamb = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);
            // The environment is synced into _configuracoes.CfgServico here too, while emission
            // type, version and state below go to ConfiguracaoServico.Instancia.
            if (tpamb != _configuracoes.CfgServico.tpAmb) _configuracoes.CfgServico.tpAmb = tpamb;

            bool Licenca = false;
            Licenca = NFe.Extras.Funcoes.validaLicenca(hidEmp, licencaDLL, tpamb, cnpj_softhouse);
            if (!Licenca)
            {
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                NFe.Exceptions.Guard.Against<NFeException>(true, $"LICENÇA INVÁLIDA!");
                return false;
            }

            try
            {

                ConfiguracaoServico.Instancia.tpEmis = config.Get<NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao>("TipoEmissao", NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teNormal);
                // The inutilization version defaults to ve400 when VersaoXML is missing. The event
                // methods in this class default the same key to ve100.
                ConfiguracaoServico.Instancia.VersaoNfeInutilizacao = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve400);
                ConfiguracaoServico.Instancia.cUF = config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA);


                using (var svcNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // The year is cut to its last two digits: 2024 becomes "2024".Substring(2, 2)
                    // = "24", then 24. A year under 1000 has a string too short for Substring(2,
                    // 2) and throws, landing in the general catch. A series above 32767 overflows
                    // Convert.ToInt16. The model comes from whatever ModeloDocumento the shared
                    // instance already holds.
                    retInutilizacao = svcNFe.NfeInutilizacao(cnpj.OnlyNumbers(), Convert.ToInt16(ano.ToString().Substring(2, 2)), ConfiguracaoServico.Instancia.ModeloDocumento, Convert.ToInt16(serie), numeroInicial, numeroFinal, justificativa).Retorno;
                    cStat = retInutilizacao.infInut.cStat;
                    xMotivo = retInutilizacao.infInut.xMotivo;
                    if (retInutilizacao.infInut.cStat == 102) //Somente se o status for 102 (Sucesso) o arquivo é gravado, qualquer outro ele NÃO será gravado
                    {
                        // File name from the answer: numeric state code, two-digit year, CNPJ,
                        // numeric model, series padded to 3, first and last numbers padded to 9,
                        // then "-inu.xml". For example, series 1 with numbers 10 to 15 yields
                        // "...001000000010000000015-inu.xml" after the CNPJ and model.
                        arquivoXML = ((int)retInutilizacao.infInut.cUF).ToString() + retInutilizacao.infInut.ano + retInutilizacao.infInut.CNPJ + ((int)retInutilizacao.infInut.mod) + retInutilizacao.infInut.serie.ToString().PadLeft(3, '0') + retInutilizacao.infInut.nNFIni.ToString().PadLeft(9, '0') + retInutilizacao.infInut.nNFFin.ToString().PadLeft(9, '0') + "-inu.xml";
                    }
                    svcNFe.Dispose();
                }
            }
            catch (ComunicacaoException ex)
            {
                cStat = 9000;
                xMotivo = ex.Message;
                NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Inutilização de Numeração Comunicação\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Inutilização de Numeração Schema\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                throw ex;
            }
            catch (Exception ex)
            {

                // As in CartaCorrecao, an exception with an empty message is neither recorded nor
                // rethrown, and the method then returns true.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Inutilização de Numeração \r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                    throw ex;
                }
            }

            return true;
        }


        /// <summary>
		/// Realiza a Consulta referente a um ou mais documentos na base de dados do Ambiente Nacional
		/// </summary>
		/// <param name="ultNSU">Último NSU recebido pela Empresa</param>
		/// <param name="retornoWS">1 - Sucesso 0 - Falha</param>
		/// <param name="qtRegistro">Quantidade de registros retornados</param>
		/// <param name="retXML">Retorno Completo do XML</param>
		/// <param name="ret">Retorno da Consulta</param>
		/// <returns></returns>
		public bool DistribuicaoDFe(string ultNSU, out int retornoWS, out int qtRegistro, out string retXML, out string ret)
        {
            // inicia as variaveis do retorno
            ret = string.Empty;
            // Queries the national environment for documents after ultNSU, deserializes each
            // document in the batch, fills one slot per document in the shared retorno* arrays,
            // and writes full procNFe and procEventoNFe documents to disk. The out parameters are
            // assigned on every exit path: licence failure, success and each catch.
            retXML = string.Empty;
            // Running slot index into the retorno* arrays. It advances only inside the four
            // recognised schema branches.
            int i = 0;

            CarregarConfiguracao();

            ConfiguracaoServico.Instancia.ModeloDocumento = DFe.Classes.Flags.ModeloDocumento.NFe;

            // Downloaded XML files go to DiretorioXML plus "\arquivos\DFe\". With the default,
            // procNFe files land under C:\CaldeNix\nfe\arquivos\DFe\.
            string pastaArquivos = config.Get<string>("DiretorioXML", @"C:\CaldeNix\nfe") + @"\arquivos\DFe\";
            var ArquivosMesAno = config.Get<bool>("ArquivosMesAno", false);
            var hidEmp = config.Get<string>("CNPJEmitente", "");
            var cnpj_softhouse = config.Get<string>("CNPJSoftHouse", "");
            var licencaDLL = config.Get<string>("LicencaDLL", "");

            var tpamb = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);
            // Unlike the other three methods, the environment is synced straight into
            // ConfiguracaoServico.Instancia here.
            if (tpamb != ConfiguracaoServico.Instancia.tpAmb) ConfiguracaoServico.Instancia.tpAmb = tpamb;

            bool Licenca = false;
            Licenca = NFe.Extras.Funcoes.validaLicenca(hidEmp, licencaDLL, tpamb, cnpj_softhouse);
            // On licence failure this method returns false with retornoWS 0, qtRegistro 0 and
            // retXML set to the message. It does not call Guard.Against.
            if (!Licenca)
            {
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                retXML = "LICENÇA INVÁLIDA";
                retornoWS = 0;
                qtRegistro = 0;
                return false;
            }

            try
            {
                qtRegistro = 0;

                #region validacoes
                // The CNPJ is stripped to digits and must have 11 or 14 characters. For example,
                // "12.345.678/0001-90" becomes 14 digits and passes, while 12 digits throws and is
                // handled by the general catch.
                hidEmp = hidEmp.OnlyNumbers();
                if (string.IsNullOrEmpty(hidEmp))
                    throw new Exception("O CNPJ deve ser informado!");
                if (hidEmp.Length != 11)
                    if (hidEmp.Length != 14)
                        throw new Exception("O CNPJ deve conter 14 caracteres!");

                var ultimoNSU = ultNSU;
                if (string.IsNullOrEmpty(ultimoNSU))
                    throw new Exception("NSU deve ser informado!");
                // int.Parse throws FormatException on non-numeric text, which reaches the general
                // catch. "000000000000123" parses to 123 and passes, and "-1" is rejected by the
                // explicit check.
                if (int.Parse(ultimoNSU) < 0)
                    throw new Exception("NSU deve ser maior ou igual a 0");

                #endregion validacoes

                //seta o tipo de impressão DANFE
                ConfiguracaoServico.Instancia.tpEmis = config.Get<NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao>("TipoEmissao", NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.ModeloDocumento = DFe.Classes.Flags.ModeloDocumento.NFe;
                ConfiguracaoServico.Instancia.VersaoNFeDistribuicaoDFe = NFe.Classes.Servicos.Tipos.VersaoServico.ve100;
                // The state defaults to PR here, and the query below also passes "PR" as the state
                // text default. The other methods default the state to PA.
                ConfiguracaoServico.Instancia.cUF = config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PR);

                // consulta o distribuicaoDFe
                using (var svcNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // consulta o serviço SEFAZ
                    var retorno = svcNFe.NfeDistDFeInteresse(config.Get<string>("EstadoEmitente", "PR"), hidEmp.OnlyNumbers(), ultimoNSU, "0", "");
                    // A null answer skips all parsing. qtRegistro then stays 0, but cStat and
                    // xMotivo below are still read from the retDistDFeInt field, which keeps its
                    // value from an earlier call.
                    if (retorno != null)
                    {
                        // The full answer string is deserialized into the shared retDistDFeInt
                        // field, and the loop below walks this object. The record count, however,
                        // comes from the library's own parsed Retorno, so the two lists are
                        // assumed to match in length.
                        retDistDFeInt = NFe.Extras.FuncoesNfe.DeserializarNFe<retDistDFeInt>(retorno.RetornoCompletoStr);
                        ret = retorno.RetornoCompletoStr;

                        retXML = retorno.RetornoStr;
                        qtRegistro = 0;

                        // Documents are read and the arrays resized only when the status is 138.
                        // For any other status qtRegistro stays 0 and the arrays keep their
                        // previous contents.
                        if (retorno.Retorno.cStat == 138)
                        {
                            // quantidade de registros retornados
                            qtRegistro = retorno.Retorno.loteDistDFeInt.Length;

                            //dimensão os arrays
                            Array.Resize(ref this.retornoTipo, qtRegistro);
                            // Array.Resize keeps existing elements up to the new length and leaves
                            // new slots null. Any slot not written by the loop therefore still
                            // holds the value from an earlier call, or null.
                            Array.Resize(ref this.retornoNSU, qtRegistro);
                            Array.Resize(ref this.retornodhEmi, qtRegistro);
                            Array.Resize(ref this.retornocSitConf, qtRegistro);
                            Array.Resize(ref this.retornochNFe, qtRegistro);
                            Array.Resize(ref this.retornoCNPJ, qtRegistro);
                            Array.Resize(ref this.retornocSitNFe, qtRegistro);
                            Array.Resize(ref this.retornodhRecbto, qtRegistro);
                            Array.Resize(ref this.retornodigVal, qtRegistro);
                            Array.Resize(ref this.retornoIE, qtRegistro);
                            Array.Resize(ref this.retornotpNF, qtRegistro);
                            Array.Resize(ref this.retornovNF, qtRegistro);
                            Array.Resize(ref this.retornoxNome, qtRegistro);

                            // Each document is decompressed, parsed and matched by schema name. A
                            // schema that matches none of the four branches does not advance i, so
                            // every later document shifts one slot down and the last slots stay
                            // unwritten.
                            foreach (var documento in retDistDFeInt.loteDistDFeInt)
                            {
                                XmlDocument xmlDoc = new XmlDocument();

                                // The GZip payload is decompressed into XML text. All attributes,
                                // including namespace declarations, are then removed from the root
                                // element before the XML is handed to DeserializarNFe.
                                xmlDoc.LoadXml(NFe.Extras.FuncoesNfe.DecompressGZip(documento.XmlNfe));
                                xmlDoc.DocumentElement.RemoveAllAttributes();

                                // Schemas are matched by substring in this order: resNFe, procNFe,
                                // resEvento, procEventoNFe. A schema name such as
                                // "procEventoNFe_v1.00.xsd" does not contain "procNFe", so it
                                // reaches the last branch.
                                if (documento.schema.Contains("resNFe"))
                                {
                                    var resNFe = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.Servicos.DistribuicaoDFe.Schemas.resNFe>(xmlDoc.OuterXml);
                                    this.retornoTipo[i] = "resNFe";
                                    this.retornoNSU[i] = documento.NSU.ToString();
                                    this.retornochNFe[i] = resNFe.chNFe;
                                    // The CNPJ is left-padded with zeros to 14 characters. A value
                                    // that converts to "1234567000190" (13 digits) becomes
                                    // "01234567000190".
                                    this.retornoCNPJ[i] = Convert.ToString(resNFe.CNPJ).ZeroFill(14);
                                    this.retornotpNF[i] = resNFe.tpNF.ToString();
                                    this.retornovNF[i] = resNFe.vNF.ToString();
                                    this.retornoxNome[i] = resNFe.xNome;
                                    // Summary documents format dates as dd/MM/yyyy. The other
                                    // branches use the default DateTime/DateTimeOffset ToString,
                                    // so callers see different date formats depending on
                                    // retornoTipo.
                                    this.retornodhEmi[i] = resNFe.dhEmi.ToString("dd/MM/yyyy");
                                    this.retornodhRecbto[i] = resNFe.dhRecbto.ToString("dd/MM/yyyy");
                                    this.retornocSitNFe[i] = resNFe.cSitNFe.ToString();
                                    // The arrays are reused with a meaning that depends on
                                    // retornoTipo. For resNFe, retornocSitConf carries the
                                    // protocol number. retornoIE is not set in this branch.
                                    this.retornocSitConf[i] = resNFe.nProt.ToString();
                                    this.retornodigVal[i] = resNFe.digVal;
                                    i++;

                                }
                                else if (documento.schema.Contains("procNFe"))
                                {
                                    // A full processed NF-e fills the same slots from the embedded
                                    // note and its protocol. It is the only branch that sets
                                    // retornoIE.
                                    NFe.Classes.nfeProc procNFe = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.nfeProc>(xmlDoc.OuterXml);

                                    this.retornoTipo[i] = "procNFe";
                                    this.retornochNFe[i] = procNFe.protNFe.infProt.chNFe;
                                    this.retornoCNPJ[i] = procNFe.NFe.infNFe.emit.CNPJ.ZeroFill(14);
                                    this.retornocSitConf[i] = procNFe.protNFe.infProt.nProt.ToString();
                                    // retornocSitNFe is fixed to "1" for full documents, because
                                    // the processed XML here is not read for a situation field.
                                    this.retornocSitNFe[i] = "1";
                                    this.retornodhEmi[i] = procNFe.NFe.infNFe.ide.dhEmi.ToString();
                                    this.retornodhRecbto[i] = procNFe.protNFe.infProt.dhRecbto.ToString();
                                    this.retornodigVal[i] = procNFe.protNFe.infProt.digVal;
                                    this.retornoIE[i] = procNFe.NFe.infNFe.emit.IE;
                                    this.retornoNSU[i] = documento.NSU.ToString();
                                    this.retornotpNF[i] = NFe.Internals.Auxiliar.TipoNotaParaString(procNFe.NFe.infNFe.ide.tpNF);
                                    this.retornovNF[i] = procNFe.NFe.infNFe.total.ICMSTot.vNF.ToString();
                                    this.retornoxNome[i] = procNFe.NFe.infNFe.emit.xNome;

                                    //arquivo gravado com a chave da NFe
                                    string path = pastaArquivos + procNFe.protNFe.infProt.chNFe + "-procNFe.xml";

                                    // The full document is serialized to pastaArquivos under its
                                    // access key. A second download of the same key targets the
                                    // same path.
                                    FuncoesXml.ClasseParaArquivoXml<NFe.Classes.nfeProc>(procNFe, path);

                                    i++;
                                }
                                else if (documento.schema.Contains("resEvento"))
                                {
                                    var resEvento = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.Servicos.DistribuicaoDFe.Schemas.resEvento>(xmlDoc.OuterXml);

                                    // For event summaries the slots change meaning: dhEmi holds
                                    // the event time, tpNF the event type, xNome the event
                                    // description, cSitNFe the protocol and cSitConf the sequence
                                    // number.
                                    this.retornoTipo[i] = "resEvento";
                                    this.retornochNFe[i] = resEvento.chNFe;
                                    this.retornoCNPJ[i] = Convert.ToString(resEvento.CNPJ).ZeroFill(14);
                                    this.retornoNSU[i] = documento.NSU.ToString();
                                    this.retornodhEmi[i] = resEvento.dhEvento.ToString();
                                    this.retornodhRecbto[i] = resEvento.dhRecbto.ToString();
                                    this.retornotpNF[i] = resEvento.tpEvento.ToString();
                                    this.retornoxNome[i] = resEvento.xEvento;
                                    this.retornocSitNFe[i] = resEvento.nProt.ToString();
                                    this.retornocSitConf[i] = resEvento.nSeqEvento.ToString();

                                    i++;
                                }
                                else if (documento.schema.Contains("procEventoNFe"))
                                {
                                    var procEventoNFe = NFe.Extras.FuncoesNfe.DeserializarNFe<NFe.Classes.Servicos.Consulta.procEventoNFe>(xmlDoc.OuterXml);

                                    this.retornoTipo[i] = "procEventoNFe";
                                    this.retornochNFe[i] = procEventoNFe.retEvento.infEvento.chNFe;
                                    // CNPJDest is stored as received, without the 14-character
                                    // zero fill applied in the other branches.
                                    this.retornoCNPJ[i] = procEventoNFe.retEvento.infEvento.CNPJDest;
                                    this.retornoNSU[i] = documento.NSU.ToString();
                                    this.retornodhEmi[i] = procEventoNFe.retEvento.infEvento.dhRegEvento.ToString();
                                    this.retornodhRecbto[i] = procEventoNFe.retEvento.infEvento.dhRegEvento.ToString();
                                    this.retornotpNF[i] = procEventoNFe.retEvento.infEvento.tpEvento.ToString();
                                    this.retornoxNome[i] = procEventoNFe.retEvento.infEvento.xEvento;
                                    this.retornocSitNFe[i] = procEventoNFe.retEvento.infEvento.nProt;
                                    this.retornocSitConf[i] = procEventoNFe.retEvento.infEvento.nSeqEvento.ToString();

                                    // Event file name is the key, event type and protocol joined
                                    // by underscores, followed by "-procEventoNFe.xml". For
                                    // example, "<key>_<type>_<protocol>-procEventoNFe.xml".
                                    string path = pastaArquivos + procEventoNFe.retEvento.infEvento.chNFe + "_" + procEventoNFe.retEvento.infEvento.tpEvento.ToString() + "_" + procEventoNFe.retEvento.infEvento.nProt + "-procEventoNFe.xml";

                                    FuncoesXml.ClasseParaArquivoXml<NFe.Classes.Servicos.Consulta.procEventoNFe>(procEventoNFe, path);

                                    i++;
                                }
                            }
                        }
                    }

                    //completa o retorno
                    this.cStat = retDistDFeInt.cStat;
                    // Status and reason are copied from the deserialized retDistDFeInt, not from
                    // the library's Retorno object.
                    this.xMotivo = retDistDFeInt.xMotivo;
                    svcNFe.Dispose();
                }

                // retornoWS is 1 only when the whole query and loop finished without an exception,
                // whatever cStat the service returned.
                retornoWS = 1;
            }
            catch (ComunicacaoException ex)
            {
                cStat = 9000;
                xMotivo = ex.Message;
                retornoWS = 0;
                qtRegistro = 0;
                NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Consultar Notas Destinadas Comunicação\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                retornoWS = 0;
                qtRegistro = 0;
                NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro ao Consultar Notas Destinadas Schema\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                throw ex;
            }
            catch (Exception ex)
            {
                cStat = 9998;
                // In the general catch the message goes into retDistDFeInt.xMotivo, and the
                // xMotivo field is not changed here.
                retDistDFeInt.xMotivo = ex.Message;
                retornoWS = 0;
                qtRegistro = 0;

                if (!string.IsNullOrEmpty(ex.Message))
                {
                    NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro DistribuicaoDFe\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                }
                // Unlike the other methods, this catch rethrows even when the message is empty.
                // Only the Guard.Against call depends on the message.
                throw ex;
            }

            return true;
        }


        /// <summary>
        /// Manifestação do Destinatário
        /// </summary>
        /// <param name="tpEvento">Código do Evento</param>
        /// <param name="idLote">ID do Lote</param>
        /// <param name="CNPJ">String do CNPJ do destinatário</param>
        /// <param name="chNFe">CHAVE de acesso da NFe</param>
        /// <param name="dtEvento">DATA do evento</param>
        /// <param name="xJust">Justificativa de desconhecimento ou operação não realizada</param>
        /// <param name="seqEvento">Número sequencial do evento</param>
        /// <param name="ret">Retorno do processamento</param>
        /// <param name="arquivoXML">Arquivo XML</param>
        /// <returns></returns>
        public bool ManifestacaoDestinatario(string tpEvento, int idLote, string CNPJ, string chNFe, string dtEvento, string xJust, int seqEvento, ref string ret, ref string arquivoXML)
        {
            // Sends a recipient acknowledgement event for an NF-e key. The flow is: map the event
            // code, reload configuration, check the licence, validate the arguments, set the
            // global configuration, send the event, then build a '#'-separated summary in ret and
            // the event file name in arquivoXML.
            arquivoXML = "";
            string tp = string.Empty;

            // Accepts either a short code or the six-digit event code: "0" or "210200" maps to
            // 210200, "1" to 210210, "2" to 210220, "3" to 210240. Any other text, including null,
            // falls back to 210200.
            switch (tpEvento)
            {
                case "0":
                case "210200":
                    tp = "210200";
                    break;
                case "1":
                case "210210":
                    tp = "210210";
                    break;
                case "2":
                case "210220":
                    tp = "210220";
                    break;
                case "3":
                case "210240":
                    tp = "210240";
                    break;
                default:
                    tp = "210200";
                    break;
            }

            CarregarConfiguracao();

            var hidEmp = config.Get<string>("CNPJEmitente", "");
            var cnpj_softhouse = config.Get<string>("CNPJSoftHouse", "");
            var licencaDLL = config.Get<string>("LicencaDLL", "");

            var tpamb = config.Get<DFe.Classes.Flags.TipoAmbiente>("TipoAmbiente", DFe.Classes.Flags.TipoAmbiente.Homologacao);
            // The environment is synced into _configuracoes.CfgServico, while the event settings
            // below go to ConfiguracaoServico.Instancia.
            if (tpamb != _configuracoes.CfgServico.tpAmb) _configuracoes.CfgServico.tpAmb = tpamb;

            bool Licenca = false;
            Licenca = NFe.Extras.Funcoes.validaLicenca(hidEmp, licencaDLL, tpamb, cnpj_softhouse);
            ret = "";
            // A failed licence only sets cStat, sets xMotivo and calls Guard.Against. There is no
            // return here, so control skips the else block and reaches return true.
            if (!Licenca)
            {
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                NFe.Exceptions.Guard.Against<NFeException>(true, $"LICENÇA INVÁLIDA!");
            }
            else
            {

                try
                {

                    #region validacoes

                    string _justificativa = null;

                    //seta id do lote
                    string _idLote = idLote.ToString();
                    if (string.IsNullOrEmpty(_idLote))
                        throw new Exception("A Id do Lote deve ser informada!");

                    string _seqEvento = seqEvento.ToString();
                    if (string.IsNullOrEmpty(_seqEvento))
                        throw new Exception("O número sequencial deve ser informado!");

                    //seta Chave de Acesso
                    string _chave = chNFe;
                    if (string.IsNullOrEmpty(_chave))
                        throw new Exception("A Chave deve ser informada!");
                    if (_chave.Length != 44)
                        throw new Exception("Chave deve conter 44 caracteres!");

                    string _tpEvento = tp;
                    if (string.IsNullOrEmpty(_tpEvento))
                        throw new Exception("O Código do Evento da Manifestação deve ser informado!");
                    if (_tpEvento.Length != 6)
                        throw new Exception("O Código do Evento da Manifestação deve conter 6 caracteres!");

                    //seta CNPJ
                    if (string.IsNullOrEmpty(CNPJ))
                        throw new Exception("O CNPJ deve ser informado!");
                    // The CNPJ parameter is accepted with 11 or 14 characters, and any other
                    // length throws. It is not stripped to digits first, so "12.345.678/0001-90"
                    // (18 characters) is rejected.
                    if (CNPJ.Length != 11)
                        if (CNPJ.Length != 14)
                            throw new Exception("O CNPJ deve conter 14 caracteres!");

                    // The six-digit code text is parsed and cast to the enum. For example,
                    // "210240" becomes (TipoEventoManifestacaoDestinatario)210240.
                    TipoEventoManifestacaoDestinatario tpEvent = (TipoEventoManifestacaoDestinatario)(int.Parse(_tpEvento));

                    // A justification is required only for the "operation not performed" and
                    // "unknown operation" events. For the other events _justificativa stays null
                    // and is sent that way.
                    if (tpEvent == TipoEventoManifestacaoDestinatario.TeMdOperacaoNaoRealizada || tpEvent == TipoEventoManifestacaoDestinatario.TeMdDesconhecimentoDaOperacao)
                    {
                        //seta justificativa
                        _justificativa = xJust;
                        if (string.IsNullOrEmpty(_justificativa))
                            throw new Exception("A justificativa deve ser informada!");
                    }
                    #endregion validacoes

                    //seta o tipo de impressão DANFE
                    ConfiguracaoServico.Instancia.tpEmis = config.Get<NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao>("TipoEmissao", NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teNormal);
                    ConfiguracaoServico.Instancia.ModeloDocumento = DFe.Classes.Flags.ModeloDocumento.NFe;
                    ConfiguracaoServico.Instancia.VersaoRecepcaoEventoManifestacaoDestinatario = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve100);
                    ConfiguracaoServico.Instancia.cUF = config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA);


                    using (var svcNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                    {

                        // The service receives the digits of the configured CNPJEmitente (hidEmp).
                        // The validated CNPJ parameter is not passed to this call.
                        var retornoEvento = svcNFe.RecepcaoEventoManifestacaoDestinatario(int.Parse(_idLote), int.Parse(_seqEvento), _chave, tpEvent, hidEmp.OnlyNumbers(), _justificativa);

                        // Same naming as in CartaCorrecao: event type text, access key, two-digit
                        // sequence and "-procEventoNFe.xml". For example, sequence 1 gives
                        // "...<key>01-procEventoNFe.xml".
                        arquivoXML = retornoEvento.Retorno.retEvento.infEvento.tpEvento.ToString() + retornoEvento.Retorno.retEvento.infEvento.chNFe + retornoEvento.Retorno.retEvento.infEvento.nSeqEvento.ToString().PadLeft(2, '0') + "-procEventoNFe.xml";

                        svcNFe.Dispose();
                        // deserializa o retorno
                        retEnvEvento = NFe.Extras.FuncoesNfe.DeserializarNFe<retEnvEvento>(retornoEvento.RetornoCompletoStr);
                        // cStat and xMotivo come from re-deserializing the full answer string into
                        // the shared retEnvEvento field.
                        this.cStat = retEnvEvento.cStat;
                        this.xMotivo = retEnvEvento.xMotivo;

                        #region retorno

                        // ret starts as "<cStat>#<xMotivo>" from the batch answer. The ternaries
                        // return the same text either way, so the result is simply the two values
                        // joined by '#'.
                        ret = (retornoEvento.Retorno.cStat.ToString() == string.Empty ? string.Empty : retornoEvento.Retorno.cStat.ToString()) + "#" + (retornoEvento.Retorno.xMotivo == string.Empty ? string.Empty : retornoEvento.Retorno.xMotivo);

                        if (retornoEvento.ProcEventosNFe != null)
                        {
                            // Only the first processed event is used. Its status, reason, protocol
                            // and short registration date are appended, giving
                            // "<cStat>#<xMotivo>#<event cStat>#<event xMotivo>#<nProt>#<date>". An
                            // empty ProcEventosNFe array that is not null would fail at index 0.
                            ret += "#" + (retornoEvento.ProcEventosNFe[0].retEvento.infEvento.cStat.ToString() == string.Empty ? string.Empty : retornoEvento.ProcEventosNFe[0].retEvento.infEvento.cStat.ToString()) + "#" + (retornoEvento.ProcEventosNFe[0].retEvento.infEvento.xMotivo == string.Empty ? string.Empty : retornoEvento.ProcEventosNFe[0].retEvento.infEvento.xMotivo) + "#" + (retornoEvento.ProcEventosNFe[0].retEvento.infEvento.nProt == string.Empty ? string.Empty : retornoEvento.ProcEventosNFe[0].retEvento.infEvento.nProt) + "#" + (retornoEvento.ProcEventosNFe[0].retEvento.infEvento.dhRegEvento.ToShortDateString().ToString() == string.Empty ? string.Empty : retornoEvento.ProcEventosNFe[0].retEvento.infEvento.dhRegEvento.ToShortDateString());
                        }

                        #endregion retorno
                    }
                }
                catch (ComunicacaoException ex)
                {
                    cStat = 9000;
                    xMotivo = ex.Message;
                    // Error summaries use the form "<label>#<message>#<key>#<tpEvento>#<xJust>".
                    // They carry the caller's original tpEvento text, such as "1", not the mapped
                    // six-digit code.
                    ret = "Erro Comunicação#" + ex.Message + "#" + chNFe + "#" + tpEvento + "#" + xJust;
                    NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro na Manifestação do Destinatário Comunicação\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                    throw ex;
                }
                catch (ValidacaoSchemaException ex)
                {
                    cStat = 9100;
                    xMotivo = ex.Message;
                    ret = "Erro Schema#" + ex.Message + "#" + chNFe + "#" + tpEvento + "#" + xJust;
                    NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro na Manifestação do Destinatário Schema\r\n{ex.Message}\n\r Detalhes:{ex.InnerException}");
                    throw ex;
                }
                catch (Exception ex)
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    ret = "Erro#" + ex.Message + "#" + chNFe + "#" + tpEvento + "#" + xJust;
                    if (!string.IsNullOrEmpty(ex.Message))
                        NFe.Exceptions.Guard.Against<NFeException>(true, $"Erro - ManifestacaoDestinatario\r\n{ex.Message}\n\r{ex.InnerException}\r\n{chNFe + "#" + tpEvento + "#" + xJust}");
                    throw ex;
                }
            }
            // Reached after a successful send and also after a failed licence check. Callers need
            // cStat to tell the two apart.
            return true;

        }
        #endregion DistribuicaoDFe

    }
}
