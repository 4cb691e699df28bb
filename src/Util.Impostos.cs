/*
 * Builds the tax and export blocks of one NF-e item from plain numbers and code strings, writing
 * them onto the det and imposto objects held by the Util instance. Each public Gerar method fills
 * one block (export detail, ICMS, PIS/COFINS/IPI, destination-state ICMS, import tax, ISSQN or
 * returned tax), converting doubles to decimal as it goes. The ICMS, PIS, COFINS and IPI groups
 * come from protected virtual builders that switch on the CST or CSOSN string, pick the matching
 * library class and copy in only the fields that code carries, often skipping a sub-group when its
 * base is zero. The methods read det, imposto, NFeemit and NFeide, so those must be set up before
 * any of them is called. Every public method returns true on success; on error it stores the
 * message in mensagemErro and raises an NFeException.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal;
using NFe.Classes.Informacoes.Detalhe.Exportacao;
using System.Windows.Forms;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos;
using NFe.Classes.Informacoes.Detalhe.Tributacao;
using NFe.Classes;
using NFe.Classes.Informacoes.Total;
using NFe.Exceptions;
using NFe.Extensions;
using NFe.Utils;
using ICMSUFDest = NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSUFDest;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;


namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Appends one export detail to the current item's product. Calling it again adds another
        /// entry rather than replacing the first, so one item can carry several export records. The
        /// indirect-export group (chNFe, nRE, qExport) is always created, even when chaveNFe or nRE
        /// are null or empty.
        /// </summary>
        public bool GerarDetExportacao(string nDraw, string chaveNFe, string nRE, double qExport, ref string mensagemAlerta, ref string mensagemErro)
        {
            try {
                // The list is created lazily on first use, so items that never get export data
                // keep detExport null instead of holding an empty list.
                if (det.prod.detExport == null) {
                    det.prod.detExport = new List<detExport>();
                }
                detExport detExportacao = new detExport();
                // nDraw is left unset when null or empty, so it appears only when the caller
                // supplies one.
                if (!string.IsNullOrEmpty(nDraw))
                    detExportacao.nDraw = nDraw;
                detExportacao.exportInd = new exportInd();
                detExportacao.exportInd.chNFe = chaveNFe;
                detExportacao.exportInd.nRE = nRE;
                // Convert.ToDecimal on a double keeps at most 15 significant digits and throws
                // OverflowException for NaN, infinity or values outside the decimal range; such
                // errors land in the catch below.
                detExportacao.exportInd.qExport = Convert.ToDecimal(qExport);
                det.prod.detExport.Add(detExportacao);
            } catch (Exception e) {
                // Error path shared by every public method here: when the caught exception has a
                // message, it is copied into mensagemErro and Guard.Against is called with a true
                // condition so an NFeException is raised naming the block and including the inner
                // exception. If the message is empty, nothing is rethrown and execution falls
                // through to return true.
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco Detalhes Exportação (detExport) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            // True only means no exception escaped; failures are reported through the exception
            // and mensagemErro, never through a false return.
            return true;
        }
        
        /// <summary>
        /// Sets the item's approximate total tax and builds its ICMS group, choosing the Simples
        /// Nacional builder or the normal-regime builder from the emitter's tax regime. icmsCST
        /// therefore carries a CSOSN such as "101" in the first case and a CST such as "00" in the
        /// second. Arguments used by only one builder are dropped for the other: the CSOSN path
        /// receives no FCP-ST, desoneration, deferral or destination-ST values, and the CST path
        /// receives no Simples Nacional credit values.
        /// </summary>
        public bool GerarItensImpostoEstadual(double vTotTrib, string icmsOrigem, string icmsCST, int icmsmodBC, double icmsvBC, double icmspICMS, double icmsvICMS, double pRedBC, double vBCFCP, double pFCP, double vFCP, int icmsmodBCST, double pMVAST, double pRedBCST, double vBCST, double pICMSST, double vICMSST, double vBCFCPST, double pFCPST, double vFCPST, int motDesICMS, double vICMSDeson, double pDif, double vICMSDif, double vICMSOp, double vBCEfet, double pRedBCEfet, double pICMSEfet, double vICMSEfet, double pCredSN, double vCredICMSSN, double vICMSSubstituto, double vBCSTDest, double vICMSSTDest, ref string mensagemAlerta, ref string mensagemErro)
        {
            try {
                // vTotTrib is written before the ICMS group is built, so if the builder throws,
                // imposto already holds the new total.
                imposto.vTotTrib = Convert.ToDecimal(vTotTrib);

                ICMSBasico icmsBasico;
                // Only CRT.SimplesNacional goes through CSOSN codes; every other regime value
                // takes the CST path, so NFeemit must be filled before this call.
                if (NFeemit.CRT == CRT.SimplesNacional) {
                    // The credit rate and value go third and fourth here, matching ImpostoCSOSN's
                    // own parameter order rather than this method's.
                    icmsBasico = ImpostoCSOSN(icmsOrigem, icmsCST, pCredSN, vCredICMSSN, icmsmodBC, icmsvBC, icmspICMS, icmsvICMS, pRedBC, vBCFCP, pFCP, vFCP, icmsmodBCST, pMVAST, pRedBCST, vBCST, pICMSST, vICMSST, vICMSSubstituto, vBCEfet, pRedBCEfet, pICMSEfet, vICMSEfet);
                } else {
                    icmsBasico = ImpostoICMS(icmsOrigem, icmsCST, icmsmodBC, icmsvBC, icmspICMS, icmsvICMS, pRedBC, vBCFCP, pFCP, vFCP, icmsmodBCST, pMVAST, pRedBCST, vBCST, pICMSST, vICMSST, vICMSSubstituto, vBCFCPST, pFCPST, vFCPST, motDesICMS, vICMSDeson, pDif, vICMSDif, vICMSOp, vBCEfet, pRedBCEfet, pICMSEfet, vICMSEfet, vBCSTDest, vICMSSTDest, ConfiguracaoServico.Instancia.VersaoNFeAutorizacao);
                }
                // Whatever concrete ICMS class the builder returned is wrapped in the single ICMS
                // container; a later call replaces the item's ICMS group rather than adding a
                // second one.
                NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS icms = new NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS() { TipoICMS = icmsBasico };
                imposto.ICMS = icms;
            } catch (Exception e) {
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Imposto (ICMS) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the item's COFINS, PIS and IPI groups in that order. Each group is written only
        /// when its CST string is non-empty, so an empty CST leaves that member of imposto
        /// unchanged. The IPI group is built only for documents of the NFe model.
        /// </summary>
        public bool GerarItensImpostoFederal(string cofinsCST, double cofinsvBC, double pCOFINS, double vCOFINS, double cofinsqBCProd, double cofinsvAliqProd, string pisCST, double pisvBC, double pPIS, double vPIS, double pisqBCProd, double pisvAliqProd, string ipiCST, double ipivBC, double pIPI, double vIPI, double ipiqUnid, double ipivUnid, string cEnq, string clEnq, string CNPJProd, string cSelo, int qSelo, ref string mensagemAlerta, ref string mensagemErro)
        {
            // bloco records which group was being built so the error message can say whether
            // COFINS, PIS or IPI failed; it is updated before each group starts.
            string bloco = "";
            try {
                bloco = "Bloco COFINS";
                if (!string.IsNullOrEmpty(cofinsCST)) {
                    COFINS cofins = new NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.COFINS() { TipoCOFINS = ImpostoCOFINS(cofinsCST, cofinsvBC, pCOFINS, vCOFINS, cofinsqBCProd, cofinsvAliqProd) };
                    imposto.COFINS = cofins;

                    // CST "75" adds a COFINS ST group besides the main one. ImpostoCOFINS sends
                    // "75" to its default branch, so the main group is COFINSOutr, and the ST
                    // group reuses the same base, rate, quantity and value arguments.
                    if (cofinsCST == "75") {
                        // A zero quantity selects the value-based form: vBC 100 with pCOFINS 3
                        // sets vBC and pCOFINS, while qBCProd 10 with vAliqProd 0.5 sets the
                        // quantity pair instead; only one pair is ever written.
                        COFINSST cofinsST = new NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.COFINSST();
                        //Verifica se é em Reais
                        if (cofinsqBCProd == 0) {
                            cofinsST.vBC = System.Convert.ToDecimal(cofinsvBC);
                            cofinsST.pCOFINS = System.Convert.ToDecimal(pCOFINS);
                        } else {
                            cofinsST.qBCProd = System.Convert.ToDecimal(cofinsqBCProd);
                            cofinsST.vAliqProd = System.Convert.ToDecimal(cofinsvAliqProd);
                        }
                        // The COFINS ST value is written in both forms.
                        cofinsST.vCOFINS = System.Convert.ToDecimal(vCOFINS);

                        imposto.COFINSST = cofinsST;
                    }
                }

                bloco = "Bloco PIS";
                if (!string.IsNullOrEmpty(pisCST)) {
                    PIS pis = new NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.PIS() { TipoPIS = ImpostoPIS(pisCST, pisvBC, pPIS, vPIS, pisqBCProd, pisvAliqProd) };
                    imposto.PIS = pis;

                    // Same CST "75" rule as COFINS: the main group becomes PISOutr through
                    // ImpostoPIS's default branch, and a PISST group is added, value-based when
                    // pisqBCProd is zero and quantity-based otherwise.
                    if (pisCST == "75") {
                        PISST pisST = new NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.PISST();
                        //Verifica se é em Reais
                        if (pisqBCProd == 0) {
                            pisST.vBC = System.Convert.ToDecimal(pisvBC);
                            pisST.pPIS = System.Convert.ToDecimal(pPIS);
                        } else {
                            pisST.qBCProd = System.Convert.ToDecimal(pisqBCProd);
                            pisST.vAliqProd = System.Convert.ToDecimal(pisvAliqProd);
                        }
                        pisST.vPIS = System.Convert.ToDecimal(vPIS);
                        imposto.PISST = pisST;
                    }
                }

                // For any document model other than NFe the IPI arguments are ignored and no IPI
                // block is produced, whatever ipiCST holds.
                if (NFeide.mod == DFe.Classes.Flags.ModeloDocumento.NFe) {
                    bloco = "Bloco IPI";
                    if (!string.IsNullOrEmpty(ipiCST)) {
                        // cEnq is always copied, even when empty; the remaining IPI fields are
                        // optional and set only when non-empty or, for qSelo, positive.
                        IPI ipi = new NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.IPI() { TipoIPI = ImpostoIPI(ipiCST, ipivBC, pIPI, vIPI, ipiqUnid, ipivUnid), cEnq = cEnq };
                        if (!string.IsNullOrEmpty(clEnq)) ipi.clEnq = clEnq;
                        if (!string.IsNullOrEmpty(CNPJProd)) ipi.CNPJProd = CNPJProd.OnlyNumbers();
                        if (!string.IsNullOrEmpty(cSelo)) ipi.cSelo = cSelo;
                        if (qSelo > 0) ipi.qSelo = qSelo;
                        imposto.IPI = ipi;
                    }
                }

            } catch (Exception e) {
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    // bloco prefixes the message, so a failure while building PIS reads "Bloco
                    // PIS" followed by the generic federal-tax text.
                    Guard.Against<NFeException>(true, bloco + "\r\nErro ao Gerar Bloco de Imposto Federal (COFINS/PIS/IPI) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the interstate destination-state ICMS sharing values into a new ICMSUFDest group
        /// on the item. All nine values are written as given, zeros included, with no cross-check
        /// between bases, rates and amounts; a later call replaces the group.
        /// </summary>
        public bool GerarItensImpostoUFDest(double pICMSInter, double pICMSInterPart, double pICMSUFDest, double pFCPUFDest, double vBCFCPUFDest, double vBCUFDest, double vFCPUFDest, double vICMSUFDest, double vICMSUFRemet, ref string mensagemAlerta, ref string mensagemErro)
        {
            try {
                NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSUFDest icmsUFDest = new NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMSUFDest {
                    pICMSInter = Convert.ToDecimal(pICMSInter),
                    pICMSInterPart = Convert.ToDecimal(pICMSInterPart),
                    pICMSUFDest = Convert.ToDecimal(pICMSUFDest),
                    pFCPUFDest = Convert.ToDecimal(pFCPUFDest),
                    vBCFCPUFDest = Convert.ToDecimal(vBCFCPUFDest),
                    vBCUFDest = Convert.ToDecimal(vBCUFDest),
                    vFCPUFDest = Convert.ToDecimal(vFCPUFDest),
                    vICMSUFDest = Convert.ToDecimal(vICMSUFDest),
                    vICMSUFRemet = Convert.ToDecimal(vICMSUFRemet),
                };
                imposto.ICMSUFDest = icmsUFDest;
            } catch (Exception e) {
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Imposto (UFDest) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the import-tax group with its base, customs expenses, import tax and IOF values,
        /// each converted from double to decimal without any range check; zeros are kept as zeros.
        /// </summary>
        public bool GerarItensImpostoII(double vBC, double vDespAdu, double vII, double vIOF, ref string mensagemAlerta, ref string mensagemErro)
        {
            try {
                NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.II ii = new NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.II {
                    vBC = Convert.ToDecimal(vBC),
                    vDespAdu = Convert.ToDecimal(vDespAdu),
                    vII = Convert.ToDecimal(vII),
                    vIOF = Convert.ToDecimal(vIOF)
                };
                imposto.II = ii;
            } catch (Exception e) {
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Imposto (II) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the municipal service-tax group for the item. The integer indIncentivo and indISS
        /// arguments are cast straight to their enums, and a C# cast does not check that the number
        /// is a defined member, so any value passes through. Strings such as nProcesso and cServico
        /// are stored as given, null included.
        /// </summary>
        public bool GerarItensImpostoISSQN(string cListServ, long cMun, long cMunFG, int cPais, string cServico, int indIncentivo, int indISS, string nProcesso, double vDeducao, double vDescCond, double vDescIncond, double vOutro, double vBC, double vAliq, double vISSQN, double vISSRet, ref string mensagemAlerta, ref string mensagemErro)
        {
            try {
                NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.ISSQN issqn = new NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.ISSQN {
                    cListServ = cListServ,
                    cMun = cMun,
                    cMunFG = cMunFG,
                    cPais = cPais,
                    cServico = cServico,
                    indIncentivo = (NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.indIncentivo)indIncentivo,
                    indISS = (IndicadorISS)indISS,
                    nProcesso = nProcesso,
                    vDeducao = Convert.ToDecimal(vDeducao),
                    vDescCond = Convert.ToDecimal(vDescCond),
                    vDescIncond = Convert.ToDecimal(vDescIncond),
                    vOutro = Convert.ToDecimal(vOutro),
                    vBC = Convert.ToDecimal(vBC),
                    vAliq = Convert.ToDecimal(vAliq),
                    vISSQN = Convert.ToDecimal(vISSQN),
                    vISSRet = Convert.ToDecimal(vISSRet)
                };
                imposto.ISSQN = issqn;
            } catch (Exception e) {
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Imposto (ISSQN) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Records returned-goods data on det itself rather than on imposto: the return percentage
        /// and the returned IPI value. The IPIDevolvido group is always created, so a zero
        /// vIPIDevol still yields an IPI group holding zero.
        /// </summary>
        public bool GerarItensImpostoDevolvido(double pDevolucao, double vIPIDevol, ref string mensagemAlerta, ref string mensagemErro)
        {
            try {
                impostoDevol impostoDevolvido = new impostoDevol();
                impostoDevolvido.pDevol = Convert.ToDecimal(pDevolucao);

                impostoDevolvido.IPI = new IPIDevolvido();
                impostoDevolvido.IPI.vIPIDevol = Convert.ToDecimal(vIPIDevol);

                det.impostoDevol = impostoDevolvido;
            } catch (Exception e) {
                if (!string.IsNullOrEmpty(e.Message)) {
                    mensagemErro = e.Message;
                    Guard.Against<NFeException>(true, "Erro ao Gerar Bloco de Imposto Devolvido (impostoDevol) \r\n" + e.Message + "\n\r Detalhes:" + e.InnerException);
                    throw e;
                }
            }
            return true;
        }
        #region ICMS
        /// <summary>
        /// Maps a Simples Nacional CSOSN code, received in the CST parameter, to the matching
        /// ICMSSN class and fills only the fields that code uses. Codes that share a layout share a
        /// branch, and any code not listed, including an empty string, falls to a plain group whose
        /// CSOSN is fixed at 102.
        /// </summary>
        protected virtual ICMSBasico ImpostoCSOSN(string origem,            //icmsOrigem 0
                                                  string CST,               //icmsCST 1
                                                  double pCredSN,           //icmspCredSN 12
                                                  double vCredICMSSN,       //icmsvCredICMSSN 13
                                                  int icmsmodBC,            //icmsmodBC 2
                                                  double icmsvBC,           //icmsvBC 3
                                                  double icmspICMS,         //icmspICMS 4
                                                  double icmsvICMS,         //icmsvICMS 5
                                                  double pRedBC,            //icmspRedBC 6
                                                  double vBCFCP,            //vBCFCP 25
                                                  double pFCP,              //pFCP 26
                                                  double vFCP,              //vFCP 27
                                                  int icmsmodBCST,          //icmsmodBCST 7
                                                  double pMVAST,            //icmspMVAST 8
                                                  double pRedBCST,          //icmspRedBCST 9
                                                  double vBCST,             //icmsvBCST 10 
                                                  double pICMSST,           //icmspICMSST 11
                                                  double vICMSST,           //icmsvICMSST 20
                                                  double vICMSSubstituto,   //vICMSSubstituto 24
                                                  double vBCEfet,           //vBCEfet 28
                                                  double pRedBCEfet,        //pRedBCEfet 29
                                                  double pICMSEfet,         //pICMSEfet 30
                                                  double vICMSEfet) //vICMSEfet 31
        {
            // Origin is parsed before the switch, so a non-numeric origem throws FormatException
            // whatever the code; Convert.ToInt16 on a null string returns 0. The number is cast to
            // OrigemMercadoria without a range check.
            int intOrigem = Convert.ToInt16(origem);

            switch (CST) {
                // 101 carries only the Simples Nacional credit rate and value besides origin and
                // code; every ST and FCP argument is ignored.
                case "101":
                    //101
                    ICMSSN101 icms101 = new ICMSSN101();
                    icms101.orig = (OrigemMercadoria)intOrigem;
                    icms101.CSOSN = Csosnicms.Csosn101;
                    icms101.pCredSN = Convert.ToDecimal(pCredSN);
                    icms101.vCredICMSSN = Convert.ToDecimal(vCredICMSSN);
                    return icms101;

                // These four codes share the ICMSSN102 layout, which holds only origin and code;
                // the CSOSN is the string's numeric value, so "400" becomes (Csosnicms)400.
                case "102":
                case "103":
                case "300":
                case "400":
                    //102
                    ICMSSN102 icms102 = new ICMSSN102();
                    icms102.orig = (OrigemMercadoria)intOrigem;
                    icms102.CSOSN = (Csosnicms)Convert.ToInt16(CST);
                    return icms102;

                // 201 always writes the ST base, rate and value plus the credit fields, even when
                // zero; only MVA and ST base reduction are omitted when not positive.
                case "201":
                    //201
                    ICMSSN201 icms201 = new ICMSSN201();
                    icms201.orig = (OrigemMercadoria)intOrigem;
                    icms201.CSOSN = Csosnicms.Csosn201;
                    icms201.modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST;
                    if (pMVAST > 0) icms201.pMVAST = Convert.ToDecimal(pMVAST);
                    if (pRedBCST > 0) icms201.pRedBCST = Convert.ToDecimal(pRedBCST);
                    icms201.vBCST = Convert.ToDecimal(vBCST);
                    icms201.pICMSST = Convert.ToDecimal(pICMSST);
                    icms201.vICMSST = Convert.ToDecimal(vICMSST);
                    icms201.pCredSN = Convert.ToDecimal(pCredSN);
                    icms201.vCredICMSSN = Convert.ToDecimal(vCredICMSSN);
                    return icms201;

                // 202 and 203 share one layout; the whole ST group is written only when vBCST is
                // positive, so a zero base produces a group with origin and code alone.
                case "202":
                case "203":
                    //202
                    ICMSSN202 icms202 = new ICMSSN202();
                    icms202.orig = (OrigemMercadoria)intOrigem;
                    icms202.CSOSN = (Csosnicms)Convert.ToInt16(CST);
                    if (vBCST > 0) {
                        icms202.modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST;
                        icms202.vBCST = Convert.ToDecimal(vBCST);
                        if (pMVAST > 0) icms202.pMVAST = Convert.ToDecimal(pMVAST);
                        if (pRedBCST > 0) icms202.pRedBCST = Convert.ToDecimal(pRedBCST);
                        icms202.pICMSST = Convert.ToDecimal(pICMSST);
                        icms202.vICMSST = Convert.ToDecimal(vICMSST);
                    }
                    return icms202;

                // 500 reports ST retained earlier. Which fields appear depends on NFeide.indFinal,
                // so identification must be set before this runs.
                case "500":
                    //500
                    ICMSSN500 icms500 = new ICMSSN500();
                    icms500.orig = (OrigemMercadoria)intOrigem;
                    icms500.CSOSN = Csosnicms.Csosn500;
                    // When the buyer is not a final consumer, the retained base, rate, value and
                    // vICMSSubstituto are always written, even as zero, while the FCP and
                    // effective-ICMS groups still need a positive base. The vBCFCP, pFCP and vFCP
                    // arguments feed the retained FCP-ST fields, and vBCST, pICMSST and vICMSST
                    // feed the retained ST fields.
                    if (NFeide.indFinal == ConsumidorFinal.cfNao) {
                        icms500.vBCSTRet = Convert.ToDecimal(vBCST);
                        icms500.pST = Convert.ToDecimal(pICMSST);
                        icms500.vICMSSTRet = Convert.ToDecimal(vICMSST);

                        if (vBCFCP > 0) {
                            icms500.vBCFCPSTRet = Convert.ToDecimal(vBCFCP);
                            icms500.pFCPSTRet = Convert.ToDecimal(pFCP);
                            icms500.vFCPSTRet = Convert.ToDecimal(vFCP);
                        }

                        if (vBCEfet > 0) {
                            icms500.vBCEfet = Convert.ToDecimal(vBCEfet);
                            icms500.pICMSEfet = Convert.ToDecimal(pICMSEfet);
                            icms500.pRedBCEfet = Convert.ToDecimal(pRedBCEfet);
                            icms500.vICMSEfet = Convert.ToDecimal(vICMSEfet);
                        }

                        icms500.vICMSSubstituto = Convert.ToDecimal(vICMSSubstituto);
                    }
                    else {
                        // For final consumers every group is optional: vBCST 0 with vBCEfet 50
                        // writes only the effective-ICMS fields, and vICMSSubstituto appears only
                        // when positive.
                        if (vBCST > 0) {
                            icms500.vBCSTRet = Convert.ToDecimal(vBCST);
                            icms500.pST = Convert.ToDecimal(pICMSST);
                            icms500.vICMSSTRet = Convert.ToDecimal(vICMSST);
                        }
                        if (vBCFCP > 0) {
                            icms500.vBCFCPSTRet = Convert.ToDecimal(vBCFCP);
                            icms500.pFCPSTRet = Convert.ToDecimal(pFCP);
                            icms500.vFCPSTRet = Convert.ToDecimal(vFCP);
                        }

                        if (vBCEfet > 0) {
                            icms500.vBCEfet = Convert.ToDecimal(vBCEfet);
                            icms500.pICMSEfet = Convert.ToDecimal(pICMSEfet);
                            icms500.pRedBCEfet = Convert.ToDecimal(pRedBCEfet);
                            icms500.vICMSEfet = Convert.ToDecimal(vICMSEfet);
                        }

                        if (vICMSSubstituto > 0) icms500.vICMSSubstituto = Convert.ToDecimal(vICMSSubstituto);
                    }
                    return icms500;

                // 900 has three independent optional groups, each gated on its own value: own ICMS
                // on icmsvBC, ST on vBCST, and credit on vCredICMSSN. With all three zero only
                // origin and code remain.
                case "900":
                    //900
                    ICMSSN900 icms900 = new ICMSSN900();
                    icms900.orig = (OrigemMercadoria)intOrigem;
                    icms900.CSOSN = Csosnicms.Csosn900;
                    if (icmsvBC > 0) {
                        icms900.modBC = (DeterminacaoBaseIcms)icmsmodBC;
                        icms900.vBC = Convert.ToDecimal(icmsvBC);
                        if (pRedBC > 0) icms900.pRedBC = Convert.ToDecimal(pRedBC);
                        icms900.pICMS = Convert.ToDecimal(icmspICMS);
                        icms900.vICMS = Convert.ToDecimal(icmsvICMS);
                    }
                    if (vBCST > 0) {
                        icms900.modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST;
                        icms900.vBCST = Convert.ToDecimal(vBCST);
                        if (pMVAST > 0) icms900.pMVAST = Convert.ToDecimal(pMVAST);
                        if (pRedBCST > 0) icms900.pRedBCST = Convert.ToDecimal(pRedBCST);
                        icms900.pICMSST = Convert.ToDecimal(pICMSST);
                        icms900.vICMSST = Convert.ToDecimal(vICMSST);
                    }

                    if (vCredICMSSN > 0) {
                        icms900.pCredSN = Convert.ToDecimal(pCredSN);
                        icms900.vCredICMSSN = Convert.ToDecimal(vCredICMSSN);
                    }
                    return icms900;

                // Fallback for any unlisted code; the CSOSN is fixed at 102 whatever string was
                // passed, and every other argument is ignored.
                default:
                    ICMSSN102 icms102Default = new ICMSSN102();
                    icms102Default.orig = (OrigemMercadoria)intOrigem;
                    icms102Default.CSOSN = Csosnicms.Csosn102;
                    return icms102Default;
            }
        }

        /// <summary>
        /// Maps a normal-regime CST to its ICMS class and fills that layout, adding optional
        /// sub-groups only when their gating value is positive. Unlisted numeric codes become
        /// ICMS90 with the CST fixed at 90.
        /// </summary>
        protected virtual ICMSBasico ImpostoICMS(string origem, string CST, int icmsmodBC, double icmsvBC, double icmspICMS, double icmsvICMS, double pRedBC,
                                                 double vBCFCP, double pFCP, double vFCP, int icmsmodBCST, double pMVAST, double pRedBCST, double vBCST,
                                                 double pICMSST, double vICMSST, double vICMSSubstituto, double vBCFCPST, double pFCPST, double vFCPST,
                                                 int motDesICMS, double vICMSDeson, double pDif, double vICMSDif, double vICMSOp, double vBCEfet,
                                                 double pRedBCEfet, double pICMSEfet, double vICMSEfet, double vBCSTDest, double vICMSSTDest, NFe.Classes.Servicos.Tipos.VersaoServico versao)
        {
            OrigemMercadoria orig = (OrigemMercadoria)Convert.ToInt16(origem);
            // The CST is parsed before the switch, so a non-numeric or empty CST throws
            // FormatException instead of reaching the default branch. The switch matches the
            // string itself, so the two-digit form matters: "0" parses to the same number as "00"
            // but misses case "00" and ends in the default ICMS90 branch.
            Csticms cst = (Csticms)Convert.ToInt16(CST);

            switch (CST) {
                // 00 is fully taxed with no reduction; the FCP pair is gated on the rate pFCP
                // rather than on a base, and no FCP base is written here.
                case "00":
                    ICMS00 icms00 = new ICMS00 { orig = orig, CST = cst, modBC = (DeterminacaoBaseIcms)icmsmodBC, vBC = Convert.ToDecimal(icmsvBC), pICMS = Convert.ToDecimal(icmspICMS), vICMS = Convert.ToDecimal(icmsvICMS) };
                    if (pFCP > 0) {
                        icms00.pFCP = Convert.ToDecimal(pFCP);
                        icms00.vFCP = Convert.ToDecimal(vFCP);
                    }
                    return icms00;

                // 10 always writes its own ICMS and the ST base, rate and value; the FCP and
                // FCP-ST triples appear only when their bases are positive.
                case "10":
                    ICMS10 icms10 = new ICMS10 { orig = orig, CST = cst, modBC = (DeterminacaoBaseIcms)icmsmodBC, vBC = Convert.ToDecimal(icmsvBC), pICMS = Convert.ToDecimal(icmspICMS), vICMS = Convert.ToDecimal(icmsvICMS) };
                    icms10.modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST;
                    if (pMVAST > 0) icms10.pMVAST = Convert.ToDecimal(pMVAST);
                    if (pRedBCST > 0) icms10.pRedBCST = Convert.ToDecimal(pRedBCST);
                    icms10.vBCST = Convert.ToDecimal(vBCST);
                    icms10.pICMSST = Convert.ToDecimal(pICMSST);
                    icms10.vICMSST = Convert.ToDecimal(vICMSST);
                    if (vBCFCP > 0) {
                        icms10.vBCFCP = Convert.ToDecimal(vBCFCP);
                        icms10.pFCP = Convert.ToDecimal(pFCP);
                        icms10.vFCP = Convert.ToDecimal(vFCP);
                    }
                    if (vBCFCPST > 0) {
                        icms10.vBCFCPST = Convert.ToDecimal(vBCFCPST);
                        icms10.pFCPST = Convert.ToDecimal(pFCPST);
                        icms10.vFCPST = Convert.ToDecimal(vFCPST);
                    }
                    return icms10;

                // 20 always includes pRedBC, even when zero; desoneration value and reason are
                // each added only when positive, independently of one another.
                case "20":
                    ICMS20 icms20 = new ICMS20 { orig = orig, CST = cst, modBC = (DeterminacaoBaseIcms)icmsmodBC, pRedBC = Convert.ToDecimal(pRedBC), vBC = Convert.ToDecimal(icmsvBC), pICMS = Convert.ToDecimal(icmspICMS), vICMS = Convert.ToDecimal(icmsvICMS) };
                    if (vICMSDeson > 0) icms20.vICMSDeson = Convert.ToDecimal(vICMSDeson);
                    if (motDesICMS > 0) icms20.motDesICMS = (MotivoDesoneracaoIcms)motDesICMS;
                    if (vBCFCP > 0) {
                        icms20.vBCFCP = Convert.ToDecimal(vBCFCP);
                        icms20.pFCP = Convert.ToDecimal(pFCP);
                        icms20.vFCP = Convert.ToDecimal(vFCP);
                    }
                    return icms20;

                // 30 writes no own ICMS fields, only ST, optional desoneration and the FCP-ST
                // triple.
                case "30":
                    ICMS30 icms30 = new ICMS30 { orig = orig, CST = cst, modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST };
                    if (pMVAST > 0) icms30.pMVAST = Convert.ToDecimal(pMVAST);
                    if (pRedBCST > 0) icms30.pRedBCST = Convert.ToDecimal(pRedBCST);
                    icms30.vBCST = Convert.ToDecimal(vBCST);
                    icms30.pICMSST = Convert.ToDecimal(pICMSST);
                    icms30.vICMSST = Convert.ToDecimal(vICMSST);
                    if (vICMSDeson > 0) icms30.vICMSDeson = Convert.ToDecimal(vICMSDeson);
                    if (motDesICMS > 0) icms30.motDesICMS = (MotivoDesoneracaoIcms)motDesICMS;
                    if (vBCFCPST > 0) {
                        icms30.vBCFCPST = Convert.ToDecimal(vBCFCPST);
                        icms30.pFCPST = Convert.ToDecimal(pFCPST);
                        icms30.vFCPST = Convert.ToDecimal(vFCPST);
                    }
                    return icms30;

                // 40, 41 and 50 choose between two classes: any positive destination ST value
                // yields an ICMSST group carrying the retained base and value from vBCST and
                // vICMSST; otherwise an ICMS40 with optional desoneration. For example CST 41 with
                // vICMSSTDest 5 returns ICMSST even when vBCSTDest is zero.
                case "40":
                case "41":
                case "50":
                    if (vBCSTDest > 0 || vICMSSTDest > 0)
                        return new ICMSST { orig = orig, CST = cst, vBCSTRet = Convert.ToDecimal(vBCST), vICMSSTRet = Convert.ToDecimal(vICMSST), vBCSTDest = Convert.ToDecimal(vBCSTDest), vICMSSTDest = Convert.ToDecimal(vICMSSTDest) };
                    ICMS40 icms40 = new ICMS40 { orig = orig, CST = cst };
                    if (vICMSDeson > 0) icms40.vICMSDeson = Convert.ToDecimal(vICMSDeson);
                    if (motDesICMS > 0) icms40.motDesICMS = (MotivoDesoneracaoIcms)motDesICMS;
                    return icms40;

                // 51 always writes the reduction and own ICMS fields; the operation ICMS, deferral
                // rate and deferred value are each written only when positive.
                case "51":
                    ICMS51 icms51 = new ICMS51 { orig = orig, CST = cst, modBC = (DeterminacaoBaseIcms)icmsmodBC, pRedBC = Convert.ToDecimal(pRedBC), vBC = Convert.ToDecimal(icmsvBC), pICMS = Convert.ToDecimal(icmspICMS), vICMS = Convert.ToDecimal(icmsvICMS) };
                    if (vICMSOp > 0) icms51.vICMSOp = Convert.ToDecimal(vICMSOp);
                    if (pDif > 0) icms51.pDif = Convert.ToDecimal(pDif);
                    if (vICMSDif > 0) icms51.vICMSDif = Convert.ToDecimal(vICMSDif);
                    if (vBCFCP > 0) {
                        icms51.vBCFCP = Convert.ToDecimal(vBCFCP);
                        icms51.pFCP = Convert.ToDecimal(pFCP);
                        icms51.vFCP = Convert.ToDecimal(vFCP);
                    }
                    return icms51;

                // 60 reports only ST retained earlier, taken from the vBCST and vICMSST arguments;
                // every other value is ignored.
                case "60":
                    return new ICMS60 { orig = orig, CST = cst, vBCSTRet = Convert.ToDecimal(vBCST), vICMSSTRet = Convert.ToDecimal(vICMSST) };

                // 70 combines the reduced own ICMS of case 20 with the ST group of case 10, plus
                // desoneration and both FCP triples when positive.
                case "70":
                    ICMS70 icms70 = new ICMS70 { orig = orig, CST = cst, modBC = (DeterminacaoBaseIcms)icmsmodBC, pRedBC = Convert.ToDecimal(pRedBC), vBC = Convert.ToDecimal(icmsvBC), pICMS = Convert.ToDecimal(icmspICMS), vICMS = Convert.ToDecimal(icmsvICMS) };
                    icms70.modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST;
                    if (pMVAST > 0) icms70.pMVAST = Convert.ToDecimal(pMVAST);
                    if (pRedBCST > 0) icms70.pRedBCST = Convert.ToDecimal(pRedBCST);
                    icms70.vBCST = Convert.ToDecimal(vBCST);
                    icms70.pICMSST = Convert.ToDecimal(pICMSST);
                    icms70.vICMSST = Convert.ToDecimal(vICMSST);
                    if (vICMSDeson > 0) icms70.vICMSDeson = Convert.ToDecimal(vICMSDeson);
                    if (motDesICMS > 0) icms70.motDesICMS = (MotivoDesoneracaoIcms)motDesICMS;
                    if (vBCFCP > 0) {
                        icms70.vBCFCP = Convert.ToDecimal(vBCFCP);
                        icms70.pFCP = Convert.ToDecimal(pFCP);
                        icms70.vFCP = Convert.ToDecimal(vFCP);
                    }
                    if (vBCFCPST > 0) {
                        icms70.vBCFCPST = Convert.ToDecimal(vBCFCPST);
                        icms70.pFCPST = Convert.ToDecimal(pFCPST);
                        icms70.vFCPST = Convert.ToDecimal(vFCPST);
                    }
                    return icms70;

                // Fallback for "90" and any other numeric code: the CST is forced to 90 and own
                // ICMS is always written, while base reduction, ST, desoneration and each FCP
                // triple are added only when their gating value is positive.
                default:
                    ICMS90 icms90 = new ICMS90 { orig = orig, CST = Csticms.Cst90, modBC = (DeterminacaoBaseIcms)icmsmodBC, vBC = Convert.ToDecimal(icmsvBC), pICMS = Convert.ToDecimal(icmspICMS), vICMS = Convert.ToDecimal(icmsvICMS) };
                    if (pRedBC > 0) icms90.pRedBC = Convert.ToDecimal(pRedBC);
                    if (vBCST > 0) {
                        icms90.modBCST = (DeterminacaoBaseIcmsSt)icmsmodBCST;
                        if (pMVAST > 0) icms90.pMVAST = Convert.ToDecimal(pMVAST);
                        if (pRedBCST > 0) icms90.pRedBCST = Convert.ToDecimal(pRedBCST);
                        icms90.vBCST = Convert.ToDecimal(vBCST);
                        icms90.pICMSST = Convert.ToDecimal(pICMSST);
                        icms90.vICMSST = Convert.ToDecimal(vICMSST);
                    }
                    if (vICMSDeson > 0) icms90.vICMSDeson = Convert.ToDecimal(vICMSDeson);
                    if (motDesICMS > 0) icms90.motDesICMS = (MotivoDesoneracaoIcms)motDesICMS;
                    if (vBCFCP > 0) {
                        icms90.vBCFCP = Convert.ToDecimal(vBCFCP);
                        icms90.pFCP = Convert.ToDecimal(pFCP);
                        icms90.vFCP = Convert.ToDecimal(vFCP);
                    }
                    if (vBCFCPST > 0) {
                        icms90.vBCFCPST = Convert.ToDecimal(vBCFCPST);
                        icms90.pFCPST = Convert.ToDecimal(pFCPST);
                        icms90.vFCPST = Convert.ToDecimal(vFCPST);
                    }
                    return icms90;
            }
        }
        #endregion

        #region PIS, COFINS E IPI
        /// <summary>
        /// Maps a PIS CST to its class: 01 and 02 use base and rate, 03 uses quantity and unit
        /// amount, 04 to 09 keep the CST alone, and every other code, such as 49 or 99, becomes
        /// PISOutr with the value-based fields. PISOutr is always value-based here, so the quantity
        /// arguments are dropped for those codes.
        /// </summary>
        protected virtual PISBasico ImpostoPIS(string CST, double vBC, double pPIS, double vPIS, double qBCProd, double vAliqProd)
        {
            // Parsed before the switch, so a non-numeric or empty CST throws FormatException;
            // GerarItensImpostoFederal only calls this with a non-empty CST.
            CSTPIS cst = (CSTPIS)Convert.ToInt16(CST);

            switch (CST) {
                case "01":
                case "02":
                    return new PISAliq { CST = cst, vBC = Convert.ToDecimal(vBC), pPIS = Convert.ToDecimal(pPIS), vPIS = Convert.ToDecimal(vPIS) };
                case "03":
                    return new PISQtde { CST = cst, qBCProd = Convert.ToDecimal(qBCProd), vAliqProd = Convert.ToDecimal(vAliqProd), vPIS = Convert.ToDecimal(vPIS) };
                case "04":
                case "05":
                case "06":
                case "07":
                case "08":
                case "09":
                    return new PISNT { CST = cst };
                default:
                    return new PISOutr { CST = cst, vBC = Convert.ToDecimal(vBC), pPIS = Convert.ToDecimal(pPIS), vPIS = Convert.ToDecimal(vPIS) };
            }
        }

        /// <summary>
        /// Same mapping as ImpostoPIS applied to COFINS: 01 and 02 rate-based, 03 quantity-based,
        /// 04 to 09 CST only, anything else COFINSOutr with base, rate and value. A "1", which
        /// parses like "01", misses the listed cases and lands in COFINSOutr.
        /// </summary>
        protected virtual COFINSBasico ImpostoCOFINS(string CST, double vBC, double pCOFINS, double vCOFINS, double qBCProd, double vAliqProd)
        {
            CSTCOFINS cst = (CSTCOFINS)Convert.ToInt16(CST);

            switch (CST) {
                case "01":
                case "02":
                    return new COFINSAliq { CST = cst, vBC = Convert.ToDecimal(vBC), pCOFINS = Convert.ToDecimal(pCOFINS), vCOFINS = Convert.ToDecimal(vCOFINS) };
                case "03":
                    return new COFINSQtde { CST = cst, qBCProd = Convert.ToDecimal(qBCProd), vAliqProd = Convert.ToDecimal(vAliqProd), vCOFINS = Convert.ToDecimal(vCOFINS) };
                case "04":
                case "05":
                case "06":
                case "07":
                case "08":
                case "09":
                    return new COFINSNT { CST = cst };
                default:
                    return new COFINSOutr { CST = cst, vBC = Convert.ToDecimal(vBC), pCOFINS = Convert.ToDecimal(pCOFINS), vCOFINS = Convert.ToDecimal(vCOFINS) };
            }
        }

        /// <summary>
        /// Maps an IPI CST: 00, 49, 50 and 99 produce a taxed IPITrib, and any other numeric code a
        /// non-taxed IPINT holding only the CST; a non-numeric code throws before the switch.
        /// </summary>
        protected virtual IPIBasico ImpostoIPI(string CST, double vBC, double pIPI, double vIPI, double qUnid, double vUnid)
        {
            CSTIPI cst = (CSTIPI)Convert.ToInt16(CST);

            switch (CST) {
                case "00":
                case "49":
                case "50":
                case "99":
                    IPITrib ipiTrib = new IPITrib { CST = cst, vIPI = Convert.ToDecimal(vIPI) };
                    // A positive qUnid selects the per-unit form and leaves the value-based pair
                    // unset: qUnid 12 with vUnid 0.5 writes those two, while qUnid 0 writes vBC
                    // and pIPI. vIPI is set in both forms.
                    if (qUnid > 0) {
                        ipiTrib.qUnid = Convert.ToDecimal(qUnid);
                        ipiTrib.vUnid = Convert.ToDecimal(vUnid);
                    } else {
                        ipiTrib.vBC = Convert.ToDecimal(vBC);
                        ipiTrib.pIPI = Convert.ToDecimal(pIPI);
                    }
                    return ipiTrib;
                default:
                    return new IPINT { CST = cst };
            }
        }
        #endregion
    }
}
