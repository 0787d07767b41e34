using System;
using System.Data;
using System.Linq;
using Gtk;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Component.ListView;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Dialog to list, add, edit, delete and export POS terminals. Each action depends on the
	/// user's restriction for it being Full.
	/// </summary>
	public class ChooseEditPOSterm : ChooseEdit<POSterm, EmptyGroup>
	{
		/// <summary>
		/// Gets selected pos terminals.
		/// </summary>
		public override string[] SelectedEntitiesText
		{
			get 
			{
				// Returns the terminal name of each selected item, in selection order.
				return SelectedItems.Select (sel => sel.Name).ToArray ();
			}
		}
		
		public override String KeyForKeyboardBingdings
		{
			get
			{
				return "editPOSterm";
			}
		}
		
		public ChooseEditPOSterm () :
			base ()
		{
			Initialize ();
		}

		public ChooseEditPOSterm (bool pickMode, String filter) :
			base (filter)
		{
			// Set before Initialize, so form setup runs with the requested pick mode.
			this.pickMode = pickMode;
			Initialize ();
		}
		
		/// <summary>
		/// Initializes dialog.
		/// </summary>
		protected override void InitializeForm ()
		{
			// Call base method
			base.InitializeForm ();
			
			Image image = FormHelper.LoadImage ("Icons.VATGroup16.png");
			dlgChooseEdit.Icon = image.Pixbuf;
			image.Show ();
			
			image = FormHelper.LoadImage ("Icons.VATGroup32.png");
			algDialogIcon.Add (image);
			image.Show ();
			
			// Any restriction state other than Full denies the action.
			newAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditPOStermbtnNew");
			editAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditPOStermbtnEdit");
			deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditPOStermbtnDelete");
			// Terminals use EmptyGroup, so the groups button is hidden.
			btnGroups.Visible = false;
			
			btnImport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditPOStermbtnImport");
			btnExport.Sensitive = BusinessDomain.RestrictionTree.HasAccess("mnuEditPOStermbtnExport");
			// Hidden regardless of the Sensitive values above, so import and export can't be
			// reached from these buttons.
			btnImport.Visible = false;
			btnExport.Visible = false;
			
			dlgChooseEdit.HeightRequest = 440;
			dlgChooseEdit.WidthRequest = 610;
			
			// Rename buttons
			InitializeFormStrings ();
			
			// Initialize grid
			InitializeGrid ();
		}

		/// <summary>
		/// Initializes form strings for translation.
		/// </summary>
		protected override void InitializeFormStrings ()
		{
			// Call base method
			base.InitializeFormStrings ();
			
			// Rename titles and captions
			dlgChooseEdit.Title = Translator.GetString("POS terminals");
		}

		/// <summary>
		/// Initializes grid.
		/// </summary>
		protected override void InitializeGrid ()
		{
			// Call base method
			base.InitializeGrid ();
			
			
			ColumnController cc = new ColumnController ();
			Column col0 = new Column ("ID Pos", "IdPOS", 0.10, "IdPOS");
			col0.MinWidth = 70;
			cc.Add (col0);
			Column col1 = new Column (Translator.GetString("Name"), "Name", 0.20, "Name");
			col1.MinWidth = 70;
			cc.Add (col1);
			grid.ColumnController = cc;
			
			// Inivisible groups button
			btnGroups.Active = false;
			// The handler is called directly with a null sender and null args, so it must not use
			// them.
			btnGroups_Toggled (null, null);
		}

		/// <summary>
		/// Gets all entities.
		/// </summary>
		protected override void GetAllEntities ()
		{
			// Get all pos terminals objects
			entities = POSterm.GetAll ();
			entities.FilterProperties.Add ("IdPOS");
			entities.FilterProperties.Add ("Name");
		}
		
		/// <summary>
		/// Process event of editing terminal.
		/// </summary>
		/// <param name="o">Sender</param>
		/// <param name="args">Event arguments</param>
		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
			// Some terminal has to be selected
			if (grid.FocusedRow < 0)
                return;

			// FocusedRow indexes entities directly, so grid row order must match the list.
			// selectedId keeps this value even if the dialog is cancelled.
			selectedId = entities[grid.FocusedRow].Id;            

                // Create database scope
             using (new DbMasterScope (BusinessDomain.DataAccessProvider))
             {
                using (EditNewPOSterm dlg = 
                    new EditNewPOSterm (entities[grid.FocusedRow]))
                {
                    // Run dialog
                    if ((ResponseType)dlg.Run () == ResponseType.Ok)
                    {
                        // Commit changes
                        dlg.GetPOSterm ().CommitChanges ();

                    }
                }
			 // The refresh runs after Cancel as well as OK, inside the same database scope.
			 OnEntitiesChanged ();
            }
			
		}

		/// <summary>
		/// Process event of new terminal.
		/// </summary>
		/// <param name="o">Sender</param>
		/// <param name="args">Event arguments</param>
		protected override void btnNew_Clicked (object o, EventArgs args)
		{
            selectedId = null;


            // Create database scope
            using (new DbMasterScope(BusinessDomain.DataAccessProvider))
            {

                // Passing null opens the dialog for a new terminal.
                using (EditNewPOSterm dlg = new EditNewPOSterm(null))
                {
                    // Run dialog
                    if ((ResponseType)dlg.Run() != ResponseType.Ok)
                        return;

                    // Commit changes
                    selectedId = dlg.GetPOSterm().CommitChanges().Id;
                }
            

			    OnEntitiesChanged ();
            }
		}
		
		/// <summary>
		/// Process event of deleting pos terminal.
		/// </summary>
		/// <param name="o">Sender</param>
		/// <param name="args">Event arguments</param>
		protected override void btnDelete_Clicked (object o, EventArgs args)
		{
			// Some pos terminal has to be selected
			DeleteSelectedEntities ();
		}
	
		/// <summary>
		/// Deletes single entity.
		/// </summary>
		/// <param name="entity">Enitity to delete.</param>
		protected override bool DeleteEntity (POSterm entity)
		{
			// Recorded even when deletion is refused.
			selectedId = entity.Id;
			
			// If deletion is forbidden, show error. Otherwise delete it
			if (POSterm.RequestDelete(entity.Id)==DeletePermission.Forbidden)
			{
				// Show error dialog
				MessageError.ShowDialog (
					string.Format(Translator.GetString("Cannot delete record {0} !"), entity.Name),"Icons.CompanyRecord16.png",
					ErrorSeverity.Info, null);
				return false;
			}
			else POSterm.Delete (entity.Id);
			return true;
		}

		/// <summary>
		/// Asks for deletion of one entity.
		/// </summary>
		/// <param name="entity">Entity to delete.</param>
		/// <returns>True to proceed.</returns>
		protected override bool AskDeleteSingleEntity (POSterm entity)
		{
			// Create confirm dialog
			using (MessageOkCancel mydialog = new MessageOkCancel (
				Translator.GetString("Delete POS terminal"),"Icons.CompanyRecord16.png",
				string.Format(Translator.GetString("Do you want to delete POS terminal {0} ?"), entity.Name),"Icons.Delete32.png"))
			{
				// Run dialog
				return (ResponseType) mydialog.Run () == ResponseType.Ok;
			}
		}

		/// <summary>
		/// Asks for deletion of multiple entities.
		/// </summary>
		/// <param name="count">Number of entities to be deleted.</param>
		/// <returns>True to proceed.</returns>
		protected override bool AskDeleteMultipleEntities (int count)
		{
			// Create confirm dialog
			using (MessageOkCancel mydialog = new MessageOkCancel (
				Translator.GetString("Delete POS terminals"),"Icons.CompanyRecord16.png",
				string.Format(Translator.GetString("Do you want to delete selected {0} POS terminals ?"), count),"Icons.Delete32.png"))            
			{
				// Run dialog
				return (ResponseType) mydialog.Run () == ResponseType.Ok;
			}
		}
		
		/// <summary>
		/// Process event of import.
		/// </summary>
		/// <param name="o">Sender</param>
		/// <param name="args">Event arguments</param>
		protected override void btnImport_Clicked (object o, EventArgs args)
		{
		}
		
		/// <summary>
		/// Process event of export.
		/// </summary>
		/// <param name="o">Sender</param>
		/// <param name="args">Event arguments</param>
		protected override void btnExport_Clicked (object o, EventArgs args)
		{
			// Create export dialog

			string name = "POS terminals";
			// Exports every loaded terminal, not only the selected ones.
			FormHelper.ExportData<POSterm> (name,entities.ToDataTable(false),
			                                            "posterm",false);
			}
		

		/// <summary>
		/// Process event of entitiy change
		/// </summary>
		/// <param name="groupId">Changed group (groups are finished if null)</param>
		protected override void OnEntitiesChanged (int? groupId = null)
		{
			// Call base method
			base.OnEntitiesChanged (groupId);
		}
	}
}
