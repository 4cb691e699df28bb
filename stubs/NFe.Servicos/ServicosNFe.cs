// Stand-in for the NF-e library's SEFAZ client (NFe.Servicos): opens the configured certificate and answers each service as SEFAZ would, computed from the request, without network.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using DFe.Utils.Assinatura;
using NFe.Classes.GNRE;
using NFe.Classes.Protocolo;
using NFe.Classes.Servicos.Consulta;
using NFe.Classes.Servicos.ConsultaCadastro;
using NFe.Classes.Servicos.DistribuicaoDFe;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.Inutilizacao;
using NFe.Classes.Servicos.Recepcao;
using NFe.Classes.Servicos.Recepcao.Retorno;
using NFe.Classes.Servicos.Status;
using NFe.Classes.Servicos.Tipos;
using NFe.Utils;
using NotaFiscal = NFe.Classes.NFe;

namespace NFe.Servicos
{
    public class RetornoBasico<T>
    {
        public RetornoBasico(T retorno)
        {
            Retorno = retorno;
            RetornoStr = FuncoesXml.ClasseParaXmlString(retorno);
            RetornoCompletoStr = RetornoStr;
        }

        public T Retorno { get; }

        public string RetornoStr { get; }

        public string RetornoCompletoStr { get; }
    }

    public class RetornoRecepcaoEvento : RetornoBasico<retEnvEvento>
    {
        public RetornoRecepcaoEvento(retEnvEvento retorno, List<procEventoNFe> procEventosNFe) : base(retorno)
        {
            ProcEventosNFe = procEventosNFe;
        }

        public List<procEventoNFe> ProcEventosNFe { get; }
    }

    /// <summary>
    /// No request leaves the machine, unlike the library's client, which sends SOAP requests to the
    /// SEFAZ web services and relays their answers. Each method here builds its answer from the
    /// configuration and the arguments, and the certificate is loaded but not used to sign or send
    /// anything.
    /// </summary>
    public class ServicosNFe : IDisposable
    {
        private const string VerAplic = "NFe.Servicos-standin";
        private readonly ConfiguracaoServico _cfg;
        private readonly X509Certificate2 _certificado;

        public ServicosNFe(ConfiguracaoServico cfg, X509Certificate2 certificado = null)
        {
            _cfg = cfg;
            _certificado = certificado ?? CertificadoDigital.ObterCertificado(cfg.Certificado);
        }

        public void Dispose()
        {
            if (!_cfg.Certificado.ManterDadosEmCache)
                _certificado.Reset();
        }

        /// <summary>
        /// The status is always 107 "in operation", whatever the state of the UF's service.
        /// </summary>
        public RetornoBasico<retConsStatServ> NfeStatusServico()
        {
            return new RetornoBasico<retConsStatServ>(new retConsStatServ
            {
                versao = Conversao.VersaoServicoParaString(_cfg.VersaoNfeStatusServico),
                tpAmb = _cfg.tpAmb,
                verAplic = VerAplic,
                cStat = 107,
                xMotivo = "Servico em Operacao",
                cUF = _cfg.cUF,
                dhRecbto = DateTimeOffset.Now,
                tMed = 1
            });
        }

