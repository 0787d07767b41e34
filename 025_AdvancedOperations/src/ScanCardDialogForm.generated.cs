using Gdk;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

#pragma warning disable 169, 219
partial class ScanCardDialog: DialogBase
{
	[Widget]
	Dialog dlgScanCard;

	[Widget]
	Label lblMainMessage;

	[Widget]
	Label lblStatus;

	[Widget]
	Alignment algMessage;

	[Widget]
	Button btnCancel;
}
