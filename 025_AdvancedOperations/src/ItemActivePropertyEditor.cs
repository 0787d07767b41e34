/*
 * Supplies an item property editor, registered as a Mono.Addins extension, that shows a disabled
 * checkbox that is always checked, beside a fixed label. The widget is built on the first read of
 * EditorWidget and reused afterwards. Load ignores its value, so nothing stored on the item
 * changes what is shown.
 */
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Mono.Addins;
using System;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Widgets;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/ItemPropertyEditor")]
internal sealed class ItemActivePropertyEditor : ItemPropertyEditor
{
	private Gtk.HBox box;

	public override Guid TypeId { get { return ItemPropertyHandler.PropertyGuid; } }
	public override string Name { get { return Translator.GetString("Rezercarea mărfii în timpul inventarului"); } }
	public override Gtk.Widget NameWidget { get { return null; } }
	public override Gtk.Widget EditorWidget
	{
		get
		{
			EnsureWidget();
			return box;
		}
	}

	private void EnsureWidget()
	{
		// Returning early keeps repeated EditorWidget reads from building and returning a second
		// box.
		if (box != null)
			return;

		this.box = new Gtk.HBox();
		this.box.PackStart(new Gtk.CheckButton { Sensitive = false, Active = true }, false, true, 0);
		this.box.PackStart(
			new Gtk.Label(Translator.GetString("Se pot recepționa mărfurile în timpul listelor de inventar simple")) { Xalign = 0 }, 
			true, 
			true, 
			0
		);
		// GTK widgets start hidden, so without ShowAll the packed checkbox and label would not
		// appear.
		this.box.ShowAll();
	}

	public override void Load(ItemProperty value)
	{ }
}
