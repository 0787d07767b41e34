/*
 * Binds a barcode item's settings to a GTK panel whose widgets come from a Glade resource. The
 * constructor loads the layout and localizes its captions. Rebuild fills the combo boxes from
 * string properties of the Item entity, the BarCodeType values and the allowed text positions,
 * then copies the item's current settings into the widgets. The event handlers go the other way,
 * writing each edit back to the object returned by GetComponent. A change of barcode type
 * refreshes the data text and reloads the text positions, because the type decides which positions
 * are offered.
 */
using Warehouse.DocumentDesigner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cairo;
using Gdk;
using GLib;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Settings panel for a barcode item.
/// </summary>
internal sealed class BarCodeEditor : ComponentBinding<BarcodeItem>
{
	/// <summary>
	/// Panel root scrolled window.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ScrolledWindow scwRoot;
	#pragma warning restore 649

	/// <summary>
	/// Radio button with <see cref="BarcodeItem.SourceField" /> setting.
	/// </summary>
	#pragma warning disable 649
	[Widget] private RadioButton rbtnSourceField;
	#pragma warning restore 649

	/// <summary>
	/// Combo box with <see cref="BarcodeItem.SourceField" /> values.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ComboBox cboSourceField;
	#pragma warning restore 649

	/// <summary>
	/// Radio button with data setting.
	/// </summary>
	#pragma warning disable 649
	[Widget] private RadioButton rbtnData;
	#pragma warning restore 649

	/// <summary>
	/// Entry with data setting.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Entry txtData;
	#pragma warning restore 649

	/// <summary>
	/// Label with bar code type text.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Label lblType;
	#pragma warning restore 649

	/// <summary>
	/// Combo box with bar code type.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ComboBox cboType;
	#pragma warning restore 649

	/// <summary>
	/// Label with text position text.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Label lblTextPosition;
	#pragma warning restore 649

	/// <summary>
	/// Combo box with text position values.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ComboBox cboTextPosition;
	#pragma warning restore 649

	/// <summary>
	/// Check button with <see cref="P:Warehouse.Component.BarCodeSettings.UseChecksum" /> value.
	/// </summary>
	#pragma warning disable 649
	[Widget] private CheckButton chkUseChecksum;
	#pragma warning restore 649

	/// <summary>
	/// Label with font text.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Label lblFont;
	#pragma warning restore 649

	/// <summary>
	/// Font button.
	/// </summary>
	#pragma warning disable 649
	[Widget] private FontButton fontbutton;
	#pragma warning restore 649

	/// <summary>
	/// Label with font color text.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Label lblFontColor;
	#pragma warning restore 649

	/// <summary>
	/// Color button with font color.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ColorButton colorButtonFont;
	#pragma warning restore 649

	/// <summary>
	/// Label with back color text.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Label lblBackColor;
	#pragma warning restore 649

	/// <summary>
	/// Color button with back color.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ColorButton colorButtonBack;
	#pragma warning restore 649

	/// <summary>
	/// Label with bar color text.
	/// </summary>
	#pragma warning disable 649
	[Widget] private Label lblBarColor;
	#pragma warning restore 649

	/// <summary>
	/// Color button with bar color.
	/// </summary>
	#pragma warning disable 649
	[Widget] private ColorButton colorButtonBar;
	#pragma warning restore 649

