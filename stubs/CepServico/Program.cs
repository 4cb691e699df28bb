// Stand-in for the CEP web service (cep.republicavirtual.com.br web_cep.php): answers CEP look-ups on 127.0.0.1 from ceps.txt.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace CepServico
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var ceps = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ceps.txt"))
                .Where(linha => !linha.StartsWith("#") && linha.Trim() != "")
                .Select(linha => linha.Split(';'))
                .ToDictionary(campos => campos[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("CepServico ouvindo em http://127.0.0.1:" + args[0] + "/web_cep.php?cep=<cep>&formato=xml");
            while (true)
            {
                var contexto = listener.GetContext();
                if (!contexto.Request.Url.AbsolutePath.EndsWith("/web_cep.php"))
                {
                    contexto.Response.StatusCode = 404;
                    contexto.Response.Close();
                    continue;
                }
                // Only cep is read; formato is ignored and XML is always returned, while the
                // public service also offers other formats such as JSON.
                var cep = new string((contexto.Request.QueryString["cep"] ?? "").Where(char.IsDigit).ToArray());
                string[] campos;
                var achado = ceps.TryGetValue(cep, out campos);
                var xml = new XDocument(new XElement("webservicecep",
                    new XElement("resultado", achado ? 1 : 0),
                    new XElement("resultado_txt", achado ? "sucesso - cep completo" : "cep não encontrado"),
                    new XElement("uf", achado ? campos[5] : ""),
                    new XElement("cidade", achado ? campos[4] : ""),
                    new XElement("bairro", achado ? campos[3] : ""),
                    new XElement("tipo_logradouro", achado ? campos[1] : ""),
                    new XElement("logradouro", achado ? campos[2] : "")));
                var corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml.ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.ContentLength64 = corpo.Length;
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }
    }
}
