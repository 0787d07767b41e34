/*
 * Lets the user pick how a section appears: standard, as page footer, as page header, or as page
 * overlay. The constructor loads the Glade table, sets the label, fills the combo, and only then
 * attaches the change handler. Rebuild selects the section's current appearance, and the handler
 * writes the user's choice back unless a rebuild is in progress.
 */
using System.Collections.Generic;
using Glade;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;
using Gtk;

sealed class SectionTypeEditor : ComponentBinding <Section>
{
	[Widget]
	private Gtk.Table tableSection;
	[Widget]
	private ComboBox cboSectionType;
	[Widget]
	private Label lblSectionType;

	public SectionTypeEditor()
	{
		ComponentHelper.LoadLocalGlade (this, "Document_Designer.Controls.SectionProperties.glade", "tableSection");
		this.InitializeFormStrings();
		this.InitializeSectionBehavior();

		// The handler is attached after the combo is filled, so loading the store does not write
		// into the component.
		cboSectionType.Changed += this.cboType_Changed;
	}

	public override Widget GetWidget()
	{
		return this.tableSection;
	}

	public override void Rebuild()
	{
		cboSectionType.SetSelection(this.GetComponent ().SectionType);
	}

	#region InitializeForm

	private void InitializeFormStrings()
	{
		this.lblSectionType.SetText(Translator.GetString ("SectionProperties.lblSectionType"));
	}

	private void cboType_Changed(object sender, System.EventArgs e)
	{
		// Rebuild's SetSelection also raises Changed. Checking IsRebuilding keeps that
		// programmatic change from being written back as a user edit.
		if (!this.IsRebuilding) {
			this.GetComponent ().SectionType = (Section.Appearance) cboSectionType.GetSelectedValue ();
		}
	}

	private void InitializeSectionBehavior()
	{
		var secAppStore = new KeyValuePair <string, Section.Appearance>[]
		{
			new KeyValuePair <string, Section.Appearance> (Translator.GetString("SectionProperties.Standart"), Section.Appearance.Standart),
			new KeyValuePair <string, Section.Appearance> (Translator.GetString("SectionProperties.AsPageFooter"), Section.Appearance.AsPageFooter),
			new KeyValuePair <string, Section.Appearance> (Translator.GetString("SectionProperties.AsPageHeader"), Section.Appearance.AsPageHeader),
			new KeyValuePair <string, Section.Appearance> (Translator.GetString("SectionProperties.AsPageOverlay"), Section.Appearance.AsPageOverlay)
		};

		// Each pair holds the translated text as Key and the enum as Value. Loading with "Value"
		// first makes the enum the selected value that cboType_Changed casts, with the text shown.
		cboSectionType.Load(secAppStore, "Value", "Key");
	}

	#endregion
}
