/*
 * Builds the closing blocks of an NF-e invoice with the NFe library's classes: the
 * product-specific data for the current item (fuel, medicine or vehicle), the item append, totals,
 * transport, trailers, billing, payments, additional information, purchase data and export data.
 * Each method fills a class field or the current `det`, and the rest of the class reads those
 * fields. Several blocks grow across calls: items, volumes, trailers, duplicates and payment
 * entries. Every method returns true on success. On an exception with a non-empty message, it
 * stores the message in `mensagemErro`, builds a message for `Guard.Against<NFeException>`, and
 * rethrows; an exception whose message is empty is swallowed and the method still returns true.
 */
using System;
using System.Collections.Generic;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Detalhe.ProdEspecifico;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;
using NFe.Classes.Informacoes.Transporte;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Exceptions;
using NFe.Extensions;

namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// Fills the fuel block of the item in `det`. It replaces whatever
        /// `det.prod.ProdutoEspecifico` held before, so calling it more than once for the same item
        /// keeps only the last call. Optional numeric fields are written only when greater than
        /// zero, and optional strings only when non-empty. For example, pGLP = 0 leaves `pGLP`
        /// unset instead of writing a zero. `cProdANP` is always copied, even when null or empty.
        /// </summary>
        public bool GerarCombustivel(
            String  CODIF,
            String  cProdANP,
            String  descANP,
            Double  pGLP,
            Double  pGNi,
            Double  pGNn,
            Double  pMixGN,
            Double  qTemp,
            String  UFConsumo,
            Double  vPartida,
            Double CIDEqBCProd,
            Double CIDEvAliqProd,
            Double CIDEvCIDE,

            Int32 nBico,
            Int32 nBomba,
            Int32 nTanque,

            Double vEncIni,
            Double vEncFin,

            ref string mensagemAlerta,
            ref string mensagemErro)
        {
            try
            {
                if (det.prod.ProdutoEspecifico == null)
                {
                   det.prod.ProdutoEspecifico = new comb();
                }
                var _combustivel = new comb();

                // The whole CIDE group hangs on `CIDEvCIDE` alone. If `CIDEvCIDE` is 0, a non-zero
                // base or rate is dropped and no CIDE node is written.
                if (CIDEvCIDE > 0)
                {
                    _combustivel.CIDE = new CIDE();
                    // Convert.ToDecimal(double) keeps at most 15 significant digits and throws
                    // OverflowException for NaN, infinity or values outside the decimal range.
                    // Such an error ends up in the catch below.
                    _combustivel.CIDE.qBCProd  = Convert.ToDecimal(CIDEqBCProd);
                    _combustivel.CIDE.vAliqProd = Convert.ToDecimal(CIDEvAliqProd);
                    _combustivel.CIDE.vCIDE = Convert.ToDecimal(CIDEvCIDE);
                }

                if (!String.IsNullOrEmpty(CODIF))
                    _combustivel.CODIF      =  CODIF;

                _combustivel.cProdANP       =  cProdANP;
                if (!String.IsNullOrEmpty(descANP))
                    _combustivel.descANP    =  descANP;
                if (pGLP > 0)
                    _combustivel.pGLP       =  Convert.ToDecimal(pGLP);

                if (pGNi > 0)
                    _combustivel.pGNi       =  Convert.ToDecimal(pGNi);

                if (pGNn > 0)
                    _combustivel.pGNn       =  Convert.ToDecimal(pGNn);

                if (pMixGN > 0)
                    _combustivel.pMixGN     =  Convert.ToDecimal(pMixGN);

                if (qTemp > 0)
                    _combustivel.qTemp      =  Convert.ToDecimal(qTemp);


                if (!String.IsNullOrEmpty(UFConsumo))
                    _combustivel.UFCons     =  UFConsumo;

                if (vPartida > 0)
                    _combustivel.vPart      =  Convert.ToDecimal(vPartida);
                
                // The pump-meter group is built only when a nozzle number is given. With nBico =
                // 0, the pump, tank and meter readings are ignored even if they are non-zero.
                if (nBico > 0)
                {
                    var _encerrante = new encerrante();

                    _encerrante.nBico       =  nBico;
                    _encerrante.nBomba      =  nBomba;
                    _encerrante.nTanque     =  nTanque;
                    // The start and end readings are copied as given. Nothing here checks that
                    // vEncFin is greater than or equal to vEncIni.
                    _encerrante.vEncIni     =  Convert.ToDecimal(vEncIni);
                    _encerrante.vEncFin     =  Convert.ToDecimal(vEncFin);

                    _combustivel.encerrante = _encerrante;
                }

                // The new object replaces the one set above when the field was null, so the fuel
                // block is the last thing written to the item.
                det.prod.ProdutoEspecifico = _combustivel;
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Combustível " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the medicine block of the current `det` item with the ANVISA code, batch, maximum
        /// price, batch quantity and dates. Like the other product-specific methods, it overwrites
        /// `det.prod.ProdutoEspecifico`.
        /// </summary>
        public bool GerarMedicamento(
                                    String cProdANVISA,
                                    string nLote,
                                    double vPMC,
                                    double qLote,
                                    string dataFabricacao,
                                    string dataValidade,

                                    ref string mensagemAlerta,
                                    ref string mensagemErro)
        {
            try
            {
                if (det.prod.ProdutoEspecifico == null)
                {
                    det.prod.ProdutoEspecifico = new med();
                }

                var _medicamento = new med();
                _medicamento.cProdANVISA =  cProdANVISA;
                _medicamento.nLote       =  nLote;
                _medicamento.vPMC        =  Convert.ToDecimal(vPMC);
                _medicamento.qLote       =  Convert.ToDecimal(qLote);
                // Convert.ToDateTime parses the text with the current thread culture, so the same
                // text can give different dates, or fail, on machines with other regional
                // settings. A null string gives DateTime.MinValue instead of an error.
                _medicamento.dFab        =  Convert.ToDateTime(dataFabricacao);
                _medicamento.dVal        =  Convert.ToDateTime(dataValidade);

                det.prod.ProdutoEspecifico = _medicamento;
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Medicamento " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the vehicle block of the current `det` item, copying most arguments one to one.
        /// Integer codes are cast to the library's enums.
        /// </summary>
        public bool GerarVeiculos(
                                    Int32 anoFab,
                                    Int32 anoMod,
                                    string cCor,
                                    string cCorDENATRAN,
                                    string chassi,
                                    string cilidrada,
                                    string cMod,
                                    double CMT,
                                    Int32 condVeiculo,
                                    string distEixo,
                                    Int32 especieVeiculo,
                                    Int32 lotacao,
                                    string numMotor,
                                    string numSerie,
                                    double pesoB,
                                    double pesoL,
                                    string potencia,
                                    string tipoCombustivel,
                                    Int32 tipoOperacao,
                                    string tipoPintura,
                                    Int32 tipoRestricao,
                                    string tipoVeiculo,
                                    Int32 condicaoVIN,
                                    string xCor,

                                    ref string mensagemAlerta,
                                    ref string mensagemErro) 
        {
            try
            {
                if (det.prod.ProdutoEspecifico == null)
                {
                    det.prod.ProdutoEspecifico = new NFe.Classes.Informacoes.Detalhe.ProdEspecifico.veicProd();
                }

                var _veiculo = new NFe.Classes.Informacoes.Detalhe.ProdEspecifico.veicProd();

                _veiculo.anoFab = anoFab;
                _veiculo.anoMod = anoMod;
                _veiculo.cCor = cCor;
                _veiculo.cCorDENATRAN = cCorDENATRAN;
                _veiculo.chassi = chassi;
                _veiculo.cilin = cilidrada;
                _veiculo.cMod = cMod;
                _veiculo.CMT = Convert.ToDecimal(CMT);
                // Casting an int to an enum does not check the value. A number with no matching
                // member is stored as is and reaches the XML unchanged.
                _veiculo.condVeic = (CondicaoVeiculo)condVeiculo ;
                // The wheelbase text goes through OnlyNumbers and then Left(4) before it is
                // stored. A null `distEixo` raises an exception here, which the catch turns into
                // the vehicle-block error.
                _veiculo.dist = distEixo.OnlyNumbers().Left(4);
                _veiculo.espVeic = especieVeiculo;
                _veiculo.lota = lotacao;
                _veiculo.nMotor = numMotor;
                _veiculo.nSerie = numSerie;
                _veiculo.pesoB = Convert.ToDecimal(pesoB);
                _veiculo.pesoL = Convert.ToDecimal(pesoL);
                _veiculo.pot = potencia;
                _veiculo.tpComb = tipoCombustivel;
                _veiculo.tpOp = (TipoOperacao)tipoOperacao;

                _veiculo.tpPint = tipoPintura;
                _veiculo.tpRest = (TipoRestricao )tipoRestricao;
                _veiculo.tpVeic = tipoVeiculo;
                _veiculo.VIN = (CondicaoVin)condicaoVIN;
                _veiculo.xCor = xCor;

                det.prod.ProdutoEspecifico = _veiculo;
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Veículos " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Closes the current item: it attaches the tax block built in `imposto` to `det` and
        /// appends `det` to the invoice's item list. The product-specific methods above write into
        /// `det`, so they are meant to run for an item before this call appends it.
        /// `nfe.infNFe.det` must already be a list; if it is null, Add throws and the error comes
        /// out as the product-inclusion failure.
        /// </summary>
        public Boolean GerarItensIncluir(                                     
                                    ref string mensagemAlerta,
                                    ref string mensagemErro)
        {
            try
            {
                det.imposto = imposto;
                nfe.infNFe.det.Add(det);
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Produtos (incluir) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the invoice totals. The whole `NFetotal` is replaced on each call, so only the
        /// last call counts. Each double is converted to decimal with no rounding or
        /// cross-checking; for example, vNF is not recomputed from vProd, taxes and discounts.
        /// `processo` records the current step so the error message says where the failure
        /// happened.
        /// </summary>
        public bool GerarTotalProdutos(
            double totvBC,
            double totvICMS,
            double totvBCST,
            double totvICMSST,
            double totvCOFINS,
            double totvPIS,
            double totvIPI,
            double totvDesconto,
            Double totvSeguro,
            Double totvFrete,
            Double totvOutro,
            double totvFCP,
            double totvFCPST,
            double totvFCPRet,
            double totvFCPUFDest,
            double totvICMSDeson,
            double totvICMSUFDest,
            double totvICMSUFRemet,
            double totvII,
            double totvIPIDevol,
            double totvProd,
            double totvNF,
            double vTotTrib,
            int isscRegTrig,
            String issdataCompetencia,
            double issvBC,
            double issvCOFINS,
            double issvPIS,
            double issvDeducao,
            double issvDescCondicionado,
            double issvDescIncondicionado,
            double issvOutro,
            double issvISS,
            double issvISSRet,
            double issvServico,


            ref string mensagemAlerta,
            ref string mensagemErro)
        {
            String processo = string.Empty;

            try
            {
                // When the invoice object does not exist yet, the configuration is loaded and a
                // new NFe with an infNFe is created. Its version comes from the "VersaoXML"
                // setting, falling back to ve310 when the setting is missing. GerarExporta repeats
                // the same setup, so either can be the first to run.
                if (nfe == null)
                {
                    processo = "nfe null, carregando configuracao e iniciando a classe";
                    CarregarConfiguracao();
                    nfe = new NFe.Classes.NFe();

                    nfe.infNFe = new NFe.Classes.Informacoes.infNFe();
                    nfe.infNFe.versao = NFe.Utils.Conversao.VersaoServicoParaString(config.Get<NFe.Classes.Servicos.Tipos.VersaoServico>("VersaoXML", NFe.Classes.Servicos.Tipos.VersaoServico.ve310));
                }

                processo = "declarando o bloco ICMSTot";
                NFetotal = new NFe.Classes.Informacoes.Total.total();

                NFe.Classes.Informacoes.Total.ICMSTot TICMSTot = new NFe.Classes.Informacoes.Total.ICMSTot();
                processo = "iniciando o bloco ICMSTot";
                TICMSTot.vBC = Convert.ToDecimal(totvBC);
                TICMSTot.vBCST = Convert.ToDecimal(totvBCST);
                TICMSTot.vCOFINS = Convert.ToDecimal(totvCOFINS);
                TICMSTot.vDesc = Convert.ToDecimal(totvDesconto);
                TICMSTot.vFCP = Convert.ToDecimal(totvFCP);
                TICMSTot.vFCPST = Convert.ToDecimal(totvFCPST);
                TICMSTot.vFCPSTRet = Convert.ToDecimal(totvFCPRet);
                TICMSTot.vFCPUFDest = Convert.ToDecimal(totvFCPUFDest);
                TICMSTot.vFrete = Convert.ToDecimal(totvFrete);
                TICMSTot.vICMS = Convert.ToDecimal(totvICMS);
                TICMSTot.vICMSDeson = Convert.ToDecimal(totvICMSDeson);
                TICMSTot.vICMSUFDest = Convert.ToDecimal(totvICMSUFDest);
                TICMSTot.vICMSUFRemet = Convert.ToDecimal(totvICMSUFRemet);
                TICMSTot.vII = Convert.ToDecimal(totvII);
                TICMSTot.vIPI = Convert.ToDecimal(totvIPI);
                TICMSTot.vIPIDevol = Convert.ToDecimal(totvIPIDevol);
                TICMSTot.vNF = Convert.ToDecimal(totvNF);
                TICMSTot.vOutro = Convert.ToDecimal(totvOutro);
                TICMSTot.vPIS = Convert.ToDecimal(totvPIS);
                TICMSTot.vProd = Convert.ToDecimal(totvProd);
                TICMSTot.vSeg = Convert.ToDecimal(totvSeguro);
                TICMSTot.vST = Convert.ToDecimal(totvICMSST);
                TICMSTot.vTotTrib = Convert.ToDecimal(vTotTrib);

                NFetotal.ICMSTot = TICMSTot;
                // The service-tax total is added only for a positive tax-regime code. isscRegTrig
                // = 0 drops every iss* argument, even non-zero ones.
                if (isscRegTrig > 0)
                {
                    var _ISSQNtot = new NFe.Classes.Informacoes.Total.ISSQNtot();

                    _ISSQNtot.cRegTrib      =  (RegTribISSQN)isscRegTrig;
                    // The competence date is passed through as text, with no parsing or format
                    // check.
                    _ISSQNtot.dCompet       =  issdataCompetencia;
                    _ISSQNtot.vBC           =  Convert.ToDecimal(issvBC);
                    _ISSQNtot.vCOFINS       =  Convert.ToDecimal(issvCOFINS);
                    _ISSQNtot.vDeducao      =  Convert.ToDecimal(issvDeducao);
                    _ISSQNtot.vDescCond     =  Convert.ToDecimal(issvDescCondicionado);
                    _ISSQNtot.vDescIncond   =  Convert.ToDecimal(issvDescIncondicionado);
                    _ISSQNtot.vISS          =  Convert.ToDecimal(issvISS);
                    _ISSQNtot.vISSRet       =  Convert.ToDecimal(issvISSRet);
                    _ISSQNtot.vOutro        =  Convert.ToDecimal(issvOutro);
                    _ISSQNtot.vPIS          =  Convert.ToDecimal(issvPIS);
                    _ISSQNtot.vServ         =  Convert.ToDecimal(issvServico);
                    NFetotal.ISSQNtot = _ISSQNtot;    
                }

                // This initializes the `cob` field, which is separate from `NFecobr`, the field
                // the billing methods below use.
                cob = new cobr();
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, processo + "\r\n" + @"Erro ao Gerar Bloco de Total (ICMSTot) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }

            return true;

        }

        /// <summary>
        /// Builds the transport block. Freight mode, carrier and vehicle are set only when
        /// `NFetransp` is null, that is on the first call or after a failed call. Later calls only
        /// add one more volume. On error, `NFetransp` is reset to null, so the next call starts the
        /// block over.
        /// </summary>
        public bool GerarTransporte(Int32 modFrete,
                                    Int32 volQtde,
                                    string volEspecie,
                                    string volmarca,
                                    string volnumeracaoVol,
                                    double volpesoBruto,
                                    double volpesoLiquido,
                                    string transpCNPJ,
                                    string transpCPF,
                                    string transpIE,
                                    string transpNome,
                                    string transpEndereco,
                                    string transpMunicipio,
                                    string transpUF,
                                    string veicPlaca,
                                    string veicRNTC,
                                    string veicUF,
                                    ref string mensagemAlerta,
                                    ref string mensagemErro)
        {
          string processo = "";
          try
          {
            if (NFetransp == null)
            {
              processo = @"NFetransp";
              NFetransp = new NFe.Classes.Informacoes.Transporte.transp();
              processo = @"modFrete";
              NFetransp.modFrete = NFe.Internals.Auxiliar.ModFreteParaEnum(modFrete);

              // This sums the lengths of the carrier fields to test whether any of them has
              // content. For example, if all are "" except transpNome = "X", the sum is 1 and a
              // carrier is created with only xNome. Each of these strings must be non-null, or
              // .Length throws.
              if (((transpCNPJ.Length + transpCPF.Length + transpIE.Length + transpUF.Length + transpEndereco.Length + transpMunicipio.Length + transpNome.Length) > 0))
              {
                processo = "transporta";
                var _transporta = new NFe.Classes.Informacoes.Transporte.transporta();

                // CNPJ, CPF and IE go through OnlyNumbers. UF, address, city and name are stored
                // as given.
                if (!String.IsNullOrEmpty(transpCNPJ))
                  _transporta.CNPJ = transpCNPJ.OnlyNumbers();


                if (!String.IsNullOrEmpty(transpCPF))
                  _transporta.CPF = transpCPF.OnlyNumbers();


                if (!String.IsNullOrEmpty(transpIE))
                  _transporta.IE = transpIE.OnlyNumbers();

                if (!String.IsNullOrEmpty(transpUF))
                  _transporta.UF = transpUF;

                if (!String.IsNullOrEmpty(transpEndereco))
                  _transporta.xEnder = transpEndereco;

                if (!String.IsNullOrEmpty(transpMunicipio))
                  _transporta.xMun = transpMunicipio;

                if (!String.IsNullOrEmpty(transpNome))
                  _transporta.xNome = transpNome;

                NFetransp.transporta = _transporta;
              }

              // The vehicle is created when either the plate or the UF is present. Both are then
              // copied even if one of them is empty, while RNTC is copied only when non-empty.
              if (!String.IsNullOrEmpty(veicPlaca) || !String.IsNullOrEmpty(veicUF))
              {
                var _veicTransp = new veicTransp();
                _veicTransp.placa = veicPlaca;
                _veicTransp.UF = veicUF;
                if (!String.IsNullOrEmpty(veicRNTC))
                  _veicTransp.RNTC = veicRNTC;

                NFetransp.veicTransp = _veicTransp;
              }
              processo = "volume (declaração)";
              // The list is created here only if this first call carries volume data. The null
              // check before Add covers a volume that arrives on a later call.
              if (volQtde > 0 || volpesoBruto > 0 || volpesoLiquido > 0)
                NFetransp.vol = new List<vol>();
            }

            // A volume is added on every call, not just the first, whenever the quantity, gross
            // weight or net weight is positive. Species, brand and numbering alone do not create a
            // volume.
            if (volQtde > 0 || volpesoBruto > 0 || volpesoLiquido > 0)
            {
              processo = "volume";
              var _volume = new NFe.Classes.Informacoes.Transporte.vol();

              if (volQtde > 0)
                _volume.qVol = volQtde;

              if (!String.IsNullOrEmpty(volEspecie))
                _volume.esp = volEspecie;

              if (!String.IsNullOrEmpty(volmarca))
                _volume.marca = volmarca;

              if (!String.IsNullOrEmpty(volnumeracaoVol))
                _volume.nVol = volnumeracaoVol;

              if (volpesoBruto > 0)
                _volume.pesoB = Convert.ToDecimal(volpesoBruto);

              if (volpesoLiquido > 0)
                _volume.pesoL = Convert.ToDecimal(volpesoLiquido);

              processo = "volume Add";
              if (NFetransp.vol == null)
                NFetransp.vol = new List<vol>();
              NFetransp.vol.Add(_volume);
            }

          }
          catch (Exception err)
          {
            if (!String.IsNullOrEmpty(err.Message))
            {
              NFetransp = null;
              mensagemErro = err.Message;
              Guard.Against<NFeException>(true, processo + "\n\r" + @"Erro ao Gerar Bloco de Transporte (transp) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
              throw err;
            }
          }
          return true;
        }


    /// <summary>
    /// Appends one trailer to `NFetransp.reboque`, creating the list on first use. `NFetransp` must
    /// already exist, so GerarTransporte has to run first. The plate goes through RemoveCe, while
    /// RNTC and UF are stored as given. On error, the whole trailer list is cleared, not only the
    /// failed entry.
    /// </summary>
    public bool GerarReboque(string placa,
                                     string rntc,
                                     string UF,

                                     ref string mensagemAlerta,
                                     ref string mensagemErro)
        {
            try
            {
                if (NFetransp.reboque == null)
                {
                    NFetransp.reboque = new List<reboque>();
                }

                var _reboque = new reboque();
                _reboque.placa = placa.RemoveCe();
                _reboque.RNTC = rntc;
                _reboque.UF = UF;

                NFetransp.reboque.Add(_reboque);

            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    NFetransp.reboque = null;
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco Reboque (reboque) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends one installment to `NFecobr.dup`, creating the list on first use. `NFecobr` must
        /// already exist, so GerarCobranca has to run before any duplicates. GerarCobranca replaces
        /// `NFecobr` with a new object, so duplicates added before it are lost.
        /// </summary>
        public Boolean GerarCobrancaDuplicatas(
                                    string nDuplicata,
                                    string dataVencimento,
                                    Double valorDuplicata,
                                    ref string mensagemAlerta,
                                    ref string mensagemErro)
        {
            try
            {
                if (NFecobr.dup == null)
                {
                    NFecobr.dup = new List<dup>();
                }

                var _duplicata = new NFe.Classes.Informacoes.Cobranca.dup();

                _duplicata.nDup = nDuplicata;
                // The due date is parsed with the current culture, as in GerarMedicamento. The
                // value keeps at most 15 significant digits after the double-to-decimal
                // conversion.
                _duplicata.dVenc = Convert.ToDateTime(dataVencimento);
                _duplicata.vDup = Convert.ToDecimal(valorDuplicata);

                NFecobr.dup.Add(_duplicata);

            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Duplicata (dup) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the invoice header of the billing block. It always ends by putting a new `cobr` in
        /// `NFecobr`, so the object created just above when the field is null is replaced straight
        /// away. Any existing duplicate list is dropped too, which is why the duplicates must come
        /// after this call. Discount, original and net values are stored as given, with no check
        /// that vOrig - vDesc equals vLiq.
        /// </summary>
        public bool GerarCobranca(   string nFatura,
                                     double valorDesconto,
                                     double valorOriginal,
                                     double valorLiquido,
                                     ref string mensagemAlerta,
                                     ref string mensagemErro)
        {
            try
            {
                if (NFecobr == null)
                {
                    NFecobr = new cobr();
                }

                var _cobranca = new NFe.Classes.Informacoes.Cobranca.cobr();

                _cobranca.fat = new NFe.Classes.Informacoes.Cobranca.fat();
                _cobranca.fat.nFat = nFatura;
                _cobranca.fat.vDesc = Convert.ToDecimal(valorDesconto);
                _cobranca.fat.vOrig = Convert.ToDecimal(valorOriginal);
                _cobranca.fat.vLiq = Convert.ToDecimal(valorLiquido);

                NFecobr = _cobranca;

            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Cobrança (cob) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one payment entry per call to `NFepag.detPag`, creating the payment block and its
        /// list on the first call. `vTroco` belongs to the whole block, not to the entry, and each
        /// call with a positive change overwrites it. So with several payment entries, the last
        /// positive change wins.
        /// </summary>
        public Boolean GerarPagamentos(
                                    Int32 indPagamento,
                                    Int32 tipoPagamento,
                                    Double valorPagamento,
                                    Double valorTroco,
                                    Int32 tipoBandeira,
                                    Int32 tipoIntegracao,
                                    String cAutorizacao,
                                    String CNPJ,
                                    String nomePagamento,
                                    ref string mensagemAlerta,
                                    ref string mensagemErro)
        {
            try
            {
                if (NFepag == null)
                {
                    NFepag = new NFe.Classes.Informacoes.Pagamento.pag();
                    NFepag.detPag = new List<detPag>();
                }

                if (valorTroco > 0)
                    NFepag.vTroco = Convert.ToDecimal(valorTroco);

                var _pagamento = new NFe.Classes.Informacoes.Pagamento.detPag();

                // Both codes are cast to enums without a range check, so unknown numbers pass
                // through unchanged.
                _pagamento.indPag = (NFe.Classes.Informacoes.Identificacao.Tipos.IndicadorPagamentoDetalhePagamento)indPagamento;
                _pagamento.tPag = (FormaPagamento)tipoPagamento;
                // A zero or negative amount leaves vPag at its default instead of writing the
                // given value.
                if (valorPagamento > 0)
                    _pagamento.vPag = Convert.ToDecimal(valorPagamento);

                // A description is written only for the "other" payment type, and the name goes
                // through RemoveAcentos first. For every other type, `nomePagamento` is ignored.
                if (_pagamento.tPag == FormaPagamento.fpOutro)
                    _pagamento.xPag = nomePagamento.RemoveAcentos();

                // Card data is attached only when a brand code is positive. tipoBandeira = 0 drops
                // the integration type, authorization code and CNPJ even if they are filled.
                if (tipoBandeira > 0)
                {
                    var _cartao = new card();

                    _cartao.tpIntegra = (TipoIntegracaoPagamento)tipoIntegracao;
                    // These compare against "" only, so a null authorization is still assigned as
                    // null. The CNPJ goes through OnlyNumbers.
                    if (cAutorizacao != "")
                        _cartao.cAut = cAutorizacao;

                    if (CNPJ != "")
                        _cartao.CNPJ = CNPJ.OnlyNumbers();

                    if (tipoBandeira > 0)
                        _cartao.tBand = (BandeiraCartao?)tipoBandeira;

                    _pagamento.card = _cartao;
                }

                NFepag.detPag.Add(_pagamento);
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Pagamentos (pag) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the taxpayer and tax-authority notes, trimmed at both ends. A new `NFeinfAdic` is
        /// created only when at least one text is non-empty. When both are empty, the value from
        /// any earlier call stays in place rather than being cleared.
        /// </summary>
        public Boolean GerarInformacoesAdicionais(
                                    String infComplementares,
                                    String infAdicionais,

                                    ref string mensagemAlerta,
                                    ref string mensagemErro)
        {
            try
            {
                if (!String.IsNullOrEmpty(infComplementares) || !String.IsNullOrEmpty(infAdicionais))
                {
                    NFeinfAdic = new NFe.Classes.Informacoes.Observacoes.infAdic();
                    // Each text is checked for emptiness before trimming, so an all-blank text
                    // such as "   " is still stored, as an empty string.
                    if (!String.IsNullOrEmpty(infComplementares))
                        NFeinfAdic.infCpl = infComplementares.TrimStart().TrimEnd();

                    if (!String.IsNullOrEmpty(infAdicionais))
                        NFeinfAdic.infAdFisco = infAdicionais.TrimStart().TrimEnd();
                }
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Informações Adicionais (infAdic) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Always replaces `NFecompra` with a new object, even when all three texts are empty; in
        /// that case an empty purchase block remains. Each non-empty value is trimmed at both ends
        /// before it is stored.
        /// </summary>
        public Boolean GerarCompra(
                                String NotaEmpenho,
                                String Pedido,
                                String Contrato,

                                ref string mensagemAlerta,
                                ref string mensagemErro)
        {
            try
            {
              NFecompra = new NFe.Classes.Informacoes.compra();

              if (!String.IsNullOrEmpty(NotaEmpenho))
                  NFecompra.xNEmp = NotaEmpenho.TrimStart().TrimEnd();

              if (!String.IsNullOrEmpty(Pedido))
                  NFecompra.xPed = Pedido.TrimStart().TrimEnd();

              if (!String.IsNullOrEmpty(Contrato))
                  NFecompra.xCont = Contrato.TrimStart().TrimEnd();
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Compras (compra) " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the export block. It creates the invoice object the same way GerarTotalProdutos
        /// does when none exists yet. Unlike the other block methods, it writes the result straight
        /// into `nfe.infNFe.exporta` as well as keeping it in `NFeexporta`. Each call replaces the
        /// previous export data.
        /// </summary>
        public Boolean GerarExporta(
                                String locDespacho,
                                String locExporta,
                                String UFSaidaPais,
                                ref string mensagemAlerta,
                                ref string mensagemErro)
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

                NFeexporta = new NFe.Classes.Informacoes.exporta();

                // The exit UF and the export location are copied even when empty. Only the
                // dispatch location is optional.
                NFeexporta.UFSaidaPais = UFSaidaPais;
                NFeexporta.xLocExporta = locExporta;

                if (!String.IsNullOrEmpty(locDespacho))
                    NFeexporta.xLocDespacho = locDespacho;

                nfe.infNFe.exporta = NFeexporta;
            }
            catch (Exception err)
            {
                if (!String.IsNullOrEmpty(err.Message))
                {
                    mensagemErro = err.Message;
                    Guard.Against<NFeException>(true, @"Erro ao Gerar Bloco de Exporta " + "\r\n" + err.Message + "\n\r Detalhes:" + err.InnerException);
                    throw err;
                }
            }
            return true;
        }
    }
 }
