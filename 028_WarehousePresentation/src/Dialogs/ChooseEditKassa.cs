/*
 * Lists Kassa records in a chooser dialog built on ChooseEdit and lets the user add, edit and
 * delete them. InitializeForm sets icons, reads the user's rights, sizes the dialog and then
 * builds the grid, whose rows come from GetAllEntities. New and edit open an EditNewKassa dialog
 * inside a DbMasterScope, commit only on an OK response and then call OnEntitiesChanged. Deletion
 * asks for confirmation and refuses records reported as in use.
 */
namespace Warehouse.Presentation.Dialogs
{
	using System;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;

	using Glade;
	using Gtk;

	using Warehouse.Business.Entities;
	using Warehouse.Component;
	using Warehouse.Component.ListView;
	using Warehouse.Business;
	using Warehouse.Data;
	
	public class ChooseEditKassa : ChooseEdit<Kassa, EmptyGroup>
	{
		/// <summary>
		/// Returns the Name of each selected item, in the order SelectedItems yields them.
		/// </summary>
		public override string[] SelectedEntitiesText 
		{
			get 
			{ 
				return this.SelectedItems.Select(sel => sel.Name).ToArray();
			}
		}

		public override string KeyForKeyboardBingdings 
		{
			get 
			{
				return "editKassa"; 
			}
		}
		
		public ChooseEditKassa() : base()
		{			
			Initialize();	
		}
		
		/// <summary>
		/// pickMode is assigned before Initialize runs, so the value is already set during
		/// initialization; filter goes to the base constructor.
		/// </summary>
		public ChooseEditKassa(bool pickMode, string filter) : base(filter)
		{			
			this.pickMode = pickMode;
			Initialize();					
		}
		
		protected override void InitializeForm()
		{
			base.InitializeForm();
			Image image;
			image = FormHelper.LoadImage("Icons.VATGroup16.png");
			this.dlgChooseEdit.Icon = image.Pixbuf;	
			image.Show();
			image = FormHelper.LoadImage("Icons.VATGroup32.png");
			this.algDialogIcon.Add(image);
			image.Show();
			// Each right is read from the restriction tree by its menu key and stored in the base
			// class flags for creating, editing and deleting.
			this.newAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditKassabtnNew");
			this.editAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditKassabtnEdit");
			this.deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditKassabtnDelete");
			//Not used
			this.btnGroups.Visible = false;
			this.btnImport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditKassabtnImport");
			this.btnExport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditKassabtnExport");
			this.btnImport.Visible = false;
			this.btnExport.Visible = false;
            this.dlgChooseEdit.HeightRequest = 440;
            this.dlgChooseEdit.WidthRequest = 610;
			// Strings and grid are set up last, after the base form and the icon widgets exist.
			InitializeFormStrings();	
			InitializeGrid();						
		}
		
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			dlgChooseEdit.Title = Translator.GetString("Case");
		}
		
		protected override void InitializeGrid()
		{
			base.InitializeGrid();
			ColumnController columnController = new ColumnController();
			Column column = new Column(Translator.GetString("Code"), "Code", 0.1, "Code");
			column.MinWidth = 40;
			columnController.Add(column);			
			column = new Column(Translator.GetString("Name"), "Name", 0.2, "Name");
			column.MinWidth = 80;
			columnController.Add(column);
			
			// Maps the byte Fiscal property to display text: a record with Fiscal 0 shows the
			// translated "Nofiscal", one with 1 shows "Fiscal".
			var statusDict = new Dictionary<byte, string>();
			statusDict.Add(0, Translator.GetString("Nofiscal"));
			statusDict.Add(1, Translator.GetString("Fiscal"));
			var statusCell = new CellTextLookup<Byte>("Fiscal");
			statusCell.Lookup = statusDict;
			column = new Column(Translator.GetString("Case type"), statusCell, 0.1, null);
			column.MinWidth = 60;
			columnController.Add(column);
			
			grid.ColumnController = columnController;
			// GTK raises Toggled only when Active actually changes, so the handler is also called
			// directly to run its off-state logic even when the button was already off.
			btnGroups.Active = false;
			btnGroups_Toggled(null, null);
		}
		
