/*
 * Lists the saved quick barcode print setups in a one-column grid that can be filtered by name.
 * New, edit and delete actions go through QuickBarcodePrintDialog. Each action records the
 * affected setup id in selectedId before OnEntitiesChanged reloads the list, so the grid can
 * reselect that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;

namespace Warehouse.BarcodePrinter.Dialogs
{
	public class ChooseEditQuickBarcodePrintSetup : Warehouse.Presentation.Dialogs.ChooseEdit<Entities.QuickBarcodePrintSetup>
	{
		public ChooseEditQuickBarcodePrintSetup(bool pickMode = false, long? setupId = null) : base()
		{
			this.pickMode = pickMode;
			Initialize();
			// The row with the given setup id is selected when the grid is loaded; if that id is
			// not in the list, the first row is.
			selectedId = setupId;
		}

		#region Properties
		
		public override string[] SelectedEntitiesText { get { return SelectedItems.Select(o=>o.Name).ToArray(); } }
		#endregion
		protected override void InitializeForm()
		{
			base.InitializeForm();
			FormHelper.LoadImageFor(dlgChooseEdit, "barcode_scanner_48x48x32.png");
			var image = FormHelper.LoadImage("barcode_scanner_24x24x32.png");
			algDialogIcon.Add(image);
			image.Show();
			InitializeFormStrings();
			btnGroups.Visible = false;
			btnImport.Visible = false;
			btnExport.Visible = false;
			InitializeGrid();
		}

		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			dlgChooseEdit.Title = Translator.GetString("Barcode printing policies");
			btnNew.SetChildLabelText(Translator.GetString("New", "Barcode printing policy")+ "...");
		}
		
		protected override void InitializeGrid()
		{
			base.InitializeGrid();
			grid.ColumnController = new ColumnController {
				new Column(Translator.GetString("Name"), "Name", 0.8, "Name") { MinWidth = 100 },
			};
			btnGroups.Active = false;   //grid will be refrshed
			// The toggle handler is called directly with null sender and arguments, so it must not
			// rely on them.
			btnGroups_Toggled(null, null);
		}
		
		protected override void GetAllEntities(string filterType)
		{
			// The filter type is ignored; every setup is loaded, and text filtering matches only
			// the Name property.
			entities = new BindingListModel<Entities.QuickBarcodePrintSetup>(Entities.QuickBarcodePrintSetup.GetAll()) {FilterProperties = { "Name" }};
			grid.Model = entities;
		}

		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
			// A negative focused row means nothing is focused. A row past the end of the model is
			// caught below, and the click is ignored in both cases.
			int curRow = grid.FocusedRow;
			if (curRow < 0) return;
			Entities.QuickBarcodePrintSetup item;
			try {
				item = entities[curRow];
			} catch (ArgumentOutOfRangeException) {
				return;
			}
			// Set before the dialog runs, so the row stays selected when the dialog is cancelled;
			// after OK, the id comes from the committed entity.
			selectedId = item.Id;
			using (var dialog = new QuickBarcodePrintDialog(item)) {
				if ((ResponseType)dialog.Run() != ResponseType.Ok) return;

				var edited = dialog.CollectSetup().CommitChanges();
				selectedId = edited.Id;
			}
			OnEntitiesChanged();
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
			// Cleared first, so a cancelled creation leaves no particular setup chosen; after OK,
			// the new setup's id is used.
			selectedId = null;
			using (QuickBarcodePrintDialog addDialog = new QuickBarcodePrintDialog(null)) {
				if ((ResponseType)addDialog.Run() != ResponseType.Ok) return;
				
				var newWh = addDialog.CollectSetup().CommitChanges();
				selectedId = newWh.Id;
			}
			OnEntitiesChanged();
		}

		protected override bool DeleteEntity(Entities.QuickBarcodePrintSetup entity, Dictionary<DeletePermission, bool> state)
		{
			// The permission state is not consulted; each entity passed in is deleted and reported
			// as deleted.
			selectedId = entity.Id;
			entity.Delete();
			return true;
		}
		
		protected override bool AskDeleteSingleEntity(Entities.QuickBarcodePrintSetup entity)
		{
			using (var dialog = new Warehouse.Presentation.Dialogs.MessageOkCancel(Translator.GetString("Delete"), "barcode_scanner_24x24x32.png", string.Format(Translator.GetString("Delete barcode printing policy {0}?"), entity.Name), "warning_32x32.png")) {
				return (ResponseType)dialog.Run() == ResponseType.Ok;
			}
		}
		
		protected override bool AskDeleteMultipleEntities(int count)
		{
			using (var dialog = new Warehouse.Presentation.Dialogs.MessageOkCancel(Translator.GetString("Delete selected policies"), "barcode_scanner_24x24x32.png", string.Format(Translator.GetString("Delete {0} policies?"), count), "warning_32x32.png")) {
				return (ResponseType)dialog.Run() == ResponseType.Ok;
			}
		}
	}
}
