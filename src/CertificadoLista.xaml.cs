/*
 * Lists the current user's personal-store certificates that are valid when the control loads, and
 * copies the one the user picks into a public result object. The constructor fills the list once.
 * A double-click or the Return key on a row walks up to its ListViewItem, maps it back to its
 * Certificado, and copies its fields into retCertDigital. An Escape keystroke is then sent, and
 * the caller reads retCertDigital afterwards.
 */
namespace rennolix
{
	public partial class CertificadoLista : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Only the two row handlers write this, so it keeps its initial values if no row is
		/// chosen.
		/// </summary>
		public retornoCertDigital retCertDigital = new retornoCertDigital();

		public CertificadoLista()
		{
			InitializeComponent();
			CarregaGrid();
		}

		private void CarregaGrid()
		{
			System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
			try
			{
				string nome = string.Empty;
				// OpenExistingOnly makes Open throw rather than create a missing store; the
				// finally block still closes it.
				store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
				System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificados = store.Certificates;
				// Passing true for validOnly keeps only certificates that are currently within
				// their validity period and pass validation.
				certificados = certificados.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByTimeValid, System.DateTime.Now, true);
				listView.Items.Clear();
				System.Collections.Generic.List<Certificado> lista = new System.Collections.Generic.List<Certificado>();
				foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 cert in certificados)
				{
					nome = cert.GetName();
					// Keeps the text after the first colon, so "CN=ACME:123" gives "123"; with no
					// colon, IndexOf returns -1 and the whole name is kept.
					nome = nome.Substring(nome.IndexOf(":") + 1, nome.Length - (nome.IndexOf(":") + 1));
					Certificado item = new Certificado();
					item.NomeCertificado = cert.Subject;
					item.CNPJ = nome;
					item.NumeroSerie = cert.SerialNumber;
					item.Emissao = cert.GetEffectiveDateString();
					item.Vencimento = cert.GetExpirationDateString();
					lista.Add(item);
				}
				listView.ItemsSource = lista;
			}
			finally
			{
				store.Close();
			}
		}

		private void listView_MouseDoubleClick(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.Controls.ListView origem = e.Source as System.Windows.Controls.ListView;
			if (origem != null)
			{
				System.Windows.DependencyObject elemento = (System.Windows.DependencyObject)e.OriginalSource;
				// Climbs from the element actually hit, such as a cell's text, to its row; a click
				// outside any row reaches null and returns without sending Escape.
				while (elemento != null && !(elemento is System.Windows.Controls.ListViewItem))
				{
					elemento = System.Windows.Media.VisualTreeHelper.GetParent(elemento);
				}
				if (elemento == null)
				{
					return;
				}
				Certificado selecionado = (Certificado)listView.ItemContainerGenerator.ItemFromContainer(elemento);
				retCertDigital.NomeCertificado = selecionado.NomeCertificado;
				retCertDigital.NumeroSerie = selecionado.NumeroSerie;
				retCertDigital.CNPJ = selecionado.CNPJ;
				retCertDigital.DataInicio = selecionado.Emissao;
				retCertDigital.DataExpira = selecionado.Vencimento;
			}
			// Escape is still sent when the event source is not a ListView, leaving retCertDigital
			// unchanged.
			System.Windows.Forms.SendKeys.Send("{ESC}");
		}

		private void listView_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		private void listView_KeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Only Return selects, so arrow keys and other keys keep their normal list behaviour.
			if (e.Key != System.Windows.Input.Key.Return)
			{
				return;
			}
			System.Windows.Controls.ListView origem = e.Source as System.Windows.Controls.ListView;
			if (origem != null)
			{
				System.Windows.DependencyObject elemento = (System.Windows.DependencyObject)e.OriginalSource;
				while (elemento != null && !(elemento is System.Windows.Controls.ListViewItem))
				{
					elemento = System.Windows.Media.VisualTreeHelper.GetParent(elemento);
				}
				if (elemento == null)
				{
					return;
				}
				Certificado selecionado = (Certificado)listView.ItemContainerGenerator.ItemFromContainer(elemento);
				retCertDigital.NomeCertificado = selecionado.NomeCertificado;
				retCertDigital.NumeroSerie = selecionado.NumeroSerie;
				retCertDigital.CNPJ = selecionado.CNPJ;
				retCertDigital.DataInicio = selecionado.Emissao;
				retCertDigital.DataExpira = selecionado.Vencimento;
			}
			System.Windows.Forms.SendKeys.Send("{ESC}");
		}

		/// <summary>
		/// The row model bound to the list; the dates are display strings already formatted by the
		/// certificate methods.
		/// </summary>
		public class Certificado
		{
			public string NomeCertificado
			{
				get;
				set;
			}
			public string CNPJ
			{
				get;
				set;
			}
			public string Emissao
			{
				get;
				set;
			}
			public string Vencimento
			{
				get;
				set;
			}
			public string NumeroSerie
			{
				get;
				set;
			}
		}
	}
}
