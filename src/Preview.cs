using System.Windows.Forms;

namespace rennolix
{
    /// <summary>
    /// Janela de visualização do PDF gerado (DANFE)
    /// </summary>
    public class Preview : Form
    {
        private readonly WebBrowser navegador;

        public Preview(string caminhoPDF, string titulo)
        {
            Text = titulo;
            WindowState = FormWindowState.Maximized;
            navegador = new WebBrowser();
            navegador.Dock = DockStyle.Fill;
            Controls.Add(navegador);
            navegador.Navigate(caminhoPDF);
        }
    }
}
