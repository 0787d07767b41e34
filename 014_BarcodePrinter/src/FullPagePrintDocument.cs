/*
 * Prints a form edge to edge on one sheet: margins are zeroed, full-page mode is set, and the page
 * count is fixed at one after the base setup.
 */
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Gtk;

internal sealed class FullPagePrintDocument : GtkFormPrintDocument
{
	public FullPagePrintDocument(Form form) : base(form)
	{
		SetDefaultMargins(0, 0, 0, 0, Unit.Pixel);
		UseFullPage = true;
	}

	protected override void OnBeginPrint(PrintContext context)
	{
		base.OnBeginPrint(context);
		NPages = 1;
	}
}
