using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NFe.Exceptions;
using Xunit;

namespace rennolix.Tests
{
    public class EmailTests
    {
        /// <summary>A one-message SMTP server on 127.0.0.1: answers the dialogue and returns what came after DATA.</summary>
        private static Task<string> ServidorSmtp(out int porta)
        {
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            // The port is read before Task.Run because an out parameter cannot be assigned inside
            // the lambda, and the caller needs it before connecting.
            porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            return Task.Run(() =>
            {
                using (var cliente = ouvinte.AcceptTcpClient())
                using (var leitor = new StreamReader(cliente.GetStream(), Encoding.ASCII))
                using (var escritor = new StreamWriter(cliente.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    var mensagem = new StringBuilder();
                    // The client waits for the 220 greeting before sending its first command.
                    escritor.WriteLine("220 localhost SMTP");
                    // Ends on QUIT, or when the client closes the connection and ReadLine returns
                    // null.
                    for (string linha = leitor.ReadLine(); linha != null && !linha.StartsWith("QUIT"); linha = leitor.ReadLine())
                    {
                        if (linha.StartsWith("DATA"))
                        {
                            escritor.WriteLine("354 fim com <CRLF>.<CRLF>");
                            // The body ends at a line holding only a dot. That line is not stored.
                            for (string dado = leitor.ReadLine(); dado != "."; dado = leitor.ReadLine())
                                mensagem.AppendLine(dado);
                        }
                        // Every command gets 250, including the end of DATA, which is all the
                        // client needs to carry on.
                        escritor.WriteLine("250 OK");
                    }
                    escritor.WriteLine("221 tchau");
                    // One session only: the listener stops after the first client.
                    ouvinte.Stop();
                    return mensagem.ToString();
                }
            });
        }

        [Fact]
        public async Task EmailComAnexosChegaAoServidor()
        {
            string pasta = Ambiente.NovaPasta();
            var util = Ambiente.Configurar(pasta);
            var recebido = ServidorSmtp(out int porta);
            util.ConfigurarEmail("127.0.0.1", porta, 10000, false, "nfe@empresa.example", "x", false, "resposta@empresa.example", "Empresa");
            util.CarregarConfiguracoes();
            string xml = Path.Combine(pasta, "nota.xml"), pdf = Path.Combine(pasta, "danfe.pdf");
            File.WriteAllText(xml, "<NFe/>");
            File.WriteAllText(pdf, "%PDF-1.4");
            string[] anexos = { xml, pdf }, copias = { "contador@empresa.example" };

            Assert.True(util.EmailEnviar("cliente@teste.example", "NF-e 123", "Segue a nota fiscal.", ref anexos, ref copias));

            // Bounded at 20 seconds so a client that never sends QUIT fails the test instead of
            // hanging it.
            Assert.Same(recebido, await Task.WhenAny(recebido, Task.Delay(TimeSpan.FromSeconds(20))));
            string mensagem = await recebido;
            Assert.Contains("Subject: NF-e 123", mensagem);
            Assert.Contains("To: cliente@teste.example", mensagem);
            Assert.Contains("contador@empresa.example", mensagem);
            Assert.Contains("Reply-To: resposta@empresa.example", mensagem);
            Assert.Contains("nota.xml", mensagem);
            Assert.Contains("danfe.pdf", mensagem);
            // The body arrives base64-encoded from UTF-8, so the plain sentence would not be found
            // in the raw message.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Segue a nota fiscal.")), mensagem);
        }

        [Fact]
        public void DestinatarioVazioParaNaValidacao()
        {
            var util = Ambiente.Configurar(Ambiente.NovaPasta());
            string[] anexos = new string[0], copias = new string[0];

            // No server runs in this test, so the empty recipient must be rejected before any
            // connection is made.
            var ex = Assert.Throws<NFeException>(() => util.EmailEnviar("", "NF-e", "corpo", ref anexos, ref copias));
            Assert.Contains("Erro Envio de Email", ex.Message);
            Assert.Contains("Digite o e-mail do destinatario", ex.Message);
        }
    }
}
