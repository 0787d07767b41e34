/*
 * Lets the user tick which payment types are enabled, working on a list of ids that the caller
 * passes in. That list is not copied: it is pruned and updated in place, so it holds the final
 * choice whatever button closes the dialog. InitializeForm loads the UI, then InitializeTreeView
 * drops ids that match no existing payment type. It then fills a store with each type's name,
 * checked flag and PaymentType object. Each click on a check box flips the flag in the store and
 * adds the id to the list or removes it.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Data.Model;
using Warehouse.Presentation.Forms;

namespace Warehouse.Presentation.Dialogs
{
    public class ChoosePaymentTypesEnable : DialogBase
    {
        [Builder.Object] protected Gtk.Dialog dlgChoosePaymentTypesEnable;
        [Builder.Object] protected Gtk.Label lblTitle;
        [Builder.Object] protected Gtk.TreeView treeView;
        [Builder.Object] protected Gtk.Button btnOK;
        [Builder.Object] protected Gtk.Button btnCancel;
        [Builder.Object] private Gtk.Box algDialogIcon;
        private Gtk.TreeStore paymentTypesTreeStore;

        /// <summary>
        /// This is the caller's own list, so changes made here are seen through the caller's
        /// reference.
        /// </summary>
        public List<long> SelectedIds;

        public override Gtk.Dialog DialogControl
        {
            get
            {
                return this.dlgChoosePaymentTypesEnable;
            }
        }

        public ChoosePaymentTypesEnable(List<long> ids)
        {
            this.SelectedIds = ids;
            Initialize();
        }

        protected override void InitializeForm()
        {
            FormHelper.LoadGlade(this, "Dialogs.ChoosePaymentTypesEnable.ui", "dlgChoosePaymentTypesEnable");

            Gtk.Image img = FormHelper.LoadImage("PaymentType.png", 24, 24); algDialogIcon.Add(img); img.Show();
            this.lblTitle.ModifyFont(Pango.FontDescription.FromString("bold"));
            btnOK.SetChildImage(FormHelper.LoadImage("Ok.png", 24, 24));
            btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png", 24, 24));

            this.dlgChoosePaymentTypesEnable.HeightRequest = 500;
            this.dlgChoosePaymentTypesEnable.WidthRequest = 450;

            base.InitializeForm();
            InitializeFormStrings();
            InitializeTreeView();
        }

        protected void InitializeTreeView()
        {
            // Column 0 holds the display name, column 1 the checked flag, and column 2 the
            // PaymentType itself, which the toggle handler reads back.
            this.paymentTypesTreeStore = new Gtk.TreeStore(new Type[] {
		  				typeof (string),
                        typeof (bool),
                        typeof(object),
		        });

            List<PaymentType> paymentTypes = PaymentType.GetAll();

            // Walks backwards so RemoveAt never shifts an element that has not been visited yet.
            // For example, with ids [3, 7] and only type 3 existing, i=1 removes 7 and i=0 keeps
            // 3.
            for (int i = SelectedIds.Count - 1; i >= 0; i--)
            {
                if (paymentTypes.Find((PaymentType pt) => pt.Id == SelectedIds[i]) == null)
                    SelectedIds.RemoveAt(i);
            }

            foreach (PaymentType paymentType in paymentTypes)
            {
                // A row starts checked exactly when its id survived the pruning above.
                paymentTypesTreeStore.AppendValues(paymentType.Name, SelectedIds.Contains(paymentType.Id), paymentType);
            }

            treeView.Model = paymentTypesTreeStore;

            CellRendererText cellProductName = new CellRendererText();
            cellProductName.Editable = false;

            TreeViewColumn productColumn = new TreeViewColumn();
            productColumn.Title = Translator.GetString("Payment Type");
            productColumn.PackStart(cellProductName, true);
            productColumn.AddAttribute(cellProductName, "text", 0);

            // The toggle shows column 1, but clicking it does not change the store by itself;
            // toggleCell_Toggled writes the new value.
            CellRendererToggle toggleCell = new CellRendererToggle();
            toggleCell.Activatable = true;
            toggleCell.Toggled += new ToggledHandler(toggleCell_Toggled);

            TreeViewColumn chosenColumn = new TreeViewColumn();
            chosenColumn.Title = Translator.GetString("Selected");
            chosenColumn.Visible = true;
            chosenColumn.PackStart(toggleCell, true);
            chosenColumn.AddAttribute(toggleCell, "active", 1);

            treeView.AppendColumn(productColumn);
            treeView.AppendColumn(chosenColumn);
        }

        protected override void InitializeFormStrings()
        {
            this.dlgChoosePaymentTypesEnable.Title = Translator.GetString("Select payments types");
            this.lblTitle.Text = Translator.GetString("Select and enable payments types:");
            btnOK.SetChildLabelText(Translator.GetString("OK"));
            btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
        }

        #region  Events

        /// <summary>
        /// OK and Cancel only set the dialog response; neither one restores or commits SelectedIds.
        /// </summary>
        protected void btnOK_Clicked(object o, EventArgs e)
        {
            this.dlgChoosePaymentTypesEnable.Respond(Gtk.ResponseType.Ok);
        }

        protected void btnCancel_Clicked(object o, EventArgs e)
        {
            this.dlgChoosePaymentTypesEnable.Respond(Gtk.ResponseType.Cancel);
        }

        protected void toggleCell_Toggled(object o, ToggledArgs args)
        {
            TreeIter iter;

            // args.Path is the string path of the clicked row, which is turned into an iterator on
            // the store.
            paymentTypesTreeStore.GetIterFromString(out iter, args.Path);
            PaymentType paymentType = (PaymentType)treeView.Model.GetValue(iter, 2);
            // The new state is the opposite of the flag stored in the row, which the list has
            // matched since the tree was filled.
            bool isActive = !(bool)treeView.Model.GetValue(iter, 1);
            paymentTypesTreeStore.SetValue(iter, 1, isActive);

            // Keeps SelectedIds matching the check boxes: a newly checked type's id is appended,
            // and an unchecked one's id is removed.
            if (isActive)
                SelectedIds.Add(paymentType.Id);
            else
                SelectedIds.Remove(paymentType.Id);
        }
        #endregion
    }
}