	/// <summary>
	/// Initializes a new instance of the <see cref="BarCodeEditor" /> class.
	/// </summary>
	public BarCodeEditor()
	{
		// The Widget fields are filled by this Glade load, so it must come before
		// InitializeStrings, which sets text on them.
		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-653588638), StringDecoder.Decode(-653588703));
		InitializeStrings();
	}

	/// <summary>
	/// Gets widget to pack settings panel.
	/// </summary>
	/// <value>
	/// Widget to pack settings panel.
	/// </value>
	public override Widget GetWidget()
	{
		// The scrolled window is the root of the loaded layout, so packing it shows the whole
		// panel.
		return scwRoot;
	}

	/// <summary>
	/// Localizes controls.
	/// </summary>
	private void InitializeStrings()
	{
		// Captions set here replace whatever text the loaded layout gave these widgets.
		rbtnSourceField.Label = Translator.GetString(StringDecoder.Decode(-653588673), null);
		rbtnData.Label = Translator.GetString(StringDecoder.Decode(-653588795), null);
		lblType.SetText(Translator.GetString(StringDecoder.Decode(-653588783), null));
		lblTextPosition.SetText(Translator.GetString(StringDecoder.Decode(-653588755), null));
		chkUseChecksum.Label = Translator.GetString(StringDecoder.Decode(-653588752), null);
		lblFont.SetText(Translator.GetString(StringDecoder.Decode(-653588859), null));
		lblFontColor.SetText(Translator.GetString(StringDecoder.Decode(-653588847), null));
		lblBackColor.SetText(Translator.GetString(StringDecoder.Decode(-653588829), null));
		lblBarColor.SetText(Translator.GetString(StringDecoder.Decode(-653588811), null));
	}

	/// <summary>
	/// Initializes controls.
	/// </summary>
	public override void Rebuild()
	{
		// Source fields are found by reflection: only public string properties of Item whose names
		// start with a fixed prefix are listed. Each entry shows a formatted caption but carries
		// the bare property name, which is what SourceField stores and what SetSelection matches.
		cboSourceField.Load(from e in typeof(Warehouse.Business.Entities.Item).GetProperties()
			where e.Name.StartsWith(StringDecoder.Decode(-653588652)) && e.PropertyType == typeof(string)
			select new KeyValuePair<string, string>(string.Format(StringDecoder.Decode(-653587748), e.Name), e.Name), StringDecoder.Decode(-653588657), StringDecoder.Decode(-653586636), false);
		// An empty or null SourceField means the item prints its own data, so the data radio
		// button is chosen.
		if (string.IsNullOrEmpty(GetComponent().SourceField))
		{
			rbtnData.Active = true;
			// Toggle emits the toggled signal even when Active was already true, so toggled
			// handlers run on every Rebuild.
			rbtnData.Toggle();
		}
		else
		{
			// The combo is set before the radio button so that rbtnSourceField_Toggled, which
			// reads the combo's selection, writes this same field back.
			cboSourceField.SetSelection(GetComponent().SourceField);
			rbtnSourceField.Active = true;
			rbtnSourceField.Toggle();
		}
		BarCodeSettings barCodeSettings = GetComponent().Settings;
		txtData.Text = barCodeSettings.Data;
		// Text positions are loaded from the stored type, not from cboType, which is only filled
		// afterwards.
		LoadTextPositions();
		cboType.Load(from e in Enum.GetValues(typeof(BarCodeType)).Cast<BarCodeType>()
			select new KeyValuePair<string, BarCodeType>(e.ToString(), e), StringDecoder.Decode(-653588657), StringDecoder.Decode(-653586636), false);
		cboType.SetSelection(barCodeSettings.Type);
		chkUseChecksum.Active = barCodeSettings.UseChecksum;
		// The button shows a Pango font name built from the stored name and size, with bold and
		// italic always passed as false.
		fontbutton.SetFontName(FontConverter.GetPangoName(barCodeSettings.FontName, false, false, barCodeSettings.FontSize));
		// Settings hold Cairo colors, which ToGDKColor converts for the color buttons; the color
		// handlers convert back through ChooseColor.CairoColor.
		colorButtonFont.Color = barCodeSettings.FontColor.ToGDKColor();
		colorButtonBack.Color = barCodeSettings.BackColor.ToGDKColor();
		colorButtonBar.Color = barCodeSettings.BarColor.ToGDKColor();
	}

	/// <summary>
	/// Fills text position combo box and sets barcode settings text position according to barcode type.
	/// </summary>
	private void LoadTextPositions()
	{
		// The type is read from the settings, so callers must update it first, as cboType_Changed
		// does through SetBarcodeType.
		BarCodeType type = GetComponent().Settings.Type;
		switch ((int)type)
		{
		// For the type values 4 to 7, only None and Bottom are offered.
		case 4:
		case 5:
		case 6:
		case 7:
			cboTextPosition.Load(from e in new TextPosition[2]
				{
					TextPosition.None,
					TextPosition.Bottom
				}
				select new KeyValuePair<string, TextPosition>(GetTextPositionText(e), e), StringDecoder.Decode(-653588657), StringDecoder.Decode(-653586636), false);
			// A stored position that includes the Top flag is forced to Bottom, so the selection
			// exists in the short list; for example, Top | Bottom becomes Bottom. This writes to
			// the component, not just to the combo.
			if ((GetComponent().Settings.TextPosition & TextPosition.Top) != 0)
			{
				GetComponent().Settings.TextPosition = TextPosition.Bottom;
			}
			cboTextPosition.SetSelection(GetComponent().Settings.TextPosition);
			break;
		default:
			// Every other type lists all TextPosition values, and each one goes through
			// GetTextPositionText, which throws for any value it has no case for.
			cboTextPosition.Load(from e in Enum.GetValues(typeof(TextPosition)).Cast<TextPosition>()
				select new KeyValuePair<string, TextPosition>(GetTextPositionText(e), e), StringDecoder.Decode(-653588657), StringDecoder.Decode(-653586636), false);
			cboTextPosition.SetSelection(GetComponent().Settings.TextPosition);
			break;
		}
		// Only the types that take an optional checksum show the checkbox.
		chkUseChecksum.Visible = type == BarCodeType.Code39 || type == BarCodeType.Interleaved25;
	}

	/// <summary>
	/// Gets text position text.
	/// </summary>
	/// <param name="e">Text position.</param>
	/// <returns>Text position text.</returns>
	private static string GetTextPositionText(TextPosition e)
	{
		// Top | Bottom is matched as its own combined case; any value outside these four cases
		// raises ArgumentOutOfRangeException.
		switch (e)
		{
		case TextPosition.None:
			return Translator.GetString(StringDecoder.Decode(-653588924), null);
		case TextPosition.Top:
			return Translator.GetString(StringDecoder.Decode(-653588910), null);
		case TextPosition.Bottom:
			return Translator.GetString(StringDecoder.Decode(-653588884), null);
		case TextPosition.Top | TextPosition.Bottom:
			return Translator.GetString(StringDecoder.Decode(-653588869), null);
		default:
			throw new ArgumentOutOfRangeException(StringDecoder.Decode(-653588875));
		}
	}

	private void rbtnSourceField_Toggled(object e, EventArgs o)
	{
		// The nested assignment gives the combo the radio button's state and the entry the
		// opposite, so only the chosen input can be edited.
		txtData.Sensitive = !(cboSourceField.Sensitive = rbtnSourceField.Active);
		if (rbtnSourceField.Active)
		{
			// Choosing a source field clears the custom data flag, reapplies the current type
			// through SetBarcodeType and stores the selected property name.
			GetComponent().CustomData = false;
			GetComponent().SetBarcodeType(GetComponent().Settings.Type);
			GetComponent().SourceField = (string)cboSourceField.GetSelectedValue();
		}
		else
		{
			// An empty SourceField is what Rebuild later reads as the data mode.
			GetComponent().SourceField = string.Empty;
		}
	}

	private void cboSourceField_Changed(object e, EventArgs o)
	{
		// Each selection change stores the property name at once, with no separate commit step.
		GetComponent().SourceField = (string)cboSourceField.GetSelectedValue();
	}

	/// <summary>
	/// Losing focus ends editing, which raises EditingDone; the text is committed only then, not on
	/// each key.
	/// </summary>
	private void txtData_FocusOutEvent(object e, FocusOutEventArgs o)
	{
		txtData.FinishEditing();
	}

	private void txtData_KeyReleaseEvent(object e, KeyReleaseEventArgs o)
	{
		// Enter and keypad Enter end editing the same way focus loss does.
		if (o.Event.Key == Gdk.Key.Return || o.Event.Key == Gdk.Key.KP_Enter)
		{
			txtData.FinishEditing();
		}
	}

	private void txtData_EditingDone(object e, EventArgs o)
	{
		// The text is stored only while the data radio button is sensitive. Storing it also sets
		// CustomData, the opposite of what choosing a source field does.
		if (rbtnData.Sensitive)
		{
			GetComponent().CustomData = true;
			GetComponent().Settings.Data = txtData.Text;
		}
	}

	private void cboType_Changed(object e, EventArgs o)
	{
		// The entry is refreshed from the settings after SetBarcodeType, and the text positions
		// are reloaded because the allowed set depends on the new type.
		GetComponent().SetBarcodeType((BarCodeType)cboType.GetSelectedValue());
		txtData.Text = GetComponent().Settings.Data;
		LoadTextPositions();
	}

	private void cboTextPosition_Changed(object e, EventArgs o)
	{
		GetComponent().Settings.TextPosition = (TextPosition)cboTextPosition.GetSelectedValue();
	}

	private void chkUseChecksum_Toggled(object e, EventArgs o)
	{
		GetComponent().Settings.UseChecksum = chkUseChecksum.Active;
	}

	/// <summary>
	/// ConnectBefore runs this ahead of the button's default handler. RetVal = true at the end
	/// stops further handling of the release, leaving the application's font dialog as the one
	/// shown.
	/// </summary>
	[ConnectBefore]
	private void fontbutton_ButtonReleaseEvent(object e, ButtonReleaseEventArgs o)
	{
		using (FontChooserDialog dialog = new FontChooserDialog(new ObjectFont
		{
			Name = GetComponent().Settings.FontName,
			Size = GetComponent().Settings.FontSize
		}))
		{
			// Settings change only on OK. Name and size are stored, with the size cast to float,
			// while the bold and italic flags only shape the name shown on the button.
			if ((int)dialog.Run() == (int)ResponseType.Ok)
			{
				ObjectFont objectFont = dialog.GetEditedFont();
				GetComponent().Settings.FontName = objectFont.Name;
				GetComponent().Settings.FontSize = (float)objectFont.Size;
				fontbutton.SetFontName(FontConverter.GetPangoName(objectFont.Name, objectFont.Bold, objectFont.Italic, objectFont.Size));
			}
		}
		o.RetVal = true;
	}

	[ConnectBefore]
	private void colorButtonFont_ButtonReleaseEvent(object e, ButtonReleaseEventArgs o)
	{
		// The dialog starts from the stored font color. On OK, the Cairo color goes to the
		// settings and the GDK color to the button. The using block disposes the dialog on every
		// path.
		using (ChooseColor chooseColor = new ChooseColor(Translator.GetString(StringDecoder.Decode(-653588978), null), GetComponent().Settings.FontColor))
		{
			if (((DialogBase)chooseColor).DialogControl.Run() == (int)ResponseType.Ok)
			{
				GetComponent().Settings.FontColor = chooseColor.CairoColor;
				colorButtonFont.Color = chooseColor.Color;
			}
		}
		// As with the font button, RetVal = true ends handling of the release here.
		o.RetVal = true;
	}

	/// <summary>
	/// The Clicked signal runs the same dialog steps without setting RetVal, since its EventArgs
	/// carry none.
	/// </summary>
	private void colorButtonFont_Clicked(object e, EventArgs o)
	{
		using (ChooseColor chooseColor = new ChooseColor(Translator.GetString(StringDecoder.Decode(-653588978), null), GetComponent().Settings.FontColor))
		{
			if (((DialogBase)chooseColor).DialogControl.Run() == (int)ResponseType.Ok)
			{
				GetComponent().Settings.FontColor = chooseColor.CairoColor;
				colorButtonFont.Color = chooseColor.Color;
			}
		}
	}

	/// <summary>
	/// Same pattern for the background color: seeded from BackColor and written back only on OK.
	/// </summary>
	[ConnectBefore]
	private void colorButtonBack_ButtonReleaseEvent(object e, ButtonReleaseEventArgs o)
	{
		using (ChooseColor chooseColor = new ChooseColor(Translator.GetString(StringDecoder.Decode(-653588970), null), GetComponent().Settings.BackColor))
		{
			if (((DialogBase)chooseColor).DialogControl.Run() == (int)ResponseType.Ok)
			{
				GetComponent().Settings.BackColor = chooseColor.CairoColor;
				colorButtonBack.Color = chooseColor.Color;
			}
		}
		o.RetVal = true;
	}

	/// <summary>
	/// Same pattern for the bar color, stored in BarColor.
	/// </summary>
	[ConnectBefore]
	private void colorButtonBar_ButtonReleaseEvent(object e, ButtonReleaseEventArgs o)
	{
		using (ChooseColor chooseColor = new ChooseColor(Translator.GetString(StringDecoder.Decode(-653588940), null), GetComponent().Settings.BarColor))
		{
			if (((DialogBase)chooseColor).DialogControl.Run() == (int)ResponseType.Ok)
			{
				GetComponent().Settings.BarColor = chooseColor.CairoColor;
				colorButtonBar.Color = chooseColor.Color;
			}
		}
		o.RetVal = true;
	}
}
