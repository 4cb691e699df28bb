    /*
     * Wraps the SEFAZ web services for NF-e/NFC-e: service status, authorisation of a note, the
     * NfeConsultaCadastro lookup, receipt and access-key queries, and cancellation events. Every
     * method except the status check first validates the DLL licence from config, and on failure
     * sets cStat 9999 and returns false. Otherwise it writes emission type, layout version and
     * state onto the shared ConfiguracaoServico.Instancia, opens a ServicosNFe on it, keeps the
     * reply in a class field and copies its cStat and xMotivo into the class's status fields. The
     * singleton is changed in place, so a setting left by one call carries over to the next; for
     * example, the certificate cache flag is set by only three of the methods. Authorisation
     * writes a signed XML under arquivos\assinado, and the receipt and access-key queries later
     * read it back to build a procNFe file. Caught failures with a message set the local codes
     * 9000, 9100 or 9998 before rethrowing.
     */
    using DFe.Classes.Entidades;
    using DFe.Classes.Flags;
    using DFe.Utils;
    using NFe.Classes;
    using NFe.Classes.Informacoes.Identificacao.Tipos;
    using NFe.Classes.Servicos.ConsultaCadastro;
    using NFe.Classes.Servicos.Consulta;
    using NFe.Classes.Servicos.Evento;
    using NFe.Classes.Servicos.Recepcao;
    using NFe.Classes.Servicos.Recepcao.Retorno;
    using NFe.Danfe;
    using NFe.Exceptions;
    using NFe.Extensions;
    using NFe.Servicos;
    using NFe.Utils;
    using NFe.Utils.Excecoes;
    using NFe.Utils.Email;
    using NFe.Utils.InformacoesSuplementares;
    using NFe.Utils.NFe;
    using System;
    using System.IO;
    using System.Drawing.Imaging;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Net.Security;
    using System.Security.Authentication;
    using System.Windows.Forms;
    using WPFJanela;
namespace rennolix
{


    /// <summary>
    /// Classe para acessar o serviço do SEFAZ Nfe/NFCe
    /// </summary>
    public partial class Util
    {
        #region METODOS STATUS SERVIÇO NFE/NFCE

