/*
 * Binds a TextBox to a Glade form. The form sets the text's source (literal text or a field) and
 * its format (literal or conditional), plus trimming, wrapping and font. Rebuild copies the
 * component's state into the widgets. During that copy it detaches change handlers, so that only
 * the explicit toggle calls write back to the component. Widget events then write user edits to
 * the component. A PropertyChanged subscription, moved along by SetComponent, pushes Text and
 * Format changes made elsewhere back into the entries.
 */
using Warehouse.DocumentDesigner;
using System;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component.Documenting;
using Warehouse.Presentation.Dialogs;
using ListStore=Gtk.ListStore;
using Warehouse.Component;
using System.Collections.Generic;

sealed class TextBoxEditor : ComponentBinding<TextBox>
{
	[Widget] private Gtk.Label lblTextFrame;
	[Widget] private Gtk.Table tableTextBox;

	[Widget] private Gtk.RadioButton rbnSourceField;
	[Widget] private Gtk.ComboBox cboSourceField;

	[Widget] private Gtk.RadioButton rbnText;
	[Widget] private Gtk.Entry txtText;
	[Widget] private Gtk.Button btnMultiline;

	[Widget] private Gtk.Label lblFormatFrame;

	[Widget] private Gtk.RadioButton rbnSourceFormat;
	[Widget] private Gtk.ComboBox cboSourceFormat;

	[Widget] private Gtk.RadioButton rbnFormat;
	[Widget] private Gtk.Entry txtFormat;
	[Widget] private Gtk.Button btnFormatHelp;


	[Widget] private Gtk.Label lblTrimming;
	[Widget] private Gtk.ComboBox cboTrimming;
	[Widget] private Gtk.CheckButton chkWrap;
	[Widget] private Gtk.Label lblFont;
	[Widget] private Gtk.FontButton fontButton;
	
	public TextBoxEditor()
	{
		ComponentHelper.LoadLocalGlade(this);
		InitializeTexts();
	}

	public override Widget GetWidget()
	{
		return tableTextBox;
	}

	public override TextBox GetComponent()
	{
		return base.GetComponent();
	}

	public override void SetComponent(TextBox value)
	{
		// Moves the subscription from the old component to the new one, so only the current
		// component updates the entries.
		if (GetComponent() != null) {
			GetComponent().PropertyChanged -= OnFormDrawablePropertyChanged;
		}
		base.SetComponent(value);
		if (GetComponent() != null) {
			GetComponent().PropertyChanged += OnFormDrawablePropertyChanged;
		}
	}

	public override void Rebuild() {
		var fields = new List<KeyValuePair<string,string>>();
		var formats = new List<KeyValuePair<string,string>>();
		// Both the field combo and the format combo are filled from the same field list.
		BuildFieldOptions (out fields, out formats, null);
		
		cboSourceField.Load(fields, keyValues:true);
		cboSourceField.SetEllipsize(Pango.EllipsizeMode.End);
		cboSourceFormat.Load(fields, keyValues: true);

		// The handler is detached while the radio state is set from the model. The explicit call
		// afterward then fixes sensitivity and writes SourceField once: the selected value when
		// the field option is active, or null when the text option is active.
		rbnSourceField.Toggled -= RbnSourceFieldOnToggled;
		if (GetComponent().SourceField == null)
		{
			rbnText.Active = true;
		}
		else
		{
			cboSourceField.SetSelection(GetComponent().SourceField);
			rbnSourceField.Active = true;
		}
		rbnSourceField.Toggled += RbnSourceFieldOnToggled;
		RbnSourceFieldOnToggled(null,null);

		txtText.Text = GetComponent().UnformattedText;
		// Removing the handler before adding it keeps repeated Rebuild calls from stacking several
		// help handlers.
		btnFormatHelp.Clicked -= BtnFormatHelpOnClicked;
		btnFormatHelp.Clicked += BtnFormatHelpOnClicked;

		// Same pattern as for the source field, except that turning the conditional format off
		// stores an empty string instead of null.
		rbnSourceFormat.Toggled -= RbnSourceFormatOnToggled;
		if (string.IsNullOrEmpty(GetComponent().SourceFormat))
		{
			rbnFormat.Active = true;
		}
		else
		{
			cboSourceFormat.SetSelection(GetComponent().SourceFormat);
			rbnSourceFormat.Active = true;
		}
		rbnSourceFormat.Toggled += RbnSourceFormatOnToggled;
		RbnSourceFormatOnToggled(null,null);

		txtFormat.Text = GetComponent().Format;

		// Setting the selection and the check state with handlers detached keeps Rebuild from
		// writing the same values straight back to the component.
		cboTrimming.Changed -= OnCboTrimmingChanged;
		cboTrimming.SetSelection(GetComponent().Trimming);
		cboTrimming.Changed += OnCboTrimmingChanged;

		chkWrap.Toggled -= OnChkWrapToggled;
		chkWrap.Active = GetComponent().Wrap;
		chkWrap.Toggled += OnChkWrapToggled;

		fontButton.SetFontName (FontConverter.GetPangoName (GetComponent().Font));
	}

