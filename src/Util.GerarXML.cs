/*
 * Builds an electronic invoice from block objects already set on this Util instance, derives its
 * access key, and writes it to disk as XML. Every block is copied onto the shared nfe object
 * first, because the key step then reads ide and emit from it. The key sets the document Id and
 * check digit. When a technical-responsible CSRT is configured, a hash is computed from it. The
 * unsigned file is saved; if signing is requested, the note is signed and, for NFC-e, given its
 * query URL and QR code before a signed copy is written.
 */
using System;
using System.Collections.Generic;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Classes;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Exceptions;
using NFe.Extensions;
using NFe.Utils;
using NFe.Utils.InformacoesSuplementares;

namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Results come back through the ref parameters: ChaveNF receives "NFe" plus the key,
        /// ArquivoXML the unsigned path, and ArquivoXMLAssinado is set only when Assinar is true.
        /// </summary>
        public bool GerarXML(ref string ChaveNF,
                             ref string ArquivoXML,
                             bool Assinar,
                             ref string ArquivoXMLAssinado,
                             ref string mensagemAlerta, ref string mensagemErro)
        {
            // Each step writes its label here so the catch block can report which block or stage
            // was running when an error occurred.
            string etapa = string.Empty;

            try
            {
                etapa = "Bloco emit";
                nfe.infNFe.emit = NFeemit;


                etapa = "Bloco ide";
                nfe.infNFe.ide = NFeide;


                etapa = "Bloco infIntermediador";
                nfe.infNFe.infIntermed = NFeinfIntermed;


                etapa = "Bloco dest";
                nfe.infNFe.dest = NFedest;


                etapa = "Bloco entrega";
                nfe.infNFe.entrega = NFeentrega;


                etapa = "Bloco exporta";
                nfe.infNFe.exporta = NFeexporta;


                etapa = "Bloco retirada";
                nfe.infNFe.retirada = NFeretirada;


                etapa = "Bloco cana";
                nfe.infNFe.cana = NFecana;


                // The avulsa block is cleared on every call, whatever the note held before.
                nfe.infNFe.avulsa = null;


                etapa = "Bloco total";
                nfe.infNFe.total = NFetotal;


                etapa = "Bloco transp";
                nfe.infNFe.transp = NFetransp;


                etapa = "Bloco cobr";
                nfe.infNFe.cobr = NFecobr;


                etapa = "Bloco pag";
                // The single NFepag is wrapped in a one-element list, so each call emits exactly
                // one payment group.
                nfe.infNFe.pag = new List<pag> { NFepag };

                etapa = "Bloco infAdic";
                nfe.infNFe.infAdic = NFeinfAdic;

                etapa = "Bloco Compra";
                nfe.infNFe.compra = NFecompra;


                etapa = "Bloco infRespTec";
                nfe.infNFe.infRespTec = NFeinfRespTec;


                etapa = "Gerando a chave";
                string cUF = System.Convert.ToString(NFe.Utils.Conversao.EstadoParaID(nfe.infNFe.ide.cUF));
                string dataEmissao = DataHoraOffSet.ParaDataString(nfe.infNFe.ide.dhEmi);
                int mod = System.Convert.ToInt16(NFe.Utils.Conversao.ModeloDocumentoParaStringNumero(nfe.infNFe.ide.mod));
                int serie = nfe.infNFe.ide.serie;
                int nNF = System.Convert.ToInt32(nfe.infNFe.ide.nNF);
                int tpEmis = (int)nfe.infNFe.ide.tpEmis;
                int cNF = System.Convert.ToInt32(nfe.infNFe.ide.cNF);
                // Filled by the out parameter of ChaveAcessoNFe and then stored in ide.cDV, so the
                // key and the header carry the same check digit.
                int dVerificador = 0;

                // A non-empty emitter CPF is reduced to digits and zero-filled to 14 characters so
                // it takes the CNPJ's place in the key. Otherwise the CNPJ is passed exactly as
                // stored.
                if (nfe.infNFe.emit.CPF != null && nfe.infNFe.emit.CPF != "")
                    ChaveNF = "NFe" + ChaveAcessoNFe(cUF, dataEmissao, nfe.infNFe.emit.CPF.OnlyNumbers().ZeroFill(14), mod, serie, nNF, tpEmis, cNF, out dVerificador);
                else
                    ChaveNF = "NFe"
                            + ChaveAcessoNFe(cUF, dataEmissao, nfe.infNFe.emit.CNPJ, mod, serie, nNF, tpEmis, cNF, out dVerificador);

                nfe.infNFe.Id = ChaveNF;
                nfe.infNFe.ide.cDV = dVerificador;

                etapa = "Gerando Código HASH do CSRT";
                string hashCSRT = string.Empty;
                // The hash is produced only when a technical-responsible block exists and the CSRT
                // is non-empty. Otherwise infRespTec keeps its own hashCSRT value.
                if (NFeinfRespTec != null && _configuracoes.CfgServico.CSRT != null && _configuracoes.CfgServico.CSRT != "")
                {
                    // Substring(3) drops the "NFe" prefix, so the SHA-1 input is the CSRT followed
                    // by the bare 44-character key.
                    string codigoSegurancaConcatenado = _configuracoes.CfgServico.CSRT + ChaveNF.Substring(3); //Pegando a chave de acesso a partir da posição 3
                    hashCSRT = NFe.Utils.Conversao.ObterHexSha1DeString(codigoSegurancaConcatenado);
                    nfe.infNFe.infRespTec.hashCSRT = hashCSRT;
                }

                etapa = "Gerando o arquivo XML";
                string enderecoDestinoXml = NFe.Utils.ConfiguracaoServico.Instancia.DiretorioSalvarXml;
                // Paths are joined with literal backslashes under the configured XML directory,
                // one file per key.
                string arquivoNota = enderecoDestinoXml + @"\arquivos\gerados" + @"\" + ChaveNF + ".xml";

                // A file already saved for the same key is deleted first, so regenerating a note
                // replaces the old file.
                if (System.IO.File.Exists(enderecoDestinoXml + @"\arquivos\gerados" + @"\" + ChaveNF + ".xml"))
                    System.IO.File.Delete(enderecoDestinoXml + @"\arquivos\gerados" + @"\" + ChaveNF + ".xml");

                etapa = "Criando arquivo XML na pasta";
                NFe.Utils.NFe.ExtNFe.SalvarArquivoXml(nfe, arquivoNota);
                // Set only after the save succeeds, so a failed save leaves the caller's previous
                // value in place.
                ArquivoXML = arquivoNota;

                if (Assinar)
                {
                    etapa = "Assinado arquivo XML";
                    // Signing happens after the unsigned file is written, so the file in the
                    // gerados folder never contains the signature.
                    NFe.Utils.NFe.ExtNFe.Assina(nfe, null, null);

                    // Only NFC-e notes get the supplementary block. The settings fall back to
                    // homologation, state PA, token "000001" and an empty CSC when nothing is
                    // configured.
                    if (nfe.infNFe.ide.mod == DFe.Classes.Flags.ModeloDocumento.NFCe)
                    {
                        if (nfe.infNFeSupl == null)
                            nfe.infNFeSupl = new infNFeSupl();

                        nfe.infNFeSupl.urlChave = nfe.infNFeSupl.ObterUrl(config.Get<TipoAmbiente>("TipoAmbiente", TipoAmbiente.Homologacao),
                                                                          config.Get<Estado>("EstadoEmitente", Estado.PA),
                                                                          TipoUrlConsultaPublica.UrlConsulta,
                                                                          NFe.Utils.ConfiguracaoServico.Instancia.VersaoLayout,
                                                                          VersaoQrCode.QrCodeVersao2);

                        nfe.infNFeSupl.qrCode = nfe.infNFeSupl.ObterUrlQrCode(nfe,
                                                                              VersaoQrCode.QrCodeVersao2,
                                                                              config.Get<string>("NFCeIdToken", "000001"),
                                                                              config.Get<string>("NFCeCSC", ""));
                    }

                    // Named from infNFe.Id, which equals ChaveNF, with an "-assinado" suffix in a
                    // separate folder.
                    ArquivoXMLAssinado = enderecoDestinoXml + @"\arquivos\assinado" + @"\" + nfe.infNFe.Id + "-assinado.xml";

                    if (System.IO.File.Exists(enderecoDestinoXml + @"\arquivos\assinado" + @"\" + nfe.infNFe.Id + "-assinado.xml"))
                        System.IO.File.Delete(enderecoDestinoXml + @"\arquivos\assinado" + @"\" + nfe.infNFe.Id + "-assinado.xml");

                    etapa = "Criando arquivo XML assinado na pasta";
                    FuncoesXml.ClasseParaArquivoXml<NFe.Classes.NFe>(nfe, ArquivoXMLAssinado);
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    // The message goes back through mensagemErro and is also rethrown as
                    // NFeException, together with the current step and the inner exception.
                    mensagemErro = ex.Message;
                    throw new NFeException("Erro ao Gerar o XML \r\n" + ex.Message + "\n\rProcessando:" + etapa  + "\n\r Detalhes:" + ex.InnerException);
                }
            }
            // True is returned whenever no exception leaves the method; failures reach the caller
            // as the thrown NFeException.
            return true;
        }
    }
}
