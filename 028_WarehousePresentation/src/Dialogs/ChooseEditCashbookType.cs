/*
 * Lists cashbook types and lets the user create, edit and delete them, or pick them when
 * constructed in pick mode. The new, edit and delete permissions come from the restriction tree.
 * Creating and editing run the EditNewCashbookType dialog inside a DbMasterScope, and after a
 * confirmed change OnEntitiesChanged refreshes the list with selectedId naming the affected type.
 * Deletion first asks CashbookType.RequestDelete and explains a refusal instead of deleting.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	public class ChooseEditCashbookType : ChooseEdit<CashbookType, EmptyGroup>
	{
		public override string[] SelectedEntitiesText
		{
			get	{
				// The names of the selected cashbook types, in selection order.
				return (from sel in SelectedItems select sel.Name).ToArray();
			}
		}

		public ChooseEditCashbookType() : base ()
		{
			Initialize();
		}
		
		public ChooseEditCashbookType(bool pickMode) : base (string.Empty)
		{
			this.pickMode = pickMode;
			Initialize();
		}
		
		protected override void InitializeForm()
		{
            base.InitializeForm();

            var img = FormHelper.LoadImage ("PaymentType.png", 16, 16);
			img.Show();
            img = FormHelper.LoadImage ("PaymentType.png", 32, 32);
            // The 32-pixel icon goes into the dialog's icon area.
            algDialogIcon.Add (img);
			img.Show();
			
			// Each editing action is allowed only if the current user has access to the matching
			// restriction key.
			newAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditIncomeExpenseTypesbtnNew");
			editAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditIncomeExpenseTypesbtnEdit");
			deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("mnuEditIncomeExpenseTypesbtnDelete");
			
            dlgChooseEdit.HeightRequest = 440;
            dlgChooseEdit.WidthRequest = 610;

            // Strings are set before the grid is built, after the base set-up.
            InitializeFormStrings();
            InitializeGrid();
		}

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();

            dlgChooseEdit.Title = Translator.GetString("Cashbook types");
            btnNew.SetChildLabelText(Translator.GetString("New", "Payment type"));
        }

		protected override void InitializeGrid()
		{		
            base.InitializeGrid();

			var controller = new ColumnController();

            Column col;
			col = new Column(Translator.GetString("Name"), "Name", 0.2, "Name");
			col.MinWidth = 100;
			controller.Add(col);
			var cellType = new CellTextLookup<int>("BaseType").Load(CashbookType.GetAllBaseTypePairs());
			col = new Column(Translator.GetString("Type"), cellType, 0.1, "BaseType");
			col.MinWidth = 100;
			controller.Add(col);
			grid.ColumnController = controller;
            btnGroups.Visible = false;

            // Grouping is switched off and the toggle handler is called directly, so the layout
            // matches an untoggled group button even though the button is hidden.
            btnGroups.Active = false;
            btnGroups_Toggled(null, null);
        }
			
		protected override void GetAllEntities()			
		{
			entities = CashbookType.GetAll();
			entities.FilterProperties.Add("Name");
		}

		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
			int row = grid.FocusedRow;
			// Without a focused row there is nothing to edit.
			if (row < 0)
				return;
					
			CashbookType selectedPaymentType = entities[row];
			
			// Set before the dialog runs, so it names the edited type when OnEntitiesChanged
			// refreshes.
			selectedId = selectedPaymentType.Id;
			
			using(new DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using (EditNewCashbookType dlgPaymentType = new EditNewCashbookType(selectedPaymentType))
				{
					ResponseType response = (ResponseType)dlgPaymentType.Run();
					// Any answer other than OK leaves the list as it was, with no refresh.
					if (response != ResponseType.Ok)
						return;
				}
				
				OnEntitiesChanged();
			}
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
			CashbookType paytype;
			
			// Cleared first; it is set only after the new type has been saved and read back from
			// the dialog.
			selectedId = null;

			using(new DbMasterScope(BusinessDomain.DataAccessProvider))
			{
				using(EditNewCashbookType dlgPaymentType = new EditNewCashbookType(null))
				{
					ResponseType response = (ResponseType)dlgPaymentType.Run();
					if (response != ResponseType.Ok)
						return;
                    paytype = dlgPaymentType.GetCashbookType();
					selectedId = paytype.Id;
				}
				
				OnEntitiesChanged();
			}
		}
		
		protected override bool DeleteEntity(CashbookType entity)
		{
			DeletePermission deletePermission;
			
			selectedId = entity.Id;

			deletePermission = CashbookType.RequestDelete(entity.Id);

			// Allowed goes on to delete; a type in use gets a specific message, while Denied and
			// NoPermission get a generic one, and each refusal returns false.
			switch (deletePermission)
			{
                case DeletePermission.Allowed:
                    break;
                case DeletePermission.UsedInCashbook:
					MessageError.ShowDialog(string.Format(Translator.GetString("The cashbook type \"{0}\" cannot be deleted, because it is used for cashbook."), entity.Name), "PaymentType.png",
					                        ErrorSeverity.Information);
					return false;
				case DeletePermission.Denied:
				case DeletePermission.NoPermission:
					MessageError.ShowDialog(string.Format(Translator.GetString("Cannot delete cashbook type \"{0}\"!"), entity.Name), "PaymentType.png",
                                            ErrorSeverity.Information);
					return false;
			}

			// Reached only when the permission check did not refuse the delete.
			CashbookType.Delete(entity.Id);
			
			return true;
		}

		protected override bool AskDeleteSingleEntity(CashbookType entity)
		{
			using (MessageOkCancel msg = new MessageOkCancel(Translator.GetString("Delete Payment Type"), "PaymentType.png",
                                                             string.Format(Translator.GetString("Do you want to delete cashbook type \"{0}\"?"), entity.Name),
                                                             "Delete.png"))
			{
				// True only when the user confirms with OK.
				return ((ResponseType)msg.Run() == ResponseType.Ok);
			}
		}

		protected override bool AskDeleteMultipleEntities(int count)
		{
			// Used instead of the single prompt when several types are selected; count fills the
			// message.
			using (MessageOkCancel msg = new MessageOkCancel(Translator.GetString("Delete Payment Types"), "PaymentType.png",
                                                             string.Format(Translator.GetString("Do you want to delete the selected {0} cashbook types?"), count),
                                                             "Delete.png"))
			{
				return ((ResponseType)msg.Run() == ResponseType.Ok);
			}
		}
	}
}