	private void InitializeTexts()
	{
		lblTextFrame.SetText (Translator.GetString ("Message"));
		rbnText.Label = Translator.GetString ("Text");
		rbnSourceField.Label = Translator.GetString ("Field");
		lblFormatFrame.SetText (Translator.GetString ("Format"));
		rbnFormat.Label = Translator.GetString ("Format");
		rbnSourceFormat.Label = Translator.GetString ("Conditional");

		lblTrimming.SetText (Translator.GetString ("Text trimming"));
		
		// Each label is paired with its TextTrimming value, so OnCboTrimmingChanged can cast the
		// selected value back to the enum.
		var trimmings = new[]
		{
			new KeyValuePair<string, TextTrimming>(Translator.GetString ("None", "Functions"), TextTrimming.None),
			new KeyValuePair<string, TextTrimming>(Translator.GetString ("Character"), TextTrimming.Character),
			new KeyValuePair<string, TextTrimming>(Translator.GetString ("Word"), TextTrimming.Word),
			new KeyValuePair<string, TextTrimming>(Translator.GetString ("EllipsisCharacter"), TextTrimming.EllipsisCharacter),
			new KeyValuePair<string, TextTrimming>(Translator.GetString ("EllipsisWord"), TextTrimming.EllipsisWord),
			new KeyValuePair<string, TextTrimming>(Translator.GetString ("EllipsisPath"), TextTrimming.EllipsisPath)
		};
		
		cboTrimming.Load(trimmings, keyValues:true);

		chkWrap.Label = Translator.GetString("Wrap text");

		lblFont.SetText (Translator.GetString ("Font"));
	}
	