        /// <summary>
        /// Verificar o Status do Serviço da SEFAZ do estado do emitente.
        /// </summary>
        /// <returns>Retorna true/false de acordo com o resultado encviado pelo SEFAZ.</returns>
        public bool ConsultarStatusServico()
        {
            // There is no licence check here and no path that returns false, so the SEFAZ verdict
            // has to be read from cStat and xMotivo after the call.
            try
            {
                // Each setting is read from config with a fallback (teNormal, ve310, PA) and
                // written to the shared singleton before ServicosNFe is built from it.
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.VersaoNfeStatusServico = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310);
                ConfiguracaoServico.Instancia.cUF = config.Get<Estado>("EstadoEmitente", Estado.PA);

                // The certificate data cache is turned on only for an A3 certificate that has a
                // password; every other case, including A3 without a password, turns it off. The
                // flag stays on the singleton for later calls that don't set it.
                if (ConfiguracaoServico.Instancia.Certificado.TipoCertificado == TipoCertificado.A3 && !string.IsNullOrEmpty(ConfiguracaoServico.Instancia.Certificado.Senha)) ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = true; else ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = false;
                using (ServicosNFe servicoNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // The whole reply is kept in retStatusWS so callers can read fields beyond
                    // cStat and xMotivo.
                    var statusServico = servicoNFe.NfeStatusServico().Retorno;
                    retStatusWS = statusServico;
                    cStat = retStatusWS.cStat;
                    xMotivo = retStatusWS.xMotivo;

                    servicoNFe.Dispose();
                }
            }
            catch (ComunicacaoException ex)
            {
                // The status fields are set before Guard.Against and the rethrow, so they hold
                // 9000 and the message whichever of the two ends the method.
                cStat = 9000;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consultar Status WS/Comunicação" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                // Schema validation failures are recorded as 9100 in the same way.
                cStat = 9100;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consultar Status WS/Schema" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                // Only an exception with a non-empty message is recorded as 9998 and rethrown. One
                // with an empty message is dropped, and the method falls through to return true
                // with whatever cStat was last set.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Consultar Status WS" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }

        #endregion

        #region METODOS ENVIAR/AUTORIZAR NFE/NFCE

        /// <summary>
        /// Efetua envio da NFe - autorização de uso.
        /// </summary>
        /// <param name="numLote">Número do lote</param>
        /// <param name="sincrono">Indica se será efetuado o envio de forma sincrona (co retorno do protocolo) ou anssincrona</param>
        /// <param name="compactarmensagem">Se for identificado que a mensagem a ser enviada para os serviço ultrapassar o limite de 500K será compactado a mensagem automaticamente</param>
        /// <returns>Retorna true/false de acordo com o resultado encviado pelo SEFAZ.</returns>
        public bool EnviarNFe(int numLote, int sincrono, bool compactarmensagem = false)
        {
            // The licence inputs come from config and not from the note: the emitter CNPJ, the
            // software-house CNPJ and the licence key.
            string cnpj = config.Get<string>("CNPJEmitente", "");
            string cnpjsofthouse = config.Get<string>("CNPJSoftHouse", "");
            string chave = config.Get<string>("LicencaDLL", "");
            TipoAmbiente tpambiente = (TipoAmbiente)config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            // Brings _configuracoes' environment in line with the configured one, which defaults
            // to Homologacao; the validation below receives the same value.
            if (tpambiente != _configuracoes.CfgServico.tpAmb)
                _configuracoes.CfgServico.tpAmb = tpambiente;

            Boolean validalicenca = false;

            // <Summary>
            // VALIDAÇÃO SE O SERVIÇO CONTINUARÁ SENDO EXECUTADO DEPENDE DA LICENÇA
            // </Summary>
            #region Validação Licença
            validalicenca = NFe.Extras.Funcoes.validaLicenca(cnpj, chave, tpambiente, cnpjsofthouse);

            // On an invalid licence nothing is sent, and this is the method's only false result.
            // Guard.Against runs before cStat is set, so if it throws, the status fields keep
            // their earlier values.
            if (!validalicenca)
            {
                Guard.Against<NFeException>(true, "LICENÇA INVÁLIDA!");
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                return false;
            }
            #endregion Validação Licença

            try
            {
                // Copies the note's model (NFe or NFCe) into the shared configuration before
                // anything below reads it.
                ConfiguracaoServico.Instancia.ModeloDocumento = nfe.infNFe.ide.mod;

                // Signs only an unsigned note, so a signature already present on the note is kept.
                if (nfe.Signature == null)
                    ExtNFe.Assina(nfe, null, null);

                //Caso seja modelo 65 gera a url para envio do consumidor
                if (nfe.infNFe.ide.mod == ModeloDocumento.NFCe)
                {
                    // For NFCe, the supplementary block is created if absent, and urlChave and
                    // qrCode are generated only when empty, so values the caller already set are
                    // kept.
                    if (nfe.infNFeSupl == null)
                        nfe.infNFeSupl = new infNFeSupl();

                    if (string.IsNullOrEmpty(nfe.infNFeSupl.urlChave))
                        nfe.infNFeSupl.urlChave = ExtinfNFeSupl.ObterUrl(nfe.infNFeSupl, config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao), config.Get<Estado>("EstadoEmitente", Estado.PA), TipoUrlConsultaPublica.UrlConsulta, ConfiguracaoServico.Instancia.VersaoLayout, VersaoQrCode.QrCodeVersao2);

                    // The QR code is built with version 2 from the supplementary block and the
                    // whole note, using the token id and the CSC read from config.
                    if (string.IsNullOrEmpty(nfe.infNFeSupl.qrCode))
                        nfe.infNFeSupl.qrCode = ExtinfNFeSupl.ObterUrlQrCode(nfe.infNFeSupl, nfe, VersaoQrCode.QrCodeVersao2, config.Get<string>("NFCeIdToken", "000001"), config.Get<string>("NFCeCSC", ""));
                }

                // The signed copy goes to arquivos\assinado\<infNFe.Id>-assinado.xml, and any
                // earlier file with that name is deleted first. The two query methods look for
                // NFe<key>-assinado.xml, which is the same name when infNFe.Id is NFe followed by
                // the access key.
                string dir = ConfiguracaoServico.Instancia.DiretorioSalvarXml;
                if (System.IO.File.Exists(dir + @"\arquivos\assinado\" + nfe.infNFe.Id + @"-assinado.xml")) System.IO.File.Delete(dir + @"\arquivos\assinado\" + nfe.infNFe.Id + @"-assinado.xml");
                string saveXML = dir + @"\arquivos\assinado\" + nfe.infNFe.Id + @"-assinado.xml";
                FuncoesXml.ClasseParaArquivoXml(nfe, saveXML);

                // Emission type, authorisation version and state are set after the file is written
                // and just before the service object is built from the singleton.
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.VersaoNFeAutorizacao = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310);
                ConfiguracaoServico.Instancia.cUF = config.Get<Estado>("EstadoEmitente", Estado.PA);
                using (ServicosNFe servicoNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // The int sincrono is cast straight to IndicadorSincronizacao, and the note
                    // goes as a one-item list under lot numLote; compactarmensagem is passed
                    // through unchanged.
                    retEnvio = servicoNFe.NFeAutorizacao(numLote, (NFe.Classes.Servicos.Tipos.IndicadorSincronizacao)sincrono, new List<NFe.Classes.NFe> { nfe }, compactarmensagem).Retorno;
                    cStat = retEnvio.cStat;
                    xMotivo = retEnvio.xMotivo;

                    // In synchronous mode the reply can carry the note's protocol, whose cStat and
                    // xMotivo then replace the lot-level ones. With sincrono 0, or with no
                    // protNFe, the lot status remains.
                    if (sincrono != 0 && retEnvio.protNFe != null)
                    {
                        cStat = retEnvio.protNFe.infProt.cStat;
                        xMotivo = retEnvio.protNFe.infProt.xMotivo;
                    }

                    servicoNFe.Dispose();
                }
             }
            catch (ComunicacaoException ex)
            {
                // The codes match the other methods: 9000 here, 9100 for schema errors and 9998
                // for other errors. These first two messages leave out the inner exception
                // details, which the generic catch includes.
                cStat = 9000;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Envio NFe/NFCe Comunicação " + Environment.NewLine + ex.Message);
                throw ex;
             }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Envio NFe/NFCe Schema" + Environment.NewLine + ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                // As in the status check, an exception with an empty message is swallowed and the
                // method returns true.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Envio NFe/NFCe " + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
      
            // Returns true whenever the send ends without a rethrow, whether SEFAZ accepted the
            // note or rejected it; the verdict is in cStat.
            return true;
        }
        #endregion

        #region CONSULTAS NFE/NFCE

        /// <summary>
        /// Queries NfeConsultaCadastro for a document in state uf after the licence check. It
        /// returns false only for an invalid licence, and otherwise true once cStat and xMotivo are
        /// taken from the reply kept in retConsultaCadastro.
        /// </summary>
        public bool ConsultaCadastro(string uf, string tipoDocumento, string documento)
        {
            int tpdoc;
            // <Summary>
            // VALIDAÇÃO SE O SERVIÇO CONTINUARÁ SENDO EXECUTADO DEPENDE DA LICENÇA
            // </Summary>
            #region Validação Licença
            string cnpj = config.Get<string>("CNPJEmitente", "");
            string cnpjsofthouse = config.Get<string>("CNPJSoftHouse", "");
            string chave = config.Get<string>("LicencaDLL", "");
            TipoAmbiente tpambiente = (TipoAmbiente)config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (tpambiente != _configuracoes.CfgServico.tpAmb)
                _configuracoes.CfgServico.tpAmb = tpambiente;

            Boolean validalicenca = false;

            validalicenca = NFe.Extras.Funcoes.validaLicenca(cnpj, chave, tpambiente, cnpjsofthouse);

            // The same licence gate as EnviarNFe applies: cStat 9999, return false, and no request
            // is made.
            if (!validalicenca)
            {
                Guard.Against<NFeException>(true, "LICENÇA INVÁLIDA!");
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                return false;
            }
            #endregion Validação Licença

            try
            {
                // The model is set to NFe here every time, replacing whatever EnviarNFe last
                // stored. The version fallback is ve100, not ve310.
                ConfiguracaoServico.Instancia.ModeloDocumento = ModeloDocumento.NFe;
                ConfiguracaoServico.Instancia.VersaoNfeConsultaCadastro = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve100);

                // Maps the type string to the number cast to ConsultaCadastroTipoDocumento below:
                // IE is 0, CNPJ is 1 and CPF is 2. The match is case-sensitive, so "cpf" or any
                // other text falls to the default 1, the CNPJ value.
                switch (tipoDocumento)
                {
                    case "IE":
                        tpdoc = 0;
                        break;
                    case "CNPJ":
                        tpdoc = 1;
                        break;
                    case "CPF":
                        tpdoc = 2;
                        break;
                    default:
                        tpdoc = 1;
                        break;
                }

                // The result of TryParse is ignored. If uf is not an Estado name (the match is
                // case-sensitive by default), estadoaux keeps default(Estado) and that value goes
                // into cUF, while the raw uf string is still what NfeConsultaCadastro receives.
                Estado estadoaux;
                System.Enum.TryParse(uf, out estadoaux);
                ConfiguracaoServico.Instancia.cUF = estadoaux;

                using (ServicosNFe servicoNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // documento goes through OnlyNumbers before it is sent. The status is read
                    // from the infCons block, not from the top level of the reply.
                    retConsultaCadastro = servicoNFe.NfeConsultaCadastro(uf, (ConsultaCadastroTipoDocumento)tpdoc, documento.OnlyNumbers()).Retorno;
                    cStat = retConsultaCadastro.infCons.cStat;
                    xMotivo = retConsultaCadastro.infCons.xMotivo;

                    servicoNFe.Dispose();
                }
            }
            catch (ComunicacaoException ex)
            {
                cStat = 9000;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consulta o Cadastro Comunicação " + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consulta o Cadastro Schema" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Consulta o Cadastro " + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
           // Reaching this point means the query completed; whether the document was found is told
           // by cStat alone.
           return true;
        }
 

        /// <summary>
        /// Consulta um envio de nfe
        /// </summary>
        /// <param name="recibo">Número do Recibo da consulta</param>
        /// <returns>Retorna true/false de acordo com o resultado encviado pelo SEFAZ: cStat=104 e cStat=105 / cStat!=104 e cStat!=105</returns>
        public bool ConsultarReciboDeEnvio(string recibo)
        {
            // localErro is a breadcrumb updated before each step. Only the generic catch appends
            // it to its message, which shows the step that was running when it failed.
            string localErro = "";
            localErro = "Validando a Licença da DLL";

            // Read before the licence check; when true, procNFe files go into a per-month
            // subfolder.
            bool ArquivosMesAno = config.Get<bool>("ArquivosMesAno", false);

            // <Summary>
            // VALIDAÇÃO SE O SERVIÇO CONTINUARÁ SENDO EXECUTADO DEPENDE DA LICENÇA
            // </Summary>
            #region Validação Licença
            string cnpj = config.Get<string>("CNPJEmitente", "");
            string cnpjsofthouse = config.Get<string>("CNPJSoftHouse", "");
            string chave = config.Get<string>("LicencaDLL", "");
            TipoAmbiente tpambiente = (TipoAmbiente)config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (tpambiente != _configuracoes.CfgServico.tpAmb)
                _configuracoes.CfgServico.tpAmb = tpambiente;

            Boolean validalicenca = false;

            validalicenca = NFe.Extras.Funcoes.validaLicenca(cnpj, chave, tpambiente, cnpjsofthouse);

            // An invalid licence returns false with cStat 9999 before the service is contacted.
            if (!validalicenca)
            {
                Guard.Against<NFeException>(true, "LICENÇA INVÁLIDA!");
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                return false;
            }
            #endregion Validação Licença
            try
            {
                localErro = "Setando TipoEmissao";
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                localErro = "Setando VersaoServico";
                ConfiguracaoServico.Instancia.VersaoNfeConsultaProtocolo = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310);
                localErro = "Setando UF";
                ConfiguracaoServico.Instancia.cUF = config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA);
                localErro = "Setando Certificado";
                // This method, like the status check and ConsultarProtocolo, sets the A3 cache
                // flag; the other methods reuse whatever value it leaves.
                if (ConfiguracaoServico.Instancia.Certificado.TipoCertificado == TipoCertificado.A3 && !string.IsNullOrEmpty(ConfiguracaoServico.Instancia.Certificado.Senha)) ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = true; else ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = false;
                localErro = "Chamando ServicoRetAutorizacao";
                using (ServicosNFe servicoNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // The lot-level cStat and xMotivo are stored here. The note's protocol is
                    // handled below without overwriting them.
                    retConsRec = servicoNFe.NFeRetAutorizacao(recibo).Retorno;
                    localErro = "Pegando Retornos do RetAutorizacao";
                    cStat = retConsRec.cStat;
                    xMotivo = retConsRec.xMotivo;
                    servicoNFe.Dispose();
                }

                // A procNFe file is produced only when the reply has a protocol with status 100,
                // 110 or 150 and the signed XML is on disk. In any other case the method still
                // returns true and writes nothing.
                if (retConsRec.protNFe != null)
                {
                    if ((retConsRec.protNFe.infProt.cStat == 100) || (retConsRec.protNFe.infProt.cStat == 110) || (retConsRec.protNFe.infProt.cStat == 150))
                    {
                        localErro = "Retornou 100, 110, 150 então vamos gerar o procNFe";

                        // The lookup uses the protocol's chNFe with the NFe prefix; if that file
                        // is missing, the block is skipped silently.
                        string arquivo = ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\assinado\NFe" + retConsRec.protNFe.infProt.chNFe + "-assinado.xml";

                        if (System.IO.File.Exists(arquivo))
                        {
                            localErro = "Carregando XML Assinado";
                            NFe.Classes.NFe nfeAss = NFe.Utils.NFe.ExtNFe.CarregarDeArquivoXml(new NFe.Classes.NFe(), arquivo);

                            localErro = "Montando classe nfeproc com XML Assinado e retorno da consulta do recibo";
                            // The signed note, the protocol from this reply and the reply's
                            // version are joined into one nfeProc.
                            nfeProc proc = new nfeProc
                            {
                                NFe = nfeAss,
                                protNFe = retConsRec.protNFe,
                                versao = retConsRec.versao
                            };

                            localErro = "Verificando se existe o diretório procNFe";
                            // The procNFe folder is created on demand, because the writes below do
                            // not create it.
                            if (!Directory.Exists(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe")) Directory.CreateDirectory(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe");

                            localErro = "Monta nome do arquivo que será criado na pasta procNFe";
                            // The default target is the flat procNFe folder; the month branch can
                            // replace it.
                            string nomedoarquivo = ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + proc.protNFe.infProt.chNFe + "-procNFe.xml";

                            // This inner try swallows any failure in the month-folder step. If
                            // creating the subfolder throws, nomedoarquivo keeps the flat path and
                            // the file is still written there.
                            try
                            {
                                if (ArquivosMesAno)
                                {
                                    localErro = "Pega o MesAno da dhRecbto";
                                    // dhRecbto formatted as yyyyMM names the subfolder: the
                                    // four-digit year followed by the two-digit month, so a March
                                    // receipt gives a name ending in 03.
                                    string MesAno = retConsRec.protNFe.infProt.dhRecbto.ToString("yyyyMM");

                                    localErro = "MesAno, cria a pasta se não existir";
                                    if (!Directory.Exists(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + MesAno)) Directory.CreateDirectory(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + MesAno);

                                    nomedoarquivo = ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + MesAno + @"\" + proc.protNFe.infProt.chNFe + "-procNFe.xml";
                                }
                            }
                            catch { }
                            
                            localErro = "Gerando arquivo na procNFe";
                            // The same key always maps to the same file name, so a repeated query
                            // for a note targets the file written before.
                            FuncoesXml.ClasseParaArquivoXml(proc, nomedoarquivo);
                        }
                    }
                }
            }
            catch (ComunicacaoException ex)
            {
                cStat = 9000;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consultar o Recibo WS Comunicação" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consultar o Recibo WS Schema" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    // Only this catch adds localErro; the communication and schema messages don't
                    // say which step failed.
                    Guard.Against<NFeException>(true, "Erro ao Consultar o Recibo WS" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString() + "\n\r" + localErro);
                    throw ex;
                }
            }

