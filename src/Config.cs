using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace rennolix
{
    /// <summary>
    /// Arquivo de configurações da DLL (rennolix.config): pares chave/valor gravados em XML
    /// <configuracoes><item chave="..." valor="..."/></configuracoes>
    /// </summary>
    public class Config
    {
        private readonly string arquivo;
        private readonly Dictionary<string, string> valores;

        private Config(string arquivo, Dictionary<string, string> valores)
        {
            this.arquivo = arquivo;
            this.valores = valores;
        }

        /// <summary>
        /// Abre o arquivo de configurações, criando-o vazio quando ainda não existe
        /// </summary>
        public static Config CreateOrLoad(string path)
        {
            if (!File.Exists(path))
            {
                Config novo = new Config(path, new Dictionary<string, string>());
                novo.Save();
                return novo;
            }
            return new Config(path, XDocument.Load(path).Root.Elements("item")
                .ToDictionary(item => (string)item.Attribute("chave"), item => (string)item.Attribute("valor")));
        }

        /// <summary>
        /// Guarda o valor como texto (enumeradores pelo nome)
        /// </summary>
        public void Set(string key, object value)
        {
            valores[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lê o valor convertido para T (enumeradores pelo nome ou pelo número); a chave ausente devolve o padrão
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            string valor;
            if (!valores.TryGetValue(key, out valor))
                return defaultValue;
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), valor, true);
            return (T)Convert.ChangeType(valor, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Grava o arquivo de configurações
        /// </summary>
        public void Save()
        {
            new XDocument(new XElement("configuracoes", valores.Select(v =>
                new XElement("item", new XAttribute("chave", v.Key), new XAttribute("valor", v.Value))))).Save(arquivo);
        }
    }
}
