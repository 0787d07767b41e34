/*
 * Edits whether a form has a page header and a page footer through two check buttons. Rebuild
 * ticks each box when the matching section exists. Ticking a box creates a section of the matching
 * appearance, holding a translated placeholder text box. Unticking it sets the section to null,
 * which discards its contents.
 */
using Glade;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data.DataBinding;
using Warehouse.DocumentDesigner;
using Gtk;
using VBox = Gtk.VBox;

sealed class SectionFlagsEditor : ComponentBinding <Form>
{
	[Widget]
	private VBox vboxRoot;
	[Widget]
	private CheckButton chkHeader;
	[Widget]
	private CheckButton chkFooter;

	public SectionFlagsEditor()
	{
		ComponentHelper.LoadLocalGlade (this, "Document_Designer.Controls.SheetProperties.glade", "vboxRoot");
		this.InitializeStrings ();
	}

	public override Widget GetWidget()
	{
		return this.vboxRoot;
	}

	public override void Rebuild()
	{
		// A box's state mirrors only whether the section is non-null. Its contents are not
		// inspected.
		this.chkHeader.Active = this.GetComponent ().PageHeader != null;
		this.chkFooter.Active = this.GetComponent ().PageFooter != null;
	}

	private void InitializeStrings()
	{
		this.chkHeader.Label = Translator.GetString ("SectionRegion.Header");
		this.chkFooter.Label = Translator.GetString ("SectionRegion.Footer");
	}

	private void chkHeader_Toggled(object sender, System.EventArgs e)
	{
		if (((CheckButton) sender).Active) {
			// An existing header is kept, so a repeated toggle does not replace content the user
			// already edited.
			if (this.GetComponent ().PageHeader == null) {
				var s = new PageSection();
				s.SectionType = Section.Appearance.AsPageHeader;
				s.Children.Add(new PlaceholderTextBox() { Text = Translator.GetString("SectionRegion.Header") });
				this.GetComponent ().PageHeader = s;
			}
		} else {
			// Clearing the check drops the whole header section. Ticking again builds a fresh
			// placeholder rather than restoring it.
			this.GetComponent ().PageHeader = null;
		}
	}

	private void chkFooter_Toggled(object sender, System.EventArgs e)
	{
		if (((CheckButton) sender).Active) {
			// As with the header, a footer already present is left untouched.
			if (this.GetComponent ().PageFooter == null) {
				var s = new PageSection();
				// The footer section is given the AsPageFooter appearance.
				s.SectionType = Section.Appearance.AsPageFooter;
				s.Children.Add(new PlaceholderTextBox() { Text = Translator.GetString("SectionRegion.Footer") });
				this.GetComponent ().PageFooter = s;
			}
		} else {
			this.GetComponent ().PageFooter = null;
		}
	}
}
