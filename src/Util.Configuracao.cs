/*
 * Stores and reloads the settings of a COM-visible NF-e/NFC-e helper in a file named
 * rennolix.config beside the executable. Each Configurar* method opens that file with
 * Config.CreateOrLoad, overwrites its own group of keys and saves. ConfigurarDLL also copies most
 * of its values into the application Settings, and IsConfigurado reads those.
 * CarregarConfiguracoes reads the keys back into the shared ConfiguracaoServico.Instancia and into
 * a new ConfiguracaoApp; CarregarConfiguracao refreshes _configuracoes and attaches Instancia to
 * it. Values written by a Configurar* method reach the service objects only after a later load,
 * and IncluirNF clears the note and most of its part fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Cana;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.Intermediador;
using NFe.Classes.Informacoes.Observacoes;
using NFe.Danfe.Base;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;
using NFe.Classes.Informacoes.Transporte;
using NFe.Extras;
using DFe.Classes.Flags;
using NFe.Classes;
using DFe.Utils;
using DFe.Classes.Entidades;
using System.Net;
using System.Drawing.Imaging;
using System.Xml.XPath;
using System.Data;
using NFe.Utils;
using System.Text;
using MessagingToolkit.QRCode.Codec;
using System.Security.Policy;
using System.Data.SqlClient;
using NFe.Classes.Informacoes.InfRespTec;
using DFe.Classes.Assinatura;
using NFe.Exceptions;
using System.Windows.Documents;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using System.Collections.Concurrent;
using NFe.Extensions;
using NFe.Classes.Servicos.Tipos;

namespace rennolix
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("rennolix.Util")]
    [ComVisible(true)]
    public partial class Util
    {
        #region Variáveis públicas

        /// <summary>
        /// The note being built; IncluirNF sets it back to null.
        /// </summary>
        public NFe.Classes.NFe nfe;
        /// <summary>
        /// The application settings object (e-mail, DANFE layout, emitter). CarregarConfiguracoes
        /// replaces it with a new instance, while CarregarConfiguracao reuses it and creates one
        /// only when it is null.
        /// </summary>
        public ConfiguracaoApp _configuracoes;
        /// <summary>
        /// Handle on rennolix.config. Every method in this file reloads it from disk before reading
        /// or writing, so a value saved by one method is visible to the next.
        /// </summary>
        private Config config;

        #endregion

        #region DECLARAÇÃO DE OBJETOS, STANDARD E ARRAYS

        #region DECLARAÇÃO OBJETOS
        /// <summary>
        /// Holders for the parts of a note. They are kept between calls, and IncluirNF resets only
        /// some of them.
        /// </summary>
        NFe.Classes.Informacoes.Emitente.emit NFeemit;
        NFe.Classes.Informacoes.Identificacao.ide NFeide;
        NFe.Classes.Informacoes.Intermediador.infIntermed NFeinfIntermed;
        NFe.Classes.Informacoes.Destinatario.dest NFedest;
        NFe.Classes.Informacoes.entrega NFeentrega;
        NFe.Classes.Informacoes.exporta NFeexporta;
        NFe.Classes.Informacoes.retirada NFeretirada;
        NFe.Classes.Informacoes.Cana.cana NFecana;
        NFe.Classes.Informacoes.autXML NFeautXML;
        NFe.Classes.Informacoes.Detalhe.det NFedet;
        NFe.Classes.Informacoes.Total.total NFetotal;
        NFe.Classes.Informacoes.Transporte.transp NFetransp;
        NFe.Classes.Informacoes.Cobranca.cobr NFecobr;
        NFe.Classes.Informacoes.Pagamento.pag NFepag;
        NFe.Classes.Informacoes.Observacoes.infAdic NFeinfAdic;
        /// <summary>
        /// Filled by CarregarConfiguracoes when RespTecCNPJ is set. IncluirNF does not reset it, so
        /// it persists across notes until a later load replaces it.
        /// </summary>
        NFe.Classes.Informacoes.InfRespTec.infRespTec NFeinfRespTec;
        NFe.Classes.Informacoes.compra NFecompra;
        #endregion

        #region DECLARAÇÃO DE ARRAYS
        ////ARRAYS
        public string[] retornoTipo;
        public string[] retornoNSU;
        public string[] retornodhEmi;
        public string[] retornocSitConf;
        public string[] retornochNFe;
        public string[] retornoCNPJ;
        public string[] retornocSitNFe;
        public string[] retornodhRecbto;
        public string[] retornodigVal;
        public string[] retornoIE;
        public string[] retornotpNF;
        public string[] retornovNF;
        public string[] retornoxNome;
        #endregion

        #endregion

        #region CARREGAR CONFIGURAÇÕES
        /// <summary>
        /// Fills _configuracoes from rennolix.config without touching the certificate or service
        /// settings. It only links ConfiguracaoServico.Instancia in, so any values that
        /// CarregarConfiguracoes put on Instancia are kept.
        /// </summary>
        private void CarregarConfiguracao()
        {

            // Any failure, such as a missing logo file, goes to the catch below, which builds an
            // error message with the original text.
            try
            {
                // CreateOrLoad on a path under Application.StartupPath, so the file location
                // follows the running executable and not the current directory.
                config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));

                // Keeps an existing ConfiguracaoApp, so fields not set below keep their earlier
                // values.
                if (_configuracoes == null)
                    _configuracoes = new ConfiguracaoApp();
                if (ConfiguracaoServico.Instancia != null)
                    _configuracoes.CfgServico = ConfiguracaoServico.Instancia;
                // The emitter CNPJ and UF are set only here and not in CarregarConfiguracoes. An
                // empty string is stored when the key is missing.
                _configuracoes.Emitente.CNPJ = config.Get<string>("CNPJEmitente", "");
                // EstadoEmitente is saved by ConfigurarDLL as an Estado value but is read here as
                // a string, so the UF is stored in the form the Config class uses for that value.
                _configuracoes.EnderecoEmitente.UF = config.Get<string>("EstadoEmitente", "");

                // The CSRT saved by ConfigurarResponsavelTecnico.
                _configuracoes.CfgServico.CSRT = config.Get<string>("RespTecCSRT", "");

                //CARREGAR INFORMAÇÕES PARA EMAIL
                _configuracoes.ConfiguracaoEmail.ServidorSmtp = config.Get<string>("EmailServidorSMTP", "smtp.gmail.com");
                // The defaults in these e-mail lines apply only when the key is missing, that is,
                // until ConfigurarEmail has been called; the timeout is in milliseconds.
                _configuracoes.ConfiguracaoEmail.Porta = config.Get<int>("EmailPorta", 587);
                _configuracoes.ConfiguracaoEmail.Timeout = config.Get<int>("EmailTimeOut", 100000);
                _configuracoes.ConfiguracaoEmail.Assincrono = config.Get<bool>("EmailAssincrono", false);
                _configuracoes.ConfiguracaoEmail.Email = config.Get<string>("EmailUsuario", "nfe@empresa.example");
                _configuracoes.ConfiguracaoEmail.Senha = config.Get<string>("EmailSenha", "<EMAIL_SENHA>");
                _configuracoes.ConfiguracaoEmail.Ssl = config.Get<bool>("EmailSSL", true);
                _configuracoes.ConfiguracaoEmail.eMailResposta = config.Get<string>("EmailResposta", "suporte@empresa.example");
                _configuracoes.ConfiguracaoEmail.NomeExibicao = config.Get<string>("EmailNomeRemetente", "Empresa - Desenvolvimento de Sistemas");

                // CARREGAR INFORMAÇÕES PARA IMPRESSÃO DANFE
                NfceDetalheVendaContigencia NfceContigencia =
                    config.Get<NfceDetalheVendaContigencia>("QuantidadeLinhasImpressao", NfceDetalheVendaContigencia.DuasLinhas);
                // The contingency and the normal NFC-e detail both come from the same key,
                // QuantidadeLinhasImpressao, which ConfigurarDANFe saves as an int. When it is
                // missing, both fall back to DuasLinhas.
                _configuracoes.ConfiguracaoDanfeNfce.DetalheVendaContigencia = NfceContigencia;

                NfceDetalheVendaNormal NfceNormal =
                    config.Get<NfceDetalheVendaNormal>("QuantidadeLinhasImpressao", NfceDetalheVendaNormal.DuasLinhas);
                _configuracoes.ConfiguracaoDanfeNfce.DetalheVendaNormal = NfceNormal;
                _configuracoes.ConfiguracaoDanfeNfce.ImprimeDescontoItem = config.Get<bool>("ImprimeDescontoItem", true);
                // Single-page printing and a side QR code are fixed here and cannot be set in the
                // config file.
                _configuracoes.ConfiguracaoDanfeNfce.ModoImpressao = NfceModoImpressao.UnicaPagina;
                _configuracoes.ConfiguracaoDanfeNfce.NfceLayoutQrCode = NfceLayoutQrCode.Lateral;
                _configuracoes.ConfiguracaoDanfeNfce.MensagemRodape = config.Get<string>("MensagemRodape", "");

                // The NF-e DANFE flags set to true in this block are fixed. The rest follow the
                // keys written by ConfigurarDANFe, with two decimals for quantity and value by
                // default.
                _configuracoes.ConfiguracaoDanfeNfe.DuasLinhas = true;
                _configuracoes.ConfiguracaoDanfeNfe.ExibeCampoFatura = config.Get<bool>("ImprimeFatura", true);
                _configuracoes.ConfiguracaoDanfeNfe.ExibirResumoCanhoto = true;
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirDescPorc = true;
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirISSQN = config.Get<bool>("ImprimeISSQN", false);
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirTotalLiquido = config.Get<bool>("ImprimeTotalLiquido", false);
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirUnidQtdeValor = NFe.Danfe.Base.NFe.ImprimirUnidQtdeValor.Comercial;
                _configuracoes.ConfiguracaoDanfeNfe.QuebrarLinhasObservacao = true;
                _configuracoes.ConfiguracaoDanfeNfe.DecimaisQuantidade = config.Get<int>("DecimaisQuantidade", 2);
                _configuracoes.ConfiguracaoDanfeNfe.DecimaisValor = config.Get<int>("DecimaisValor", 2);
                // The same MensagemRodape key feeds both the NFC-e and the NF-e footer.
                _configuracoes.ConfiguracaoDanfeNfe.MensagemRodape = config.Get<string>("MensagemRodape", "");

                // CARREGAR LOGOMARCA IMAGEM PARA IMPRESSÃO DANFE
                string logomarca = config.Get<string>("Logomarca", "");

                // VERIFICAR SE NO CAMPO EXISTE O CAMINHO DA LOGO
                if (logomarca != null && logomarca != string.Empty)
                {
                    if (string.IsNullOrEmpty(logomarca))
                        return;

                    // Image.FromFile throws if the path does not exist or is not an image, and the
                    // catch block handles that. A saved logo path must therefore still be valid at
                    // every load.
                    Image imglogo = Image.FromFile(logomarca);

                    //Logo NFCe
                    _configuracoes.ConfiguracaoDanfeNfce.Logomarca = new byte[0];
                    // The image is encoded to PNG twice, once for NFC-e and once for NF-e, so each
                    // layout gets its own byte array. MemoryStream.ToArray still returns the
                    // content after Close.
                    using (MemoryStream mstream = new MemoryStream())
                    {
                        imglogo.Save(mstream, ImageFormat.Png);
                        mstream.Close();
                        _configuracoes.ConfiguracaoDanfeNfce.Logomarca = mstream.ToArray();
                    }

                    //Logo NFe
                    _configuracoes.ConfiguracaoDanfeNfe.Logomarca = new byte[0];
                    using (MemoryStream mstream = new MemoryStream())
                    {
                        imglogo.Save(mstream, ImageFormat.Png);
                        mstream.Close();
                        _configuracoes.ConfiguracaoDanfeNfe.Logomarca = mstream.ToArray();
                    }
                    // Releases the source image, which keeps a lock on the file after FromFile.
                    imglogo.Dispose();
                }
                else
                {
                    // No logo path was configured, so both layouts get null and print without a
                    // logo.
                    _configuracoes.ConfiguracaoDanfeNfce.Logomarca = null;
                    _configuracoes.ConfiguracaoDanfeNfe.Logomarca = null;
                }
            }
            catch (Exception e)
            {
                // Builds an NFeException whose message adds the original error text, so a COM
                // caller sees which step failed.
                Guard.Against<NFeException>(true, "Erro ao carregar as configurações da DLL. \n\r" + e.Message);
                throw e;
            }
        }
        /// <summary>
        /// The main loader. It sets up the shared ConfiguracaoServico.Instancia (certificate,
        /// folders, environment, layout versions) and a new _configuracoes from rennolix.config,
        /// then returns true. Errors are not returned as false; they surface through the catch.
        /// </summary>
        public bool CarregarConfiguracoes()
        {
            try
            {
                config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));
                // CertificadoehArray is written by ConfigurarDLL. When it is false, the type and
                // path saved there are used, and A1Repositorio applies if the type is missing.
                if (config.Get<bool>("CertificadoehArray", false) == false)
                {
                    //CERTIFICADO DIGITAL
                    ConfiguracaoServico.Instancia.Certificado.TipoCertificado =
                        config.Get<TipoCertificado>("CertificadoTipo", TipoCertificado.A1Repositorio);
                    ConfiguracaoServico.Instancia.Certificado.Arquivo =
                        config.Get<string>("CertificadoArquivo", "");
                }
                else
                {
                    // Reverses what ConfigurarDLL stored: the file bytes were saved as text with
                    // Encoding.Default and are turned back into bytes with that same encoding.
                    ConfiguracaoServico.Instancia.Certificado.TipoCertificado = TipoCertificado.A1ByteArray;
                    string CertificadoByteArray = config.Get<string>("CertificadoArray", "");
                    byte[] byteArray = System.Text.Encoding.Default.GetBytes(CertificadoByteArray);
                    ConfiguracaoServico.Instancia.Certificado.ArrayBytesArquivo = byteArray;
                }

                // Serial and password are loaded for every certificate type, as empty strings when
                // missing.
                ConfiguracaoServico.Instancia.Certificado.Serial =
                    config.Get<string>("CertificadoSerial", "");
                ConfiguracaoServico.Instancia.Certificado.Senha =
                    config.Get<string>("CertificadoSenha", "");
                ConfiguracaoServico.Instancia.Certificado.ManterDadosEmCache = false;

                // Only the exact text "1" turns XML saving on. ConfigurarDLL writes "1" or "0",
                // and a missing key counts as "1".
                ConfiguracaoServico.Instancia.SalvarXmlServicos = config.Get<string>("SalvarXMLServico", "1") == "1";
                ConfiguracaoServico.Instancia.DiretorioSalvarXml =
                    config.Get<string>("DiretorioXML", @"C:\Empresa\nfe");
                ConfiguracaoServico.Instancia.DiretorioSchemas =
                    config.Get<string>("DiretorioSchemas", @"C:\Empresa\nfe\schemas");
                // When the key is missing, these lines fall back to PA, NFe, 30000 ms, Homologacao
                // and teNormal. ConfigurarDLL, by contrast, writes 15000 when it is given a blank
                // timeout.
                ConfiguracaoServico.Instancia.cUF = config.Get<Estado>("EstadoEmitente", Estado.PA);
                ConfiguracaoServico.Instancia.ModeloDocumento = config.Get<ModeloDocumento>("ModeloDocumento", ModeloDocumento.NFe);
                ConfiguracaoServico.Instancia.TimeOut = config.Get<int>("TimeOut", 30000);
                ConfiguracaoServico.Instancia.tpAmb = config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao);
                ConfiguracaoServico.Instancia.tpEmis = config.Get<TipoEmissao>("TipoEmissao", TipoEmissao.teNormal);
                ConfiguracaoServico.Instancia.CSRT = config.Get<string>("RespTecCSRT", "");

                // A single VersaoXML value is applied to almost every service. Distribution DFe
                // and note download are fixed at ve100 whatever the key holds.
                VersaoServico vs = config.Get<VersaoServico>("VersaoXML", VersaoServico.ve400);
                ConfiguracaoServico.Instancia.VersaoLayout = vs;
                ConfiguracaoServico.Instancia.VersaoNfceAministracaoCSC = vs;
                ConfiguracaoServico.Instancia.VersaoNFeAutorizacao = vs;
                ConfiguracaoServico.Instancia.VersaoNfeConsultaCadastro = vs;
                ConfiguracaoServico.Instancia.VersaoNfeConsultaDest = vs;
                ConfiguracaoServico.Instancia.VersaoNfeConsultaProtocolo = vs;
                ConfiguracaoServico.Instancia.VersaoNFeDistribuicaoDFe = VersaoServico.ve100; // conforme NT 2014.002 v1.02
                ConfiguracaoServico.Instancia.VersaoNfeDownloadNF = VersaoServico.ve100;
                ConfiguracaoServico.Instancia.VersaoNfeInutilizacao = vs;
                ConfiguracaoServico.Instancia.VersaoNfeRecepcao = vs;
                ConfiguracaoServico.Instancia.VersaoNFeRetAutorizacao = vs;
                ConfiguracaoServico.Instancia.VersaoNfeRetRecepcao = vs;
                ConfiguracaoServico.Instancia.VersaoNfeStatusServico = vs;
                ConfiguracaoServico.Instancia.VersaoRecepcaoEventoCceCancelamento = vs;
                ConfiguracaoServico.Instancia.cnpjSoftHouse = config.Get<string>("CNPJSoftHouse", "");
                ConfiguracaoServico.Instancia.desenvolvedor = config.Get<string>("Desenvolvedor", "Empresa - Desenvolviemnto de Sistemas");
                ConfiguracaoServico.Instancia.licencaDLL = config.Get<string>("LicencaDLL", "");
                // Replaces any previous _configuracoes. Unlike CarregarConfiguracao, this path
                // sets neither the emitter CNPJ/UF nor CfgServico on the new object.
                _configuracoes = new ConfiguracaoApp();

                //CARREGAR INFORMAÇÕES PARA EMAIL
                _configuracoes.ConfiguracaoEmail.ServidorSmtp = config.Get<string>("EmailServidorSMTP", "smtp.gmail.com");
                _configuracoes.ConfiguracaoEmail.Porta = config.Get<int>("EmailPorta", 587);
                _configuracoes.ConfiguracaoEmail.Timeout = config.Get<int>("EmailTimeOut", 100000);
                _configuracoes.ConfiguracaoEmail.Assincrono = config.Get<bool>("EmailAssincrono", false);
                _configuracoes.ConfiguracaoEmail.Email = config.Get<string>("EmailUsuario", "nfe@empresa.example");
                _configuracoes.ConfiguracaoEmail.Senha = config.Get<string>("EmailSenha", "<EMAIL_SENHA>");
                _configuracoes.ConfiguracaoEmail.Ssl = config.Get<bool>("EmailSSL", true);
                _configuracoes.ConfiguracaoEmail.eMailResposta = config.Get<string>("EmailResposta", "suporte@empresa.example");
                _configuracoes.ConfiguracaoEmail.NomeExibicao = config.Get<string>("EmailNomeRemetente", "Empresa - Desenvolvimento de Sistemas");

                // CARREGAR INFORMAÇÕES PARA IMPRESSÃO DANFE
                NfceDetalheVendaContigencia NfceContigencia =
                    config.Get<NfceDetalheVendaContigencia>("QuantidadeLinhasImpressao", NfceDetalheVendaContigencia.DuasLinhas);
                // Both NFC-e detail modes follow the single QuantidadeLinhasImpressao key, as in
                // CarregarConfiguracao.
                _configuracoes.ConfiguracaoDanfeNfce.DetalheVendaContigencia = NfceContigencia;

                NfceDetalheVendaNormal NfceNormal =
                    config.Get<NfceDetalheVendaNormal>("QuantidadeLinhasImpressao", NfceDetalheVendaNormal.DuasLinhas);
                _configuracoes.ConfiguracaoDanfeNfce.DetalheVendaNormal = NfceNormal;
                _configuracoes.ConfiguracaoDanfeNfce.ImprimeDescontoItem = config.Get<bool>("ImprimeDescontoItem", true);
                _configuracoes.ConfiguracaoDanfeNfce.ModoImpressao = NfceModoImpressao.UnicaPagina;
                _configuracoes.ConfiguracaoDanfeNfce.NfceLayoutQrCode = NfceLayoutQrCode.Lateral;
                _configuracoes.ConfiguracaoDanfeNfce.MensagemRodape = config.Get<string>("MensagemRodape", "");

                _configuracoes.ConfiguracaoDanfeNfe.DuasLinhas = true;
                _configuracoes.ConfiguracaoDanfeNfe.ExibeCampoFatura = config.Get<bool>("ImprimeFatura", true);
                _configuracoes.ConfiguracaoDanfeNfe.ExibirResumoCanhoto = true;
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirDescPorc = true;
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirISSQN = config.Get<bool>("ImprimeISSQN", false);
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirTotalLiquido = config.Get<bool>("ImprimeTotalLiquido", false);
                _configuracoes.ConfiguracaoDanfeNfe.ImprimirUnidQtdeValor = NFe.Danfe.Base.NFe.ImprimirUnidQtdeValor.Comercial;
                _configuracoes.ConfiguracaoDanfeNfe.QuebrarLinhasObservacao = true;
                _configuracoes.ConfiguracaoDanfeNfe.DecimaisQuantidade = config.Get<int>("DecimaisQuantidade", 2);
                _configuracoes.ConfiguracaoDanfeNfe.DecimaisValor = config.Get<int>("DecimaisValor", 2);
                _configuracoes.ConfiguracaoDanfeNfe.MensagemRodape = config.Get<string>("MensagemRodape", "");

                // CARREGAR LOGOMARCA IMAGEM PARA IMPRESSÃO DANFE
                string logomarca =
                    config.Get<string>("Logomarca", "");

                // VERIFICAR SE NO CAMPO EXISTE O CAMINHO DA LOGO
                if (logomarca != null && logomarca != string.Empty)
                {
                    if (string.IsNullOrEmpty(logomarca))
                        return false;

                    // A stale logo path makes the whole load fail through the catch. In that case
                    // the TLS 1.2 setting and the technical-responsible data after this block are
                    // not applied.
                    Image imglogo = Image.FromFile(logomarca);

                    //Logo NFCe
                    _configuracoes.ConfiguracaoDanfeNfce.Logomarca = new byte[0];
                    // Two separate PNG encodings give the NFC-e and NF-e layouts separate arrays.
                    using (MemoryStream mstream = new MemoryStream())
                    {
                        imglogo.Save(mstream, ImageFormat.Png);
                        mstream.Close();
                        _configuracoes.ConfiguracaoDanfeNfce.Logomarca = mstream.ToArray();
                    }

                    //Logo NFe
                    _configuracoes.ConfiguracaoDanfeNfe.Logomarca = new byte[0];
                    using (MemoryStream mstream = new MemoryStream())
                    {
                        imglogo.Save(mstream, ImageFormat.Png);
                        mstream.Close();
                        _configuracoes.ConfiguracaoDanfeNfe.Logomarca = mstream.ToArray();
                    }
                    imglogo.Dispose();
                }
                else
                {
                    _configuracoes.ConfiguracaoDanfeNfce.Logomarca = null;
                    _configuracoes.ConfiguracaoDanfeNfe.Logomarca = null;
                }

                //CARREGAR INFORMAÇÕES PARA RESPONSAVEL TÉCNICO - ESSE PASSO FOI INCLUIDO PARA CASO FOR USAR A DLL DO PLUGNOTAS.
                //CARREGAA INFORMAÇÕES PARA EMISSÃO DA NFE PARA QUE O RESPONSAVEL TÉCNICO SEJA INCLUIDO NO EMIT
                //QUANDO A NFE FOR GERADA METODO:  (geraNFeRetorno1()
                string RespTecCNPJ =
                    config.Get<string>("RespTecCNPJ",
                        "");
                // Technical-responsible data is built only when a CNPJ was saved. Otherwise
                // NFeinfRespTec keeps whatever it held before, possibly null.
                if (RespTecCNPJ != null && RespTecCNPJ != "")
                {
                    NFeinfRespTec = new NFe.Classes.Informacoes.InfRespTec.infRespTec();
                    NFeinfRespTec.CNPJ =
                        config.Get<string>("RespTecCNPJ", "");
                    NFeinfRespTec.xContato =
                        config.Get<string>("RespTecContato", "");
                    NFeinfRespTec.email =
                        config.Get<string>("RespTecEmail", "");
                    NFeinfRespTec.fone =
                        config.Get<string>("RespTecFone", "");
                    // idCSRT is set only for a saved value above zero. With 0 or a missing key it
                    // keeps the default of the new infRespTec. For example, a saved 3 makes the
                    // test pass and the second read returns 3, so the fallback 1 is not used.
                    if (config.Get<int>("RespTecidCSRT", 0) > 0)
                        NFeinfRespTec.idCSRT = config.Get<int>("RespTecidCSRT", 1);
                }


                //PROTOCOLOS ACEITOS PELA SEFAZ
                ConfiguracaoServico.Instancia.ProtocoloDeSeguranca = SecurityProtocolType.Tls12;

            }
            catch (Exception e)
            {
                Guard.Against<NFeException>(true, "Erro ao carregar as configurações da DLL. \n\r" + e.Message);
                throw e;
            }
            return true;
        }        
        /// <summary>
        /// Reports whether the DLL has been set up, based on the application Settings written by
        /// ConfigurarDLL, not on rennolix.config.
        /// </summary>
        public bool IsConfigurado()
        {
            try
            {
                List<String> parametrosConfigValido = new List<string>();
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.certificado_arquivo);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.certificado_serial);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.certificado_senha);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.diretorio_xml);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.diretorio_schemas);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.estado_emitente);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.modelo_documento);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.salvar_xml_servicos);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.time_out);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.tipo_ambiente);
                parametrosConfigValido.Add(rennolix.Properties.Settings.Default.tipo_emissao);

                // Only diretorio_xml decides the result. A value that is null, empty or only
                // spaces such as "   " gives false; any other text gives true.
                return string.IsNullOrWhiteSpace(rennolix.Properties.Settings.Default.diretorio_xml) ? false : true;
            }
            catch (Exception e)
            {
                Guard.Against<NFeException>(true, "Erro ao verificar as configurações. \n\r" + e.Message);
                throw e;
            }
        }
        #endregion

        #region METODOS PARA SETAR AS CONFIGURAÇÕES DA DLL

        /// <param name="pathxml">É o caminho da pasta onde os XML vão ser gravados</param>
        public bool ConfigurarDLL(string certificadoarquivo, string certificadoserial,
            string certificadosenha, bool arqMesAno, string pathxml, string pathchema, string UFemitente,
            int modelodocumento, string salvarxmlservico, string timeout, int tpamb, string tpemissao,
            int versaoXML, string cnpjemitente, string IdToken, string CSC, string cnpjSoftHouse, string desenvolvedor, bool certificadoArray = false, string licencaDLL="")

        {
            // Writes every setting to rennolix.config and then to Properties.Settings, saving the
            // file first. If an exception occurs between the two saves, the file is updated but
            // the Settings are not.
            try
            {
                // CRIANDO O ARQUIVO DE CONFIGURAÇÃO
                config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));

                // VERIFICANDO O TIPO CERTIFICADO CORRETO
                config.Set("SalvarXMLServico", salvarxmlservico == "1" ? "1" : "0");
                // Both certificate keys are cleared first, so a value from an earlier
                // configuration cannot remain when the new type does not use that key.
                config.Set("CertificadoArquivo", "");
                config.Set("CertificadoArray", "");
                // Type selection: a file path, when not in array mode, gives A1Arquivo. A serial
                // and password together give A3. Anything else gives A1Repositorio. Array mode
                // then overrides the type below.
                if (!string.IsNullOrWhiteSpace(certificadoarquivo) && !certificadoArray)
                {
                    config.Set("CertificadoTipo", TipoCertificado.A1Arquivo);
                    config.Set("CertificadoArquivo", certificadoarquivo);
                }
                else if (!string.IsNullOrWhiteSpace(certificadoserial) && !string.IsNullOrWhiteSpace(certificadosenha))
                    config.Set("CertificadoTipo", TipoCertificado.A3);
                else
                    config.Set("CertificadoTipo", TipoCertificado.A1Repositorio);
                

                // In array mode the type is always A1ByteArray. For example, "c:\cert\a.pfx" with
                // certificadoArray=true is read from disk and its bytes are stored as
                // Encoding.Default text. When Right(4) is not ".pfx", the argument itself is
                // stored as the array content.
                if (certificadoArray)
                {
                    // VERIFICANDO SE É UM CERTIFICADO DE TIPO ARRAY
                    config.Set("CertificadoTipo", TipoCertificado.A1ByteArray);
                    if (certificadoarquivo.Right(4) != ".pfx")
                        config.Set("CertificadoArray", certificadoarquivo);
                    else
                    {
                        // File.ReadAllBytes throws if the .pfx path does not exist, so nothing is
                        // saved in that case.
                        var bytes = File.ReadAllBytes(certificadoarquivo);
                        config.Set("CertificadoArray", Encoding.Default.GetString(bytes));
                    }
                }

                // SETANDO AS CONFIGURAÇÕES
                config.Set("CertificadoSerial", certificadoserial);
                config.Set("CertificadoSenha", certificadosenha);
                // CarregarConfiguracoes reads this flag to choose between the array and the
                // file/repository branches.
                config.Set("CertificadoehArray", certificadoArray);
                config.Set("ArquivosMesAno", arqMesAno);
                config.Set("DiretorioXML", pathxml);
                config.Set("DiretorioSchemas", pathchema);

                Estado es;
                // When TryParse fails, es is left at default(Estado), the enum's zero value, and
                // that value is what gets saved.
                Enum.TryParse(UFemitente, out es);
                config.Set("EstadoEmitente", es);

                config.Set("CNPJEmitente", cnpjemitente);
                // Integer arguments are cast to their enums and stored as names. An int with no
                // matching member converts to its digits, which later reads may not accept.
                config.Set("ModeloDocumento", Convert.ToString((ModeloDocumento)modelodocumento));
                config.Set("TimeOut", string.IsNullOrWhiteSpace(timeout) ? "15000" : timeout);
                config.Set("TipoAmbiente", Convert.ToString((TipoAmbiente)tpamb));

                TipoEmissao tipoEmissao;
                // A tpemissao that cannot be parsed leaves default(TipoEmissao) and saves that.
                Enum.TryParse(tpemissao, out tipoEmissao);
                config.Set("TipoEmissao", tipoEmissao);

                config.Set("VersaoXML", Convert.ToString((VersaoServico)versaoXML));
                // The NFC-e token and CSC are stored here, but neither loader in this file reads
                // them.
                config.Set("NFCeIdToken", IdToken);
                config.Set("NFCeCSC", CSC);
                config.Set("CNPJSoftHouse", cnpjSoftHouse);
                config.Set("Desenvolvedor", desenvolvedor);
                config.Set("LicencaDLL", licencaDLL);

                // Saves the file before the Settings copy below.
                config.Save();

                Properties.Settings.Default.salvar_xml_servicos = salvarxmlservico == "1" ? "1" : "0";

                // The Settings certificate type ignores certificadoArray: any file path gives "1",
                // a serial with a password gives "2", and anything else gives "0".
                if (!string.IsNullOrWhiteSpace(certificadoarquivo))
                    Properties.Settings.Default.certificado_tipo = "1";
                else if (!string.IsNullOrWhiteSpace(certificadoserial) && !string.IsNullOrWhiteSpace(certificadosenha))
                    Properties.Settings.Default.certificado_tipo = "2";
                else
                    Properties.Settings.Default.certificado_tipo = "0";

                // Most Settings values pass through ConvertToLower. The emitter CNPJ, software
                // house, developer and licence are stored unchanged.
                Properties.Settings.Default.certificado_arquivo = ConvertToLower(certificadoarquivo);
                Properties.Settings.Default.certificado_serial = ConvertToLower(certificadoserial);
                Properties.Settings.Default.certificado_senha = ConvertToLower(certificadosenha);
                Properties.Settings.Default.diretorio_xml = ConvertToLower(pathxml);
                Properties.Settings.Default.diretorio_schemas = ConvertToLower(pathchema);
                Properties.Settings.Default.estado_emitente = ConvertToLower(UFemitente);
                Properties.Settings.Default.cnpjEmitente = cnpjemitente;
                Properties.Settings.Default.modelo_documento = Convert.ToString((ModeloDocumento)modelodocumento);
                Properties.Settings.Default.salvar_xml_servicos = ConvertToLower(salvarxmlservico);
                Properties.Settings.Default.time_out = string.IsNullOrWhiteSpace(timeout) ? "15000" : timeout;
                Properties.Settings.Default.tipo_ambiente = Convert.ToString((TipoAmbiente)tpamb);
                Properties.Settings.Default.tipo_emissao = ConvertToLower(tpemissao);
                Properties.Settings.Default.versao_xml = Convert.ToString((VersaoServico)versaoXML);
                Properties.Settings.Default.cnpjSoftHouse = cnpjSoftHouse;
                Properties.Settings.Default.desenvolvedor = desenvolvedor;
                Properties.Settings.Default.licencaDLL = licencaDLL;

                // REGISTRANDO AS CONFIGURAÇÕES
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                // Wraps any failure with the prefix "Erro ao setar as configurações", keeping the
                // original message.
                Guard.Against<NFeException>(true, "Erro ao setar as configurações. \n\r" + e.Message);
                throw e;
            }
            return true;
        }
        #endregion

        #region MÉTODOS PARA CONFIGURAR EMAIL, DANFE E TÉCNICO
        /// <summary>
        /// Configurar o acesso para envio de email
        /// </summary>
        /// <param name="servidorSMTP">Endereço do servidor SMTP</param>
        /// <param name="porta">Porta de conexão</param>
        /// <param name="timeout">Tempo em milisegundos para timeout no envio de email</param>
        /// <param name="assincrono">True = Executa em modo assíncrono / False = Executa em modo síncrono</param>
        /// <param name="email">Endereço de email do remetente</param>
        /// <param name="senha">Senha</param>
        /// <param name="SSL">Necessário autenticação SSL na conexão</param>
        /// <param name="emailResposta">Endereço para resposta para email do remetente</param>
        /// <param name="nomeRemetente">Nome que será exibido no email para destinatário</param>
        /// <returns>Retorna True se configurou com sucesso</returns>
        public bool ConfigurarEmail(string servidorSMTP, int porta, int timeout, bool assincrono,
                                    string email, string senha, bool SSL, string emailResposta,
                                    string nomeRemetente)
        {
            // Loads the existing file, so keys outside the e-mail group keep their values. The new
            // values take effect after the next CarregarConfiguracao or CarregarConfiguracoes.
            try
            {
                // Crirando o arquivo de configuração
                config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));

                // Stored unchecked; a blank server or a port of 0 is saved as given, and the
                // loaders' defaults apply only when a key is missing entirely.
                config.Set("EmailServidorSMTP", servidorSMTP);
                config.Set("EmailPorta", porta);
                config.Set("EmailTimeOut", timeout);
                config.Set("EmailAssincrono", assincrono);
                config.Set("EmailUsuario", email);
                config.Set("EmailSenha", senha);
                config.Set("EmailSSL", SSL);
                config.Set("EmailResposta", emailResposta);
                config.Set("EmailNomeRemetente", nomeRemetente);

                // Registrando as configurações
                config.Save();


            }
            catch (Exception e)
            {
                Guard.Against<NFeException>(true, "Erro ao configurar email. \n\r" + e.Message);
                throw e;
            }
            return true;
        }

        /// <param name="logomarca">É um arquivo físico na pasta c:\arquivo\temp\image.png</param>
        public bool ConfigurarDANFe(string logomarca, bool imprimeDesconto, bool imprimeTotalLiquido, bool imprimeFatura,
                                     bool imprimeISSQN, int decimaisQuantidade = 2, int decimaisValor = 2,
                                    int qtdeLinhasImpressao = 2, string mensagemRodape = "")
        {
            // Saves only the print-related keys. The logo file is not opened here, so a bad path
            // only fails later, when a loader calls Image.FromFile.
            try
            {
                // Crirando o arquivo de configuração
                config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));

                // An empty logomarca makes both loaders set the logos to null.
                config.Set("Logomarca", logomarca);
                config.Set("ImprimeDescontoItem", imprimeDesconto);
                config.Set("ImprimeFatura", imprimeFatura);
                config.Set("ImprimeISSQN", imprimeISSQN);
                config.Set("ImprimeTotalLiquido", imprimeTotalLiquido);
                config.Set("DecimaisQuantidade", decimaisQuantidade);
                config.Set("DecimaisValor", decimaisValor);
                // Saved as an int and read back by the loaders as two print-detail enums through
                // the same key.
                config.Set("QuantidadeLinhasImpressao", qtdeLinhasImpressao);
                config.Set("MensagemRodape", mensagemRodape);

                // Registrando as configurações
                config.Save();
            }
            catch (Exception e)
            {
                Guard.Against<NFeException>(true, "Erro ao configurar DANFe. \n\r" + e.Message);
                throw e;
            }
            return true;

        }

        /// <summary>
        /// CASO FOR USAR UM RESPONSÁVEL TÉCNICO
        /// </summary>
        public bool ConfigurarResponsavelTecnico(string CNPJ, string Contato, string Email,
                                                string Fone, int idCSRT, string CSRT)
        {
            // The saved CNPJ controls whether CarregarConfiguracoes builds NFeinfRespTec. idCSRT
            // is used only when above zero, and CSRT goes to the service configuration.
            try
            {
                // Crirando o arquivo de configuração
                config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));

                config.Set("RespTecCNPJ", CNPJ);
                config.Set("RespTecContato", Contato);
                config.Set("RespTecEmail", Email);
                config.Set("RespTecFone", Fone);
                config.Set("RespTecidCSRT", idCSRT);
                config.Set("RespTecCSRT", CSRT);

                // Registrando as configurações
                config.Save();
            }
            catch (Exception e)
            {
                Guard.Against<NFeException>(true, "Erro ao configurar Responsável Técnico. \n\r" + e.Message);
                throw e;
            }

            return true;
        }

        #endregion
        /// <summary>
        /// Clears the current note and most part fields before a new note is assembled.
        /// NFeinfIntermed, entrega, exporta, cana, total, compra and infRespTec are left untouched,
        /// so those values carry over.
        /// </summary>
        public bool IncluirNF(ref string mensagemAlerta, ref string mensagemErro)
        {
            try
            {
                // Plain null assignments. The catch below only reports failures that carry a
                // non-empty message.
                nfe = null;
                NFeide = null;
                NFeemit = null;
                NFedest = null;
                NFeretirada = null;
                NFeautXML = null;
                NFedet = null;
                NFetransp = null;
                NFecobr = null;
                NFeinfAdic = null;
                NFepag = null;

            }
            catch (Exception e)
            {
                // Fills mensagemErro and the exception text only when the exception carries a
                // message. Otherwise the method falls through and returns true.
                if (!string.IsNullOrEmpty(e.Message))
                {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Incluir NF \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }
    }
}
