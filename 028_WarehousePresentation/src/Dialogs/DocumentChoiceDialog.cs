using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Lists the saved invoices in a date range for the user to pick (to edit, print or annul), with
	/// the preview of the focused one's operation. A derived chooser reads the invoices in
	/// GetEntities and annuls one in AnnulOperation.
	/// </summary>
	public abstract class DocumentChoiceDialog : Choose<Invoice>
	{
		protected Button btnAnnul;
		protected PreviewOperation preview;

		protected DocumentChoiceDialog (DocumentChoiceType choiceType) : base (choiceType)
		{
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			lblGridWidth.WidthRequest = 600;
			lblGridHeight.HeightRequest = 300;
			btnAnnul = AddButton (vbxAdditionalButtons, "btnAnnul", btnAnnul_Clicked);
			vbxAdditionalButtons.ShowAll ();
			btnAnnul.Visible = choiceType.IsIn (DocumentChoiceType.Edit, DocumentChoiceType.Annul, DocumentChoiceType.AnnulMultiple);
			preview = GetPreviewWidget ();
			if (preview != null) {
				dlgChoose.VBox.PackStart (preview, true, true, 0);
				preview.ShowAll ();
				grid.CellFocusIn += (o, args) => LoadPreview ();
			}

			var columns = new ColumnController ();
			columns.Add (new Column (Translator.GetString ("Number"), "NumberString", 0.1, "NumberString") { MinWidth = 90 });
			columns.Add (new Column (Translator.GetString ("Date"), "DateString", 0.1, "DateString") { MinWidth = 80 });
			columns.Add (new Column (Translator.GetString ("Partner"), "RecipientName", 0.3, "RecipientName") { MinWidth = 70 });
			columns.Add (new Column (Translator.GetString ("Amount"), new CellTextCurrency ("TotalPlusVat"), 0.1, "TotalPlusVat") { MinWidth = 70 });
			grid.ColumnController = columns;
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			btnAnnul.SetChildLabelText (Translator.GetString ("Annul"));
		}

		/// <summary>The preview of the focused invoice's operation; null for none.</summary>
		protected virtual PreviewOperation GetPreviewWidget ()
		{
			return null;
		}

		void LoadPreview ()
		{
			Invoice invoice = SelectedItem;
			if (invoice != null)
				preview.LoadOperation (invoice.GetOperation ());
		}

		/// <summary>Answers with the invoices picked; editing them needs the chooser's edit permission.</summary>
		protected override void btnOK_Clicked (object sender, EventArgs e)
		{
			if (SelectedItems.Length == 0)
				return;

			if (choiceType == DocumentChoiceType.Edit && EditPermissionKey != null && !BusinessDomain.RestrictionTree.HasAccess (EditPermissionKey)) {
				MessageError.ShowDialog (Translator.GetString ("You do not have permission to edit the selected documents."), ErrorSeverity.Warning);
				return;
			}
			base.btnOK_Clicked (sender, e);
		}

		/// <summary>Asks whether the picked invoices are to be annulled, annuls each and lists the rest.</summary>
		void btnAnnul_Clicked (object sender, EventArgs e)
		{
			Invoice [] selected = SelectedItems;
			if (selected.Length == 0 || Message.ShowQuestionDialog (Translator.GetString ("Annul"),
				Translator.GetString ("Do you want to annul the selected document?")) != ResponseType.Yes)
				return;

			foreach (Invoice invoice in selected)
				try {
					AnnulOperation (invoice);
				} catch (Exception ex) {
					MessageError.ShowDialog (string.Format (Translator.GetString ("The document {0} could not be annulled."), invoice.NumberString), ErrorSeverity.Error, ex);
				}
			RefreshEntities ();
		}

		protected abstract void AnnulOperation (Invoice invoice);
	}
}
