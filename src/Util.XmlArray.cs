/*
 * Builds an electronic invoice XML document from parallel string arrays, writes it line by line to
 * a file on disk, and can sign it afterwards. GeraXMLArray first loads configuration. It then
 * builds the access key and the Id from the emitter CNPJ and several ide fields, and opens a
 * StreamWriter on a path named after that Id. Sections follow in a fixed order: ide, emit, dest,
 * retirada, entrega, autXML, one det per item, total, transp, cobr or pag, infAdic, exporta and
 * compra. Each section reads fixed positions of its own array, so callers must fill every index
 * used. Model 55 and model 65 documents differ in several sections, chosen by ide[4]. After the
 * writer is closed, AssinarArquivoXML runs when requested, and the Id is returned.
 */
using System;
using System.IO;
namespace rennolix
{
    public partial class Util
    {
        /// <summary>
        /// The arrays are passed by ref, but the code only writes back individual elements.
        /// dest[18], dest[16] and each detProd[f, 18] may change here, and the caller sees those
        /// changes. Every index read below must exist. A missing index throws
        /// IndexOutOfRangeException, which is reported through the catch block at the end. Null
        /// entries are handled only where a null check is shown. Elsewhere a null reaches Trim,
        /// Length, Replace or a parse. The return value is the Id, which is the key prefixed with
        /// "NFe" and also names the output file.
        /// </summary>
        public string GeraXMLArray(ref string[] ide,
                        ref string[] emit,
                        ref string[] dest,
                        ref string[,] detProd,
                        ref string[] total,
                        ref string[] transp,
                        ref string[,] cobr,
                        ref string[] infAdic,
                        ref string[] autXML,
                        ref string[] infIntermed,
                        bool assinar)
        {

            //Carregar Configuração
            CarregarConfiguracao();

            // Decimal places for quantities (qCom and qTrib) and for unit values (vUnCom and
            // vUnTrib) come from the DANFE configuration. Every other amount below uses a fixed
            // count: 2 for money, 3 for lot quantity and weights, and 4 for some tax quantities,
            // per-unit rates and qExport.
            int nDecimaisQUANT = _configuracoes.ConfiguracaoDanfeNfe.DecimaisQuantidade;
            int nDecimaisVUNIT = _configuracoes.ConfiguracaoDanfeNfe.DecimaisValor;

            int nDV = 0;
            // Filled inside the try from the configured authorization version. It is read for the
            // infNFe versao attribute and as the fallback verProc.
            string VersaoXML;
            // Holds "NFe" followed by the key from ChaveAcessoNFe. It serves as the infNFe Id
            // attribute, the file name, the source of cDV, the argument to AssinarArquivoXML and
            // the return value.
            string IDNFe;

            #region GERAR CHAVE DE ACORDO COM A VERSÃO DA SEFAZ

            string cnpjEmitente;
            // Keeps only the digits of the configured emitter CNPJ and pads them to 14 with
            // ZeroFill, so the key always gets a fixed-width document number. The emit section
            // below decides between CPF and CNPJ from the unpadded digit count. The key call that
            // follows converts ide[4], ide[5], ide[6], ide[11] and ide[1] with Convert.ToInt32. A
            // non-numeric model, series, number, emission type or cNF therefore throws
            // FormatException here, before the try and before any file exists.
            cnpjEmitente = NFe.Extensions.StringExtensions.ZeroFill(NFe.Extensions.StringExtensions.OnlyNumbers((_configuracoes.Emitente.CNPJ)), 14);

            //Gera Chave                                
            IDNFe = "NFe" + ChaveAcessoNFe(ide[0], ide[7], cnpjEmitente, Convert.ToInt32(ide[4]), Convert.ToInt32(ide[5]), Convert.ToInt32(ide[6]), Convert.ToInt32(ide[11]), Convert.ToInt32(ide[1]), out nDV);
            #endregion

            //Arquivo XML
            string sPathXML = _configuracoes.CfgServico.DiretorioSalvarXml + "\\arquivos\\" + IDNFe + ".xml";
            // The path is the configured save directory, plus an arquivos subfolder, plus the Id
            // with an .xml extension. Append is false, so a previous file for the same Id is
            // overwritten. The writer is created outside the try, so a missing directory or a
            // locked file throws directly, and neither the catch nor the finally runs for it.
            StreamWriter _xmlfile = new StreamWriter(sPathXML, false);
            // Everything from here to the closing NFe tag is written inside this try. The finally
            // closes the writer in every outcome, so an exception leaves a partly written file on
            // disk but no open handle.
            try
            {
                // Converts the configured authorization service version to text. That text fills
                // the versao attribute and is the verProc fallback when ide[28] is null.
                VersaoXML = NFe.Internals.Auxiliar.VersaoServicoParaString(_configuracoes.CfgServico.VersaoNFeAutorizacao);

                #region IDE

                //Incio XML
                _xmlfile.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                // Elements are written as raw text lines. The tabs and spaces inside the strings
                // only indent the output and have no meaning. Values are concatenated exactly as
                // given, so each must already be in the form the element expects.
                _xmlfile.WriteLine("<NFe xmlns =\"http://www.portalfiscal.inf.br/nfe\" >");
                // The Id written here is the same IDNFe later passed to AssinarArquivoXML, so the
                // attribute and the signing call always refer to the same value.
                _xmlfile.WriteLine("<infNFe Id=\"" + IDNFe + "\"" + " versao=" + "\"" + VersaoXML + "\"" + ">");

                _xmlfile.WriteLine("\t\t<ide>");

                // ide indexes read in this section: 0 cUF, 1 cNF, 2 natOp, 3 indPag, 4 mod, 5
                // serie, 6 nNF, 7 dhEmi, 8 dhSaiEnt, 9 tpNF, 10 cMunFG, 11 tpEmis, 12 finNFe, 13
                // reference types, 15 dhCont, 16 xJust, 17 idDest, 18 indFinal, 19 indPres, 20 to
                // 26 reference data, 27 tpImp, 28 verProc and 29 indIntermed. Index 14 is not read
                // anywhere.
                _xmlfile.WriteLine("\t\t    <cUF>" + ide[0] + "</cUF>");
                // cNF is left-padded to 8 characters by prefixing "0000000" and keeping the
                // rightmost 8. For example, "123" becomes "0000000123" and then "00000123". A
                // longer value keeps only its last 8 characters, while the key above was built
                // from Convert.ToInt32(ide[1]).
                _xmlfile.WriteLine("\t\t\t<cNF>" + NFe.Extras.Funcoes.Right("0000000" + ide[1], 8) + "</cNF>");
                _xmlfile.WriteLine("\t\t\t<natOp>" + ide[2] + "</natOp>");

                // indPag is written for every layout except ve400. The layout is read from the
                // static Instancia of ConfiguracaoServico, not from _configuracoes.CfgServico as
                // elsewhere, so the element and the versao attribute come from two separately read
                // settings.
                if (NFe.Utils.ConfiguracaoServico.Instancia.VersaoLayout != NFe.Classes.Servicos.Tipos.VersaoServico.ve400)
                {
                    _xmlfile.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");
                }

                // mod, serie and nNF are copied as text, but the same three values were parsed as
                // integers for the key. A value such as "001" still parses to 1 for the key and is
                // written here as "001".
                _xmlfile.WriteLine("\t\t\t<mod>" + ide[4] + "</mod>");
                _xmlfile.WriteLine("\t\t\t<serie>" + ide[5] + "</serie>");
                _xmlfile.WriteLine("\t\t\t<nNF>" + ide[6] + "</nNF>");
                _xmlfile.WriteLine("\t\t\t<dhEmi>" + ide[7] + "</dhEmi>");
                // dhSaiEnt is written only for model 55, and only when ide[8] is not the empty
                // string. Model 65 never gets this element.
                if (ide[4] == "55")
                    if (ide[8] != string.Empty) _xmlfile.WriteLine("\t\t\t<dhSaiEnt>" + ide[8] + "</dhSaiEnt>");
                _xmlfile.WriteLine("\t\t\t<tpNF>" + ide[9] + "</tpNF>");
                // idDest (ide[17]) is written between tpNF and cMunFG. ide[17] is also part of the
                // per-item ICMSUFDest condition further down.
                _xmlfile.WriteLine("          <idDest>" + ide[17] + "</idDest>");
                _xmlfile.WriteLine("\t\t\t<cMunFG>" + ide[10] + "</cMunFG>");

                // tpImp comes from ide[27] when given. Otherwise it defaults by model: 1 for model
                // 55 and 4 for any other model value.
                if (ide[27] != string.Empty)
                {
                    _xmlfile.WriteLine("\t\t\t<tpImp>" + ide[27] + "</tpImp>");
                }
                else
                {
                    if (ide[4] == "55") _xmlfile.WriteLine("\t\t\t<tpImp>1</tpImp>");
                    else _xmlfile.WriteLine("\t\t\t<tpImp>4</tpImp>");
                }

                _xmlfile.WriteLine("\t\t\t<tpEmis>" + ide[11] + "</tpEmis>");
                // cDV is the character at index 46 of IDNFe. "NFe" takes indexes 0 to 2, so this
                // is the 44th character of the key part. The digit comes from the key string
                // actually built, not from nDV.
                _xmlfile.WriteLine("\t\t\t<cDV>" + IDNFe[46] + "</cDV>");

                // tpAmb is derived from configuration, not from the arrays: 2 when the service is
                // set to Homologacao, otherwise 1. The same check later replaces the recipient
                // name and the first item's description with fixed homologation text.
                if (_configuracoes.CfgServico.tpAmb == DFe.Classes.Flags.TipoAmbiente.Homologacao)
                    _xmlfile.WriteLine("\t\t\t<tpAmb>2</tpAmb>");
                else
                    _xmlfile.WriteLine("\t\t\t<tpAmb>1</tpAmb>");

                // finNFe (ide[12]) and indFinal (ide[18]) are also read later. Both feed the
                // ICMSUFDest condition, and indFinal also feeds the partition totals and the
                // infCpl additions.
                _xmlfile.WriteLine("\t\t\t<finNFe>" + ide[12] + "</finNFe>");
                _xmlfile.WriteLine("\t\t\t<indFinal>" + ide[18] + "</indFinal>");
                _xmlfile.WriteLine("\t\t\t<indPres>" + ide[19] + "</indPres>");
                // indIntermed is written from ide[29] without any check, and procEmi is a fixed 0.
                _xmlfile.WriteLine("          <indIntermed>" + ide[29] + "</indIntermed>");
                _xmlfile.WriteLine("\t\t\t<procEmi>0</procEmi>");
                // verProc falls back to VersaoXML only when ide[28] is null. An empty string is
                // written as an empty element.
                if (ide[28] == null)
                    _xmlfile.WriteLine("\t\t\t<verProc>" + VersaoXML + "</verProc>");
                else
                    _xmlfile.WriteLine("\t\t\t<verProc>" + ide[28] + "</verProc>");

                // Contingency data is written only when tpEmis is not "1". dhCont and xJust are
                // each written only when their entry is non-empty, and xJust is trimmed.
                if (ide[11] != "1")
                {
                    // The contingency timestamp is written exactly as supplied. No formatting or
                    // time-zone handling is done here, as with dhEmi and dhSaiEnt.
                    if (ide[15] != string.Empty)
                        _xmlfile.WriteLine("\t\t\t<dhCont>" + ide[15] + "</dhCont>");
                    if (ide[16] != string.Empty)
                        _xmlfile.WriteLine("\t\t\t<xJust>" + (ide[16].Trim()) + "</xJust>");
                }

                // Referenced documents: ide[13] is a semicolon list of type names, and ide[20] to
                // ide[26] are semicolon lists read at the same position f. For example, ide[13] =
                // "NFe;ECF", ide[20] = "K1;77" and ide[21] = ";3" give a refNFe holding K1, then a
                // refECF with nECF 3 and nCOO 77. A parallel list needs an entry at each position
                // that uses it, or indexing throws.
                if (ide[13] != null && ide[13] != string.Empty)
                {
                    // Split on ';' keeps empty entries, so positions stay aligned across all the
                    // lists even where an entry is blank.
                    string[] nfref = ide[13].Split(Convert.ToChar(";"));
                    // If the first type entry is empty, no references are written at all, even
                    // when later entries are filled.
                    if (nfref[0] != string.Empty && nfref[0] != null)
                    {
                        string[] nrefDOC = ide[20].Split(Convert.ToChar(";"));
                        string[] cuf = ide[21].Split(Convert.ToChar(";"));
                        string[] aamm = ide[22].Split(Convert.ToChar(";"));
                        string[] cnpj = ide[23].Split(Convert.ToChar(";"));
                        string[] ie = ide[24].Split(Convert.ToChar(";"));
                        string[] mod = ide[25].Split(Convert.ToChar(";"));
                        string[] serie = ide[26].Split(Convert.ToChar(";"));
                        // Each position produces at most one NFref. Empty entries and type names
                        // other than NFe, NFP, ECF and CTe are skipped without output, and the
                        // switch match is case-sensitive.
                        for (int f = 0; f < nfref.Length; f++)
                        {
                            if (nfref[f] != string.Empty && nfref[f] != null)
                            {
                                switch (nfref[f])
                                {
                                    case "NFe":
                                        _xmlfile.WriteLine("\t\t\t<NFref>");
                                        // refNFe and refCTe take the whole entry from the ide[20]
                                        // list, which holds the referenced key for these types.
                                        _xmlfile.WriteLine("\t\t\t\t<refNFe>" + nrefDOC[f] + "</refNFe>");
                                        _xmlfile.WriteLine("\t\t\t</NFref>");
                                        break;
                                    case "NFP":
                                        _xmlfile.WriteLine("\t\t\t<NFref>");
                                        _xmlfile.WriteLine("\t\t\t\t<refNFP>");
                                        _xmlfile.WriteLine("\t\t\t\t	<cUF>" + cuf[f] + "</cUF>");
                                        _xmlfile.WriteLine("\t\t\t\t	<AAMM>" + aamm[f] + "</AAMM>");
                                        // For an NFP reference, CNPJ versus CPF is chosen by the
                                        // raw character length of the entry: more than 11
                                        // characters gives CNPJ. The length is measured before
                                        // LimpaTexto is applied to the written value.
                                        if (cnpj[f].Length > 11)
                                            _xmlfile.WriteLine("\t\t\t\t	<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(cnpj[f]) + "</CNPJ>");
                                        else
                                            _xmlfile.WriteLine("\t\t\t\t	<CPF>" + NFe.Extras.Funcoes.LimpaTexto(cnpj[f]) + "</CPF>");
                                        // The IE check looks at the whole ide[24] string, not at
                                        // ie[f]. When any IE list is given, every NFP reference
                                        // writes its IE element, filled or empty.
                                        if (ide[24] != string.Empty)
                                        {
                                            _xmlfile.WriteLine("\t\t\t\t	<IE>" + ie[f] + "</IE>");
                                        }
                                        // mod and serie for NFP come from the ide[25] and ide[26]
                                        // lists. nNF reuses the same ide[20] entry that NFe and
                                        // CTe references use as their key.
                                        _xmlfile.WriteLine("\t\t\t\t	<mod>" + mod[f] + "</mod>");
                                        _xmlfile.WriteLine("\t\t\t\t	<serie>" + serie[f] + "</serie>");
                                        _xmlfile.WriteLine("\t\t\t\t	<nNF>" + nrefDOC[f] + "</nNF>");
                                        _xmlfile.WriteLine("\t\t\t\t</refNFP>");
                                        _xmlfile.WriteLine("\t\t\t</NFref>");
                                        break;
                                    case "ECF":
                                        _xmlfile.WriteLine("\t\t\t<NFref>");
                                        _xmlfile.WriteLine("\t\t\t\t<refECF>");
                                        // For ECF references, mod is the fixed "2D". nECF reuses
                                        // the cUF list (ide[21]) at this position, and nCOO uses
                                        // the document list (ide[20]).
                                        _xmlfile.WriteLine("\t\t\t\t	<mod>2D</mod>");
                                        _xmlfile.WriteLine("\t\t\t\t	<nECF>" + cuf[f] + "</nECF>");
                                        _xmlfile.WriteLine("\t\t\t\t	<nCOO>" + nrefDOC[f] + "</nCOO>");
                                        _xmlfile.WriteLine("\t\t\t\t</refECF>");
                                        _xmlfile.WriteLine("\t\t\t</NFref>");
                                        break;
                                    case "CTe":
                                        _xmlfile.WriteLine("\t\t\t<NFref>");
                                        _xmlfile.WriteLine("\t\t\t\t<refCTe>" + nrefDOC[f] + "</refCTe>");
                                        _xmlfile.WriteLine("\t\t\t</NFref>");
                                        break;
                                }
                            }
                        }
                    }
                }

                _xmlfile.WriteLine("\t\t</ide>");
                #endregion

                #region EMIT
                // emit indexes: 0 xNome, 1 xFant, 2 xLgr, 3 nro, 4 xCpl, 5 xBairro, 6 cMun, 7
                // xMun, 8 CEP, 9 fone, 10 IE, 11 IM, 12 CNAE, 13 IEST, 14 CRT.
                _xmlfile.WriteLine("\t\t<emit>");

                // The emitter identifier comes from configuration, not from emit. Fewer than 14
                // digits gives CPF, otherwise CNPJ, and LimpaTexto is applied to the written
                // value.
                if (NFe.Extensions.StringExtensions.OnlyNumbers((_configuracoes.Emitente.CNPJ)).Length < 14)
                    _xmlfile.WriteLine("\t\t\t<CPF>" + NFe.Extras.Funcoes.LimpaTexto(_configuracoes.Emitente.CNPJ) + "</CPF>");
                else
                    _xmlfile.WriteLine("\t\t\t<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(_configuracoes.Emitente.CNPJ) + "</CNPJ>");

                // Name and address texts in this section go through TirarAcentos, then CortaTexto
                // with 60, then Trim. Trimming comes after the cut, so trailing spaces exposed by
                // the cut are removed too.
                _xmlfile.WriteLine("\t\t\t<xNome>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(emit[0]), 60).Trim() + "</xNome>");
                _xmlfile.WriteLine("\t\t\t<xFant>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(emit[1]), 60).Trim() + "</xFant>");
                _xmlfile.WriteLine("				<enderEmit>");
                _xmlfile.WriteLine("					<xLgr>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(emit[2]), 60).Trim() + "</xLgr>");
                // An empty-string number is written as "0". The recipient's nro follows the same
                // rule in both dest branches.
                if (emit[3] == string.Empty) _xmlfile.WriteLine("					<nro>0</nro>");
                else _xmlfile.WriteLine("					<nro>" + emit[3] + "</nro>");
                // xCpl is the only emitter address text that is optional. It is skipped when
                // emit[4] is the empty string.
                if (emit[4] != string.Empty) _xmlfile.WriteLine("					<xCpl>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(emit[4]), 60).Trim() + "</xCpl>");

                _xmlfile.WriteLine("					<xBairro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(emit[5]), 60).Trim() + "</xBairro>");
                _xmlfile.WriteLine("					<cMun>" + emit[6] + "</cMun>");
                _xmlfile.WriteLine("					<xMun>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(emit[7]), 60).Trim() + "</xMun>");
                // UF comes from the configured emitter address, not from the emit array. The same
                // configured UF is compared with dest[8] to decide the interstate partition groups
                // and texts below.
                _xmlfile.WriteLine("					<UF>" + _configuracoes.EnderecoEmitente.UF + "</UF>");
                // CEP is trimmed and all spaces are removed. Other separators such as a hyphen are
                // kept here, unlike the recipient CEP, which also drops hyphens.
                _xmlfile.WriteLine("					<CEP>" + emit[8].Trim().Replace(" ", String.Empty).Trim() + "</CEP>");
                // Country code and country name are fixed strings, so the emitter address never
                // carries another country.
                _xmlfile.WriteLine("					<cPais>1058</cPais>");
                _xmlfile.WriteLine("					<xPais>BRASIL</xPais>");

                // fone goes through LimpaTexto, then CortaTextoEsquerda with 10, then space
                // removal. It is written only when emit[9] is neither empty nor null.
                if (emit[9] != string.Empty && emit[9] != null)
                    _xmlfile.WriteLine("					<fone>" + NFe.Extras.Funcoes.CortaTextoEsquerda(NFe.Extras.Funcoes.LimpaTexto(emit[9]), 10).Replace(" ", String.Empty) + "</fone>");
                _xmlfile.WriteLine("				</enderEmit>");
                // IE is always written, even when empty. The optional IEST (emit[13]), IM
                // (emit[11]) and CNAE (emit[12]) follow in that element order, which differs from
                // their index order.
                _xmlfile.WriteLine("			<IE>" + NFe.Extras.Funcoes.LimpaTexto(emit[10]).Replace(" ", String.Empty) + "</IE>");

                if (emit[13] != string.Empty && emit[13] != null)
                    _xmlfile.WriteLine("			<IEST>" + NFe.Extras.Funcoes.LimpaTexto(emit[13]) + "</IEST>");

                if (emit[11] != string.Empty && emit[11] != null)
                    _xmlfile.WriteLine("			<IM>" + NFe.Extras.Funcoes.LimpaTexto(emit[11]).Replace(" ", String.Empty) + "</IM>");

                if (emit[12] != string.Empty && emit[12] != null)
                    _xmlfile.WriteLine("			<CNAE>" + NFe.Extras.Funcoes.LimpaTexto(emit[12]).Replace(" ", String.Empty) + "</CNAE>");

                // CRT (emit[14]) is read again later. Per item, it decides whether the tax code in
                // column 18 is cut to 2 or 3 characters. In infAdic, it decides whether partition
                // values are appended to infCpl.
                _xmlfile.WriteLine("			<CRT>" + NFe.Extras.Funcoes.LimpaTexto(emit[14]) + "</CRT>");
                _xmlfile.WriteLine("		</emit>");
                #endregion

                #region DEST

                // A missing dest[18] is stored back as "0", which changes the caller's array. Only
                // the value "1" on a model 65 document suppresses the dest group; any other
                // combination writes it.
                if (dest[18] == string.Empty || dest[18] == null) dest[18] = "0";
                // When the group is skipped, the document has no recipient. The retirada and
                // entrega groups below are still evaluated from dest on their own.
                if (ide[4] == "65" && dest[18] == "1")
                {
                    //se modelo = 65 e nao informou CPF/CNPJ, não adicionar o destinatario
                }
                else
                {
                    _xmlfile.WriteLine("		<dest>");

                    // dest indexes: 0 document, 1 name, 2 to 7 street, number, complement,
                    // district, city code and city, 8 UF, 9 CEP, 10 and 11 country code and name,
                    // 12 phone, 13 IE, 14 ISUF, 15 email, 16 indIEDest, 17 IM, 18 the flag above,
                    // 29 to 36 pickup, 37 to 44 delivery. UF "EX" marks a foreign recipient, and
                    // dest[0] is then written as idEstrangeiro.
                    if (dest[8] == "EX")
                    {
                        _xmlfile.WriteLine("			<idEstrangeiro>" + NFe.Extras.Funcoes.LimpaTexto(dest[0]) + "</idEstrangeiro>");
                    }
                    else
                    {
                        // For a domestic recipient, an empty dest[0] writes an empty CNPJ element.
                        // Otherwise the length after LimpaTexto picks the element: more than 11
                        // characters gives CNPJ, and 11 or fewer gives CPF.
                        if (dest[0] == string.Empty)
                            _xmlfile.WriteLine("			<CNPJ></CNPJ>");
                        else if (NFe.Extras.Funcoes.LimpaTexto(dest[0]).Length > 11)
                            _xmlfile.WriteLine("			<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(dest[0]) + "</CNPJ>");
                        else
                            _xmlfile.WriteLine("			<CPF>" + NFe.Extras.Funcoes.LimpaTexto(dest[0]) + "</CPF>");
                    }

                    // Model 55 always writes the full enderDest group, then indIEDest and,
                    // depending on it, IE. In Homologacao the name is replaced by a fixed text
                    // whatever dest[1] holds. The other branch writes the address only when a
                    // street is given.
                    if (ide[4] == "55")
                    {
                        //NF-E
                        if (_configuracoes.CfgServico.tpAmb == DFe.Classes.Flags.TipoAmbiente.Homologacao)
                            _xmlfile.WriteLine("			<xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome>");
                        else
                            _xmlfile.WriteLine("			<xNome>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[1]), 60).Trim() + "</xNome>");

                        _xmlfile.WriteLine("				<enderDest>");
                        // The model 55 address texts xLgr, xCpl and xBairro use the same accent
                        // removal, 60-character cut and trim as the emitter.
                        _xmlfile.WriteLine("					<xLgr>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[2]), 60).Trim() + "</xLgr>");
                        if (dest[3] == string.Empty) _xmlfile.WriteLine("					<nro>0</nro>");
                        else _xmlfile.WriteLine("					<nro>" + dest[3] + "</nro>");
                        // xCpl is written only when the complement is not blank after Trim.
                        // dest[4] must therefore be a string, since Trim is called on it.
                        if (dest[4].Trim() != string.Empty) _xmlfile.WriteLine("					<xCpl>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[4]), 60).Trim() + "</xCpl>");
                        _xmlfile.WriteLine("					<xBairro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[5]), 60).Trim() + "</xBairro>");
                        _xmlfile.WriteLine("					<cMun>" + dest[6] + "</cMun>");
                        // xMun and xPais here are only trimmed. They skip the TirarAcentos and
                        // 60-character cut applied to the other address texts.
                        _xmlfile.WriteLine("					<xMun>" + dest[7].Trim() + "</xMun>");
                        _xmlfile.WriteLine("					<UF>" + dest[8] + "</UF>");
                        // CEP is optional for model 55. When present, it is trimmed and loses
                        // hyphens and spaces, so "12345-678" becomes "12345678".
                        if (dest[9] != null && dest[9] != string.Empty)
                            _xmlfile.WriteLine("					<CEP>" + dest[9].Trim().Replace("-", string.Empty).Replace(" ", String.Empty) + "</CEP>");
                        // cPais and xPais are copied from dest[10] and dest[11], so a foreign
                        // recipient's country comes entirely from the caller.
                        _xmlfile.WriteLine("					<cPais>" + dest[10] + "</cPais>");
                        _xmlfile.WriteLine("					<xPais>" + dest[11].Trim() + "</xPais>");

                        // The phone is written only when something remains after LimpaTexto. It is
                        // then cut by CortaTextoEsquerda with 10 and stripped of spaces, as for
                        // the emitter.
                        if (dest[12] != string.Empty && dest[12] != null)
                        {
                            if (NFe.Extras.Funcoes.LimpaTexto(dest[12]) != string.Empty)
                                _xmlfile.WriteLine("					<fone>" + NFe.Extras.Funcoes.CortaTextoEsquerda(NFe.Extras.Funcoes.LimpaTexto(dest[12]), 10).Replace(" ", String.Empty) + "</fone>");
                        }

                        _xmlfile.WriteLine("				</enderDest>");

                        // A foreign recipient always gets indIEDest 9, and that value is stored
                        // into dest[16]. The caller's array keeps the change, and the per-item
                        // interstate check later reads dest[16].
                        if (dest[8] != "EX")
                            _xmlfile.WriteLine("          <indIEDest>" + dest[16] + "</indIEDest>");
                        else
                        {
                            dest[16] = "9";
                            _xmlfile.WriteLine("          <indIEDest>" + dest[16] + "</indIEDest>");
                        }

                        // IE is written only when indIEDest is neither "2" nor "9". It then needs
                        // dest[13] to be a string, because Replace is called on it.
                        if (dest[16] != "2" && dest[16] != "9")
                            _xmlfile.WriteLine("          <IE>" + dest[13].Replace(" ", String.Empty) + "</IE>");

                        if (dest[14] != string.Empty && dest[14] != null) _xmlfile.WriteLine("			<ISUF>" + dest[14].Replace(" ", String.Empty) + "</ISUF>");

                        // ISUF, IM and email follow only when their entries are filled. ISUF and
                        // IM lose spaces, and email is cut to 60 characters and trimmed.
                        if (dest[17] != string.Empty && dest[17] != null) _xmlfile.WriteLine("          <IM>" + dest[17].Replace(" ", String.Empty) + "</IM>");

                        if (dest[15] != string.Empty && dest[15] != null) _xmlfile.WriteLine("			<email>" + NFe.Extras.Funcoes.CortaTexto(dest[15], 60).Trim() + "</email>");
                    }
                    else
                    {
                        // For models other than 55, the name is optional. In production it is
                        // written only when dest[1] is non-empty; in Homologacao the fixed text is
                        // always written.
                        if (_configuracoes.CfgServico.tpAmb == DFe.Classes.Flags.TipoAmbiente.Homologacao)
                            _xmlfile.WriteLine("			<xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome>");
                        else
                        {
                            if (dest[1] != string.Empty)
                                _xmlfile.WriteLine("			<xNome>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[1]), 60).Trim() + "</xNome>");
                        }

                        // The address is written only when a street is given. Unlike model 55, CEP
                        // and phone are not null-checked here, so with a street present dest[9]
                        // and dest[12] must be strings.
                        if (dest[2] != string.Empty)
                        {
                            _xmlfile.WriteLine("				<enderDest>");
                            _xmlfile.WriteLine("					<xLgr>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[2]), 60).Trim() + "</xLgr>");
                            if (dest[3] == string.Empty) _xmlfile.WriteLine("					<nro>0</nro>");
                            else _xmlfile.WriteLine("					<nro>" + dest[3] + "</nro>");
                            if (dest[4].Trim() != string.Empty) _xmlfile.WriteLine("					<xCpl>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[4]), 60).Trim() + "</xCpl>");
                            _xmlfile.WriteLine("					<xBairro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[5]), 60).Trim() + "</xBairro>");
                            _xmlfile.WriteLine("					<cMun>" + dest[6] + "</cMun>");
                            _xmlfile.WriteLine("					<xMun>" + dest[7].Trim() + "</xMun>");
                            _xmlfile.WriteLine("					<UF>" + dest[8] + "</UF>");
                            // Here CEP is always written once the address group exists, with
                            // hyphens and spaces removed as in the model 55 branch.
                            _xmlfile.WriteLine("					<CEP>" + dest[9].Trim().Replace("-", string.Empty).Replace(" ", String.Empty) + "</CEP>");
                            _xmlfile.WriteLine("					<cPais>" + dest[10] + "</cPais>");
                            _xmlfile.WriteLine("					<xPais>" + dest[11].Trim() + "</xPais>");
                            if (NFe.Extras.Funcoes.LimpaTexto(dest[12]) != string.Empty)
                                _xmlfile.WriteLine("					<fone>" + NFe.Extras.Funcoes.CortaTextoEsquerda(NFe.Extras.Funcoes.LimpaTexto(dest[12]), 10).Replace(" ", String.Empty) + "</fone>");
                            _xmlfile.WriteLine("				</enderDest>");
                        }

                        // indIEDest is written as given, with no EX override in this branch. IE
                        // follows the same "2"/"9" rule as the model 55 branch.
                        _xmlfile.WriteLine("				<indIEDest>" + dest[16] + "</indIEDest>");

                        if (dest[16] != "2" && dest[16] != "9")
                            _xmlfile.WriteLine("          <IE>" + dest[13].Replace(" ", String.Empty) + "</IE>");

                        // ISUF and IM are tied to the address: each is written only when a street
                        // is present as well as its own value.
                        if (dest[2] != string.Empty && dest[14] != string.Empty) _xmlfile.WriteLine("          <ISUF>" + dest[14].Replace(" ", String.Empty) + "</ISUF>");

                        if (dest[2] != string.Empty && dest[17] != string.Empty) _xmlfile.WriteLine("          <IM>" + dest[17].Replace(" ", String.Empty) + "</IM>");

                        // email is independent of the address and follows the same optional,
                        // 60-character rule as in the model 55 branch.
                        if (dest[15] != string.Empty && dest[15] != null) _xmlfile.WriteLine("          <email>" + NFe.Extras.Funcoes.CortaTexto(dest[15], 60).Trim() + "</email>");
                    }


                    _xmlfile.WriteLine("		</dest>");
                }
                #endregion

                #region RETIRADA

                // Pickup location: written when dest[29] holds a document. Fields 30 to 36 are
                // then all written, each text run through TirarAcentos and cut to 60, and nro and
                // xCpl are written even when empty. CPF or CNPJ is chosen by the cleaned length,
                // with more than 11 characters giving CNPJ.
                if (dest[29] != string.Empty && dest[29] != null)
                {
                    _xmlfile.WriteLine("		<retirada>");

                    if (NFe.Extras.Funcoes.LimpaTexto(dest[29]).Length > 11)
                        _xmlfile.WriteLine("			<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(dest[29]) + "</CNPJ>");
                    else
                        _xmlfile.WriteLine("			<CPF>" + NFe.Extras.Funcoes.LimpaTexto(dest[29]) + "</CPF>");

                    _xmlfile.WriteLine("				<xLgr>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[30]), 60).Trim() + "</xLgr>");
                    _xmlfile.WriteLine("				<nro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[31]), 60).Trim() + "</nro>");
                    _xmlfile.WriteLine("				<xCpl>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[32]), 60).Trim() + "</xCpl>");
                    _xmlfile.WriteLine("				<xBairro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[33]), 60).Trim() + "</xBairro>");
                    _xmlfile.WriteLine("				<cMun>" + dest[34] + "</cMun>");
                    _xmlfile.WriteLine("				<xMun>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[35]), 60).Trim() + "</xMun>");
                    _xmlfile.WriteLine("				<UF>" + dest[36] + "</UF>");

                    _xmlfile.WriteLine("		</retirada>");
                }

                #endregion

                #region ENTREGA

                // The delivery location mirrors the pickup group, using dest[37] to dest[44] with
                // the same CPF/CNPJ rule and text handling.
                if (dest[37] != string.Empty && dest[37] != null)
                {
                    _xmlfile.WriteLine("\t\t<entrega>");

                    if (NFe.Extras.Funcoes.LimpaTexto(dest[37]).Length > 11)
                        _xmlfile.WriteLine("			<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(dest[37]) + "</CNPJ>");
                    else
                        _xmlfile.WriteLine("			<CPF>" + NFe.Extras.Funcoes.LimpaTexto(dest[37]) + "</CPF>");

                    _xmlfile.WriteLine("				<xLgr>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[38]), 60).Trim() + "</xLgr>");
                    _xmlfile.WriteLine("				<nro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[39]), 60).Trim() + "</nro>");
                    _xmlfile.WriteLine("				<xCpl>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[40]), 60).Trim() + "</xCpl>");
                    _xmlfile.WriteLine("				<xBairro>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[41]), 60).Trim() + "</xBairro>");
                    _xmlfile.WriteLine("				<cMun>" + dest[42] + "</cMun>");
                    _xmlfile.WriteLine("				<xMun>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(dest[43]), 60).Trim() + "</xMun>");
                    _xmlfile.WriteLine("				<UF>" + dest[44] + "</UF>");

                    _xmlfile.WriteLine("		</entrega>");
                }

                #endregion

                #region AUTORIZADOS

                // Authorized downloaders are written only for model 55, and only when the first
                // autXML entry is filled. After that, every non-empty entry gets its own autXML.
                // CNPJ is used when the raw length exceeds 11 characters, otherwise CPF, and the
                // value is cleaned with LimpaTexto.
                if (ide[4] == "55")
                {
                    if (autXML.Length > 0)
                    {
                        if (autXML[0] != string.Empty && autXML[0] != null)
                        {
                            for (int f = 0; f < autXML.GetLength(0); f++)
                                if (autXML[f] != string.Empty)
                                {
                                    _xmlfile.WriteLine("		<autXML>");
                                    if (autXML[f].Length > 11)
                                    {
                                        _xmlfile.WriteLine("			<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(autXML[f]) + "</CNPJ>");
                                    }
                                    else
                                    {
                                        _xmlfile.WriteLine("			<CPF>" + NFe.Extras.Funcoes.LimpaTexto(autXML[f]) + "</CPF>");
                                    }
                                    _xmlfile.WriteLine("		</autXML>");
                                }
                        }
                    }
                }

                #endregion

                #region DETALHE
                // One det per row of detProd, numbered from 1, so row 0 becomes nItem 1; zero rows
                // write no det at all. Each row is a flat record read by column index, up to
                // column 132, so every row needs at least 133 columns. Product data is in the low
                // columns, and tax and optional groups are spread across the rest.
                for (int f = 0; f < detProd.GetLength(0); f++)
                {
                    _xmlfile.WriteLine("		<det nItem=\"" + (f + 1) + "\">");
                    _xmlfile.WriteLine("			<prod>");
                    _xmlfile.WriteLine("				<cProd>" + detProd[f, 0] + "</cProd>");

                    // cEAN is copied only when its length is 8, 12, 13 or 14. Any other length,
                    // including empty, writes an empty cEAN element instead of dropping it.
                    // cEANTrib below follows the same rule with column 10.
                    if (detProd[f, 1].Length == 8 || detProd[f, 1].Length == 12 || detProd[f, 1].Length == 13 || detProd[f, 1].Length == 14)
                        _xmlfile.WriteLine("				<cEAN>" + detProd[f, 1] + "</cEAN>");
                    else
                        _xmlfile.WriteLine("				<cEAN></cEAN>");

                    // In Homologacao only the first item (f == 0) gets the fixed description.
                    // Later items keep their own text, with accents removed and cut to 120
                    // characters.
                    if (_configuracoes.CfgServico.tpAmb == DFe.Classes.Flags.TipoAmbiente.Homologacao && f == 0)
                        _xmlfile.WriteLine("				<xProd>NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xProd>");
                    else
                        _xmlfile.WriteLine("				<xProd>" + NFe.Extras.Funcoes.CortaTexto(NFe.Extras.Funcoes.TirarAcentos(detProd[f, 2]), 120).Trim() + "</xProd>");

                    // NCM is cleaned with LimpaTexto and then cut to 8 characters.
                    _xmlfile.WriteLine("				<NCM>" + NFe.Extras.Funcoes.CortaTexto((NFe.Extras.Funcoes.LimpaTexto(detProd[f, 3])), 8) + "</NCM>");

                    // Column 82 is a semicolon list of NVE codes. Each non-empty entry becomes its
                    // own NVE element, and an empty first entry suppresses all of them.
                    if (detProd[f, 82] != string.Empty && detProd[f, 82] != null)
                    {
                        string[] nve = detProd[f, 82].Split(Convert.ToChar(";"));
                        if (nve[0] != string.Empty && nve[0] != null)
                        {
                            for (int i = 0; i < nve.Length; i++)
                            {
                                if (nve[i] != string.Empty && nve[i] != null)
                                {
                                    _xmlfile.WriteLine("				<NVE>" + nve[i] + "</NVE>");
                                }
                            }
                        }
                    }

                    // CEST (column 110) and EXTIPI (column 4) are optional and written only when
                    // filled. CFOP, uCom and the commercial values follow unconditionally.
                    if (detProd[f, 110] != string.Empty && detProd[f, 110] != null)
                        _xmlfile.WriteLine("				<CEST>" + detProd[f, 110] + "</CEST>");

                    if (detProd[f, 4] != string.Empty && detProd[f, 4] != null)
                        _xmlfile.WriteLine("				<EXTIPI>" + detProd[f, 4] + "</EXTIPI>");

                    _xmlfile.WriteLine("				<CFOP>" + detProd[f, 5] + "</CFOP>");
                    _xmlfile.WriteLine("				<uCom>" + detProd[f, 6] + "</uCom>");
                    // Quantities and unit values use the configured decimals, while vProd always
                    // uses 2. For example, with DecimaisQuantidade 4, qCom "3" is formatted by
                    // FormataValor with 4 places, and vProd uses 2 places whatever the setting.
                    _xmlfile.WriteLine("				<qCom>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 7], nDecimaisQUANT) + "</qCom>");
                    _xmlfile.WriteLine("				<vUnCom>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 8], nDecimaisVUNIT) + "</vUnCom>");
                    _xmlfile.WriteLine("				<vProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 9], 2) + "</vProd>");

                    if (detProd[f, 10].Length == 8 || detProd[f, 10].Length == 12 || detProd[f, 10].Length == 13 || detProd[f, 10].Length == 14)
                        _xmlfile.WriteLine("				<cEANTrib>" + detProd[f, 10] + "</cEANTrib>");
                    else
                        _xmlfile.WriteLine("				<cEANTrib></cEANTrib>");

                    // The taxable unit is upper-cased. The commercial unit in column 6 is copied
                    // as given.
                    _xmlfile.WriteLine("				<uTrib>" + detProd[f, 11].ToUpper() + "</uTrib>");
                    _xmlfile.WriteLine("				<qTrib>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 12], nDecimaisQUANT) + "</qTrib>");
                    _xmlfile.WriteLine("				<vUnTrib>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 13], nDecimaisVUNIT) + "</vUnTrib>");

                    if (detProd[f, 14] != string.Empty && detProd[f, 14] != null)
                    {
                        if (Convert.ToDouble(detProd[f, 14]) > 0)
                            _xmlfile.WriteLine("				<vFrete>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 14], 2) + "</vFrete>");
                    }

                    if (detProd[f, 15] != string.Empty && detProd[f, 15] != null)
                    {
                        if (Convert.ToDouble(detProd[f, 15]) > 0)
                            _xmlfile.WriteLine("				<vSeg>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 15], 2) + "</vSeg>");
                    }
                    if (detProd[f, 16] != string.Empty && detProd[f, 16] != null)
                    {
                        if (Convert.ToDouble(detProd[f, 16]) > 0)
                            _xmlfile.WriteLine("				<vDesc>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 16], 2) + "</vDesc>");
                    }

                    if (detProd[f, 80] != string.Empty && detProd[f, 80] != null)
                    {
                        if (Convert.ToDouble(detProd[f, 80]) > 0)
                            _xmlfile.WriteLine("				<vOutro>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 80], 2) + "</vOutro>");
                    }
                    // indTot (column 76) is written without any check, so every row must supply
                    // it.
                    _xmlfile.WriteLine("				<indTot>" + detProd[f, 76] + "</indTot>");

                    // Medicine data is written when a batch number (column 71) exists. nLote is
                    // cut to 20, qLote uses 3 decimals, dates 73 and 74 are copied as given, and
                    // vPMC (75) uses 2 decimals.
                    if (detProd[f, 71] != string.Empty && detProd[f, 71] != null)
                    {
                        _xmlfile.WriteLine("           <med>");
                        _xmlfile.WriteLine("            <nLote>" + NFe.Extras.Funcoes.CortaTexto(detProd[f, 71], 20) + "</nLote>");
                        _xmlfile.WriteLine("            <qLote>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 72], 3) + "</qLote>");
                        _xmlfile.WriteLine("            <dFab>" + detProd[f, 73] + "</dFab>");
                        _xmlfile.WriteLine("            <dVal>" + detProd[f, 74] + "</dVal>");
                        _xmlfile.WriteLine("            <vPMC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 75], 2) + "</vPMC>");
                        _xmlfile.WriteLine("           </med>");
                    }

                    // Fuel data is keyed on the product code in column 93. pMixGN is written only
                    // for the single product code compared here, and only if column 94 parses
                    // above zero. UFCons (97) is always written inside comb, and CIDE (98 to 100)
                    // only when column 98 is filled.
                    if (detProd[f, 93] != string.Empty && detProd[f, 93] != null)
                    {
                        _xmlfile.WriteLine("              <comb>");
                        _xmlfile.WriteLine("                 <cProdANP>" + detProd[f, 93] + "</cProdANP>");

                        if (detProd[f, 93] == "210203001" && detProd[f, 94] != string.Empty && detProd[f, 94] != null)
                            if (Convert.ToDouble(detProd[f, 94]) > 0)
                                _xmlfile.WriteLine("                 <pMixGN>" + detProd[f, 94] + "</pMixGN>");

                        if (detProd[f, 95] != string.Empty && detProd[f, 95] != null)
                            _xmlfile.WriteLine("                 <CODIF>" + detProd[f, 95] + "</CODIF>");
                        if (detProd[f, 96] != string.Empty && detProd[f, 96] != null)
                            _xmlfile.WriteLine("                 <qTemp>" + detProd[f, 96] + "</qTemp>");

                        _xmlfile.WriteLine("                 <UFCons>" + detProd[f, 97] + "</UFCons>");

                        if (detProd[f, 98] != string.Empty && detProd[f, 98] != null)
                        {
                            _xmlfile.WriteLine("                 <CIDE>");
                            // CIDE writes the product quantity and per-unit rate with 4 decimals
                            // and the CIDE value with 2.
                            _xmlfile.WriteLine("                    <qBCProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 98], 4) + "</qBCProd>");
                            _xmlfile.WriteLine("                    <vAliqProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 99], 4) + "</vAliqProd>");
                            _xmlfile.WriteLine("                    <vCIDE>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 100], 2) + "</vCIDE>");
                            _xmlfile.WriteLine("                 </CIDE>");
                        }

                        _xmlfile.WriteLine("              </comb>");
                    }

                    // Column 79 is written as is, with no tags added, so it must already contain
                    // complete XML elements valid at this position inside prod.
                    if (detProd[f, 79] != string.Empty && detProd[f, 79] != null)
                        _xmlfile.WriteLine("            " + detProd[f, 79]);

                    // An import declaration is written when column 60 (nDI) is filled: one DI with
                    // one adi, built from columns 61 to 69, 83 to 87 and 132. vAFRMM is skipped
                    // only for null or the exact string "0.00"; any other text, including "0", is
                    // written.
                    if (detProd[f, 60] != string.Empty && detProd[f, 60] != null)
                    {
                        _xmlfile.WriteLine("           <DI>");
                        _xmlfile.WriteLine("             <nDI>" + detProd[f, 60] + "</nDI>");
                        _xmlfile.WriteLine("             <dDI>" + detProd[f, 61] + "</dDI>");
                        _xmlfile.WriteLine("             <xLocDesemb>" + detProd[f, 62] + "</xLocDesemb>");
                        _xmlfile.WriteLine("             <UFDesemb>" + detProd[f, 63] + "</UFDesemb>");
                        _xmlfile.WriteLine("             <dDesemb>" + detProd[f, 64] + "</dDesemb>");
                        _xmlfile.WriteLine("             <tpViaTransp>" + detProd[f, 83] + "</tpViaTransp>");

                        if (detProd[f, 84] != null && detProd[f, 84] != "0.00")
                            _xmlfile.WriteLine("             <vAFRMM>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 84], 2) + "</vAFRMM>");

                        // tpIntermedio (85) and cExportador (65) are always written in a DI. The
                        // third-party CNPJ (86) and UFTerceiro (87) are written only when filled.
                        _xmlfile.WriteLine("             <tpIntermedio>" + detProd[f, 85] + "</tpIntermedio>");

                        if (detProd[f, 86] != null && detProd[f, 86] != string.Empty)
                            _xmlfile.WriteLine("             <CNPJ>" + detProd[f, 86] + "</CNPJ>");

                        if (detProd[f, 87] != null && detProd[f, 87] != string.Empty)
                            _xmlfile.WriteLine("             <UFTerceiro>" + detProd[f, 87] + "</UFTerceiro>");

                        _xmlfile.WriteLine("             <cExportador>" + detProd[f, 65] + "</cExportador>");
                        _xmlfile.WriteLine("             <adi>");
                        _xmlfile.WriteLine("               <nAdicao>" + detProd[f, 66] + "</nAdicao>");
                        _xmlfile.WriteLine("               <nSeqAdic>" + detProd[f, 67] + "</nSeqAdic>");
                        _xmlfile.WriteLine("               <cFabricante>" + detProd[f, 68] + "</cFabricante>");

                        // Inside adi, vDescDI (69) and nDraw (132) are optional. nAdicao, nSeqAdic
                        // and cFabricante (66 to 68) are copied without checks.
                        if (detProd[f, 69] != null && detProd[f, 69] != string.Empty)
                            _xmlfile.WriteLine("               <vDescDI>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 69], 2) + "</vDescDI>");

                        if (detProd[f, 132] != null && detProd[f, 132] != string.Empty)
                            _xmlfile.WriteLine("               <nDraw>" + detProd[f, 132] + "</nDraw>");

                        _xmlfile.WriteLine("             </adi>");
                        _xmlfile.WriteLine("           </DI>");
                    }
                    // Export detail is written when column 101 (nDraw) is filled. exportInd is
                    // added only when column 102 is non-empty, with the key from 103 and qExport
                    // from 104 at 4 decimals.
                    if (detProd[f, 101] != string.Empty && detProd[f, 101] != null)
                    {
                        _xmlfile.WriteLine("              <detExport>");
                        _xmlfile.WriteLine("                 <nDraw>" + detProd[f, 101] + "</nDraw>");
                        if (detProd[f, 102] != string.Empty)
                        {
                            _xmlfile.WriteLine("                 <exportInd>");
                            _xmlfile.WriteLine("                   <nRE>" + detProd[f, 102] + "</nRE>");
                            _xmlfile.WriteLine("                   <chNFe>" + detProd[f, 103] + "</chNFe>");
                            _xmlfile.WriteLine("                   <qExport>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 104], 4) + "</qExport>");
                            _xmlfile.WriteLine("                 </exportInd>");
                        }
                        _xmlfile.WriteLine("              </detExport>");
                    }

                    // Order reference (129, 130) and FCI number (131) are optional and written
                    // last inside prod. nRECOPI (127) comes after prod closes, as a sibling of
                    // prod and imposto.
                    if (detProd[f, 129] != string.Empty && detProd[f, 129] != null)
                        _xmlfile.WriteLine("                 <xPed>" + detProd[f, 129] + "</xPed>");
                    if (detProd[f, 130] != string.Empty && detProd[f, 130] != null)
                        _xmlfile.WriteLine("                 <nItemPed>" + detProd[f, 130] + "</nItemPed>");
                    if (detProd[f, 131] != string.Empty && detProd[f, 131] != null)
                        _xmlfile.WriteLine("                 <nFCI>" + detProd[f, 131] + "</nFCI>");
                    _xmlfile.WriteLine("			</prod>");

                    if (detProd[f, 127] != string.Empty && detProd[f, 127] != null)
                        _xmlfile.WriteLine("			<nRECOPI>" + detProd[f, 127] + "</nRECOPI>");

                    _xmlfile.WriteLine("			<imposto>");

                    // vTotTrib opens imposto only when column 81 parses above zero.
                    if (detProd[f, 81] != string.Empty && detProd[f, 81] != null)
                        if (Convert.ToDouble(detProd[f, 81]) > 0)
                            _xmlfile.WriteLine("              <vTotTrib>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 81], 2) + "</vTotTrib>");

                    // Column 43 (cListServ) picks the tax model. When it is filled, the item gets
                    // only ISSQN, from columns 39 to 43 and 70. Otherwise it gets ICMS, then IPI
                    // and II for model 55, then PIS and COFINS. An ISSQN item therefore gets no
                    // ICMS, PIS or COFINS group here.
                    if (detProd[f, 43] != string.Empty && detProd[f, 43] != null)
                    {
                        // The ISSQN base, rate and value all use 2 decimals. cMunFG, cListServ and
                        // cSitTrib are copied as given.
                        _xmlfile.WriteLine("     <ISSQN>");
                        _xmlfile.WriteLine("      <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 39], 2) + "</vBC>");
                        _xmlfile.WriteLine("      <vAliq>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 40], 2) + "</vAliq>");
                        _xmlfile.WriteLine("      <vISSQN>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 41], 2) + "</vISSQN>");
                        _xmlfile.WriteLine("      <cMunFG>" + detProd[f, 42] + "</cMunFG>");
                        _xmlfile.WriteLine("      <cListServ>" + detProd[f, 43] + "</cListServ>");
                        _xmlfile.WriteLine("      <cSitTrib>" + detProd[f, 70] + "</cSitTrib>");
                        _xmlfile.WriteLine("     </ISSQN>");
                    }
                    else
                    {
                        _xmlfile.WriteLine("				<ICMS>");
                        // The tax code in column 18 is cut to its rightmost characters and written
                        // back into detProd: 2 when CRT is "3", otherwise 3. For example, "000"
                        // with CRT 3 becomes "00", and "0102" with CRT 1 becomes "102". The cut
                        // value drives the branch chain below and the later ICMSUFDest exclusion.
                        if (emit[14] == "3") detProd[f, 18] = NFe.Extras.Funcoes.Right(detProd[f, 18], 2);
                        else detProd[f, 18] = NFe.Extras.Funcoes.Right(detProd[f, 18], 3);

                        // The branches match exact strings. Two-character codes select the CST
                        // groups and three-character codes select the CSOSN groups, so the CRT cut
                        // above decides which family can match. ICMS00 writes base, rate and value
                        // with 2 decimals and nothing optional.
                        if (detProd[f, 18] == "00")
                        {
                            _xmlfile.WriteLine("					<ICMS00>");
                            _xmlfile.WriteLine("						<orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("						<CST>" + detProd[f, 18] + "</CST>");
                            _xmlfile.WriteLine("						<modBC>" + detProd[f, 19] + "</modBC>");
                            _xmlfile.WriteLine("						<vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");
                            _xmlfile.WriteLine("						<pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                            _xmlfile.WriteLine("						<vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");
                            _xmlfile.WriteLine("					</ICMS00>");
                        }
                        else if (detProd[f, 18] == "10")
                        {
                            // With CST 10, a filled column 115 (pBCOp) switches to ICMSPart, which
                            // adds pBCOp and UFST (116) after the ST values. Without it, ICMS10 is
                            // written. pRedBC is optional in ICMSPart and not written in ICMS10.
                            if (detProd[f, 115] != null && detProd[f, 115] != string.Empty)
                            {
                                _xmlfile.WriteLine("      <ICMSPart>");
                                _xmlfile.WriteLine("			<orig>" + detProd[f, 17] + "</orig>");
                                _xmlfile.WriteLine("			<CST>" + detProd[f, 18] + "</CST>");
                                _xmlfile.WriteLine("			<modBC>" + detProd[f, 19] + "</modBC>");
                                _xmlfile.WriteLine("			<vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");

                                if (detProd[f, 52] != string.Empty && detProd[f, 52] != null)
                                    if (Convert.ToDouble(detProd[f, 52]) > 0)
                                        _xmlfile.WriteLine("          <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");

                                _xmlfile.WriteLine("			<pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                                _xmlfile.WriteLine("			<vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                                // The modBCST rule is repeated in every ST block: use column 46
                                // when given; otherwise "4" if column 47 (pMVAST) is filled, and
                                // "5" if it is empty or null. For example, column 46 empty and
                                // column 47 "40" give modBCST 4, followed by pMVAST 40 formatted
                                // with 2 places.
                                if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                    _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                                else
                                {
                                    if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                        _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                    else
                                        _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                                }

                                // pMVAST and pRedBCST appear only when filled and above zero.
                                // vBCST, pICMSST and vICMSST (columns 49 to 51) are always written
                                // in this group.
                                if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                    if (Convert.ToDouble(detProd[f, 47]) > 0)
                                        _xmlfile.WriteLine("			<pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                                if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                    if (Convert.ToDouble(detProd[f, 48]) > 0)
                                        _xmlfile.WriteLine("			<pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                                _xmlfile.WriteLine("			<vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                                _xmlfile.WriteLine("			<pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                                _xmlfile.WriteLine("			<vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                                // pBCOp and UFST close the ICMSPart group, so ICMSPart is the only
                                // CST 10 form that carries column 116.
                                _xmlfile.WriteLine("			<pBCOp>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 115], 2) + "</pBCOp>");
                                _xmlfile.WriteLine("			<UFST>" + detProd[f, 116] + "</UFST>");
                                _xmlfile.WriteLine("      </ICMSPart>");
                            }
                            else
                            {
                                _xmlfile.WriteLine("      <ICMS10>");
                                _xmlfile.WriteLine("			<orig>" + detProd[f, 17] + "</orig>");
                                _xmlfile.WriteLine("			<CST>" + detProd[f, 18] + "</CST>");
                                _xmlfile.WriteLine("			<modBC>" + detProd[f, 19] + "</modBC>");
                                _xmlfile.WriteLine("			<vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");
                                _xmlfile.WriteLine("			<pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                                _xmlfile.WriteLine("			<vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                                if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                    _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                                else
                                {
                                    if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                        _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                    else
                                        _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                                }

                                if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                    if (Convert.ToDouble(detProd[f, 47]) > 0)
                                        _xmlfile.WriteLine("			<pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                                if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                    if (Convert.ToDouble(detProd[f, 48]) > 0)
                                        _xmlfile.WriteLine("			<pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                                _xmlfile.WriteLine("			<vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                                _xmlfile.WriteLine("			<pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                                _xmlfile.WriteLine("			<vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                                _xmlfile.WriteLine("      </ICMS10>");
                            }
                        }
                        else if (detProd[f, 18] == "20")
                        {
                            _xmlfile.WriteLine("      <ICMS20>");
                            _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");
                            _xmlfile.WriteLine("       <modBC>" + detProd[f, 19] + "</modBC>");
                            // CST 20 always writes pRedBC from column 52, even when zero, unlike
                            // CST 10 and 90, where pRedBC is optional.
                            _xmlfile.WriteLine("       <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");
                            _xmlfile.WriteLine("       <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");
                            _xmlfile.WriteLine("       <pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                            _xmlfile.WriteLine("       <vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                            if (detProd[f, 88] != string.Empty && detProd[f, 88] != null)
                            {
                                if (Convert.ToDouble(detProd[f, 88]) > 0)
                                    _xmlfile.WriteLine("          <vICMSDeson>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 88], 2) + "</vICMSDeson>");
                                if (Convert.ToDouble(detProd[f, 89]) > 0)
                                    _xmlfile.WriteLine("          <motDesICMS>" + detProd[f, 89] + "</motDesICMS>");
                            }
                            _xmlfile.WriteLine("      </ICMS20>");
                        }
                        else if (detProd[f, 18] == "30")
                        {
                            // CST 30 has no ICMS values of its own: only origin, CST, the ST block
                            // and optional desoneration.
                            _xmlfile.WriteLine("      <ICMS30>");
                            _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");

                            if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                            else
                            {
                                if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                    _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                else
                                    _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                            }

                            if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                if (Convert.ToDouble(detProd[f, 47]) > 0)
                                    _xmlfile.WriteLine("       <pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                            if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                if (Convert.ToDouble(detProd[f, 48]) > 0)
                                    _xmlfile.WriteLine("       <pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                            // As in the other ST blocks, the three ST amounts are written even
                            // when zero or empty and go through FormataValor with 2 places.
                            _xmlfile.WriteLine("       <vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                            _xmlfile.WriteLine("       <pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                            _xmlfile.WriteLine("       <vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");

                            if (detProd[f, 88] != string.Empty && detProd[f, 88] != null)
                            {
                                if (Convert.ToDouble(detProd[f, 88]) > 0)
                                    _xmlfile.WriteLine("          <vICMSDeson>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 88], 2) + "</vICMSDeson>");
                                if (Convert.ToDouble(detProd[f, 89]) > 0)
                                    _xmlfile.WriteLine("          <motDesICMS>" + detProd[f, 89] + "</motDesICMS>");
                            }

                            _xmlfile.WriteLine("      </ICMS30>");
                        }
                        else if (detProd[f, 18] == "40" || detProd[f, 18] == "41" || detProd[f, 18] == "50")
                        {
                            // CSTs 40, 41 and 50 share one branch. When column 111 is filled, the
                            // item is written as ICMSST with retained and destination ST values
                            // from columns 111 to 114. Otherwise it is written as ICMS40 with
                            // optional desoneration.
                            if (detProd[f, 111] != null && detProd[f, 111] != string.Empty)
                            {
                                _xmlfile.WriteLine("      <ICMSST>");
                                _xmlfile.WriteLine("        <orig>" + detProd[f, 17] + "</orig>");
                                _xmlfile.WriteLine("        <CST>" + detProd[f, 18] + "</CST>");
                                _xmlfile.WriteLine("        <vBCSTRet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 111], 2) + "</vBCSTRet>");
                                _xmlfile.WriteLine("        <vICMSSTRet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 112], 2) + "</vICMSSTRet>");
                                _xmlfile.WriteLine("        <vBCSTDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 113], 2) + "</vBCSTDest>");
                                _xmlfile.WriteLine("        <vICMSSTDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 114], 2) + "</vICMSSTDest>");
                                _xmlfile.WriteLine("      </ICMSST>");
                            }
                            else
                            {
                                // ICMS40 carries only origin, CST and the optional desoneration
                                // pair; no base or rate is written.
                                _xmlfile.WriteLine("      <ICMS40>");
                                _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                                _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");

                                if (detProd[f, 88] != string.Empty && detProd[f, 88] != null)
                                {
                                    if (Convert.ToDouble(detProd[f, 88]) > 0)
                                        _xmlfile.WriteLine("          <vICMSDeson>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 88], 2) + "</vICMSDeson>");
                                    if (Convert.ToDouble(detProd[f, 89]) > 0)
                                        _xmlfile.WriteLine("          <motDesICMS>" + detProd[f, 89] + "</motDesICMS>");
                                }
                                _xmlfile.WriteLine("      </ICMS40>");
                            }
                        }
                        else if (detProd[f, 18] == "51")
                        {
                            // CST 51 writes pRedBC, vBC and pICMS unconditionally, then the
                            // optional vICMSOp, pDif and vICMSDif (columns 90 to 92) when above
                            // zero, and vICMS last.
                            _xmlfile.WriteLine("      <ICMS51>");
                            _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");
                            _xmlfile.WriteLine("       <modBC>" + detProd[f, 19] + "</modBC>");
                            _xmlfile.WriteLine("       <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");
                            _xmlfile.WriteLine("       <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");
                            _xmlfile.WriteLine("       <pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");

                            if (detProd[f, 90] != string.Empty && detProd[f, 90] != null)
                                if (Convert.ToDouble(detProd[f, 90]) > 0)
                                    _xmlfile.WriteLine("          <vICMSOp>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 90], 2) + "</vICMSOp>");

                            if (detProd[f, 91] != string.Empty && detProd[f, 91] != null)
                                if (Convert.ToDouble(detProd[f, 91]) > 0)
                                    _xmlfile.WriteLine("          <pDif>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 91], 2) + "</pDif>");

                            if (detProd[f, 92] != string.Empty && detProd[f, 92] != null)
                                if (Convert.ToDouble(detProd[f, 92]) > 0)
                                    _xmlfile.WriteLine("          <vICMSDif>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 92], 2) + "</vICMSDif>");

                            _xmlfile.WriteLine("       <vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");
                            _xmlfile.WriteLine("      </ICMS51>");
                        }
                        else if (detProd[f, 18] == "60")
                        {
                            // CST 60 reuses the ST columns: vBCSTRet comes from 49 and vICMSSTRet
                            // from 51, the same columns ICMS10 uses for vBCST and vICMSST.
                            _xmlfile.WriteLine("      <ICMS60>");
                            _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");
                            _xmlfile.WriteLine("       <vBCSTRet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCSTRet>");
                            _xmlfile.WriteLine("       <vICMSSTRet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSSTRet>");
                            _xmlfile.WriteLine("      </ICMS60>");
                        }
                        else if (detProd[f, 18] == "70")
                        {
                            // CST 70 combines the CST 20 layout, including the mandatory pRedBC,
                            // with the full ST block and optional desoneration.
                            _xmlfile.WriteLine("      <ICMS70>");
                            _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");
                            _xmlfile.WriteLine("       <modBC>" + detProd[f, 19] + "</modBC>");
                            _xmlfile.WriteLine("       <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");
                            _xmlfile.WriteLine("       <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");
                            _xmlfile.WriteLine("       <pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                            _xmlfile.WriteLine("       <vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                            if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                            else
                            {
                                if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                    _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                else
                                    _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                            }

                            if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                if (Convert.ToDouble(detProd[f, 47]) > 0)
                                    _xmlfile.WriteLine("       <pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                            if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                if (Convert.ToDouble(detProd[f, 48]) > 0)
                                    _xmlfile.WriteLine("       <pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                            _xmlfile.WriteLine("       <vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                            _xmlfile.WriteLine("       <pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                            _xmlfile.WriteLine("       <vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");

                            if (detProd[f, 88] != string.Empty && detProd[f, 88] != null)
                            {
                                if (Convert.ToDouble(detProd[f, 88]) > 0)
                                    _xmlfile.WriteLine("          <vICMSDeson>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 88], 2) + "</vICMSDeson>");
                                if (Convert.ToDouble(detProd[f, 89]) > 0)
                                    _xmlfile.WriteLine("          <motDesICMS>" + detProd[f, 89] + "</motDesICMS>");
                            }

                            _xmlfile.WriteLine("      </ICMS70>");
                        }
                        else if (detProd[f, 18] == "90")
                        {
                            // CST 90 mirrors CST 10: a filled column 115 selects ICMSPart,
                            // otherwise ICMS90 is written.
                            if (detProd[f, 115] != null && detProd[f, 115] != string.Empty)
                            {
                                _xmlfile.WriteLine("      <ICMSPart>");
                                _xmlfile.WriteLine("			<orig>" + detProd[f, 17] + "</orig>");
                                _xmlfile.WriteLine("			<CST>" + detProd[f, 18] + "</CST>");
                                _xmlfile.WriteLine("			<modBC>" + detProd[f, 19] + "</modBC>");
                                _xmlfile.WriteLine("			<vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");

                                if (detProd[f, 52] != string.Empty && detProd[f, 52] != null)
                                    if (Convert.ToDouble(detProd[f, 52]) > 0)
                                        _xmlfile.WriteLine("          <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");

                                _xmlfile.WriteLine("			<pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                                _xmlfile.WriteLine("			<vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                                if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                    _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                                else
                                {
                                    if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                        _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                    else
                                        _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                                }
                                if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                    if (Convert.ToDouble(detProd[f, 47]) > 0)
                                        _xmlfile.WriteLine("			<pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                                if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                    if (Convert.ToDouble(detProd[f, 48]) > 0)
                                        _xmlfile.WriteLine("			<pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                                _xmlfile.WriteLine("			<vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                                _xmlfile.WriteLine("			<pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                                _xmlfile.WriteLine("			<vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                                _xmlfile.WriteLine("			<pBCOp>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 115], 2) + "</pBCOp>");
                                _xmlfile.WriteLine("			<UFST>" + detProd[f, 116] + "</UFST>");
                                _xmlfile.WriteLine("      </ICMSPart>");
                            }
                            else
                            {
                                _xmlfile.WriteLine("      <ICMS90>");
                                _xmlfile.WriteLine("       <orig>" + detProd[f, 17] + "</orig>");
                                _xmlfile.WriteLine("       <CST>" + detProd[f, 18] + "</CST>");
                                _xmlfile.WriteLine("       <modBC>" + detProd[f, 19] + "</modBC>");
                                _xmlfile.WriteLine("       <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");
                                if (detProd[f, 52] != string.Empty && detProd[f, 52] != null)
                                    if (Convert.ToDouble(detProd[f, 52]) > 0)
                                        _xmlfile.WriteLine("          <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");
                                _xmlfile.WriteLine("       <pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                                _xmlfile.WriteLine("       <vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                                // Within ICMS90, the ST block is written only when column 49 is
                                // neither empty nor the exact string "0.00". A base of "0" still
                                // writes it.
                                if (detProd[f, 49] != string.Empty && detProd[f, 49] != "0.00")
                                {
                                    if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                        _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                                    else
                                    {
                                        if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                            _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                        else
                                            _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                                    }
                                    if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                        if (Convert.ToDouble(detProd[f, 47]) > 0)
                                            _xmlfile.WriteLine("       <pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                                    if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                        if (Convert.ToDouble(detProd[f, 48]) > 0)
                                            _xmlfile.WriteLine("       <pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                                    _xmlfile.WriteLine("       <vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                                    _xmlfile.WriteLine("       <pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                                    _xmlfile.WriteLine("       <vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                                }

                                if (detProd[f, 88] != string.Empty && detProd[f, 88] != null)
                                {
                                    if (Convert.ToDouble(detProd[f, 88]) > 0)
                                        _xmlfile.WriteLine("          <vICMSDeson>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 88], 2) + "</vICMSDeson>");
                                    if (Convert.ToDouble(detProd[f, 89]) > 0)
                                        _xmlfile.WriteLine("          <motDesICMS>" + detProd[f, 89] + "</motDesICMS>");
                                }
                                _xmlfile.WriteLine("      </ICMS90>");
                            }
                        }
                        else if (detProd[f, 18] == "101")
                        {
                            // CSOSN 101 writes the credit rate and value from columns 77 and 78,
                            // both with 2 decimals.
                            _xmlfile.WriteLine("      <ICMSSN101>");
                            _xmlfile.WriteLine("      <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("      <CSOSN>101</CSOSN>");
                            _xmlfile.WriteLine("      <pCredSN>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 77], 2) + "</pCredSN>");
                            _xmlfile.WriteLine("      <vCredICMSSN>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 78], 2) + "</vCredICMSSN>");
                            _xmlfile.WriteLine("      </ICMSSN101>");
                        }
                        else if (detProd[f, 18] == "102" || detProd[f, 18] == "103" || detProd[f, 18] == "300" || detProd[f, 18] == "400")
                        {
                            // CSOSNs 102, 103, 300 and 400 need only origin and code. The code
                            // written is the cut value from column 18.
                            _xmlfile.WriteLine("      <ICMSSN102>");
                            _xmlfile.WriteLine("      <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("      <CSOSN>" + detProd[f, 18] + "</CSOSN>");
                            _xmlfile.WriteLine("      </ICMSSN102>");
                        }
                        else if (detProd[f, 18] == "201")
                        {
                            _xmlfile.WriteLine("      <ICMSSN201>");
                            _xmlfile.WriteLine("      <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("      <CSOSN>201</CSOSN>");

                            if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                            else
                            {
                                if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                    _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                else
                                    _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                            }

                            // In CSOSN 201 and in 202/203, pMVAST and pRedBCST are written as
                            // given, without FormataValor, while the other amounts are formatted
                            // to 2 places.
                            if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                if (Convert.ToDouble(detProd[f, 47]) > 0)
                                    _xmlfile.WriteLine("      <pMVAST>" + detProd[f, 47] + "</pMVAST>");

                            if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                if (Convert.ToDouble(detProd[f, 48]) > 0)
                                    _xmlfile.WriteLine("      <pRedBCST>" + detProd[f, 48] + "</pRedBCST>");

                            _xmlfile.WriteLine("      <vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                            _xmlfile.WriteLine("      <pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                            _xmlfile.WriteLine("      <vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                            _xmlfile.WriteLine("      <pCredSN>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 77], 2) + "</pCredSN>");
                            _xmlfile.WriteLine("      <vCredICMSSN>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 78], 2) + "</vCredICMSSN>");
                            _xmlfile.WriteLine("      </ICMSSN201>");
                        }
                        else if (detProd[f, 18] == "202" || detProd[f, 18] == "203")
                        {
                            // CSOSN 202 and 203 share ICMSSN202. It has the ST block but no credit
                            // fields, unlike 201.
                            _xmlfile.WriteLine("      <ICMSSN202>");
                            _xmlfile.WriteLine("        <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("        <CSOSN>" + detProd[f, 18] + "</CSOSN>");

                            if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                            else
                            {
                                if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                    _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                else
                                    _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                            }

                            if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                if (Convert.ToDouble(detProd[f, 47]) > 0)
                                    _xmlfile.WriteLine("        <pMVAST>" + detProd[f, 47] + "</pMVAST>");

                            if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                if (Convert.ToDouble(detProd[f, 48]) > 0)
                                    _xmlfile.WriteLine("        <pRedBCST>" + detProd[f, 48] + "</pRedBCST>");

                            _xmlfile.WriteLine("        <vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                            _xmlfile.WriteLine("        <pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                            _xmlfile.WriteLine("        <vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                            _xmlfile.WriteLine("      </ICMSSN202>");
                        }
                        else if (detProd[f, 18] == "500")
                        {
                            // CSOSN 500 reads retained ST from columns 49 and 51, like CST 60.
                            _xmlfile.WriteLine("      <ICMSSN500>");
                            _xmlfile.WriteLine("        <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("        <CSOSN>500</CSOSN>");
                            _xmlfile.WriteLine("        <vBCSTRet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCSTRet>");
                            _xmlfile.WriteLine("        <vICMSSTRet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSSTRet>");
                            _xmlfile.WriteLine("      </ICMSSN500>");
                        }
                        else if (detProd[f, 18] == "900")
                        {
                            // CSOSN 900 writes base and ICMS, writes the ST block only when column
                            // 46 (modBCST) is filled, and ends with pCredSN and vCredICMSSN.
                            _xmlfile.WriteLine("      <ICMSSN900>");
                            _xmlfile.WriteLine("        <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("        <CSOSN>900</CSOSN>");
                            _xmlfile.WriteLine("         <modBC>" + detProd[f, 19] + "</modBC>");
                            _xmlfile.WriteLine("         <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 20], 2) + "</vBC>");

                            if (detProd[f, 52] != string.Empty && detProd[f, 52] != null)
                                if (Convert.ToDouble(detProd[f, 52]) > 0)
                                    _xmlfile.WriteLine("         <pRedBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 52], 2) + "</pRedBC>");

                            _xmlfile.WriteLine("          <pICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 21], 2) + "</pICMS>");
                            _xmlfile.WriteLine("          <vICMS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 22], 2) + "</vICMS>");

                            if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                            {
                                if (detProd[f, 46] != string.Empty && detProd[f, 46] != null)
                                    _xmlfile.WriteLine("			<modBCST>" + detProd[f, 46] + "</modBCST>");
                                else
                                {
                                    if (detProd[f, 47] == string.Empty || detProd[f, 47] == null)
                                        _xmlfile.WriteLine("			<modBCST>5</modBCST>");
                                    else
                                        _xmlfile.WriteLine("			<modBCST>4</modBCST>");
                                }

                                if (detProd[f, 47] != string.Empty && detProd[f, 47] != null)
                                    if (Convert.ToDouble(detProd[f, 47]) > 0)
                                        _xmlfile.WriteLine("	  		<pMVAST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 47], 2) + "</pMVAST>");

                                if (detProd[f, 48] != string.Empty && detProd[f, 48] != null)
                                    if (Convert.ToDouble(detProd[f, 48]) > 0)
                                        _xmlfile.WriteLine("			<pRedBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 48], 2) + "</pRedBCST>");

                                _xmlfile.WriteLine("          <vBCST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 49], 2) + "</vBCST>");
                                _xmlfile.WriteLine("          <pICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 50], 2) + "</pICMSST>");
                                _xmlfile.WriteLine("          <vICMSST>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 51], 2) + "</vICMSST>");
                            }
                            // The credit fields of CSOSN 900 are copied as given, without
                            // FormataValor, so columns 77 and 78 must already be formatted.
                            _xmlfile.WriteLine("          <pCredSN>" + (detProd[f, 77]) + "</pCredSN>");
                            _xmlfile.WriteLine("          <vCredICMSSN>" + (detProd[f, 78]) + "</vCredICMSSN>");
                            _xmlfile.WriteLine("      </ICMSSN900>");
                        }
                        else
                        {
                            // Any code not matched above, including an empty value or one cut to a
                            // length no branch expects, is written as ICMSSN102 with that code as
                            // CSOSN.
                            _xmlfile.WriteLine("      <ICMSSN102>");
                            _xmlfile.WriteLine("      <orig>" + detProd[f, 17] + "</orig>");
                            _xmlfile.WriteLine("      <CSOSN>" + detProd[f, 18] + "</CSOSN>");
                            _xmlfile.WriteLine("      </ICMSSN102>");
                        }
                        _xmlfile.WriteLine("				</ICMS>");

                        // IPI and II are written only for model 55. PIS and COFINS below apply to
                        // every model.
                        if (ide[4] == "55")
                        {
                            // IPI requires columns 25 (rate or unit value) and 26 (vIPI) to be
                            // non-empty and different from "0"; "0.00" passes this check. clEnq,
                            // CNPJProd, cSelo and qSelo are optional, and cEnq (109) is always
                            // written.
                            if (detProd[f, 25] != string.Empty && detProd[f, 26] != string.Empty && detProd[f, 25] != "0" && detProd[f, 26] != "0")
                            {
                                _xmlfile.WriteLine("			<IPI>");

                                if (detProd[f, 105] != string.Empty && detProd[f, 105] != null)
                                    _xmlfile.WriteLine("            <clEnq>" + (detProd[f, 105]) + "</clEnq>");
                                if (detProd[f, 106] != string.Empty && detProd[f, 106] != null)
                                    _xmlfile.WriteLine("            <CNPJProd>" + (NFe.Extras.Funcoes.LimpaTexto(detProd[f, 106])) + "</CNPJProd>");
                                if (detProd[f, 107] != string.Empty && detProd[f, 107] != null)
                                    _xmlfile.WriteLine("            <cSelo>" + (detProd[f, 107]) + "</cSelo>");
                                if (detProd[f, 108] != string.Empty && detProd[f, 108] != null)
                                    _xmlfile.WriteLine("            <qSelo>" + (detProd[f, 108]) + "</qSelo>");

                                _xmlfile.WriteLine("            <cEnq>" + (detProd[f, 109]) + "</cEnq>");

                                // IPI CSTs 00, 49, 50 and 99 give IPITrib; every other code gives
                                // IPINT. In IPITrib, a filled column 128 selects per-unit
                                // taxation, with qUnid from 128 and vUnid from column 25 at 4
                                // decimals. Otherwise vBC (24) and pIPI (25) are written at 2
                                // decimals. Column 25 therefore means a rate or a unit value
                                // depending on column 128.
                                if (detProd[f, 23] == "00" || detProd[f, 23] == "49" || detProd[f, 23] == "50" || detProd[f, 23] == "99")
                                {
                                    _xmlfile.WriteLine("             <IPITrib>");
                                    _xmlfile.WriteLine("               <CST>" + (detProd[f, 23]) + "</CST>");

                                    if (detProd[f, 128] != string.Empty && detProd[f, 128] != null)
                                    {
                                        _xmlfile.WriteLine("               <qUnid>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 128], 4) + "</qUnid>");
                                        _xmlfile.WriteLine("               <vUnid>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 25], 4) + "</vUnid>");
                                    }
                                    else
                                    {
                                        _xmlfile.WriteLine("               <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 24], 2) + "</vBC>");
                                        _xmlfile.WriteLine("               <pIPI>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 25], 2) + "</pIPI>");
                                    }

                                    _xmlfile.WriteLine("               <vIPI>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 26], 2) + "</vIPI>");
                                    _xmlfile.WriteLine("             </IPITrib>");
                                }
                                else
                                {
                                    // IPINT carries only the CST, but IPI is still gated on
                                    // columns 25 and 26 above, so a non-taxed IPI needs non-zero
                                    // values there to appear at all.
                                    _xmlfile.WriteLine("             <IPINT>");
                                    _xmlfile.WriteLine("               <CST>" + (detProd[f, 23]) + "</CST>");
                                    _xmlfile.WriteLine("             </IPINT>");
                                }
                                _xmlfile.WriteLine("			</IPI>");
                            }

                            // II is written when column 29 (vII) parses above zero with
                            // Convert.ToDecimal. vBC, vDespAdu and vIOF (columns 27, 28 and 30)
                            // are then written as well.
                            if (detProd[f, 29] != string.Empty && detProd[f, 29] != null)
                            {
                                if (Convert.ToDecimal(detProd[f, 29]) > 0)
                                {
                                    _xmlfile.WriteLine("     <II>");
                                    _xmlfile.WriteLine("      <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 27], 2) + "</vBC>");
                                    _xmlfile.WriteLine("      <vDespAdu>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 28], 2) + "</vDespAdu>");
                                    _xmlfile.WriteLine("      <vII>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 29], 2) + "</vII>");
                                    _xmlfile.WriteLine("      <vIOF>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 30], 2) + "</vIOF>");
                                    _xmlfile.WriteLine("     </II>");
                                }
                            }
                        }

                        // PIS is always written for ICMS items, and column 31 picks its form: 01
                        // or 02 give PISAliq, 03 gives PISQtde, 04 to 09 give PISNT, and anything
                        // else, including an empty CST, gives PISOutr.
                        _xmlfile.WriteLine("			 <PIS>");

                        if (detProd[f, 31] == "01" || detProd[f, 31] == "02")
                        {
                            _xmlfile.WriteLine("			    <PISAliq>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 31] + "</CST>");
                            _xmlfile.WriteLine("			        <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 32], 2) + "</vBC>");
                            _xmlfile.WriteLine("			        <pPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 33], 2) + "</pPIS>");
                            _xmlfile.WriteLine("			        <vPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 34], 2) + "</vPIS>");
                            _xmlfile.WriteLine("			    </PISAliq>");
                        }
                        else if (detProd[f, 31] == "03")
                        {
                            _xmlfile.WriteLine("			    <PISQtde>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 31] + "</CST>");
                            // PISQtde takes its quantity from qCom (column 7) at 4 decimals, not
                            // from a separate column, and its per-unit rate from column 45.
                            _xmlfile.WriteLine("			        <qBCProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 7], 4) + "</qBCProd>");
                            _xmlfile.WriteLine("			        <vAliqProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 45], 4) + "</vAliqProd>");
                            _xmlfile.WriteLine("			        <vPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 34], 2) + "</vPIS>");
                            _xmlfile.WriteLine("			    </PISQtde>");
                        }
                        else if (detProd[f, 31] == "04" || detProd[f, 31] == "05" || detProd[f, 31] == "06" || detProd[f, 31] == "07" || detProd[f, 31] == "08" || detProd[f, 31] == "09")
                        {
                            _xmlfile.WriteLine("			    <PISNT>");
                            _xmlfile.WriteLine("			       <CST>" + detProd[f, 31] + "</CST>");
                            _xmlfile.WriteLine("			    </PISNT>");
                        }
                        else
                        {
                            // PISOutr is written in the percentage form from columns 32 to 34, the
                            // same columns PISAliq uses.
                            _xmlfile.WriteLine("			    <PISOutr>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 31] + "</CST>");
                            _xmlfile.WriteLine("			        <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 32], 2) + "</vBC>");
                            _xmlfile.WriteLine("			        <pPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 33], 2) + "</pPIS>");
                            _xmlfile.WriteLine("			        <vPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 34], 2) + "</vPIS>");
                            _xmlfile.WriteLine("			    </PISOutr>");
                        }
                        _xmlfile.WriteLine("			 </PIS>");

                        // PISST appears only when its value (column 56) parses above zero, with
                        // base and rate from columns 54 and 55.
                        if (detProd[f, 56] != string.Empty && detProd[f, 56] != null)
                            if (Convert.ToDouble(detProd[f, 56]) > 0)
                            {
                                _xmlfile.WriteLine("			 <PISST>");
                                _xmlfile.WriteLine("			    <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 54], 2) + "</vBC>");
                                _xmlfile.WriteLine("			    <pPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 55], 2) + "</pPIS>");
                                _xmlfile.WriteLine("			    <vPIS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 56], 2) + "</vPIS>");
                                _xmlfile.WriteLine("			 </PISST>");
                            }

                        _xmlfile.WriteLine("			 <COFINS>");

                        // COFINS follows the same CST selection as PIS, using column 35 and
                        // amounts from columns 36 to 38.
                        if (detProd[f, 35] == "01" || detProd[f, 35] == "02")
                        {
                            _xmlfile.WriteLine("			    <COFINSAliq>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 35] + "</CST>");
                            _xmlfile.WriteLine("			        <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 36], 2) + "</vBC>");
                            _xmlfile.WriteLine("			        <pCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 37], 2) + "</pCOFINS>");
                            _xmlfile.WriteLine("			        <vCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 38], 2) + "</vCOFINS>");
                            _xmlfile.WriteLine("			    </COFINSAliq>");
                        }
                        else if (detProd[f, 35] == "03")
                        {
                            // COFINSQtde reads its rate from column 44 with 2 decimals, while
                            // PISQtde uses column 45 with 4.
                            _xmlfile.WriteLine("			    <COFINSQtde>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 35] + "</CST>");
                            _xmlfile.WriteLine("			        <qBCProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 7], 4) + "</qBCProd>");
                            _xmlfile.WriteLine("			        <vAliqProd>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 44], 2) + "</vAliqProd>");
                            _xmlfile.WriteLine("			        <vCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 38], 2) + "</vCOFINS>");
                            _xmlfile.WriteLine("			    </COFINSQtde>");
                        }
                        else if (detProd[f, 35] == "04" || detProd[f, 35] == "05" || detProd[f, 35] == "06" || detProd[f, 35] == "07" || detProd[f, 35] == "08" || detProd[f, 35] == "09")
                        {
                            _xmlfile.WriteLine("			    <COFINSNT>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 35] + "</CST>");
                            _xmlfile.WriteLine("			    </COFINSNT>");
                        }
                        else
                        {
                            _xmlfile.WriteLine("			    <COFINSOutr>");
                            _xmlfile.WriteLine("			        <CST>" + detProd[f, 35] + "</CST>");
                            _xmlfile.WriteLine("			        <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 36], 2) + "</vBC>");
                            _xmlfile.WriteLine("			        <pCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 37], 2) + "</pCOFINS>");
                            _xmlfile.WriteLine("			        <vCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 38], 2) + "</vCOFINS>");
                            _xmlfile.WriteLine("			    </COFINSOutr>");
                        }
                        _xmlfile.WriteLine("			 </COFINS>");

                        // COFINSST is written only when the COFINS CST is "05" and column 59
                        // parses above zero, a stricter condition than PISST.
                        if (detProd[f, 35] == "05" && detProd[f, 59] != string.Empty && detProd[f, 59] != null)
                            if (Convert.ToDouble(detProd[f, 59]) > 0)
                            {
                                _xmlfile.WriteLine("			 <COFINSST>");
                                _xmlfile.WriteLine("			    <vBC>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 57], 2) + "</vBC>");
                                _xmlfile.WriteLine("			    <pCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 58], 2) + "</pCOFINS>");
                                _xmlfile.WriteLine("			    <vCOFINS>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 59], 2) + "</vCOFINS>");
                                _xmlfile.WriteLine("			 </COFINSST>");
                            }
                    }

                    // ICMSUFDest is written only when all of these hold: model 55; emitter UF
                    // differs from dest[8]; recipient not foreign; indFinal (ide[18]) is "1";
                    // idDest (ide[17]) is "2"; indIEDest (dest[16]) is "9"; tpNF (ide[9]) is not
                    // "0"; and finNFe (ide[12]) is neither "2" nor "3". It sits outside the
                    // ICMS/ISSQN choice, so an ISSQN item can also get it.
                    if (ide[4] == "55" && _configuracoes.EnderecoEmitente.UF != dest[8] &&
                        dest[8] != "EX" && ide[18] == "1" && ide[17] == "2" && dest[16] == "9" &&
                        ide[9] != "0" && ide[12] != "2" && ide[12] != "3")
                    {
                        // Items whose cut code is 41, 300 or 400 are excluded, and the group needs
                        // column 117 filled. Columns 117 to 124 are then written in order, all
                        // with 2 decimals.
                        if (detProd[f, 18] != "41" && detProd[f, 18] != "300" && detProd[f, 18] != "400")
                        {
                            if (detProd[f, 117] != null && detProd[f, 117] != string.Empty)
                            {
                                _xmlfile.WriteLine("			 <ICMSUFDest>");
                                _xmlfile.WriteLine("			    <vBCUFDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 117], 2) + "</vBCUFDest>");
                                _xmlfile.WriteLine("			    <pFCPUFDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 118], 2) + "</pFCPUFDest>");
                                _xmlfile.WriteLine("			    <pICMSUFDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 119], 2) + "</pICMSUFDest>");
                                _xmlfile.WriteLine("			    <pICMSInter>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 120], 2) + "</pICMSInter>");
                                _xmlfile.WriteLine("			    <pICMSInterPart>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 121], 2) + "</pICMSInterPart>");
                                _xmlfile.WriteLine("			    <vFCPUFDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 122], 2) + "</vFCPUFDest>");
                                _xmlfile.WriteLine("			    <vICMSUFDest>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 123], 2) + "</vICMSUFDest>");
                                _xmlfile.WriteLine("			    <vICMSUFRemet>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 124], 2) + "</vICMSUFRemet>");
                                _xmlfile.WriteLine("			 </ICMSUFDest>");
                            }
                        }
                    }

                    _xmlfile.WriteLine("			</imposto>");

                    // impostoDevol is model 55 only and keyed on column 125 (pDevol), with
                    // vIPIDevol from column 126.
                    if (ide[4] == "55")
                    {
                        if (detProd[f, 125] != null && detProd[f, 125] != string.Empty)
                        {
                            _xmlfile.WriteLine("			<impostoDevol>");
                            _xmlfile.WriteLine("			   <pDevol>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 125], 2) + "</pDevol>");
                            _xmlfile.WriteLine("			   <IPI>");
                            _xmlfile.WriteLine("			       <vIPIDevol>" + NFe.Extras.Funcoes.FormataValor(detProd[f, 126], 2) + "</vIPIDevol>");
                            _xmlfile.WriteLine("			   </IPI>");
                            _xmlfile.WriteLine("			</impostoDevol>");
                        }
                    }

                    // infAdProd (column 53) has accents removed but no length cut.
                    if (detProd[f, 53] != string.Empty && detProd[f, 53] != null)
                        _xmlfile.WriteLine("			<infAdProd>" + NFe.Extras.Funcoes.TirarAcentos(detProd[f, 53]) + "</infAdProd>");

                    _xmlfile.WriteLine("		</det>");
                }
                #endregion

                #region TOTAL

                // total indexes: 0 to 13 are the ICMSTot amounts, 14 to 18 and 21 to 36 ISSQNtot,
                // 19 vTotTrib, 20 vICMSDeson, and 37 to 39 partition totals. These totals are
                // copied, not computed from the items, so the caller must make them agree with the
                // det rows.
                _xmlfile.WriteLine("		<total>");
                _xmlfile.WriteLine("			<ICMSTot>");
                _xmlfile.WriteLine("				<vBC>" + NFe.Extras.Funcoes.FormataValor(total[0], 2) + "</vBC>");
                _xmlfile.WriteLine("				<vICMS>" + NFe.Extras.Funcoes.FormataValor(total[1], 2) + "</vICMS>");

                // vICMSDeson is always written: the formatted total[20] when it parses above zero,
                // and "0.00" when it is missing or not positive.
                if (total[20] != null && total[20] != string.Empty)
                {
                    if (Convert.ToDouble(total[20]) > 0)
                        _xmlfile.WriteLine("				<vICMSDeson>" + NFe.Extras.Funcoes.FormataValor(total[20], 2) + "</vICMSDeson>");
                    else
                        _xmlfile.WriteLine("				<vICMSDeson>0.00</vICMSDeson>");
                }
                else
                    _xmlfile.WriteLine("				<vICMSDeson>0.00</vICMSDeson>");

                _xmlfile.WriteLine("				<vBCST>" + NFe.Extras.Funcoes.FormataValor(total[2], 2) + "</vBCST>");
                _xmlfile.WriteLine("				<vST>" + NFe.Extras.Funcoes.FormataValor(total[3], 2) + "</vST>");
                _xmlfile.WriteLine("				<vProd>" + NFe.Extras.Funcoes.FormataValor(total[4], 2) + "</vProd>");
                _xmlfile.WriteLine("				<vFrete>" + NFe.Extras.Funcoes.FormataValor(total[5], 2) + "</vFrete>");
                _xmlfile.WriteLine("				<vSeg>" + NFe.Extras.Funcoes.FormataValor(total[6], 2) + "</vSeg>");
                _xmlfile.WriteLine("				<vDesc>" + NFe.Extras.Funcoes.FormataValor(total[7], 2) + "</vDesc>");
                _xmlfile.WriteLine("				<vII>" + NFe.Extras.Funcoes.FormataValor(total[8], 2) + "</vII>");
                _xmlfile.WriteLine("				<vIPI>" + NFe.Extras.Funcoes.FormataValor(total[9], 2) + "</vIPI>");
                _xmlfile.WriteLine("				<vPIS>" + NFe.Extras.Funcoes.FormataValor(total[10], 2) + "</vPIS>");
                _xmlfile.WriteLine("				<vCOFINS>" + NFe.Extras.Funcoes.FormataValor(total[11], 2) + "</vCOFINS>");
                _xmlfile.WriteLine("				<vOutro>" + NFe.Extras.Funcoes.FormataValor(total[12], 2) + "</vOutro>");
                // vNF (total[13]) is also the default payment value for model 65 rows without a
                // payment type.
                _xmlfile.WriteLine("				<vNF>" + NFe.Extras.Funcoes.FormataValor(total[13], 2) + "</vNF>");

                // vTotTrib in the totals appears only when total[19] parses above zero, matching
                // the per-item rule.
                if (total[19] != string.Empty && total[19] != null)
                    if (Convert.ToDouble(total[19]) > 0)
                        _xmlfile.WriteLine("				<vTotTrib>" + NFe.Extras.Funcoes.FormataValor(total[19], 2) + "</vTotTrib>");

                // Partition totals use a looser condition than the per-item ICMSUFDest: only model
                // 55, different UFs, a non-foreign recipient and indFinal "1". They skip the
                // idDest, indIEDest, tpNF and finNFe checks.
                if (ide[4] == "55" && _configuracoes.EnderecoEmitente.UF != dest[8] &&
                    dest[8] != "EX" && ide[18] == "1")
                {
                    _xmlfile.WriteLine("				<vFCPUFDest>" + NFe.Extras.Funcoes.FormataValor(total[37], 2) + "</vFCPUFDest>");
                    _xmlfile.WriteLine("				<vICMSUFDest>" + NFe.Extras.Funcoes.FormataValor(total[38], 2) + "</vICMSUFDest>");
                    _xmlfile.WriteLine("				<vICMSUFRemet>" + NFe.Extras.Funcoes.FormataValor(total[39], 2) + "</vICMSUFRemet>");
                }

                _xmlfile.WriteLine("			</ICMSTot>");

                // ISSQNtot is written when total[14] (vServ) is filled. vServ through vCOFINS are
                // written unconditionally. The remaining amounts appear only when above zero, and
                // the codes when non-empty.
                if (total[14] != string.Empty && total[14] != null)
                {
                    _xmlfile.WriteLine("			<ISSQNtot>");
                    _xmlfile.WriteLine("				<vServ>" + NFe.Extras.Funcoes.FormataValor(total[14], 2) + "</vServ>");
                    _xmlfile.WriteLine("				<vBC>" + NFe.Extras.Funcoes.FormataValor(total[15], 2) + "</vBC>");
                    _xmlfile.WriteLine("				<vISS>" + NFe.Extras.Funcoes.FormataValor(total[16], 2) + "</vISS>");
                    _xmlfile.WriteLine("				<vPIS>" + NFe.Extras.Funcoes.FormataValor(total[17], 2) + "</vPIS>");
                    _xmlfile.WriteLine("				<vCOFINS>" + NFe.Extras.Funcoes.FormataValor(total[18], 2) + "</vCOFINS>");

                    if (total[21] != string.Empty && total[21] != null)
                        _xmlfile.WriteLine("                <dCompet>" + total[21] + "</dCompet>");

                    if (total[22] != string.Empty && total[22] != null)
                        if (Convert.ToDouble(total[22]) > 0)
                            _xmlfile.WriteLine("                <vDeducao>" + NFe.Extras.Funcoes.FormataValor(total[22], 2) + "</vDeducao>");

                    if (total[23] != string.Empty && total[23] != null)
                        if (Convert.ToDouble(total[23]) > 0)
                            _xmlfile.WriteLine("                <vINSS>" + NFe.Extras.Funcoes.FormataValor(total[23], 2) + "</vINSS>");

                    if (total[24] != string.Empty && total[24] != null)
                        if (Convert.ToDouble(total[24]) > 0)
                            _xmlfile.WriteLine("                <vIR>" + NFe.Extras.Funcoes.FormataValor(total[24], 2) + "</vIR>");

                    if (total[25] != string.Empty && total[25] != null)
                        if (Convert.ToDouble(total[25]) > 0)
                            _xmlfile.WriteLine("                <vCSLL>" + NFe.Extras.Funcoes.FormataValor(total[25], 2) + "</vCSLL>");

                    if (total[26] != string.Empty && total[26] != null)
                        if (Convert.ToDouble(total[26]) > 0)
                            _xmlfile.WriteLine("                <vOutro>" + NFe.Extras.Funcoes.FormataValor(total[26], 2) + "</vOutro>");

                    if (total[27] != string.Empty && total[27] != null)
                        if (Convert.ToDouble(total[27]) > 0)
                            _xmlfile.WriteLine("                <vDescIncond>" + NFe.Extras.Funcoes.FormataValor(total[27], 2) + "</vDescIncond>");

                    if (total[28] != string.Empty && total[28] != null)
                        if (Convert.ToDouble(total[28]) > 0)
                            _xmlfile.WriteLine("                <vDescCond>" + NFe.Extras.Funcoes.FormataValor(total[28], 2) + "</vDescCond>");

                    if (total[29] != string.Empty && total[29] != null)
                        _xmlfile.WriteLine("                <indISSRet>" + total[29] + "</indISSRet>");

                    if (total[30] != string.Empty && total[30] != null)
                        _xmlfile.WriteLine("                <indISS>" + total[30] + "</indISS>");

                    if (total[31] != string.Empty && total[31] != null)
                        _xmlfile.WriteLine("                <cServico>" + total[31] + "</cServico>");

                    if (total[32] != string.Empty && total[32] != null)
                        _xmlfile.WriteLine("                <cMun>" + total[32] + "</cMun>");

                    if (total[33] != string.Empty && total[33] != null)
                        _xmlfile.WriteLine("                <cPais>" + total[33] + "</cPais>");

                    if (total[34] != string.Empty && total[34] != null)
                        _xmlfile.WriteLine("                <nProcesso>" + total[34] + "</nProcesso>");

                    if (total[35] != string.Empty && total[35] != null)
                        _xmlfile.WriteLine("                <cRegTrib>" + total[35] + "</cRegTrib>");

                    // indIncentivo is checked only against the empty string, unlike the other
                    // ISSQN fields, which also check null.
                    if (total[36] != string.Empty)
                        _xmlfile.WriteLine("                <indIncentivo>" + total[36] + "</indIncentivo>");

                    _xmlfile.WriteLine("			</ISSQNtot>");
                }

                _xmlfile.WriteLine("		</total>");
                #endregion

                #region TRANSP

                // transp indexes: 0 modFrete, 1 to 6 carrier, 7, 8 and 15 vehicle, 9 to 14
                // volumes, 16 seals. An empty or null modFrete defaults to 9.
                _xmlfile.WriteLine("		<transp>");
                if (transp[0] == string.Empty || transp[0] == null)
                    _xmlfile.WriteLine("			<modFrete>9</modFrete>");
                else
                    _xmlfile.WriteLine("			<modFrete>" + transp[0] + "</modFrete>");

                // A null transp[1] skips both the carrier group and the vehicle group, even when a
                // plate is filled.
                if (transp[1] != null)
                {
                    // The carrier group is written if the document (after LimpaTexto) or any of
                    // entries 2 to 6 is non-empty. Within it each element is optional, and CNPJ
                    // versus CPF is chosen by the cleaned length.
                    if (NFe.Extras.Funcoes.LimpaTexto(transp[1]) != string.Empty ||
                        transp[2] != string.Empty || transp[3] != string.Empty ||
                        transp[4] != string.Empty || transp[5] != string.Empty ||
                        transp[6] != string.Empty)
                    {
                        _xmlfile.WriteLine("			<transporta>");

                        if (NFe.Extras.Funcoes.LimpaTexto(transp[1]) != string.Empty)
                        {
                            if (NFe.Extras.Funcoes.LimpaTexto(transp[1]).Length > 11)
                                _xmlfile.WriteLine("				<CNPJ>" + NFe.Extras.Funcoes.LimpaTexto(transp[1]) + "</CNPJ>");
                            else
                                _xmlfile.WriteLine("				<CPF>" + NFe.Extras.Funcoes.LimpaTexto(transp[1]) + "</CPF>");
                        }

                        // xNome is cut to 60 without accent removal. xEnder and xMun have accents
                        // removed but are not cut.
                        if (transp[2] != null && transp[2] != string.Empty)
                            _xmlfile.WriteLine("				<xNome>" + NFe.Extras.Funcoes.CortaTexto(transp[2], 60) + "</xNome>");

                        if (transp[3] != null && transp[3] != string.Empty)
                            _xmlfile.WriteLine("				<IE>" + NFe.Extras.Funcoes.LimpaTexto(transp[3]) + "</IE>");

                        if (transp[4] != null && transp[4] != string.Empty)
                            _xmlfile.WriteLine("				<xEnder>" + NFe.Extras.Funcoes.TirarAcentos(transp[4]) + "</xEnder>");

                        if (transp[5] != null && transp[5] != string.Empty)
                            _xmlfile.WriteLine("				<xMun>" + NFe.Extras.Funcoes.TirarAcentos(transp[5]) + "</xMun>");

                        if (transp[6] != null && transp[6] != string.Empty)
                            _xmlfile.WriteLine("				<UF>" + transp[6] + "</UF>");
                        _xmlfile.WriteLine("			</transporta>");
                    }

                    // The vehicle group needs a plate that is non-empty after LimpaTexto. UF
                    // (transp[8]) is then always written, and RNTC (transp[15]) only if given.
                    if (transp[7] != string.Empty && transp[7] != null)
                    {
                        if (NFe.Extras.Funcoes.LimpaTexto(transp[7]) != string.Empty)
                        {
                            _xmlfile.WriteLine("			<veicTransp>");
                            _xmlfile.WriteLine("				<placa>" + NFe.Extras.Funcoes.LimpaTexto(transp[7]) + "</placa>");
                            _xmlfile.WriteLine("				<UF>" + transp[8] + "</UF>");

                            if (transp[15] != null && transp[15] != string.Empty)
                                _xmlfile.WriteLine("				<RNTC>" + transp[15] + "</RNTC>");

                            _xmlfile.WriteLine("			</veicTransp>");
                        }
                    }
                }

                // Volumes: the six entries are concatenated and compared with the empty string. C#
                // concatenation treats null as empty, so the group is skipped only when all six
                // are empty or null. Weights get 3 decimals, and esp and marca are cut to 60.
                if (transp[9] + transp[10] + transp[11] + transp[12] + transp[13] + transp[14] != string.Empty)
                {
                    _xmlfile.WriteLine("			<vol>");

                    if (transp[9] != string.Empty)
                        _xmlfile.WriteLine("				<qVol>" + transp[9] + "</qVol>");

                    if (transp[10] != string.Empty)
                        _xmlfile.WriteLine("				<esp>" + NFe.Extras.Funcoes.CortaTexto(transp[10], 60) + "</esp>");

                    if (transp[11] != string.Empty)
                        _xmlfile.WriteLine("				<marca>" + NFe.Extras.Funcoes.CortaTexto(transp[11], 60) + "</marca>");

                    if (transp[12] != string.Empty)
                        _xmlfile.WriteLine("				<nVol>" + transp[12] + "</nVol>");

                    if (transp[13] != string.Empty)
                        _xmlfile.WriteLine("				<pesoL>" + NFe.Extras.Funcoes.FormataValor(transp[13], 3) + "</pesoL>");

                    if (transp[14] != string.Empty)
                        _xmlfile.WriteLine("				<pesoB>" + NFe.Extras.Funcoes.FormataValor(transp[14], 3) + "</pesoB>");

                    _xmlfile.WriteLine("			</vol>");
                }

                // Seals: transp[16] is a semicolon list, with one nlacre per non-empty entry. The
                // whole lacres group is suppressed when the first entry is empty.
                if (transp[16] != string.Empty && transp[16] != null)
                {
                    string[] lacres = transp[16].Split(Convert.ToChar(";"));
                    if (lacres[0] != string.Empty && lacres[0] != null)
                    {
                        _xmlfile.WriteLine("			<lacres>");
                        for (int i = 0; i < lacres.Length; i++)
                        {
                            if (lacres[i] != string.Empty && lacres[i] != null)
                            {
                                _xmlfile.WriteLine("				<nlacre>" + (lacres[i]) + "</nlacre>");
                            }
                        }
                        _xmlfile.WriteLine("			</lacres>");
                    }
                }
                _xmlfile.WriteLine("		</transp>");
                #endregion

                #region GERA COBRANÇA - FATURA/DUPLICATAS

                // Billing is written only for model 55. Each cobr row holds 0 nFat, 1 vOrig, 2
                // vLiq, 3 nDup, 4 dVenc and 5 vDup. Columns 6 to 11 hold payment data, read only
                // for model 65.
                if (ide[4] == "55")
                {
                    if (cobr.GetLength(0) > 0)
                    {
                        // The cobr group is written only when row 0's vLiq is filled. With no rows
                        // at all, neither billing nor payment produces output.
                        if (cobr[0, 2] == string.Empty || cobr[0, 2] == null)
                        {
                            //não gerar tags
                        }
                        else
                        {
                            if (cobr.GetLength(0) > 0) _xmlfile.WriteLine("		<cobr>");
                            for (int f = 0; f < cobr.GetLength(0); f++)
                            {
                                // Rows whose vLiq (column 2) is empty or "0" are skipped entirely,
                                // including their duplicata. fat comes only from row 0, so later
                                // rows contribute only dup. For example, two rows with vLiq "100"
                                // and dup numbers "001" and "002" give one fat from row 0 and two
                                // dup elements.
                                if (cobr[f, 2] != string.Empty && cobr[f, 2] != "0")
                                {
                                    if (f == 0)
                                    {
                                        _xmlfile.WriteLine("			<fat>");
                                        _xmlfile.WriteLine("				<nFat>" + cobr[f, 0] + "</nFat>");
                                        _xmlfile.WriteLine("				<vOrig>" + NFe.Extras.Funcoes.FormataValor(cobr[f, 1], 2) + "</vOrig>");
                                        _xmlfile.WriteLine("				<vLiq>" + NFe.Extras.Funcoes.FormataValor(cobr[f, 2], 2) + "</vLiq>");
                                        _xmlfile.WriteLine("			</fat>");
                                    }

                                    // A dup needs a number in column 3. Its due date is copied as
                                    // given, and its value is formatted to 2 places.
                                    if (cobr[f, 3] != string.Empty && cobr[f, 3] != null)
                                    {
                                        _xmlfile.WriteLine("			<dup>");
                                        _xmlfile.WriteLine("				<nDup>" + cobr[f, 3] + "</nDup>");
                                        _xmlfile.WriteLine("				<dVenc>" + cobr[f, 4] + "</dVenc>");
                                        _xmlfile.WriteLine("				<vDup>" + NFe.Extras.Funcoes.FormataValor(cobr[f, 5], 2) + "</vDup>");
                                        _xmlfile.WriteLine("			</dup>");
                                    }
                                }
                            }
                            if (cobr.GetLength(0) > 0) _xmlfile.WriteLine("		</cobr>");
                        }
                    }
                }
                #endregion

                #region PAG

                // Payment groups are written only for model 65, one pag per cobr row. Columns are
                // 6 tPag, 7 vPag, 8 card CNPJ, 9 tBand, 10 cAut and 11 integration type. A row
                // with an empty tPag produces a default pag with tPag "01" and the whole note
                // value total[13], so each such row repeats that default.
                if (ide[4] == "65")
                {
                    for (int f = 0; f < cobr.GetLength(0); f++)
                    {
                        if (cobr[f, 6] != string.Empty)
                        {
                            _xmlfile.WriteLine("			<pag>");
                            _xmlfile.WriteLine("				<tPag>" + cobr[f, 6] + "</tPag>");
                            _xmlfile.WriteLine("				<vPag>" + NFe.Extras.Funcoes.FormataValor(cobr[f, 7], 2) + "</vPag>");

                            // Card details are written for tPag "03" or "04". In state ES the card
                            // group needs a CNPJ in column 8; in any other state it is always
                            // written. tpIntegra is the first character of column 11 after
                            // LimpaTexto, so an empty column 11 makes Substring throw, and the
                            // catch below handles it.
                            if (cobr[f, 6] == "03" || cobr[f, 6] == "04")
                            {
                                if (_configuracoes.CfgServico.cUF == DFe.Classes.Entidades.Estado.ES && cobr[f, 8] != string.Empty)
                                {
                                    _xmlfile.WriteLine("    			<card>");
                                    _xmlfile.WriteLine("    				<tpIntegra>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 11]).Substring(0, 1)) + "</tpIntegra>");
                                    _xmlfile.WriteLine("    				<CNPJ>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 8])) + "</CNPJ>");
                                    _xmlfile.WriteLine("    				<tBand>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 9])) + "</tBand>");
                                    _xmlfile.WriteLine("    				<cAut>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 10])) + "</cAut>");
                                    _xmlfile.WriteLine("    			</card>");
                                }

                                if (_configuracoes.CfgServico.cUF != DFe.Classes.Entidades.Estado.ES)
                                {
                                    _xmlfile.WriteLine("    			<card>");
                                    _xmlfile.WriteLine("    				<tpIntegra>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 11]).Substring(0, 1)) + "</tpIntegra>");
                                    _xmlfile.WriteLine("    				<CNPJ>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 8])) + "</CNPJ>");
                                    _xmlfile.WriteLine("    				<tBand>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 9])) + "</tBand>");
                                    _xmlfile.WriteLine("    				<cAut>" + (NFe.Extras.Funcoes.LimpaTexto(cobr[f, 10])) + "</cAut>");
                                    _xmlfile.WriteLine("    			</card>");
                                }
                            }

                            _xmlfile.WriteLine("			</pag>");
                        }
                        else
                        {
                            _xmlfile.WriteLine("			<pag>");
                            _xmlfile.WriteLine("				<tPag>01</tPag>");
                            _xmlfile.WriteLine("				<vPag>" + NFe.Extras.Funcoes.FormataValor(total[13], 2) + "</vPag>");
                            _xmlfile.WriteLine("			</pag>");
                        }
                    }
                }

                #endregion

                #region INFADIC

                // infAdic indexes: 0 fiscal text, 1 complementary text, 2, 3 and 7 exporta, 4 to 6
                // compra. The group is written if entry 0 or entry 1 has any text. infAdFisco is
                // trimmed and cut to 250, and infCpl starts from entry 1, trimmed and cut to 5000.
                if (infAdic[0] + infAdic[1] != string.Empty)
                {
                    _xmlfile.WriteLine("		<infAdic>");
                    if (infAdic[0].Trim() != string.Empty) _xmlfile.WriteLine("			<infAdFisco>" + NFe.Extras.Funcoes.CortaTexto(infAdic[0].Trim(), 250) + "</infAdFisco>");

                    string outrainfo = NFe.Extras.Funcoes.CortaTexto(infAdic[1].Trim(), 5000);

                    // Partition values are appended to infCpl for model 55 with different UFs, a
                    // non-foreign recipient, indFinal "1" and CRT other than "1". Each of
                    // total[37], total[38] and total[39] adds a phrase only when ToDecimal gives a
                    // value above zero. The combined text is cut to 5000 again, so a long base
                    // text can push these phrases out. In this branch infCpl is written even when
                    // the text is empty.
                    if (ide[4] == "55" && _configuracoes.EnderecoEmitente.UF != dest[8] && dest[8] != "EX" && ide[18] == "1" && emit[14] != "1")
                    {
                        if (total[37] != string.Empty && NFe.Extensions.StringExtensions.ToDecimal(total[37], -1) > 0)
                            outrainfo = outrainfo + " - Valor Fundo de Combate a Pobreza UF Destino R$ " + NFe.Extras.Funcoes.FormataValor(total[37], 2);

                        if (total[38] != string.Empty && NFe.Extensions.StringExtensions.ToDecimal(total[38], -1) > 0)
                            outrainfo = outrainfo + " - Valor ICMS Interestadual UF Destino R$ " + NFe.Extras.Funcoes.FormataValor(total[38], 2);

                        if (total[39] != string.Empty && NFe.Extensions.StringExtensions.ToDecimal(total[39], -1) > 0)
                            outrainfo = outrainfo + " - Valor ICMS Interestadual UF Remetente R$ " + NFe.Extras.Funcoes.FormataValor(total[39], 2);

                        _xmlfile.WriteLine("			<infCpl>" + NFe.Extras.Funcoes.CortaTexto(outrainfo, 5000) + "</infCpl>");
                    }
                    else
                    {
                        // Outside the partition case, infCpl appears only when the complementary
                        // text is non-empty.
                        if (outrainfo != string.Empty) _xmlfile.WriteLine("			<infCpl>" + NFe.Extras.Funcoes.CortaTexto(outrainfo, 5000) + "</infCpl>");
                    }

                    _xmlfile.WriteLine("		</infAdic>");
                }
                #endregion

                #region EXPORTA

                // exporta is written when infAdic[2] is not blank, with xLocDespacho optional.
                // exporta and compra are written after infAdic in the output.
                if (infAdic[2].Trim() != string.Empty)
                {
                    _xmlfile.WriteLine("<exporta>");
                    _xmlfile.WriteLine("  <UFSaidaPais>" + infAdic[2] + "</UFSaidaPais>");
                    _xmlfile.WriteLine("  <xLocExporta>" + infAdic[3] + "</xLocExporta>");
                    if (infAdic[7] != string.Empty && infAdic[7] != null) _xmlfile.WriteLine("  <xLocDespacho>" + infAdic[7] + "</xLocDespacho>");
                    _xmlfile.WriteLine("</exporta>");
                }
                #endregion

                #region COMPRA
                // compra is written when infAdic[4] is not blank. xPed and xCont are then always
                // written, even when empty.
                if (infAdic[4].Trim() != string.Empty)
                {
                    _xmlfile.WriteLine("<compra>");
                    _xmlfile.WriteLine("   <xNEmp>" + infAdic[4] + "</xNEmp>");
                    _xmlfile.WriteLine("   <xPed>" + infAdic[5] + "</xPed>");
                    _xmlfile.WriteLine("   <xCont>" + infAdic[6] + "</xCont>");
                    _xmlfile.WriteLine("</compra>");
                }

                #endregion

                #region FINALIZA TAGS XML DA NFe

                // No Signature element is written here. Signing happens on the closed file after
                // the try.
                _xmlfile.WriteLine("	</infNFe>");

                _xmlfile.WriteLine("</NFe>");
                #endregion
            }
            catch (Exception ex)
            {
                // The message combines the exception text and its inner exception and is raised
                // through Guard.Against with a true condition. If that call returns, the caught
                // exception is rethrown.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    NFe.Exceptions.Guard.Against<NFe.Exceptions.NFeException>(true, "Erro inesperado ao gerar XML" + "\r\n" + ex.Message + "\n\r Detalhes:" + ex.InnerException);
                    throw ex;
                }
            }
            finally
            {
                // Close runs in every outcome and flushes the buffered lines to disk. It must come
                // before signing, since AssinarArquivoXML receives only the path.
                _xmlfile.Close();
                _xmlfile.Dispose();
            }

            // Signing runs only when assinar is true and the file exists, after the writer is
            // closed. An exception rethrown above prevents it.
            if (assinar)
                if (File.Exists(sPathXML))
                {
                    AssinarArquivoXML(sPathXML, IDNFe);
                }

            // Returns the Id with its "NFe" prefix, not the bare key. It matches the output file
            // name without the extension.
            return IDNFe;
        }
    }
}
