// Stand-in for DFe.Utils.Assinatura (DFe.Utils.Assinatura): opens the configured certificate (file, bytes or the user's store) and lets the user pick one.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace DFe.Utils.Assinatura
{
    /// <summary>
    /// Every TipoCertificado other than A1Arquivo and A1ByteArray, the A3 kinds included, is looked
    /// up only by serial number in the current user's My store, and Senha is not applied as a token
    /// PIN, unlike the library, which has ObterDoRepositorioPassandoPin for that.
    /// </summary>
    public static class CertificadoDigital
    {
        public static X509Certificate2 ListareObterDoRepositorio()
        {
            var repositorio = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            repositorio.Open(OpenFlags.ReadOnly);
            try
            {
                var validos = repositorio.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                var escolhidos = X509Certificate2UI.SelectFromCollection(validos, "Certificados digitais",
                    "Selecione o certificado digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                return escolhidos.Count > 0 ? escolhidos[0] : null;
            }
            finally
            {
                repositorio.Close();
            }
        }

        public static X509Certificate2 ObterCertificado(ConfiguracaoCertificado configuracao)
        {
            switch (configuracao.TipoCertificado)
            {
                case TipoCertificado.A1Arquivo:
                    if (!File.Exists(configuracao.Arquivo))
                        throw new Exception("Arquivo do certificado digital não encontrado: " + configuracao.Arquivo);
                    try
                    {
                        return new X509Certificate2(configuracao.Arquivo, configuracao.Senha);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Não foi possível abrir o certificado digital " + configuracao.Arquivo + ": " + ex.Message, ex);
                    }
                case TipoCertificado.A1ByteArray:
                    try
                    {
                        return new X509Certificate2(configuracao.ArrayBytesArquivo, configuracao.Senha);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Não foi possível abrir o certificado digital informado em bytes: " + ex.Message, ex);
                    }
                default:
                    var repositorio = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    repositorio.Open(OpenFlags.ReadOnly);
                    try
                    {
                        var encontrados = repositorio.Certificates.Find(X509FindType.FindBySerialNumber, configuracao.Serial ?? "", false);
                        if (encontrados.Count == 0)
                            throw new Exception("Certificado digital de número de série " + configuracao.Serial + " não encontrado no repositório do usuário");
                        return encontrados[0];
                    }
                    finally
                    {
                        repositorio.Close();
                    }
            }
        }
    }
}
