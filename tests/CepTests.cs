using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace rennolix.Tests
{
    public class CepTests
    {
        [Fact]
        public void BuscaCepNoServicoDaConfiguracao()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the service process can bind that same port.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            var servico = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CepServico.exe") + " " + porta)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                // Blocks until the service writes its first output line, so the lookup is not sent
                // before the child process is running.
                servico.StandardOutput.ReadLine();
                var config = Config.CreateOrLoad(Path.Combine(Application.StartupPath, "rennolix.config"));
                // Saved before CEP is created, so the lookup uses the local service on the chosen
                // port.
                config.Set("UrlCEP", "http://127.0.0.1:" + porta + "/web_cep.php?cep=@cep&formato=xml");
                config.Save();
                var cep = new CEP();

                Assert.True(cep.BuscaCEP("01310-100"));
                Assert.Equal("Avenida Paulista", cep.retCEP.Logradouro);
                Assert.Equal("Bela Vista", cep.retCEP.Bairro);
                Assert.Equal("São Paulo", cep.retCEP.Cidade);
                Assert.Equal("SP", cep.retCEP.UF);

                // An unknown CEP returns false and leaves the message in retCEP.Retorno instead of
                // throwing.
                Assert.False(cep.BuscaCEP("99999-999"));
                Assert.Equal("CEP não encontrado", cep.retCEP.Retorno);
            }
            finally
            {
                // Killed in finally so the child process does not outlive a failed assertion.
                servico.Kill();
            }
        }
    }
}
