// Stand-in for WPFJanela (WPFJanela): a plain WPF window with a title, Esc to close and a grid as its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPFJanela
{
    public class Janela : Window
    {
        public Janela()
        {
            GradeConteudo = new Grid();
            Content = GradeConteudo;
            KeyDown += (s, e) =>
            {
                if (EscSai && e.Key == Key.Escape)
                    Close();
            };
        }

        public string TituloJanelaBarra
        {
            get { return Title; }
            set { Title = value; }
        }

        public bool EscSai { get; set; }

        public Grid GradeConteudo { get; }
    }
}
