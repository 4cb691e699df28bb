// Stand-in for the NF-e library's e-mail sender (NFe.Utils.Email): sends the message for real over SMTP with System.Net.Mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace NFe.Utils.Email
{
    public class ConfiguracaoEmail
    {
        public ConfiguracaoEmail(string email, string senha, string assunto, string mensagem, string nomeExibicao, string eMailResposta,
            string servidorSmtp, int porta, bool ssl, bool tls, int timeout, bool assincrono)
        {
            Email = email;
            Senha = senha;
            Assunto = assunto;
            Mensagem = mensagem;
            NomeExibicao = nomeExibicao;
            this.eMailResposta = eMailResposta;
            ServidorSmtp = servidorSmtp;
            Porta = porta;
            Ssl = ssl;
            Tls = tls;
            Timeout = timeout;
            Assincrono = assincrono;
        }

        public string Email { get; set; }

        public string Senha { get; set; }

        internal string Assunto { get; set; }

        internal string Mensagem { get; set; }

        public string NomeExibicao { get; set; }

        public string eMailResposta { get; set; }

        public string ServidorSmtp { get; set; }

        public int Porta { get; set; }

        public bool Ssl { get; set; }

        public bool Tls { get; set; }

        public int Timeout { get; set; }

        public bool Assincrono { get; set; }
    }

    public class EmailBuilder
    {
        private readonly ConfiguracaoEmail _configuracao;
        private readonly List<string> _destinatarios = new List<string>();
        private readonly List<string> _anexos = new List<string>();

        public EmailBuilder(ConfiguracaoEmail configuracao)
        {
            _configuracao = configuracao;
        }

        public event EventHandler AntesDeEnviarEmail;

        public event EventHandler DepoisDeEnviarEmail;

        public EmailBuilder AdicionarDestinatario(string email)
        {
            _destinatarios.Add(email);
            return this;
        }

        public EmailBuilder AdicionarAnexo(string arquivo)
        {
            _anexos.Add(arquivo);
            return this;
        }

        public void Enviar(string emailResposta, string emailCopia, string nomeExibicao, string[] emailCC)
        {
            var mensagem = new MailMessage
            {
                From = new MailAddress(_configuracao.Email, nomeExibicao ?? _configuracao.NomeExibicao),
                Subject = _configuracao.Assunto,
                Body = _configuracao.Mensagem,
                SubjectEncoding = new UTF8Encoding(false),
                BodyEncoding = new UTF8Encoding(false)
            };
            _destinatarios.ForEach(d => mensagem.To.Add(d));
            if (!string.IsNullOrWhiteSpace(emailResposta))
                mensagem.ReplyToList.Add(emailResposta);
            foreach (var copia in new[] { emailCopia }.Concat(emailCC ?? new string[0]))
                if (!string.IsNullOrWhiteSpace(copia))
                    mensagem.CC.Add(copia);
            foreach (var anexo in _anexos)
                if (File.Exists(anexo))
                    mensagem.Attachments.Add(new Attachment(anexo));

            var cliente = new SmtpClient(_configuracao.ServidorSmtp, _configuracao.Porta)
            {
                EnableSsl = _configuracao.Ssl,
                Timeout = _configuracao.Timeout,
                Credentials = new NetworkCredential(_configuracao.Email, _configuracao.Senha)
            };

            AntesDeEnviarEmail?.Invoke(this, EventArgs.Empty);
            if (_configuracao.Assincrono)
            {
                cliente.SendCompleted += (s, e) =>
                {
                    mensagem.Dispose();
                    cliente.Dispose();
                    DepoisDeEnviarEmail?.Invoke(this, EventArgs.Empty);
                };
                cliente.SendAsync(mensagem, null);
                return;
            }
            using (cliente)
            using (mensagem)
                cliente.Send(mensagem);
            DepoisDeEnviarEmail?.Invoke(this, EventArgs.Empty);
        }
    }
}
