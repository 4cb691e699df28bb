/*
 * Builds the blocks of an electronic invoice held in the class's nfe field: identification,
 * intermediary, referenced documents, issuer, recipient, authorized downloaders, delivery, pickup,
 * product item and import declaration. Callers fill the invoice one block at a time. Most builders
 * first create nfe, its infNFe and its version string from configuration when nfe is still null,
 * so any of them may be called first. GerarNotasReferenciadas needs the ide block from
 * GeraIdentificacao, and GerarDI needs the det item from GerarItens. Single blocks are replaced on
 * each call, list blocks are appended to, and every builder returns true on success and copies a
 * non-empty exception message into mensagemErro before raising it.
 */
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Servicos.Tipos;
using NFe.Exceptions;
using NFe.Extensions;
using System;
using System.Collections.Generic;


namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Builds a new ide block from the arguments plus configuration and assigns it to
        /// nfe.infNFe.ide, replacing any earlier one. Date arguments are text parsed with
        /// Convert.ToDateTime, so they must match the current culture's date format or a
        /// FormatException reaches the catch below.
        /// </summary>
        public bool GeraIdentificacao(string cNota, string naturezaOperacao, int modelo, int serie, int nNota, string dhEmissao, string dhSaidaEntrada, int tpNota, int idDestinatario, int destinoOperacao, int cMunFG, int tpImpressao, int tpEmissao, int finalidadeNota, int indicadorConsumidorFinal, int indicadorPresenca, string verProc, string dhContingencia, string justContingencia, int indIntermediador, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                // Lazy start, repeated in most builders: configuration is loaded before config is
                // read, and infNFe is created so the block assignments have a target. The version
                // string comes from the VersaoXML setting, or ve310 when that setting is absent.
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));
                }

                // The environment comes from configuration, defaulting to Homologacao, and it
                // decides both tpAmb in the block and whether indIntermed is written.
                var tpAmb = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);

                // With no code given, one is made from the digits of the current time: a time
                // shown as 12:34:56 gives 123456, which ZeroFill then widens to 8 characters.
                if (string.IsNullOrEmpty(cNota))
                    cNota = DateTime.Now.ToLongTimeString().OnlyNumbers().ZeroFill(8);
                // Codes shorter than 8 characters are widened the same way; longer codes are kept
                // unchanged.
                if (cNota.Length < 8)
                    cNota = cNota.ZeroFill(8);
                NFeide = new NFe.Classes.Informacoes.Identificacao.ide();
                NFeide.cMunFG = cMunFG;
                // The issuer state comes from the EstadoEmitente setting, defaulting to PA, not
                // from any argument.
                NFeide.cUF = config.Get<Estado>("EstadoEmitente", Estado.PA);
                NFeide.dhEmi = Convert.ToDateTime(dhEmissao);
                // The exit or entry date is written only for model 55 with non-empty text; any
                // other model leaves dhSaiEnt unset even when a date is passed.
                if (modelo == 55 && !string.IsNullOrEmpty(dhSaidaEntrada))
                    NFeide.dhSaiEnt = Convert.ToDateTime(dhSaidaEntrada);
                // These integer-to-enum casts do no validation, so an out-of-range number is
                // stored as that raw enum value.
                NFeide.finNFe = (FinalidadeNFe)finalidadeNota;
                NFeide.idDest = (DestinoOperacao)destinoOperacao;
                NFeide.indFinal = (ConsumidorFinal)indicadorConsumidorFinal;
                NFeide.indPres = (PresencaComprador)indicadorPresenca;
                // indIntermed is written in production only when usaNT2020_006 is set, and always
                // in homologation. For example, a production run with the flag off leaves it
                // unset, while a homologation run sets it whatever the flag.
                if (usaNT2020_006 && tpAmb == TipoAmbiente.Producao)
                NFeide.indIntermed = (IndicadorIntermediador)indIntermediador;
                if (tpAmb == TipoAmbiente.Homologacao)
                    NFeide.indIntermed = (IndicadorIntermediador)indIntermediador;
                NFeide.mod = (ModeloDocumento)modelo;
                NFeide.natOp = naturezaOperacao;
                NFeide.nNF = nNota;
                NFeide.cNF = cNota;
                // The emission process is fixed here and is not taken from the caller.
                NFeide.procEmi = ProcessoEmissao.peAplicativoContribuinte;
                NFeide.serie = serie;
                NFeide.tpAmb = tpAmb;
                NFeide.tpEmis = (TipoEmissao)tpEmissao;
                NFeide.tpImp = (TipoImpressao)tpImpressao;
                NFeide.tpNF = (TipoNFe)tpNota;
                NFeide.verProc = verProc;
                // Contingency date and justification are written only when given, so normal
                // emissions leave both unset.
                if (!string.IsNullOrEmpty(dhContingencia))
                    NFeide.dhCont = Convert.ToDateTime(dhContingencia);
                if (!string.IsNullOrEmpty(justContingencia))
                    NFeide.xJust = justContingencia;
                nfe.infNFe.ide = NFeide;
            }
            catch (Exception ex)
            {
                // An exception whose Message is empty falls through this block, and the method
                // then returns true.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    // mensagemErro is assigned before Guard.Against and the rethrow, so the
                    // caller's ref string already holds the raw message when the exception
                    // propagates.
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Identificação \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }
        /// <summary>
        /// Writes the intermediary block, replacing any earlier one, but only when usaNT2020_006 is
        /// set.
        /// </summary>
        public bool GerarIntemediador(string cnpj, string identificadorCadastro, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                // The flag is checked after the lazy start, so nfe is still created when the block
                // is skipped, and the method reports success without touching infIntermed.
                if (!usaNT2020_006)
                    return true;
                NFeinfIntermed = new NFe.Classes.Informacoes.Intermediador.infIntermed();
                // Only the digits of the CNPJ are kept, so punctuated and bare inputs store the
                // same value.
                NFeinfIntermed.CNPJ = cnpj.OnlyNumbers();
                NFeinfIntermed.idCadIntTran = identificadorCadastro;
                nfe.infNFe.infIntermed = NFeinfIntermed;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Intermediador \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends one referenced document to the identification block. It reads nfe.infNFe.ide
        /// directly with no lazy start, so GeraIdentificacao must already have run for the current
        /// nfe.
        /// </summary>
        public bool GerarNotasReferenciadas(string tipoNF, string numNF, int serie, string modelo, string estado, string AAMM, string CNPJ, string CPF, string IE, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                // The list is created on the first reference only; each later call adds to it, so
                // calling twice with the same data stores two entries.
                if (nfe.infNFe.ide.NFref == null)
                {
                    nfe.infNFe.ide.NFref = new List<NFe.Classes.Informacoes.Identificacao.NFref>();
                }
                NFe.Classes.Informacoes.Identificacao.NFref nref = new NFe.Classes.Informacoes.Identificacao.NFref();

                // tipoNF is matched case-sensitively against five exact keys. A value that matches
                // none still adds an NFref with no reference set.
                switch (tipoNF)
                {
                    case "NFe":
                        // An NFe or CTe access key is stored exactly as passed, with no digit
                        // filtering.
                        nref.refNFe = numNF;
                        break;
                    case "NFP":
                        nref.refNFP = new NFe.Classes.Informacoes.Identificacao.refNFP();
                        // For these reference types numNF must be integer text; anything else
                        // throws FormatException and reaches the catch.
                        nref.refNFP.nNF = Convert.ToInt32(numNF);
                        nref.refNFP.serie = serie;
                        nref.refNFP.mod = modelo;
                        nref.refNFP.AAMM = AAMM;
                        // CNPJ and CPF are each optional, while IE is always filtered and written.
                        if (!string.IsNullOrEmpty(CNPJ))
                            nref.refNFP.CNPJ = CNPJ.OnlyNumbers();
                        if (!string.IsNullOrEmpty(CPF))
                            nref.refNFP.CPF = CPF.OnlyNumbers();
                        nref.refNFP.IE = IE.OnlyNumbers();
                        // The state text is converted to the Estado enum by the library helper
                        // before it is stored.
                        nref.refNFP.cUF = NFe.Internals.Auxiliar.EstadoParaEnum(estado);
                        break;
                    case "CTe":
                        nref.refCTe = numNF;
                        break;
                    case "NF":
                        nref.refNF = new NFe.Classes.Informacoes.Identificacao.refNF();
                        nref.refNF.nNF = Convert.ToInt32(numNF);
                        nref.refNF.serie = serie;
                        // The model text becomes an Int16 and is then cast to refMod, so "01" and
                        // "1" both give the value 1.
                        nref.refNF.mod = (NFe.Classes.Informacoes.Identificacao.Tipos.refMod)Convert.ToInt16(modelo);
                        nref.refNF.AAMM = AAMM;
                        // Unlike the NFP case, CNPJ is written here with no empty check.
                        nref.refNF.CNPJ = CNPJ.OnlyNumbers();
                        nref.refNF.cUF = NFe.Internals.Auxiliar.EstadoParaEnum(estado);
                        break;
                    case "ECF":
                        nref.refECF = new NFe.Classes.Informacoes.Identificacao.refECF();
                        // For a fiscal-printer coupon, numNF is read as the COO number, and the
                        // serie argument is reused as the ECF number.
                        nref.refECF.nCOO = Convert.ToInt32(numNF);
                        nref.refECF.mod = modelo;
                        nref.refECF.nECF = serie;
                        break;
                }
                // The reference is added after the switch whatever branch ran.
                nfe.infNFe.ide.NFref.Add(nref);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco NFref \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a new issuer block with its address and assigns it to nfe.infNFe.emit, replacing
        /// any earlier issuer. Optional identifiers are written only when non-empty, and every
        /// document number is reduced to its digits.
        /// </summary>
        public bool GerarEmitente(string razaoSocial, string nomeFantasia, string cnpj, string cpf, string inscricaoEstadual,
           string inscricaoEstadualST, string inscricaoMunicipal, string CNAE, int CRT, string endLogradouro, string endNumero, string endComplemento,
           string endBairro, int endCodIBGE, string endMunicipio, string endUF, string endCEP, int endCodigoPais, string endPais, string endTelefone
        , ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                NFeemit = new emit();

                NFeemit.xNome = razaoSocial;
                if (!string.IsNullOrEmpty(nomeFantasia))
                    NFeemit.xFant = nomeFantasia;
                if (!string.IsNullOrEmpty(cnpj))
                    NFeemit.CNPJ = cnpj.OnlyNumbers();
                if (!string.IsNullOrEmpty(cpf))
                    NFeemit.CPF = cpf.OnlyNumbers();
                // The state registration is always written, while IEST, IM and CNAE below are
                // written only when given.
                NFeemit.IE = inscricaoEstadual.OnlyNumbers();
                NFeemit.CRT = (NFe.Classes.Informacoes.Emitente.CRT)CRT;

                // The issuer address is always built, and every part except the complement and
                // phone is written as passed.
                NFeemit.enderEmit = new enderEmit();
                NFeemit.enderEmit.xLgr = endLogradouro;
                NFeemit.enderEmit.nro = endNumero;
                if (!string.IsNullOrEmpty(endComplemento))
                    NFeemit.enderEmit.xCpl = endComplemento;
                NFeemit.enderEmit.xBairro = endBairro;
                NFeemit.enderEmit.cMun = endCodIBGE;
                NFeemit.enderEmit.xMun = endMunicipio;
                NFeemit.enderEmit.UF = endUF;
                NFeemit.enderEmit.CEP = endCEP.OnlyNumbers();
                NFeemit.enderEmit.cPais = endCodigoPais;
                NFeemit.enderEmit.xPais = endPais;
                // The phone keeps only digits and is stored as a number: "(91) 3222-1111" becomes
                // 9132221111.
                if (!string.IsNullOrEmpty(endTelefone))
                    NFeemit.enderEmit.fone = Convert.ToInt64(endTelefone.OnlyNumbers());
                if (!string.IsNullOrEmpty(inscricaoEstadualST))
                    NFeemit.IEST = inscricaoEstadualST.OnlyNumbers();
                if (!string.IsNullOrEmpty(inscricaoMunicipal))
                    NFeemit.IM = inscricaoMunicipal.OnlyNumbers();
                if (!string.IsNullOrEmpty(CNAE))
                    NFeemit.CNAE = CNAE.OnlyNumbers();
                nfe.infNFe.emit = NFeemit;

            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Emitente \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a new recipient block and assigns it to nfe.infNFe.dest. versaoXML is cast to
        /// VersaoServico and handed to the dest constructor instead of being read from
        /// configuration.
        /// </summary>
        public bool GerarDestinatario(int versaoXML, string razaoSocial, string cnpj, string cpf, string idEstrangeiro, string inscricaoEstadual,
          string inscricaoMunicipal, int indIEDestinatario, string suframa, string endLogradouro, string endNumero, string endComplemento,
          string endBairro, int endCodIBGE, string endMunicipio, string endUF, string endCEP, int endCodigoPais, string endPais, string endTelefone,
          string email, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                NFedest = new NFe.Classes.Informacoes.Destinatario.dest((VersaoServico)versaoXML);
                // Each identifying field is written only when non-empty, so a caller passes the
                // one document type that applies (CNPJ, CPF or foreign id) and leaves the others
                // empty.
                if (!string.IsNullOrEmpty(razaoSocial))
                    NFedest.xNome = razaoSocial;
                if (!string.IsNullOrEmpty(cnpj))
                    NFedest.CNPJ = cnpj.OnlyNumbers();
                if (!string.IsNullOrEmpty(cpf))
                    NFedest.CPF = cpf.OnlyNumbers();
                if (!string.IsNullOrEmpty(idEstrangeiro))
                    NFedest.idEstrangeiro = idEstrangeiro;
                if (!string.IsNullOrEmpty(email))
                    NFedest.email = email;
                if (!string.IsNullOrEmpty(inscricaoEstadual))
                    NFedest.IE = inscricaoEstadual.OnlyNumbers();
                if (!string.IsNullOrEmpty(inscricaoMunicipal))
                    NFedest.IM = inscricaoMunicipal.OnlyNumbers();
                // The IE indicator is always written, even when no IE is passed.
                NFedest.indIEDest = (NFe.Classes.Informacoes.Destinatario.indIEDest)indIEDestinatario;
                if (!string.IsNullOrEmpty(suframa))
                    NFedest.ISUF = suframa;
                // The address block is built only when a street is given; an empty street leaves
                // enderDest unset and ignores all other address arguments.
                if (endLogradouro.Length > 0)
                {
                    NFedest.enderDest = new NFe.Classes.Informacoes.Destinatario.enderDest();
                    NFedest.enderDest.xLgr = endLogradouro;
                    NFedest.enderDest.nro = endNumero;
                    NFedest.enderDest.xBairro = endBairro;
                    if (!string.IsNullOrEmpty(endComplemento))
                        NFedest.enderDest.xCpl = endComplemento;
                    NFedest.enderDest.cMun = endCodIBGE;
                    NFedest.enderDest.xMun = endMunicipio;
                    NFedest.enderDest.CEP = endCEP.OnlyNumbers();
                    NFedest.enderDest.cPais = endCodigoPais;
                    NFedest.enderDest.xPais = endPais;
                    if (!string.IsNullOrEmpty(endTelefone))
                        NFedest.enderDest.fone = Convert.ToInt64(endTelefone.OnlyNumbers());
                    NFedest.enderDest.UF = endUF;
                }
                nfe.infNFe.dest = NFedest;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Destinatário \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends one party allowed to download the XML. Each call adds a new autXML entry and
        /// never replaces earlier ones.
        /// </summary>
        public bool GerarAutorizadosXML(string cnpj, string cpf, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                // The list is created on the first call and reused after that.
                if (nfe.infNFe.autXML == null)
                {
                    nfe.infNFe.autXML = new List<autXML>();
                }
                NFeautXML = new NFe.Classes.Informacoes.autXML();
                // Both CNPJ and CPF are written from the arguments, with no empty check on either.
                NFeautXML.CNPJ = cnpj.OnlyNumbers();
                NFeautXML.CPF = cpf.OnlyNumbers();
                nfe.infNFe.autXML.Add(NFeautXML);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Autorizados Download XML (autXML) \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;

        }

        /// <summary>
        /// Builds the delivery location and assigns it to nfe.infNFe.entrega, replacing any earlier
        /// one.
        /// </summary>
        public bool GerarEntrega(string cnpj, string cpf, string logradouro, string numero, string bairro, string complemento, int codibge, string municipio, string uf, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                NFeentrega = new NFe.Classes.Informacoes.entrega();
                // CNPJ, CPF and complement are optional; the remaining address fields are written
                // as passed.
                if (!string.IsNullOrEmpty(cnpj))
                    NFeentrega.CNPJ = cnpj.OnlyNumbers();
                if (!string.IsNullOrEmpty(cpf))
                    NFeentrega.CPF = cpf.OnlyNumbers();
                NFeentrega.xLgr = logradouro;
                NFeentrega.nro = numero;
                NFeentrega.xBairro = bairro;
                if (!string.IsNullOrEmpty(complemento))
                    NFeentrega.xCpl = complemento;
                NFeentrega.cMun = codibge;
                NFeentrega.xMun = municipio;
                NFeentrega.UF = uf;
                nfe.infNFe.entrega = NFeentrega;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Entrega \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the pickup location and assigns it to nfe.infNFe.retirada, replacing any earlier
        /// one. Every field is written as passed, with no empty checks.
        /// </summary>
        public bool GerarRetirada(string cnpj, string cpf, string logradouro, string numero, string bairro, string complemento, int codibge, string municipio, string uf, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                NFeretirada = new NFe.Classes.Informacoes.retirada();
                NFeretirada.CNPJ = cnpj.OnlyNumbers();
                NFeretirada.CPF = cpf.OnlyNumbers();
                NFeretirada.xLgr = logradouro;
                NFeretirada.nro = numero;
                NFeretirada.xBairro = bairro;
                NFeretirada.xCpl = complemento;
                NFeretirada.cMun = codibge;
                NFeretirada.xMun = municipio;
                NFeretirada.UF = uf;
                nfe.infNFe.retirada = NFeretirada;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Retirada \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;

        }

        /// <summary>
        /// Builds one product item into the det field and starts a fresh imposto for it. The item
        /// is kept in the field rather than added to infNFe here, so later calls such as GerarDI
        /// work on the item built most recently.
        /// </summary>
        public bool GerarItens(int nItem, string codigoProd, string nomeProduto, string NCM, string CEST,
        string NVE, string EAN, string EANTrib, int CFOP, double quantidadeComercial, double valorComercial, string unidadeComercial,
        double quantidadeTributavel, double valorTributavel, string unidadeTributavel,
        double valorProduto, double valorFrete, double valorDesconto, double valorOutros, double valorSeguro, string FCI, string RECOPI,
        int nItemPedidoCompra, string numeroPedidoCompra, string cnpjFabricanteMercadoria, string codigoBeneficioFiscal,
        string indicadorEscala, string rastro, int indTotal, string infAdProd,
        ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                if (nfe == null)
                {
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();
                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));

                }
                // Each call replaces det, so any DI list built for the previous item is no longer
                // reachable through this field.
                det = new NFe.Classes.Informacoes.Detalhe.det();
                det.nItem = nItem;
                det.prod = new NFe.Classes.Informacoes.Detalhe.prod();
                det.prod.cProd = codigoProd;
                det.prod.xProd = nomeProduto;
                det.prod.NCM = NCM.OnlyNumbers();
                if (!string.IsNullOrEmpty(CEST))
                    det.prod.CEST = CEST.OnlyNumbers();
                det.prod.cEAN = EAN;
                det.prod.cEANTrib = EANTrib;
                det.prod.CFOP = CFOP;
                det.prod.indTot = (IndicadorTotal)indTotal;
                // Doubles become decimals through Convert.ToDecimal, which keeps at most 15
                // significant digits, so a value such as 0.1 is stored as exactly 0.1m.
                det.prod.qCom = Convert.ToDecimal(quantidadeComercial);
                det.prod.uCom = unidadeComercial;
                det.prod.vUnCom = Convert.ToDecimal(valorComercial);
                det.prod.qTrib = Convert.ToDecimal(quantidadeTributavel);
                det.prod.uTrib = unidadeTributavel;
                det.prod.vUnTrib = Convert.ToDecimal(valorTributavel);
                det.prod.vProd = Convert.ToDecimal(valorProduto);
                det.prod.vDesc = Convert.ToDecimal(valorDesconto);
                det.prod.vFrete = Convert.ToDecimal(valorFrete);
                det.prod.vOutro = Convert.ToDecimal(valorOutros);
                det.prod.vSeg = Convert.ToDecimal(valorSeguro);
                if (!string.IsNullOrEmpty(FCI))
                    det.prod.nFCI = FCI;
                if (!string.IsNullOrEmpty(RECOPI))
                    det.prod.nRECOPI = RECOPI;
                // A purchase-order item number of zero or less means none, and nItemPed stays
                // unset.
                if (nItemPedidoCompra > 0)
                    det.prod.nItemPed = nItemPedidoCompra;
                if (!string.IsNullOrEmpty(numeroPedidoCompra))
                    det.prod.xPed = numeroPedidoCompra;
                if (!string.IsNullOrEmpty(codigoBeneficioFiscal))
                    det.prod.cBenef = codigoBeneficioFiscal;
                // Enum.TryParse accepts a member name or a number. If parsing fails, the out value
                // is the enum default, and that default is still assigned.
                if (!string.IsNullOrEmpty(indicadorEscala))
                {
                    NFe.Classes.Informacoes.Detalhe.indEscala indescala;
                    Enum.TryParse(indicadorEscala, out indescala);
                    det.prod.indEscala = indescala;
                }
                if (!string.IsNullOrEmpty(cnpjFabricanteMercadoria))
                    det.prod.CNPJFab = cnpjFabricanteMercadoria.OnlyNumbers();
                if (!string.IsNullOrEmpty(NVE))
                {
                    // NVE codes are separated by ';' and empty entries are skipped: "A;;B" adds A
                    // and B, while ";A" adds nothing because the first entry is empty.
                    string[] stringSeparators = NVE.Split(Convert.ToChar(";"));
                    if (!string.IsNullOrEmpty(stringSeparators[0]))
                    {
                        for (int i = 0; i < stringSeparators.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(stringSeparators[i]))
                                det.prod.NVE.Add(stringSeparators[i]);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(rastro))
                {
                    // Lots are separated by '|' and each lot holds five ';' fields in this order:
                    // quantity, lot number, manufacture date, expiry date, aggregation code.
                    string[] stringSeparators = rastro.Split(Convert.ToChar("|"));
                    if (!string.IsNullOrEmpty(stringSeparators[0]))
                    {
                        for (int i = 0; i < stringSeparators.Length; i++)
                        {
                            // A lot with fewer than five fields throws IndexOutOfRangeException on
                            // indexing, and the catch below records and raises it.
                            string[] stringSeparatorsItens = stringSeparators[i].Split(Convert.ToChar(";"));
                            NFe.Classes.Informacoes.Detalhe.rastro rastros = new NFe.Classes.Informacoes.Detalhe.rastro();
                            rastros.qLote = Convert.ToDecimal(stringSeparatorsItens[0]);
                            rastros.nLote = stringSeparatorsItens[1];
                            // Both dates are parsed with the current culture, like the other date
                            // arguments in this class.
                            rastros.dFab = Convert.ToDateTime(stringSeparatorsItens[2]);
                            rastros.dVal = Convert.ToDateTime(stringSeparatorsItens[3]);
                            rastros.cAgreg = stringSeparatorsItens[4];
                            det.prod.rastro.Add(rastros);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(infAdProd))
                    det.infAdProd = infAdProd;
                // A new imposto is created for every item, so tax data from the previous item does
                // not carry over.
                imposto = new NFe.Classes.Informacoes.Detalhe.Tributacao.imposto();


            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Itens (Detalhes) \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;

        }



        /// <summary>
        /// Appends one import declaration, with its additions, to the current item's det.prod.DI.
        /// It reads det with no lazy start, so GerarItens must already have run.
        /// </summary>
        public bool GerarDI(string cExportador, string CNPJ, string dataDesembaraco, string dataDI
        , string numDI, int tipoIntermediacao, int tipoTransporteInternacional, string UFDesemb, string UFTerceiro, double vAFRMM, string xLocDesemb, string adicFabricante
        , string adinAdicao, string adinDraw, string adinSeqAdic, string adivDescDI, ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                // The DI list is created on the first declaration for this item; later calls add
                // to it.
                if (det.prod.DI == null)
                {
                    det.prod.DI = new List<NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.DI>();
                }

                NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.DI declaracaoImportacao = new NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.DI();

                declaracaoImportacao.cExportador = cExportador;
                declaracaoImportacao.dDesemb = Convert.ToDateTime(dataDesembaraco);
                declaracaoImportacao.dDI = Convert.ToDateTime(dataDI);
                declaracaoImportacao.nDI = numDI;
                declaracaoImportacao.tpIntermedio = (TipoIntermediacao)tipoIntermediacao;
                declaracaoImportacao.tpViaTransp = (TipoTransporteInternacional)tipoTransporteInternacional;
                declaracaoImportacao.UFDesemb = UFDesemb;
                // CNPJ and third-party state are written for any intermediation type other than 1,
                // and left unset when the type is 1.
                if (tipoIntermediacao != 1)
                {
                    declaracaoImportacao.CNPJ = CNPJ.OnlyNumbers();
                    declaracaoImportacao.UFTerceiro = UFTerceiro;
                }
                declaracaoImportacao.vAFRMM = Convert.ToDecimal(vAFRMM);
                declaracaoImportacao.xLocDesemb = xLocDesemb;
                // Additions arrive as five ';'-separated lists read in parallel, so the i-th entry
                // of each list forms one addition. Every other list needs at least as many entries
                // as adicFabricante, or indexing throws.
                if (!string.IsNullOrEmpty(adicFabricante))
                {
                    string[] stringSeparatorsadicFabricante = adicFabricante.Split(Convert.ToChar(";"));
                    string[] stringSeparatorsadinAdicao = adinAdicao.Split(Convert.ToChar(";"));
                    string[] stringSeparatorsadinDraw = adinDraw.Split(Convert.ToChar(";"));
                    string[] stringSeparatorsadinSeqAdic = adinSeqAdic.Split(Convert.ToChar(";"));
                    string[] stringSeparatorsadivDescDI = adivDescDI.Split(Convert.ToChar(";"));

                    // Example: adicFabricante "F1;F2", adinAdicao "1;1", adinSeqAdic "1;2",
                    // adinDraw ";" and adivDescDI "5;" give two additions with empty nDraw. The
                    // first has vDescDI 5; the second has none because its entry is empty.
                    if (!string.IsNullOrEmpty(stringSeparatorsadicFabricante[0]))
                    {
                        for (int i = 0; i < stringSeparatorsadicFabricante.Length; i++)
                        {
                            NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.adi adicao = new NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.adi();
                            // The additions list is created at the first addition, so a
                            // declaration with no additions leaves adi null.
                            if (declaracaoImportacao.adi == null)
                                declaracaoImportacao.adi = new List<NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.adi>();
                            adicao.cFabricante = stringSeparatorsadicFabricante[i];
                            // Addition and sequence numbers must be integer text, or
                            // Convert.ToInt32 throws FormatException.
                            adicao.nAdicao = Convert.ToInt32(stringSeparatorsadinAdicao[i]);
                            adicao.nDraw = stringSeparatorsadinDraw[i];
                            adicao.nSeqAdic = Convert.ToInt32(stringSeparatorsadinSeqAdic[i]);
                            if (!string.IsNullOrEmpty(stringSeparatorsadivDescDI[i]))
                                adicao.vDescDI = Convert.ToDecimal(stringSeparatorsadivDescDI[i]);
                            declaracaoImportacao.adi.Add(adicao);
                        }
                    }

                }
                // The declaration is added to the item currently held in det.
                det.prod.DI.Add(declaracaoImportacao);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    mensagemErro = ex.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco DI \r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException?.ToString());
                    throw ex;
                }
            }
            return true;
        }


    }
}
