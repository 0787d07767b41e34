/*
 * Lets the user view, add, edit and delete the detail lines of one OtherExpenses object in a
 * ChooseEdit grid that shows each line's note and price, with the running total in the help area.
 * The grid model wraps OtherExpensesReference.Details, so every change is made on that list and
 * then pushed to the grid with OnEntitiesChanged. UpdateTotal rewrites the label from
 * OtherExpensesReference.Total after each change. Both constructors assign the reference before
 * calling Initialize, because the grid setup and the total read it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Business.Operations;
using Warehouse.Presentation.Forms;
using Warehouse.Data.Model;
using Warehouse.Data.DataBinding;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Component;

namespace Warehouse.Presentation.Dialogs
{
    public class ChooseEditOtherExpenses : ChooseEdit<OtherExpensesDetail, EmptyGroup>
    {
        /// <summary>
        /// Describes the selection by the Note of each selected detail, in the order SelectedItems
        /// yields them.
        /// </summary>
        public override string[] SelectedEntitiesText
        {
            get
            {
                return SelectedItems.Select(sel => sel.Note).ToArray();
            }
        }

        public OtherExpenses OtherExpensesReference { get; set; }

        /// <summary>
        /// Starts from a new empty OtherExpenses so that Details and Total can be read during
        /// initialization.
        /// </summary>
        public ChooseEditOtherExpenses() : base()
        {
            this.OtherExpensesReference = new OtherExpenses();
            Initialize();
        }

        /// <summary>
        /// Clears pickMode and edits the caller's OtherExpenses in place, so every add, edit and
        /// delete shows up directly in the object that was passed in.
        /// </summary>
        public ChooseEditOtherExpenses(OtherExpenses otherExpensesReference)
            : base("")
        {
            this.pickMode = false;
            this.OtherExpensesReference = otherExpensesReference;
            Initialize();
        }

        protected override void InitializeForm()
        {
            base.InitializeForm();
			
            Gtk.Image img = FormHelper.LoadImage("Recipe.png", 16, 16);
            img.Show();

            img = FormHelper.LoadImage("Recipe.png", 32, 32);
            algDialogIcon.Add(img);
            img.Show();
			
            // Import and export are hidden, and their handlers below do nothing.
            btnImport.Visible = false;
            btnExport.Visible = false;

            dlgChooseEdit.HeightRequest = 400;
            dlgChooseEdit.WidthRequest = 650;

            InitializeFormStrings();
            InitializeGrid();
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();

            dlgChooseEdit.Title = Translator.GetString("Other Expenses");
            btnNew.SetChildLabelText(Translator.GetString("New", ""));
        }

        protected override void InitializeGrid()
        {
            base.InitializeGrid();

            ColumnController grdController = new ColumnController();
            grdController.Add(
                 new Column(Translator.GetString("Note"), "Note", 1.0, "Note") { MinWidth = 100 });

            // The price column shows PriceIn with its digit count fixed to the configured
            // purchase-currency precision.
            CellTextNumber cellNumber = new CellTextNumber("PriceIn");
            cellNumber.FixedDigits = BusinessDomain.AppConfiguration.PurchaseCurrencyPrecision;

            Column cNumber = new Column(Translator.GetString("Number"), cellNumber, 0.1, "PriceIn");
            cNumber.MinWidth = 90;
            grdController.Add(cNumber);
            grid.ColumnController = grdController;

            // This grid uses no groups (EmptyGroup), so the groups toggle is hidden and switched
            // off. Its handler is then called directly with nulls so the off state takes effect
            // now. The help viewport is shown because it holds the total label.
            btnGroups.Visible = false;
            btnGroups.Active = false;
            btnGroups_Toggled(null, null);
            viewportHelp.Show();

            UpdateTotal();
        }

        /// <summary>
        /// Reads the total from the expenses object rather than summing the grid rows.
        /// </summary>
        private void UpdateTotal()
        {
            lblHelp.Text = Translator.GetString("Total:") + " " + OtherExpensesReference.Total.ToString();
        }

        protected override void GetAllEntities()
        {
            // Built over a BindList of the Details list itself, so adding to or removing from
            // Details changes what the grid shows once it is refreshed.
            Warehouse.Data.Model.BindingListModel<Warehouse.Business.Operations.OtherExpensesDetail> emptyEntities = new Warehouse.Data.Model.BindingListModel<OtherExpensesDetail>(new BindList<OtherExpensesDetail>(OtherExpensesReference.Details), true);
            entities = emptyEntities;
            entities.FilterProperties.Add("Name");
        }

        protected override void btnEdit_Clicked(object o, EventArgs args)
        {
            // A negative FocusedRow means no row is focused, so there is nothing to edit.
            int curIdx = grid.FocusedRow;
            if (curIdx < 0)
                return;

            // The row's own object is changed in place below, so it never needs to be re-added to
            // Details.
            OtherExpensesDetail otherExpensesDetail = entities[curIdx];
            this.selectedId = otherExpensesDetail.DetailId;

            using (new DbMasterScope(BusinessDomain.DataAccessProvider))
            {
                using (EditNewOtherExpense edit = new EditNewOtherExpense(otherExpensesDetail))
                {
                    if ((ResponseType)edit.Run() == ResponseType.Ok)
                    {
                        OtherExpensesDetail editedOtherExpensesDetail = edit.GetOtherExpensesDetail();
                        otherExpensesDetail.Note = editedOtherExpensesDetail.Note;
                        otherExpensesDetail.PriceIn = editedOtherExpensesDetail.PriceIn;
                        // OriginalPriceIn is reset to the new price along with PriceIn.
                        // TotalEvaluate then recomputes the line's total from the edited values.
                        otherExpensesDetail.OriginalPriceIn = editedOtherExpensesDetail.PriceIn;

                        otherExpensesDetail.TotalEvaluate();
                    }
                }

                // The grid is refreshed and the total recomputed even when the edit dialog was
                // cancelled.
                OnEntitiesChanged();
                UpdateTotal();
            }
        }

        protected override void btnNew_Clicked(object o, EventArgs args)
        {
            this.selectedId = null;

            using (new DbMasterScope(BusinessDomain.DataAccessProvider))
            {
                using (EditNewOtherExpense edit = new EditNewOtherExpense(null))
                {
                    // On cancel the method returns before adding anything, and the grid is not
                    // refreshed.
                    if ((ResponseType)edit.Run() != ResponseType.Ok)
                        return;

                    OtherExpensesReference.Details.Add(edit.GetOtherExpensesDetail());
                }
                OnEntitiesChanged();
                UpdateTotal();
            }
        }

        protected override void btnDelete_Clicked(object o, EventArgs args)
        {
            DeleteSelectedEntities();
        }

        /// <summary>
        /// Removes the entity only from the in-memory Details list and always reports success. The
        /// total label is updated once for each entity removed.
        /// </summary>
        protected override bool DeleteEntity(OtherExpensesDetail entity)
        {
            OtherExpensesReference.Details.Remove(entity);

            UpdateTotal();
            return true;
        }

        /// <summary>
        /// Returns true only when the user confirms with OK.
        /// </summary>
        protected override bool AskDeleteSingleEntity(OtherExpensesDetail entity)
        {
            using (MessageOkCancel question = new MessageOkCancel(
                            Translator.GetString("Delete Recipe"),
                            "Recipe.png",
                            string.Format(Translator.GetString("Do you want to delete expense \"{0}\"?"), entity.Note),
                            "Delete.png"))
            {
                return (ResponseType)question.Run() == ResponseType.Ok;
            }
        }

        /// <summary>
        /// Same confirmation as for one entity, with the count put into the message.
        /// </summary>
        protected override bool AskDeleteMultipleEntities(int count)
        {
            using (MessageOkCancel question = new MessageOkCancel(
                            Translator.GetString("Delete Recipes"),
                            "Recipe.png",
                            string.Format(Translator.GetString("Do you want to delete the selected {0} expense?"), count),
                            "Delete.png"))
            {
                return (ResponseType)question.Run() == ResponseType.Ok;
            }
        }

        protected override void btnImport_Clicked(object o, EventArgs args)
        {
        }

        protected override void btnExport_Clicked(object o, EventArgs args)
        {
        }
    }
}
