/*
 * Lists POS terminal operators with name and password columns and lets the user create, edit and
 * delete them in the shared ChooseEdit dialog. Setup reads the New, Edit, Delete, Import and
 * Export rights, hides the group, import and export buttons, and builds the grid. New and Edit
 * open EditNewOperPOS, commit the operator it returns on OK, and refresh the list. Delete passes
 * through DeleteSelectedEntities, using the prompts and the delete for each operator defined here.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
    public class ChooseEditOperPOS : ChooseEdit<OperatorPOS, EmptyGroup>
	{
		public override string[] SelectedEntitiesText
		{
			// One string per selected operator, taken from its Name.
			get { return SelectedItems.Select(sel => sel.Name).ToArray(); }
		}
		
		public override string KeyForKeyboardBingdings
		{
			get { return "editOperPOS"; }
		}
		
		public ChooseEditOperPOS() { Initialize(); }

		public ChooseEditOperPOS(bool pickMode, string filter) : base(filter)
		{
			this.pickMode = pickMode;
			Initialize();
		}
		
		protected override void InitializeForm()
		{
			base.InitializeForm();
			//dialog icon
			Gtk.Image image = FormHelper.LoadImage("Icons.VATGroup16.png");
			dlgChooseEdit.Icon = image.Pixbuf;
			image.Show();
			image = FormHelper.LoadImage("Icons.VATGroup32.png");
			algDialogIcon.Add(image);
			image.Show();
			
			//Access modes
			newAllowed    = BusinessDomain.RestrictionTree.HasAccess("mnuEditOperPOSbtnNew");
			editAllowed   = BusinessDomain.RestrictionTree.HasAccess("mnuEditOperPOSbtnEdit");
			deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditOperPOSbtnDelete");
			btnGroups.Visible = false;
			btnImport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditOperPOSbtnImport");
			btnExport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditOperPOSbtnExport");
			btnImport.Visible=false;
			btnExport.Visible=false;
			dlgChooseEdit.HeightRequest = 440;
			dlgChooseEdit.WidthRequest = 610;
			
			InitializeFormStrings();
			InitializeGrid();
		}
		
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			dlgChooseEdit.Title = Translator.GetString("Operators POS terminals");
		}
		
		protected override void InitializeGrid()
		{
			base.InitializeGrid();

			ColumnController cc = new ColumnController();
			// The password column shows Passw as stored. Passw is also a filter property, so typed
			// text can match a password.
			Column col = new Column(Translator.GetString("Name"), "Name", 0.1, "Name");
			col.MinWidth = 70;
			cc.Add(col);

			col = new Column(Translator.GetString("Password"), "Passw", 0.2, "Passw");
			col.MinWidth = 70;
			cc.Add(col);

			grid.ColumnController = cc;
			btnGroups.Active = false;
			btnGroups.Visible = false;
			// Set the visibility and sensitivity of Group column
			btnGroups_Toggled(null, null);
		}
		
		protected override void GetAllEntities()
		{
			// Loads every operator and lets the filter search Name and Passw, the two shown
			// columns.
			entities = OperatorPOS.GetAll();
			entities.FilterProperties.Add("Name");
			entities.FilterProperties.Add("Passw");
		}

		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
			int focusedRow = grid.FocusedRow;
			// A negative index means no row has focus, so there is nothing to edit.
			if (focusedRow < 0) return;
			
			selectedId = entities[focusedRow].Id;
			
			using (new DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				// The dialog receives the list's own OperatorPOS object. On OK its panel writes
				// the entered values into that same object before CommitChanges.
				using (EditNewOperPOS dlg = new EditNewOperPOS(entities[focusedRow]))
				{
					// Cancel returns here, so neither the commit nor the refresh runs.
					if ((ResponseType)dlg.Run() != ResponseType.Ok) return;
					dlg.GetOperatorPOS().CommitChanges();
				}
				OnEntitiesChanged();
			}
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
			// Cleared so that only a committed new operator sets the selection.
			selectedId = null;
			
			using (new DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewOperPOS dlg = new EditNewOperPOS(null))
				{
					if ((ResponseType)dlg.Run() != ResponseType.Ok) return;
					OperatorPOS op = dlg.GetOperatorPOS();
					// The Id comes from the object that CommitChanges returns.
					selectedId = op.CommitChanges().Id;
				}
				// The refresh runs inside the same DbMasterScope as the commit.
				OnEntitiesChanged();
			}
		}
		
		protected override void btnDelete_Clicked (object o, EventArgs args)
		{
			DeleteSelectedEntities();
		}
		
		protected override bool DeleteEntity(OperatorPOS entity)
		{
        	selectedId = entity.Id;
        	// Only a Restricted answer keeps the operator and shows the error. Every other
        	// DeletePermission value falls through to OperatorPOS.Delete.
        	if (OperatorPOS.RequestDelete(entity.Id) == DeletePermission.Restricted) 
			{
				MessageError.ShowDialog(string.Format(Translator.GetString("Cannot delete record \"{0}\"!"), entity.Name) , 
				                        "Icons.CompanyRecord16.png", ErrorSeverity.Error, null);
				return false;
			}
			else OperatorPOS.Delete(entity.Id);
			return true;
		}
		
		protected override bool AskDeleteSingleEntity (OperatorPOS entity)
		{
			// True only when the user confirms with OK.
			using (MessageOkCancel mok = new MessageOkCancel(
				Translator.GetString("Delete operator"), 
				 "Icons.CompanyRecord16.png",
				String.Format(Translator.GetString("Do you want to delete the operator \"{0}\" ?"), 
				              entity.Name),
			 "Icons.Delete32.png"))	
			return (ResponseType)mok.Run() == ResponseType.Ok;
		}
		
		protected override bool AskDeleteMultipleEntities(int count)
		{
			// The prompt includes count, the number of selected operators.
			using (MessageOkCancel mok = new MessageOkCancel(
				Translator.GetString("Delete operators"), 
				"Icons.CompanyRecord16.png",
					String.Format(Translator.GetString("Do you want to delete selected {0} operators ?"), 
				              count),
				"Icons.Delete32.png"))	
			return (ResponseType)mok.Run() == ResponseType.Ok;
		}
		
		protected override void OnEntitiesChanged(int? groupId = null)
		{
			base.OnEntitiesChanged(groupId);
		}				
	}
}
