/*
 * Shows a modal prompt naming an item and collects the characters of a scanned card from key
 * presses. Each printable key without Ctrl or Alt is appended to a buffer and restarts a debounce
 * timer. The dialog answers Ok once the timer fires or Enter is pressed, provided the buffer holds
 * at least 8 characters; a shorter buffer is discarded and a retry message is shown. The caller
 * then reads the result with GetScannedCode.
 */
using System;
using System.Text;
using Gdk;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.AdvancedOperations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

partial class ScanCardDialog : DialogBase
{
	readonly Item item;
	WrapLabel labelMessage;
	/// <summary>
	/// Holds the characters of the scan in progress and survives until a timeout with too few
	/// characters clears it.
	/// </summary>
	readonly StringBuilder str = new StringBuilder ();
	DebounceHelper Debouncer;

	public ScanCardDialog (Item item)
	{
		this.item = item;
		Initialize ();
	}

	public override Dialog DialogControl {
		get {
			return dlgScanCard;
		}
	}

	protected override bool SaveDialogSettings {
		get {
			return false;
		}
	}

	public string GetScannedCode ()
	{
		return str.ToString ();
	}

	protected override void InitializeForm ()
	{
		ComponentHelper.LoadLocalGlade (this, "ScanCardDialog", EmbeddedResourceNames._Dialogs_ScanCardDialogForm_glade);
		dlgScanCard.Icon = FormHelper.LoadImage (Resources.imgIco32_Tag).Pixbuf;
		dlgScanCard.Title = Translator.GetString ("Scan Card");
		dlgScanCard.KeyPressEvent += HandleKeyPress;
		btnCancel.Clicked += (object sender, EventArgs e) => dlgScanCard.Respond (ResponseType.Cancel);
		labelMessage = new WrapLabel {
			Markup = (string) new PangoStyle {
				Size = PangoStyle.TextSize.XLarge,
				Text = Translator.GetString ("Scan Card To")
			},
			HorizontalAlignment = HorizontalAlignment.Center
		};
		labelMessage.Show ();
		algMessage.Add (labelMessage);
		lblMainMessage.SetText (item.Name);
		lblStatus.SetText (Translator.GetString ("Waiting for scan..."));
		btnCancel.SetChildImage (FormHelper.LoadImage (Resources.imgIco22_Cancel));
		base.InitializeForm ();
		InitializeFormStrings ();
		// The debounce helper calls Debounce_Timeout after a wait of 100 that each Signal
		// restarts, so input arriving in quick succession stays in one scan.
		Debouncer = new GtkDebounceHelper (Debounce_Timeout, 100);
		// Starts the timer right away, so an empty buffer is rejected with the retry message even
		// if no key is pressed.
		Debouncer.Signal ();
	}

	/// <summary>
	/// Connecting before the default handlers lets the dialog see keys before its widgets act on
	/// them.
	/// </summary>
	[GLib.ConnectBefore]
	void HandleKeyPress (object sender, KeyPressEventArgs e)
	{
		var key = e.Event.Key;
		if (key == Gdk.Key.KP_Enter || key == Gdk.Key.Return) {
			// Enter ends the scan at once: the pending timer is stopped and the buffer is checked
			// without waiting.
			Debouncer.Stop ();
			Debounce_Timeout ();
			return;
		}

		var c = (char)Gdk.Keyval.ToUnicode ((uint)key);
		// Keys without a Unicode character, such as Shift or the arrow keys, map to '\0' and are
		// ignored.
		if (c == '\0') {
			return;
		}

		if ((e.Event.State & (KeyShortcuts.ControlModifier | KeyShortcuts.AltModifier)) != (ModifierType)0) {
			return;
		}

		str.Append (c);
		Debouncer.Signal ();
		lblStatus.SetText (Translator.GetString ("Scanning..."));
	}

	void Debounce_Timeout ()
	{
		if (str.Length < 8) {
			str.Clear ();
			lblStatus.SetText (Translator.GetString ("Scan unrecognized, try again..."));
			return;
		}
		// For example, 8 buffered characters give Ok and 7 are discarded; the buffer is kept so
		// GetScannedCode can return it.
		dlgScanCard.Respond (ResponseType.Ok);
	}
	
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings ();
		btnCancel.SetChildLabelText (Translator.GetString ("Cancel"), false);
	}
}
