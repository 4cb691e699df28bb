// Stand-in for the NF-e library's NFe.Utils.InformacoesSuplementares (NFe.Utils.InformacoesSuplementares): NFC-e consultation URL and QR code (version 2).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using NFe.Classes;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Servicos.Tipos;
using NotaFiscal = NFe.Classes.NFe;

namespace NFe.Utils.InformacoesSuplementares
{
    public enum TipoUrlConsultaPublica
    {
        UrlQrCode,
        UrlConsulta
    }

    public enum VersaoQrCode
    {
        QrCodeVersao2
    }

    public static class ExtinfNFeSupl
    {
        // UF portals: QR code production, QR code homologation, consultation production, consultation homologation.
        private static readonly Dictionary<Estado, string[]> Portais = new Dictionary<Estado, string[]>
        {
            { Estado.PA, new[] { "https://appnfc.sefa.pa.gov.br/portal/view/consultas/nfce/nfceForm.seam", "https://appnfc.sefa.pa.gov.br/portal-homologacao/view/consultas/nfce/nfceForm.seam", "www.sefa.pa.gov.br/nfce/consulta", "www.sefa.pa.gov.br/nfce/consulta" } },
            { Estado.SP, new[] { "https://www.nfce.fazenda.sp.gov.br/qrcode", "https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode", "https://www.nfce.fazenda.sp.gov.br/consulta", "https://www.homologacao.nfce.fazenda.sp.gov.br/consulta" } },
            { Estado.PR, new[] { "http://www.fazenda.pr.gov.br/nfce/qrcode", "http://www.fazenda.pr.gov.br/nfce/qrcode", "http://www.fazenda.pr.gov.br/nfce/consulta", "http://www.fazenda.pr.gov.br/nfce/consulta" } },
            { Estado.RS, new[] { "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx", "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx", "www.sefaz.rs.gov.br/nfce/consulta", "www.sefaz.rs.gov.br/nfce/consulta" } },
            { Estado.MG, new[] { "https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml", "https://hnfce.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml", "https://portalsped.fazenda.mg.gov.br/portalnfce", "https://hportalsped.fazenda.mg.gov.br/portalnfce" } },
        };

        private static string Url(Estado uf, TipoAmbiente ambiente, TipoUrlConsultaPublica tipo)
        {
            var indice = (tipo == TipoUrlConsultaPublica.UrlQrCode ? 0 : 2) + (ambiente == TipoAmbiente.Producao ? 0 : 1);
            string[] portal;
            if (Portais.TryGetValue(uf, out portal))
                return portal[indice];
            return "https://" + (ambiente == TipoAmbiente.Producao ? "" : "homologacao.") + "nfce.sefaz." + uf.ToString().ToLower()
                + ".gov.br/" + (tipo == TipoUrlConsultaPublica.UrlQrCode ? "qrcode" : "consulta");
        }

        public static string ObterUrl(this infNFeSupl infNFeSupl, TipoAmbiente ambiente, Estado uf, TipoUrlConsultaPublica tipo, VersaoServico versaoServico, VersaoQrCode versaoQrCode)
        {
            // versaoServico and versaoQrCode are ignored, and only the UF, environment and URL
            // type choose the address.
            return Url(uf, ambiente, tipo);
        }

        // Online: chave|2|tpAmb|idToken|hash; offline (tpEmis 9): chave|2|tpAmb|dia|vNF|digVal(hex)|idToken|hash;
        // hash = upper-case hex SHA-1 of the text before it followed by the CSC.
        public static string ObterUrlQrCode(this infNFeSupl infNFeSupl, NotaFiscal nfe, VersaoQrCode versaoQrCode, string idToken, string csc)
        {
            var ide = nfe.infNFe.ide;
            var parametros = new List<string> { nfe.infNFe.Id.Substring(3), "2", ((int)ide.tpAmb).ToString() };
            if (ide.tpEmis == TipoEmissao.teOffLine)
            {
                // Unlike the library, which has a URL table for every UF, a UF missing from
                // Portais gets an address built from the nfce.sefaz.<uf>.gov.br pattern.
                var digestValue = nfe.Signature == null ? null : nfe.Signature.Xml.GetElementsByTagName("DigestValue", "http://www.w3.org/2000/09/xmldsig#")[0];
                var digVal = digestValue == null ? "" : digestValue.InnerText;
                parametros.Add(ide.dhEmi.Day.ToString("00"));
                parametros.Add(nfe.infNFe.total.ICMSTot.vNF.ToString("0.00", CultureInfo.InvariantCulture));
                parametros.Add(string.Concat(Encoding.UTF8.GetBytes(digVal).Select(b => b.ToString("x2"))));
            }
            parametros.Add(idToken.TrimStart('0'));
            var dados = string.Join("|", parametros);
            return Url(ide.cUF, ide.tpAmb, TipoUrlConsultaPublica.UrlQrCode) + "?p=" + dados + "|" + Conversao.ObterHexSha1DeString(dados + csc);
        }
    }
}
