/*
 * Binds a QR code item to a Glade-loaded property panel. Rebuild copies the item's source field,
 * literal data and error-correction level into the widgets. The toggle, change and edit handlers
 * write the user's choices back onto the item. The two radio buttons choose between taking data
 * from a field and typing it, and only one of the combo and the entry is enabled at a time.
 */
using System.Collections.Generic;
using Glade;
using Pango;
using QRCoder;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.DocumentDesigner;
using Gtk;

sealed class QrCodeDataEditor : ComponentBinding <QRCodeItem>
{
	[Widget]
	private ScrolledWindow scwRoot;
	[Widget]
	private RadioButton rbtnSourceField;
	[Widget]
	private ComboBox cboSourceField;
	[Widget]
	private RadioButton rbtnData;
	[Widget]
	private Entry txtData;
	[Widget]
	private Label lblEccLevel;
	[Widget]
	private ComboBox cboEccLevel;

	public QrCodeDataEditor()
	{
		ComponentHelper.LoadLocalGlade (this, "Document_Designer.Controls.QRCodeProperties.glade", "scwRoot");
		this.InitializeStrings ();
	}

	public override Gtk.Widget GetWidget()
	{
		return this.scwRoot;
	}

	private void InitializeStrings()
	{
		this.rbtnSourceField.Label = Translator.GetString ("QRCodeProperties.SrcField");
		this.rbtnData.Label = Translator.GetString ("QRCodeProperties.Data");
		this.lblEccLevel.SetText (Translator.GetString ("QRCodeProperties.EccLevel"));
	}

	public override void Rebuild()
	{
		// BuildFieldOptions fills both lists, but only the first one feeds the combo, with the
		// item's SourceField as the preselected key.
		List <KeyValuePair <string, string>> fields;
		List <KeyValuePair <string, string>> otherFields;
		this.BuildFieldOptions (out fields, out otherFields, null);
		this.cboSourceField.Load (fields, "Key", "Value", this.GetComponent ().SourceField);
		this.cboSourceField.SetEllipsize (EllipsizeMode.End);
		// An empty or null SourceField means the data was typed, so the data radio is chosen.
		// Otherwise the field radio is chosen. Toggle emits the toggled signal even if Active was
		// already set.
		if (string.IsNullOrEmpty (this.GetComponent ().SourceField)) {
			this.rbtnData.Active = true;
			this.rbtnData.Toggle ();
		} else {
			this.rbtnSourceField.Active = true;
			this.rbtnSourceField.Toggle ();
		}
		this.txtData.Text = this.GetComponent ().Data;
		this.cboEccLevel.Load (new[] {
			new KeyValuePair <QRCodeGenerator.ECCLevel, string>(QRCodeGenerator.ECCLevel.L, Translator.GetString ("QRCodeProperties.EccLevel.L", "(7%)")),
			new KeyValuePair <QRCodeGenerator.ECCLevel, string>(QRCodeGenerator.ECCLevel.M, Translator.GetString ("QRCodeProperties.EccLevel.M", "(15%)")),
			new KeyValuePair <QRCodeGenerator.ECCLevel, string>(QRCodeGenerator.ECCLevel.Q, Translator.GetString ("QRCodeProperties.EccLevel.Q", "(25%)")),
			new KeyValuePair <QRCodeGenerator.ECCLevel, string>(QRCodeGenerator.ECCLevel.H, Translator.GetString ("QRCodeProperties.EccLevel.H", "(30%)")),
		}, "Key", "Value", this.GetComponent ().EccLevel);
	}		

	private void rbtnSourceField_Toggled(object sender, System.EventArgs e)
	{
		// The chained assignment sets the combo's sensitivity to the field radio's state and the
		// entry's to the opposite. For example, Active true makes the combo editable and the entry
		// greyed out.
		this.txtData.Sensitive = !(this.cboSourceField.Sensitive = this.rbtnSourceField.Active);
		if (this.rbtnSourceField.Active) {
			// In field mode Data becomes a fixed marker string, and the actual value is named by
			// SourceField, taken from the combo's current selection.
			this.GetComponent ().Data = "[%PLACEHOLDER%]";
			this.GetComponent ().SourceField = (string) this.cboSourceField.GetSelectedValue ();
		} else {
			this.GetComponent ().SourceField = string.Empty;
		}
	}

	private void cboSourceField_Changed(object sender, System.EventArgs e)
	{
		this.GetComponent ().SourceField = (string) this.cboSourceField.GetSelectedValue ();
	}

	private void txtData_FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
	{
		this.txtData.FinishEditing ();
	}

	private void txtData_KeyReleaseEvent(object o, Gtk.KeyReleaseEventArgs args)
	{
		var key = args.Event.Key;
		if ((key == Gdk.Key.Return) || (key == Gdk.Key.KP_Enter)) {
			this.txtData.FinishEditing ();
		}
	}

	private void txtData_EditingDone(object sender, System.EventArgs e)
	{
		// Typed text reaches the item only while rbtnData is sensitive.
		if (this.rbtnData.Sensitive) {
			this.GetComponent ().Data = this.txtData.Text;
		}
	}

	private void cboType_Changed(object sender, System.EventArgs e)
	{
		// The selected value is one of the four ECCLevel keys loaded in Rebuild. The entry is then
		// refreshed from the item's Data.
		this.GetComponent ().EccLevel = (QRCodeGenerator.ECCLevel) this.cboEccLevel.GetSelectedValue ();
		this.txtData.Text = this.GetComponent ().Data;
	}
}
