using System.Security.Cryptography.X509Certificates;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

/// <summary>A certificate of this computer's personal store, as the HTTPS server binds it by thumbprint.</summary>
sealed class X509CertificateDescription
{
	public string Thumbprint { get; set; }
	public string FriendlyName { get; set; }
}

/// <summary>
/// Lists the certificates of the personal stores (the user's, then the computer's) and answers Ok
/// with the one chosen.
/// </summary>
sealed class ChooseX509Certificate : DialogBase
{
	readonly Dialog dialog;
	readonly TreeView list;
	readonly ListStore store = new ListStore (typeof (string), typeof (string));

	public ChooseX509Certificate ()
	{
		dialog = new Dialog { Title = Translator.GetString ("Choose a certificate"), BorderWidth = 6, WidthRequest = 450, HeightRequest = 300 };
		foreach (StoreLocation location in new [] { StoreLocation.CurrentUser, StoreLocation.LocalMachine }) {
			var certificates = new X509Store (StoreName.My, location);
			certificates.Open (OpenFlags.ReadOnly);
			foreach (X509Certificate2 certificate in certificates.Certificates)
				store.AppendValues (string.IsNullOrEmpty (certificate.FriendlyName) ? certificate.Subject : certificate.FriendlyName, certificate.Thumbprint);
			certificates.Close ();
		}
		list = new TreeView (store) { HeadersVisible = false };
		list.AppendColumn (string.Empty, new CellRendererText (), "text", 0);
		var scroll = new ScrolledWindow { ShadowType = ShadowType.In };
		scroll.Add (list);
		dialog.VBox.PackStart (scroll, true, true, 0);
		dialog.VBox.ShowAll ();
		dialog.AddButton (Stock.Cancel, ResponseType.Cancel);
		dialog.AddButton (Stock.Ok, ResponseType.Ok);
		Initialize ();
	}

	public override Dialog DialogControl => dialog;

	/// <summary>The chosen certificate, or null when none is selected.</summary>
	public X509CertificateDescription SelectedItem
	{
		get
		{
			if (!list.Selection.GetSelected (out TreeIter row))
				return null;
			return new X509CertificateDescription { FriendlyName = (string) store.GetValue (row, 0), Thumbprint = (string) store.GetValue (row, 1) };
		}
	}
}