        /// <summary>
        /// Only nfes[0] is read, and it is always authorized with cStat 104 and a protNFe of 100,
        /// so no rejection can come back. idLote, indSinc and compactarMensagem are ignored, while
        /// the library sends the whole lot.
        /// </summary>
        public RetornoBasico<retEnviNFe> NFeAutorizacao(int idLote, IndicadorSincronizacao indSinc, List<NotaFiscal> nfes, bool compactarMensagem = false)
        {
            var nfe = nfes[0];
            var digestValue = nfe.Signature?.Xml?.GetElementsByTagName("DigestValue", "http://www.w3.org/2000/09/xmldsig#")[0]?.InnerText;
            return new RetornoBasico<retEnviNFe>(new retEnviNFe
            {
                versao = Conversao.VersaoServicoParaString(_cfg.VersaoNFeAutorizacao),
                tpAmb = _cfg.tpAmb,
                verAplic = VerAplic,
                cStat = 104,
                xMotivo = "Lote processado",
                cUF = _cfg.cUF,
                dhRecbto = DateTimeOffset.Now,
                protNFe = Protocolo(nfe.infNFe.Id.Replace("NFe", ""), digestValue)
            });
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException when uf is not an Estado name. tipoDocumento and
        /// documento are ignored, and no taxpayer data is returned.
        /// </summary>
        public RetornoBasico<retConsCad> NfeConsultaCadastro(string uf, ConsultaCadastroTipoDocumento tipoDocumento, string documento)
        {
            return new RetornoBasico<retConsCad>(new retConsCad
            {
                versao = "2.00",
                infCons = new infCons
                {
                    verAplic = VerAplic,
                    cStat = 111,
                    xMotivo = "Consulta cadastro com uma ocorrencia",
                    UF = uf,
                    dhCons = DateTimeOffset.Now,
                    cUF = (Estado)Enum.Parse(typeof(Estado), uf)
                }
            });
        }

        /// <summary>
        /// Every receipt gets 106 "lot not found", so polling a receipt never yields protocols
        /// here.
        /// </summary>
        public RetornoBasico<retConsReciNFe> NFeRetAutorizacao(string recibo)
        {
            return new RetornoBasico<retConsReciNFe>(new retConsReciNFe
            {
                versao = Conversao.VersaoServicoParaString(_cfg.VersaoNFeRetAutorizacao),
                tpAmb = _cfg.tpAmb,
                verAplic = VerAplic,
                nRec = recibo,
                cStat = 106,
                xMotivo = "Lote nao localizado",
                cUF = _cfg.cUF,
                dhRecbto = DateTimeOffset.Now
            });
        }

        /// <summary>
        /// Any key is reported as authorized with a freshly made protocol number, whether or not it
        /// was ever sent.
        /// </summary>
        public RetornoBasico<retConsSitNFe> NfeConsultaProtocolo(string chave)
        {
            return new RetornoBasico<retConsSitNFe>(new retConsSitNFe
            {
                versao = Conversao.VersaoServicoParaString(_cfg.VersaoNfeConsultaProtocolo),
                tpAmb = _cfg.tpAmb,
                verAplic = VerAplic,
                cStat = 100,
                xMotivo = "Autorizado o uso da NF-e",
                cUF = _cfg.cUF,
                dhRecbto = DateTimeOffset.Now,
                chNFe = chave,
                protNFe = Protocolo(chave, null)
            });
        }

        /// <summary>
        /// The event is neither signed with the certificate, as the library does before sending it,
        /// nor checked against protocoloAutorizacao. It is always registered with cStat 135, and
        /// apenasXml is ignored.
        /// </summary>
        public RetornoRecepcaoEvento RecepcaoEventoCancelamento(int idLote, short sequenciaEvento, string protocoloAutorizacao, string chaveNFe, string justificativa, string cpfCnpj, bool apenasXml = false)
        {
            return Evento(idLote, sequenciaEvento, chaveNFe, cpfCnpj, 110111,
                new detEvento { versao = "1.00", descEvento = "Cancelamento", nProt = protocoloAutorizacao, xJust = justificativa });
        }

        public RetornoRecepcaoEvento RecepcaoEventoCartaCorrecao(int idLote, short sequenciaEvento, string chaveNFe, string correcao, string cpfCnpj)
        {
            return Evento(idLote, sequenciaEvento, chaveNFe, cpfCnpj, 110110, new detEvento
            {
                versao = "1.00",
                descEvento = "Carta de Correcao",
                xCorrecao = correcao,
                xCondUso = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida."
            });
        }

        public RetornoRecepcaoEvento RecepcaoEventoManifestacaoDestinatario(int idLote, int sequenciaEvento, string chaveNFe,
            TipoEventoManifestacaoDestinatario tipoEvento, string cpfCnpj, string justificativa = null)
        {
            var descricoes = new Dictionary<TipoEventoManifestacaoDestinatario, string>
            {
                { TipoEventoManifestacaoDestinatario.TeMdConfirmacaoDaOperacao, "Confirmacao da Operacao" },
                { TipoEventoManifestacaoDestinatario.TeMdCienciaDaOperacao, "Ciencia da Operacao" },
                { TipoEventoManifestacaoDestinatario.TeMdDesconhecimentoDaOperacao, "Desconhecimento da Operacao" },
                { TipoEventoManifestacaoDestinatario.TeMdOperacaoNaoRealizada, "Operacao nao Realizada" }
            };
            return Evento(idLote, sequenciaEvento, chaveNFe, cpfCnpj, (int)tipoEvento,
                new detEvento { versao = "1.00", descEvento = descricoes[tipoEvento], xJust = justificativa });
        }

        /// <summary>
        /// justificativa is ignored and no signed request is built. The range is always reported as
        /// homologated with cStat 102.
        /// </summary>
        public RetornoBasico<retInutNFe> NfeInutilizacao(string cnpj, short ano, ModeloDocumento modelo, short serie, int numeroInicial, int numeroFinal, string justificativa)
        {
            return new RetornoBasico<retInutNFe>(new retInutNFe
            {
                versao = Conversao.VersaoServicoParaString(_cfg.VersaoNfeInutilizacao),
                infInut = new infInutRet
                {
                    Id = "ID" + NumeroProtocolo(),
                    tpAmb = _cfg.tpAmb,
                    verAplic = VerAplic,
                    cStat = 102,
                    xMotivo = "Inutilizacao de numero homologado",
                    cUF = _cfg.cUF,
                    ano = ano,
                    CNPJ = cnpj,
                    mod = modelo,
                    serie = serie,
                    nNFIni = numeroInicial,
                    nNFFin = numeroFinal,
                    dhRecbto = DateTimeOffset.Now
                }
            });
        }

        /// <summary>
        /// Always answers 137 with an empty lot, and none of the arguments is read.
        /// </summary>
        public RetornoBasico<retDistDFeInt> NfeDistDFeInteresse(string ufAutor, string documento, string ultNSU, string nSU, string chave)
        {
            return new RetornoBasico<retDistDFeInt>(new retDistDFeInt
            {
                versao = "1.01",
                tpAmb = _cfg.tpAmb,
                verAplic = VerAplic,
                cStat = 137,
                xMotivo = "Nenhum documento localizado",
                dhResp = DateTimeOffset.Now,
                loteDistDFeInt = new loteDistDFeInt[0]
            });
        }

        public RetornoBasico<TConfigUf> GNREConfigUF(string cnpj, string uf, string receita)
        {
            return new RetornoBasico<TConfigUf>(new TConfigUf
            {
                ambiente = _cfg.tpAmb == TipoAmbiente.Producao ? "1" : "2",
                uf = uf,
                situacaoConsulta = new situacao { codigo = "450", descricao = "Consulta da configuracao da UF " + uf + " (receita " + receita + ") realizada com sucesso" }
            });
        }

        private RetornoRecepcaoEvento Evento(int idLote, int sequencia, string chave, string cpfCnpj, int tpEvento, detEvento detalhe)
        {
            var orgao = tpEvento >= 200000 ? 91 : int.Parse(chave.Substring(0, 2));
            var evento = new evento
            {
                versao = "1.00",
                infEvento = new infEventoEnv
                {
                    Id = "ID" + tpEvento + chave + sequencia.ToString("00"),
                    cOrgao = orgao,
                    tpAmb = _cfg.tpAmb,
                    CNPJ = cpfCnpj,
                    chNFe = chave,
                    dhEvento = DateTimeOffset.Now,
                    tpEvento = tpEvento,
                    nSeqEvento = sequencia,
                    verEvento = "1.00",
                    detEvento = detalhe
                }
            };
            var retorno = new retEvento
            {
                versao = "1.00",
                infEvento = new infEventoRet
                {
                    tpAmb = _cfg.tpAmb,
                    verAplic = VerAplic,
                    cOrgao = orgao,
                    cStat = 135,
                    xMotivo = "Evento registrado e vinculado a NF-e",
                    chNFe = chave,
                    tpEvento = tpEvento,
                    xEvento = detalhe.descEvento,
                    nSeqEvento = sequencia,
                    dhRegEvento = DateTime.Now,
                    nProt = NumeroProtocolo()
                }
            };
            return new RetornoRecepcaoEvento(
                new retEnvEvento { versao = "1.00", idLote = idLote, tpAmb = _cfg.tpAmb, verAplic = VerAplic, cOrgao = orgao, cStat = 128, xMotivo = "Lote de evento processado", retEvento = retorno },
                new List<procEventoNFe> { new procEventoNFe { versao = "1.00", evento = evento, retEvento = retorno } });
        }

        private protNFe Protocolo(string chave, string digestValue)
        {
            var numero = NumeroProtocolo();
            return new protNFe
            {
                versao = "4.00",
                infProt = new infProt
                {
                    Id = "ID" + numero,
                    tpAmb = _cfg.tpAmb,
                    verAplic = VerAplic,
                    chNFe = chave,
                    dhRecbto = DateTimeOffset.Now,
                    nProt = numero,
                    digVal = digestValue,
                    cStat = 100,
                    xMotivo = "Autorizado o uso da NF-e"
                }
            };
        }

        private string NumeroProtocolo()
        {
            return "1" + ((int)_cfg.cUF).ToString("00") + DateTime.Now.ToString("yy") + (DateTime.Now.Ticks % 10000000000).ToString("D10");
        }
    }
}