		protected override void GetAllEntities()
		{
			// Loads every Kassa and lets the list filter match on Code and Name.
			entities = Kassa.GetAll();
			entities.FilterProperties.Add("Code");
			entities.FilterProperties.Add("Name");
		}
		
		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
			// A value of -1 means no row has focus, and the click then does nothing.
			int index = grid.FocusedRow;
			if (index < 0) return;
			// Set before the dialog opens, so it holds this record's Id even if the edit is
			// cancelled.
			selectedId = entities[index].Id;
			using (new Warehouse.Data.DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewKassa dlg = new EditNewKassa(entities[index]))
				{
					ResponseType response = (ResponseType) dlg.Run();
					// Returning on Cancel or close still disposes the dialog and the scope, but
					// skips the commit and the refresh.
					if (response != ResponseType.Ok) return;
					dlg.GetKassa().CommitChanges();
				}
				OnEntitiesChanged();
			}
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
			// Cleared first so a cancelled dialog leaves no stale Id; after a commit it holds the
			// new record's Id.
			selectedId = null;
			using (new Warehouse.Data.DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewKassa dlg = new EditNewKassa(null))
				{
					ResponseType response = (ResponseType) dlg.Run();
					if (response != ResponseType.Ok) return;
					selectedId = dlg.GetKassa().CommitChanges().Id;
				}
				OnEntitiesChanged();
			}
		}
		
		protected override void btnDelete_Clicked(object o, EventArgs args)
		{
			DeleteSelectedEntities();
		}	
		
		protected override bool DeleteEntity(Kassa entity)
		{
		    // Recorded before the check, so selectedId points at this entity whether or not
		    // deletion succeeds.
		    selectedId = entity.Id;
			// Only InUse blocks deletion, showing an error that names the record and returning
			// false; any other permission deletes the record and returns true.
			if (Kassa.RequestDelete(entity.Id) == Warehouse.Data.DeletePermission.InUse)
			{
				MessageError.ShowDialog(string.Format(Translator.GetString("Cannot delete record \"{0}\"!"), entity.Name), "Icons.CompanyRecord16.png", ErrorSeverity.Error, null);
				return false;	
			}	
			else Kassa.Delete(entity.Id);
			return true;
		}
		
		protected override bool AskDeleteSingleEntity(Kassa entity)
		{
			using (MessageOkCancel message = new MessageOkCancel(Translator.GetString("Remove cash"), 
			            "Icons.CompanyRecord16.png",
						string.Format(Translator.GetString("Do you want to delete cash \"{0}\" ?"), entity.Name),
						"Icons.Delete32.png"))
			{
				// Only an OK response confirms; Cancel or closing the message counts as no.
				return (ResponseType) message.Run() == ResponseType.Ok;
			}
		}
		
		protected override bool AskDeleteMultipleEntities(int count)
		{
			using (MessageOkCancel message = new MessageOkCancel(Translator.GetString("Remove cashiers"),
			            "Icons.CompanyRecord16.png",			            
						string.Format(Translator.GetString("Do you want to delete selected {0} cashiers ?"), count),
						"Icons.Delete32.png"))
			{
				// count fills the placeholder, so for example 3 selected items gives "delete
				// selected 3 cashiers".
				return (ResponseType) message.Run() == ResponseType.Ok;
			}
		}
		
		
		protected override void btnImport_Clicked(object o, EventArgs args)
		{
		
		}
		
		protected override void btnExport_Clicked(object o, EventArgs args)
		{
			string xmlRoot = Translator.GetString("Cashiers");
			FormHelper.ExportData<Kassa>(xmlRoot, entities.ToDataTable(false), "kassa", false);
		}
		
		protected override void OnEntitiesChanged(Nullable<int> groupId = null)
		{
			base.OnEntitiesChanged (groupId);			
		}
	}
}