            // Returns true whether or not a procNFe file was written; cStat holds the lot status.
            return true;
        }

        /// <summary>
        /// Queries a note's status by access key and, like ConsultarReciboDeEnvio, builds a procNFe
        /// file when the status is 100, 110 or 150. The licence key is held in licenca because
        /// chave already names the access-key parameter.
        /// </summary>
        public bool ConsultarProtocolo(string chave)
        {

            bool ArquivosMesAno = config.Get<bool>("ArquivosMesAno", false);

            // <Summary>
            // VALIDAÇÃO SE O SERVIÇO CONTINUARÁ SENDO EXECUTADO DEPENDE DA LICENÇA
            // </Summary>
            #region Validação Licença
            string cnpj = config.Get<string>("CNPJEmitente", "");
            string cnpjsofthouse = config.Get<string>("CNPJSoftHouse", "");
            string licenca = config.Get<string>("LicencaDLL", "");
            TipoAmbiente tpambiente = (TipoAmbiente)config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (tpambiente != _configuracoes.CfgServico.tpAmb)
                _configuracoes.CfgServico.tpAmb = tpambiente;

            Boolean validalicenca = false;

            validalicenca = NFe.Extras.Funcoes.validaLicenca(cnpj, licenca, tpambiente, cnpjsofthouse);

            if (!validalicenca)
            {
                Guard.Against<NFeException>(true, "LICENÇA INVÁLIDA!");
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                return false;
            }
            #endregion Validação Licença
            try
            {
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.VersaoNfeConsultaProtocolo = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310);
                ConfiguracaoServico.Instancia.cUF = config.Get<Estado>("EstadoEmitente", Estado.PA);

                if (ConfiguracaoServico.Instancia.Certificado.TipoCertificado == TipoCertificado.A3 && !string.IsNullOrEmpty(ConfiguracaoServico.Instancia.Certificado.Senha)) ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = true; else ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = false;

                using (ServicosNFe servicoNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // cStat and xMotivo come from the top level of the reply.
                    retConsulta = servicoNFe.NfeConsultaProtocolo(chave).Retorno;
                    cStat = retConsulta.cStat;
                    xMotivo = retConsulta.xMotivo;

                    servicoNFe.Dispose();
                }

                // Here the check uses the reply's top-level cStat, while the protocol written into
                // the file is retConsulta.protNFe. ConsultarReciboDeEnvio checks the protocol's
                // own cStat instead.
                if ((retConsulta.cStat == 100) || (retConsulta.cStat == 110) || (retConsulta.cStat == 150))
                {
                    // The signed file is found by the chave argument, whereas the output name
                    // below uses the protocol's chNFe.
                    string arquivo = ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\assinado\NFe" + chave + "-assinado.xml";

                    if (System.IO.File.Exists(arquivo))
                    {
                        NFe.Classes.NFe nfeAss = NFe.Utils.NFe.ExtNFe.CarregarDeArquivoXml(new NFe.Classes.NFe(), arquivo);

                        nfeProc proc = new nfeProc
                        {
                            NFe = nfeAss,
                            protNFe = retConsulta.protNFe,
                            versao = retConsulta.versao
                        };

                        if (!Directory.Exists(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe")) Directory.CreateDirectory(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe");

                        string nomedoarquivo = ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + proc.protNFe.infProt.chNFe + "-procNFe.xml";

                        // Unlike ConsultarReciboDeEnvio, the month-folder step has no inner try,
                        // so a failure here reaches the outer catches and no file is written.
                        if (ArquivosMesAno)
                        {
                            string MesAno = retConsulta.protNFe.infProt.dhRecbto.ToString("yyyyMM");
                            if (!Directory.Exists(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + MesAno)) Directory.CreateDirectory(ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + MesAno);
                            nomedoarquivo = ConfiguracaoServico.Instancia.DiretorioSalvarXml + @"\arquivos\procNFe\" + MesAno + @"\" + proc.protNFe.infProt.chNFe + "-procNFe.xml";
                        }

                        FuncoesXml.ClasseParaArquivoXml(proc, nomedoarquivo);
                    }
                }
            }
            catch (ComunicacaoException ex)
            {
                cStat = 9000;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consultar a Chave/Protocolo Comunicação" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Consultar a Chave/Protocolo Schema" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Consultar a Chave/Protocolo" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends a cancellation event for chaveAcesso with its protocol and justification.
        /// arquivoXML is set to a file name built from the event reply, but this method itself
        /// writes no file.
        /// </summary>
        public bool CancelarNFe(string cnpjEmitente, int numeroLote, short sequenciaEvento, string chaveAcesso, string protocolo, string justificativa, ref string arquivoXML, bool apenasXML = false)
        {
            // Cleared first, so that an invalid licence or a failure before the reply leaves the
            // caller with an empty name.
            arquivoXML = "";
            // <Summary>
            // VALIDAÇÃO SE O SERVIÇO CONTINUARÁ SENDO EXECUTADO DEPENDE DA LICENÇA
            // </Summary>
            #region Validação Licença
            string cnpj = config.Get<string>("CNPJEmitente", "");
            string cnpjsofthouse = config.Get<string>("CNPJSoftHouse", "");
            string chave = config.Get<string>("LicencaDLL", "");
            TipoAmbiente tpambiente = (TipoAmbiente)config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
            if (tpambiente != _configuracoes.CfgServico.tpAmb)
                _configuracoes.CfgServico.tpAmb = tpambiente;

            Boolean validalicenca = false;

            // The licence is checked against the CNPJ from config, not against the cnpjEmitente
            // parameter.
            validalicenca = NFe.Extras.Funcoes.validaLicenca(cnpj, chave, tpambiente, cnpjsofthouse);

            if (!validalicenca)
            {
                Guard.Against<NFeException>(true, "LICENÇA INVÁLIDA!");
                cStat = 9999;
                xMotivo = "LICENÇA INVÁLIDA";
                return false;
            }
            #endregion Validação Licença

            try
            {
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                // The event version falls back to ve100.
                ConfiguracaoServico.Instancia.VersaoRecepcaoEventoCceCancelamento = config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve100);
                ConfiguracaoServico.Instancia.cUF = config.Get<DFe.Classes.Entidades.Estado>("EstadoEmitente", DFe.Classes.Entidades.Estado.PA);
                using (ServicosNFe servicoNFe = new ServicosNFe(ConfiguracaoServico.Instancia))
                {
                    // cnpjEmitente passes through OnlyNumbers, while apenasXML is handed to the
                    // service unchanged.
                    retEnvEvento = servicoNFe.RecepcaoEventoCancelamento(numeroLote, sequenciaEvento, protocolo, chaveAcesso, justificativa, cnpjEmitente.OnlyNumbers(), apenasXML).Retorno;
                    // The name is the string form of tpEvento, then chNFe, then the sequence
                    // padded to two digits, then -procEventoNFe.xml. Sequence 1 gives 01, and 10
                    // or above is left as is.
                    arquivoXML = retEnvEvento.retEvento.infEvento.tpEvento.ToString() + retEnvEvento.retEvento.infEvento.chNFe +
                                 retEnvEvento.retEvento.infEvento.nSeqEvento.ToString().PadLeft(2, '0') + "-procEventoNFe.xml";
                    // The status comes from the event result inside retEvento, not from the
                    // lot-level reply.
                    cStat = retEnvEvento.retEvento.infEvento.cStat;
                    xMotivo = retEnvEvento.retEvento.infEvento.xMotivo;
                    servicoNFe.Dispose();
                 }
            }
            catch (ComunicacaoException ex)
            {
                cStat = 9000;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Cancelamento NFe/NFCe Comunicação" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (ValidacaoSchemaException ex)
            {
                cStat = 9100;
                xMotivo = ex.Message;
                Guard.Against<NFeException>(true, "Erro ao Cancelamento NFe/NFCe Schema" + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    cStat = 9998;
                    xMotivo = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Cancelamento NFe/NFCe " + Environment.NewLine + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }


            // Returns true whenever the event reply arrived, whether or not SEFAZ accepted the
            // cancellation; the verdict is in cStat.
            return true;
        }
        #endregion
    }
}
