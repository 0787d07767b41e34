/*
 * Lists Proekt records in a chooser dialog built on ChooseEdit, with Code and Name columns, and
 * lets the user add, edit and delete them. InitializeForm applies icons, the user's rights and the
 * dialog size before building the grid from GetAllEntities. New and edit run an EditNewProekt
 * dialog inside a DbMasterScope and commit and refresh only on OK. Deletion is confirmed first and
 * skipped for projects reported as in use.
 */
namespace Warehouse.Presentation.Dialogs
{
	using System;
	using System.Data;
	using System.Linq;

	using Glade;
	using Gtk;

	using Warehouse.Business.Entities;
	using Warehouse.Component;
	using Warehouse.Component.ListView;
	using Warehouse.Business;
	using Warehouse.Data;
	
	public class ChooseEditProekt : ChooseEdit<Proekt, EmptyGroup>
	{
		public override string[] SelectedEntitiesText 
		{
			get 
			{ 
				// Returns the Name of each selected project, in the order SelectedItems yields
				// them.
				return this.SelectedItems.Select(sel => sel.Name).ToArray();
			}
		}

		public override string KeyForKeyboardBingdings 
		{
			get 
			{
				return "editProekt"; 
			}
		}
		
		public ChooseEditProekt() : base()
		{			
			Initialize();	
		}
		
		/// <summary>
		/// pickMode is assigned before Initialize so it is in place during initialization; filter
		/// is handed to the base constructor.
		/// </summary>
		public ChooseEditProekt(bool pickMode, string filter) : base(filter)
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
			// Rights come from the restriction tree under the mnuEditProekt keys and fill the base
			// flags for new, edit and delete.
			this.newAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditProektbtnNew");
			this.editAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditProektbtnEdit");
			this.deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditProektbtnDelete");
			//Not used
			this.btnGroups.Visible = false;
			this.btnImport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditProektbtnImport");
			this.btnExport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditProektbtnExport");
			this.btnImport.Visible = false;
			this.btnExport.Visible = false;
            this.dlgChooseEdit.HeightRequest = 440;
            this.dlgChooseEdit.WidthRequest = 610;
			// Runs after the base form and icons exist, so the title and grid are applied to built
			// widgets.
			InitializeFormStrings();	
			InitializeGrid();						
		}
		
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			dlgChooseEdit.Title = Translator.GetString("Projects");
		}
		
		protected override void InitializeGrid()
		{
			base.InitializeGrid();
			ColumnController columnController = new ColumnController();
			Column column = new Column(Translator.GetString("Code"), "Code", 0.1, "Code");
			column.MinWidth = 70;
			columnController.Add(column);			
			column = new Column(Translator.GetString("Name"), "Name", 0.2, "Name");
			column.MinWidth = 70;
			columnController.Add(column);
			grid.ColumnController = columnController;
			// Toggled fires only on a real change of Active, so the handler is invoked directly to
			// apply the off state in every case.
			btnGroups.Active = false;
			btnGroups_Toggled(null, null);
		}
		
		protected override void GetAllEntities()
		{
			// Loads every project; filtering matches on Code and Name.
			entities = Proekt.GetAll();
			entities.FilterProperties.Add("Code");
			entities.FilterProperties.Add("Name");
		}
		
		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
			int index = grid.FocusedRow;
			// No focused row gives -1 and the click is ignored.
			if (index < 0) return;
			// Stored before the dialog runs, so it keeps this project's Id even after a cancel.
			selectedId = entities[index].Id;
			using (new Warehouse.Data.DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewProekt dlg = new EditNewProekt(entities[index]))
				{
					ResponseType response = (ResponseType) dlg.Run();
					// An early return still disposes the dialog and scope but skips commit and
					// OnEntitiesChanged.
					if (response != ResponseType.Ok) return;
					dlg.GetProekt().CommitChanges();
				}
				OnEntitiesChanged();
			}
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
			// Reset so a cancelled creation leaves no old Id; a committed one sets it to the new
			// project's Id.
			selectedId = null;
			using (new Warehouse.Data.DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewProekt dlg = new EditNewProekt(null))
				{
					ResponseType response = (ResponseType) dlg.Run();
					if (response != ResponseType.Ok) return;
					selectedId = dlg.GetProekt().CommitChanges().Id;
				}
				OnEntitiesChanged();
			}
		}
		
		protected override void btnDelete_Clicked(object o, EventArgs args)
		{
			DeleteSelectedEntities();
		}	
		
		protected override bool DeleteEntity(Proekt entity)
		{
		    // Set before the check, so selectedId names this project whether it is deleted or
		    // refused.
		    selectedId = entity.Id;
			// InUse shows an error naming the project and returns false; every other permission
			// result deletes it and returns true.
			if (Proekt.RequestDelete(entity.Id) == Warehouse.Data.DeletePermission.InUse)
			{
				MessageError.ShowDialog(string.Format(Translator.GetString("Cannot delete record \"{0}\"!"), entity.Name), "Icons.CompanyRecord16.png", ErrorSeverity.Error, null);
				return false;	
			}	
			else Proekt.Delete(entity.Id);
			return true;
		}
		
		protected override bool AskDeleteSingleEntity(Proekt entity)
		{
			using (MessageOkCancel message = new MessageOkCancel(Translator.GetString("Delete project"), "Icons.CompanyRecord16.png",
				string.Format(Translator.GetString("Do you want to delete project \"{0}\" ?"), entity.Name), "Icons.Delete32.png"))
			{
				// True only for OK; any other response means the project stays.
				return (ResponseType) message.Run() == ResponseType.Ok;
			}
		}
		
		protected override bool AskDeleteMultipleEntities(int count)
		{
			using (MessageOkCancel message = new MessageOkCancel(Translator.GetString("Delete projects"), "Icons.CompanyRecord16.png",
				string.Format(Translator.GetString("Do you want to delete selected {0} projects ?"), count), "Icons.Delete32.png"))
			{
				// count fills the message, e.g. 2 gives "delete selected 2 projects".
				return (ResponseType) message.Run() == ResponseType.Ok;
			}
		}
		
		protected override void btnImport_Clicked(object o, EventArgs args)
		{
		
		}
		
		protected override void btnExport_Clicked(object o, EventArgs args)
		{
			string xmlRoot = Translator.GetString("Projects");
			FormHelper.ExportData<Proekt>(xmlRoot, entities.ToDataTable(false), "proekt", false);
		}
				
		protected override void OnEntitiesChanged(Nullable<int> groupId = null)
		{
			base.OnEntitiesChanged (groupId);			
		}
	}
}
