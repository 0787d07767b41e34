/*
 * Lists information cards in a grid with code, name and owner columns, and lets the user create,
 * edit and delete them through the shared ChooseEdit dialog. InitializeForm sets the icons, reads
 * the New, Edit, Delete, Import and Export rights, and hides the group, import and export buttons.
 * It then builds the strings and the grid. GetAllEntities loads every card and names the
 * properties the filter searches. New and Edit open an EditNewInfKart dialog, commit its card on
 * OK and refresh the list. Delete hands off to DeleteSelectedEntities, and the overrides here
 * supply the confirmation prompts and the delete for each card.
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
    public class ChooseEditInfKart : ChooseEdit<InfKart, EmptyGroup>
	{
		public override string[] SelectedEntitiesText
		{
			// Builds the display text of the current selection from each selected card's Name, one
			// string per item.
			get { return SelectedItems.Select(sel => sel.Name).ToArray(); }
		}

		public override string KeyForKeyboardBingdings
		{
			get { return "editInfKart"; }
		}		
		
		public ChooseEditInfKart() { Initialize(); }

		public ChooseEditInfKart(bool pickMode, string filter) : base(filter)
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
			newAllowed    = BusinessDomain.RestrictionTree.HasAccess("mnuEditInfKartbtnNew");
			editAllowed   = BusinessDomain.RestrictionTree.HasAccess("mnuEditInfKartbtnEdit");
			deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditInfKartbtnDelete");
			btnGroups.Visible = false;
			btnImport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditInfKartbtnImport");
			btnExport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditInfKartbtnExport");
			btnImport.Visible=false;
			btnExport.Visible=false;
			// Requests a dialog size of 610 by 440.
			dlgChooseEdit.HeightRequest = 440;
			dlgChooseEdit.WidthRequest = 610;
			
			// Strings and grid are built last, after the access flags and button states are set.
			InitializeFormStrings();
			InitializeGrid();
		}
		
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			dlgChooseEdit.Title = Translator.GetString("Information cards");
		}
		
		protected override void InitializeGrid()
		{
			base.InitializeGrid();

			ColumnController cc = new ColumnController();
			// Each column binds to an InfKart property by name. The three property names here are
			// the same ones added to FilterProperties in GetAllEntities.
			Column col = new Column(Translator.GetString("Code"), "CodKart", 0.1, "CodKart");
			col.MinWidth = 50;
			cc.Add(col);

			col = new Column(Translator.GetString("Name"), "Name", 0.2, "Name");
			col.MinWidth = 70;
			cc.Add(col);

			col = new Column(Translator.GetString("Owner"), "PartnerName", 0.2, "PartnerName");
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
			// Replaces the whole entity list with every card from InfKart.GetAll. The filter then
			// matches typed text against code, name and owner.
			entities = InfKart.GetAll();
			entities.FilterProperties.Add("CodKart");
			entities.FilterProperties.Add("Name");
			entities.FilterProperties.Add("PartnerName");
		}

		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
			// A negative FocusedRow means no row has focus, so nothing is edited.
			int focusedRow = grid.FocusedRow;
			if (focusedRow < 0) return;
			
			// selectedId is set before the dialog runs, so it keeps this card's Id whether the
			// user confirms or cancels.
			selectedId = entities[focusedRow].Id;
			
			// The edit dialog, the commit and the list refresh all run inside one DbMasterScope,
			// which is disposed when the block ends.
			using (new DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewInfKart dlg = new EditNewInfKart(entities[focusedRow]))
				{
					// Any answer other than OK returns at once and leaves both using blocks, so
					// nothing is committed and OnEntitiesChanged is skipped.
					if ((ResponseType)dlg.Run() != ResponseType.Ok) return;
					dlg.GetInfKart().CommitChanges();
				}
				// Reached only after a commit; reloads the list through the base class.
				OnEntitiesChanged();
			}
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
			// Cleared first, so a cancelled New leaves no Id from an earlier edit.
			selectedId = null;
			
			using (new DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewInfKart dlg = new EditNewInfKart(null))
				{
					if ((ResponseType)dlg.Run() != ResponseType.Ok) return;
					// CommitChanges returns the saved card, and its Id is stored in selectedId.
					selectedId = dlg.GetInfKart().CommitChanges().Id;
				}
				OnEntitiesChanged();
			}
		}
		
		protected override void btnDelete_Clicked (object o, EventArgs args)
		{
			DeleteSelectedEntities();
		}
		
		protected override bool DeleteEntity(InfKart entity)
		{
        	// The Id is stored before the permission check, so selectedId points at this card
        	// whether or not it is deleted.
        	selectedId = entity.Id;
        	// A Restricted, Denied or NoPermission answer shows an error and keeps the card; any other answer deletes it.
        	DeletePermission permission = InfKart.RequestDelete(entity.Id);
        	if (permission == DeletePermission.Restricted || permission == DeletePermission.Denied || permission == DeletePermission.NoPermission) 
			{
				MessageError.ShowDialog(string.Format(Translator.GetString("Cannot delete record \"{0}\"!"), entity.Name) , 
				                        "Icons.CompanyRecord16.png", ErrorSeverity.Error, null);
				// False reports this card as not deleted; the true below follows InfKart.Delete.
				return false;
			}
			else InfKart.Delete(entity.Id);
			return true;
		}
		
		protected override bool AskDeleteSingleEntity (InfKart entity)
		{
			// Returns true only when the user answers OK. The message box is disposed by the using
			// statement.
			using (MessageOkCancel mok = new MessageOkCancel(
				Translator.GetString("Delete card information"), 
				 "Icons.CompanyRecord16.png",
				String.Format(Translator.GetString("Do you want to delete card information \"{0}\" ?"), 
				              entity.Name),
			 "Icons.Delete32.png"))	
			return (ResponseType)mok.Run() == ResponseType.Ok;
		}
		
		/// <summary>
		/// count is the number of selected cards and is inserted into the prompt. Returns true only
		/// on OK.
		/// </summary>
		protected override bool AskDeleteMultipleEntities(int count)
		{
			using (MessageOkCancel mok = new MessageOkCancel(
				Translator.GetString("Delete information cards"), 
				"Icons.CompanyRecord16.png",
					String.Format(Translator.GetString("Do you want to delete selected {0} informations cards ?"), 
				              count),
				"Icons.Delete32.png"))	
			return (ResponseType)mok.Run() == ResponseType.Ok;
		}
		
		/// <summary>
		/// Only forwards to the base method; groupId is null unless a caller passes one.
		/// </summary>
		protected override void OnEntitiesChanged(int? groupId = null)
		{
			base.OnEntitiesChanged(groupId);
		}				
	}
}
