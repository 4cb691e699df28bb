// Stand-in for the DFe.NET/Zeus NF-e library (NFe.Classes.Informacoes): <infNFe> and its small blocks, in NF-e 4.00 element order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using NFe.Classes.Informacoes.Cana;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.InfRespTec;
using NFe.Classes.Informacoes.Intermediador;
using NFe.Classes.Informacoes.Observacoes;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;
using NFe.Classes.Informacoes.Transporte;

namespace NFe.Classes.Informacoes
{
    public class infNFe
    {
        [XmlAttribute]
        public string Id { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
        public ide ide { get; set; }
        public emit emit { get; set; }
        public avulsa avulsa { get; set; }
        public dest dest { get; set; }
        public retirada retirada { get; set; }
        public entrega entrega { get; set; }
        [XmlElement("autXML")]
        public List<autXML> autXML { get; set; }
        [XmlElement("det")]
        public List<det> det { get; set; } = new List<det>();
        public total total { get; set; }
        public transp transp { get; set; }
        public cobr cobr { get; set; }
        [XmlElement("pag")]
        public List<pag> pag { get; set; }
        public infIntermed infIntermed { get; set; }
        public infAdic infAdic { get; set; }
        public exporta exporta { get; set; }
        public compra compra { get; set; }
        public cana cana { get; set; }
        public infRespTec infRespTec { get; set; }
    }

    // The project only ever sets infNFe.avulsa to null (the block is for tax-office issued notes).
    public class avulsa
    {
    }

    public class retirada
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }

    public class entrega
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }

    public class autXML
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
    }

    public class exporta
    {
        public string UFSaidaPais { get; set; }
        public string xLocExporta { get; set; }
        public string xLocDespacho { get; set; }
    }

    public class compra
    {
        public string xNEmp { get; set; }
        public string xPed { get; set; }
        public string xCont { get; set; }
    }

    // Text forms of the layout's date ("yyyy-MM-dd") and date-time ("yyyy-MM-ddTHH:mm:sszzz") fields, used by the Proxy* properties.
    internal static class FormatoXml
    {
        public static string Data(DateTime data)
        {
            return data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static DateTime Data(string texto)
        {
            return DateTime.Parse(texto, CultureInfo.InvariantCulture);
        }

        public static string DataHora(DateTimeOffset? data)
        {
            return data?.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        public static DateTimeOffset? DataHora(string texto)
        {
            return string.IsNullOrEmpty(texto) ? (DateTimeOffset?)null : DateTimeOffset.Parse(texto, CultureInfo.InvariantCulture);
        }
    }
}