	private void OnFormDrawablePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Only UnformattedText and Format are mirrored. Other property changes do not touch the
		// widgets.
		switch (e.PropertyName)
		{
			case nameof(TextBox.UnformattedText):
			{
				txtText.Text = GetComponent().UnformattedText;
				break;
			}
			case nameof(TextBox.Format):
			{
				txtFormat.Text = GetComponent().Format;
				break;
			}
		}
	}

	private void RbnSourceFieldOnToggled (object sender, EventArgs e)
	{
		// The combo is enabled with the field option, and the entry and multiline button are
		// enabled with the text option.
		cboSourceField.Sensitive = rbnSourceField.Active;
		txtText.Sensitive = rbnText.Active;
		btnMultiline.Sensitive = rbnText.Active;
	
		if (rbnSourceField.Active) {
			GetComponent().SourceField = (string)cboSourceField.GetSelectedValue();
		}
		else {
			GetComponent().SourceField = null;
		}
	}

	private void cboSourceField_Changed(object sender, EventArgs e) {
		// Selection changes made while rebuilding are ignored, so loading the combo does not
		// overwrite the model.
		if (IsRebuilding) {
			return;
		}
		GetComponent().SourceField = (string)cboSourceField.GetSelectedValue();
		
	}

	private void cboSourceFormat_Changed(object sender, EventArgs e) {
		if (IsRebuilding) {
			return;
		}
		GetComponent().SourceFormat = (string)cboSourceFormat.GetSelectedValue();
		
	}

	private void txtText_FocusOutEvent(object sender, FocusOutEventArgs args)
	{			
		// Losing focus or pressing either Enter key ends editing. That raises EditingDone, which
		// copies the entry into the component's Text.
		txtText.FinishEditing();
	}

	private void txtText_EditingDone(object sender, EventArgs e)
	{
		var formDrawable = GetComponent();
		if (formDrawable != null) {
			formDrawable.Text = txtText.Text;
		}
	}

	private void txtText_KeyReleaseEvent(object sender, KeyReleaseEventArgs args)
	{
		switch (args.Event.Key)
		{
			case Gdk.Key.Return:
			case Gdk.Key.KP_Enter:
				txtText.FinishEditing();
				break;
		}
				
	}

	private void RbnSourceFormatOnToggled(object sender, EventArgs e)
	{
		// The assignment inside the expression enables the conditional combo and disables the
		// format entry together, or the reverse.
		txtFormat.Sensitive = !(cboSourceFormat.Sensitive = rbnSourceFormat.Active);
	
		if (rbnSourceFormat.Active) {
			GetComponent().SourceFormat = (string)cboSourceFormat.GetSelectedValue();
		}
		else {
			GetComponent().SourceFormat = string.Empty;
		}
	}	

	private void txtFormat_FocusOutEvent(object sender, FocusOutEventArgs args)
	{			
		txtFormat.FinishEditing();
	}

	private void txtFormat_KeyReleaseEvent(object sender, KeyReleaseEventArgs args)
	{
		switch (args.Event.Key)
		{
			case Gdk.Key.Return:
			case Gdk.Key.KP_Enter:
				txtFormat.FinishEditing();
				break;
		}					
	}

	private void txtFormat_EditingDone(object sender, EventArgs e)
	{
		// The typed format is written only while rbnFormat is sensitive.
		if (rbnFormat.Sensitive)
		{
			var formDrawable = GetComponent();
			if (formDrawable != null) {
				formDrawable.Format = txtFormat.Text;
			}
		}
		
	}

	private void btnMultiline_Clicked(object sender, EventArgs e)
	{
		using (var dialog = new ChooseMessage(GetComponent().Text))
		{
			ResponseType option = (ResponseType)dialog.Run();
			if (option == ResponseType.Ok)
			{
				// The entry shows only the first line of the message, while the component's Text
				// receives the whole multi-line message.
				txtText.Text = FirstLine(dialog.Message);
				GetComponent().Text = dialog.Message;
			}
		}
	}

	private void BtnFormatHelpOnClicked(object sender, EventArgs e)
	{
		// Static help text that lists sample format strings and their results.
		var helpMessage = @"{0} => 123
{0:F2} => 123.00
{0:C2} => $123.00
{0:X2} => 7B
{0:0.00;seropos;negatief} => 123,00 = seropos
{0:0.00;seropos;negatief} => 0 = negatief
{0:0.00} => blank

dd => day
mm => month
yyyy => year

day = {0} (jan,feb,mar)

html = said{0}</br>Hallo" + Environment.NewLine + Environment.NewLine +
			               @"More information: 
https://msdn.microsoft.com/en-us/library/eht9yft8(v=vs.110).aspx";

		Message.ShowDialog(Translator.GetString("Help"), null, helpMessage, "Help", MessageButtons.Close);
	}

	private void OnCboTrimmingChanged(object sender, EventArgs e)
	{
		GetComponent().Trimming = (TextTrimming)cboTrimming.GetSelectedValue();
	}

	private void OnChkWrapToggled(object sender, EventArgs e)
	{
		GetComponent().Wrap = chkWrap.Active;
	}

	/// <summary>
	/// ConnectBefore runs this handler before the button's default handling. Setting RetVal to true
	/// marks the event as handled, so the application's own FontChooserDialog replaces the stock
	/// font picker.
	/// </summary>
	[GLib.ConnectBefore]
	private void fontButton_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
	{
		using (var dialog = new FontChooserDialog (GetComponent().Font)) {
			if (dialog.Run () == ResponseType.Ok) {
				GetComponent().Font = dialog.GetEditedFont ();
				fontButton.SetFontName (FontConverter.GetPangoName (GetComponent().Font));
			}
		}
		args.RetVal = true;
	}
}
