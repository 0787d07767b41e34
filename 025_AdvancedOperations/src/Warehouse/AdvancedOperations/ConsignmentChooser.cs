/*
 * Lists consignments in a chooser dialog built on ChooseOperation<Consignment>, and its behaviour
 * depends on the DocumentChoiceType passed in. With None it offers a date range filter, hides the
 * annul button and switches every loaded consignment to full data. With any other choice type the
 * annul button shows and no date range filter is used. OK and annul clicks both go through
 * PrepareToAction, which looks for child documents of the selected consignment. If it finds any,
 * it shows a message, and the action then either stops or goes on in a read-only view. Whether the
 * preview pane shows is kept in Addin.ShowConsignmentsPreview.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Search;

using Operation = Warehouse.AdvancedOperations.Business.Operations.Consignment;
using Detail = Warehouse.AdvancedOperations.Business.Operations.ConsignmentDetail;

namespace Warehouse.AdvancedOperations
{
	internal sealed class ConsignmentChooser : ChooseOperation<Operation>
	{
		public ConsignmentChooser(DocumentChoiceType o, bool @as = false):
			base(@as, o, OperationType.Consignment, true)
		{
            // Annulling is offered only when the dialog was opened with a choice type other than
            // None.
            btnAnnul.Visible = o != DocumentChoiceType.None;
        }

		public override string EditPermissionKey => Restrictions.Consignments.Edit;

		protected override ReportFilterDateRange GetDateRangeFilter()
		{
			// A null result means no date range filter is offered outside the None mode.
			return choiceType == DocumentChoiceType.None ? base.GetDateRangeFilter() : null;
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();

            dlgChoose.Title = Translator.GetString("Consignments");
        }

        protected override void GetEntities()
        {
            // The second argument is true whenever a choice type is set, so the loaded set can
            // differ between the plain list and the picking modes.
            entities = Operation.GetAll(GetFilter(), choiceType != DocumentChoiceType.None);

            base.GetEntities();

            // Partner is added after base.GetEntities has run, so the text filter also matches on
            // the partner.
            entities.FilterProperties.Add("Partner");
        }

        protected override void SelectFirstRow()
        {
            if (choiceType == DocumentChoiceType.None && entities != null)
            {
                // Only in None mode is every listed consignment switched to FullData, before the
                // base class selects the first row.
                foreach (Operation @as in entities)
                {
                    @as.RetrievalMode = RetrievalMode.FullData;
                }
            }

            base.SelectFirstRow();
        }
		
		protected override Gtk.Image GetSmallIcon()
		{
			return FormHelper.LoadLocalImage("AdvancedOperations.ico.marketing_16.png");
		}

		protected override Gtk.Image GetIcon()
		{
			return FormHelper.LoadLocalImage("AdvancedOperations.ico.marketing_24.png");
		}

		protected override void AddPartnerColumn(Component.ListView.ColumnController @as)
		{
			// Takes 20% of the width with a 70 pixel floor, and its sort key is "Partner".
			@as.Add(new Component.ListView.Column(Translator.GetString("Partner"), "Partner", 0.2, "Partner")
			{
				MinWidth = 70
			});
		}

        protected override void btnOK_Clicked(object o, EventArgs @as)
        {
            // The action stops only when PrepareToAction refuses and also leaves the flag false. A
            // refusal that sets the flag lets the action go on in read-only mode.
            if (!PrepareToAction(false, out bool by) && !by)
            {
                return;
            }

            // On the allowed path the flag is false, so readOnlyView is reset before the base
            // handler runs.
            readOnlyView = by;
            base.btnOK_Clicked(o, @as);
        }

        protected override void btnAnnul_Clicked(object o, EventArgs @as)
        {
            // Same gate as OK, but with the annul flag set, so the child-document check always
            // runs.
            if (!PrepareToAction(true, out bool by) && !by)
            {
                return;
            }

            readOnlyView = by;
            base.btnAnnul_Clicked(o, @as);
        }

        /// <returns>true if allow action</returns>
        private bool PrepareToAction(bool @as, out bool by)
        {
            by = false;

            // A plain OK in Filter or Single mode skips the check entirely. Annul, or OK in None
            // mode, falls through.
            if (!@as && (choiceType == DocumentChoiceType.Filter || choiceType == DocumentChoiceType.Single))
            {
                return true;
            }

            Operation A = SelectedItem;

            // If the selected consignment has no child documents, the action is allowed. Otherwise
            // only the first child's number is shown in the message.
            List<DocumentDescription> @do = A.GetAllChildDocuments(true);
            if (@do.Count == 0)
            {
                return true;
            }

            // The read-only flag goes to the helper by ref, so its value after this call decides
            // whether the caller proceeds read-only or returns.
            FormHelper.ShowMessageHasInvoice(A, @do[0].Number, "Sales invoices", ref by, @as, DocumentChoiceType.Filter);

            return false;
        }

        protected override string GetAnnulTitle()
        {
            return Translator.GetString("Annul consignment");
        }

        protected override string GetAnnulQuestion()
        {
            return Translator.GetString("Do you want to annul selected consignment?");
        }

        protected override string GetAnnulMultipleTitle()
        {
            return Translator.GetString("Annul consignments");
        }

        protected override string GetAnnulMultipleQuestion(int a)
        {
            // With 3 selected this yields "Do you want to annul 3 selected consignments?" before
            // translation.
            return string.Format(Translator.GetString("Do you want to annul {0} selected consignments?"), a);
        }

        protected override bool GetPreviewVisible()
        {
            return Addin.ShowConsignmentsPreview;
        }

        protected override void SetPreviewVisible(bool o)
        {
            Addin.ShowConsignmentsPreview = o;
        }

        protected override PreviewOperation GetPreviewWidget()
        {
            return new ConsignmentPreview();
        }
    }
}
