using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

/// <summary>
/// Chooser of saved documents of one operation type: the derived chooser reads them, names their
/// number and partner columns, previews the focused one, annuls the picked ones and gives their
/// total, shown under the grid in the currency chosen beside it.
/// </summary>
public abstract class ChooseOperationBase<T> : Choose<T>
{
	protected const string COL_NUMBER = "NumberString";
	protected const string COL_DOC_NUMBER = "Number";
	protected const string COL_PARTNER = "RecipientName";
	protected const string COL_DATE = "DateString";

	protected readonly OperationType operationType;
	protected Button btnAnnul;
	protected ToggleButton btnPreview;
	protected PreviewOperation preview;
	protected Label lblTotal;
	protected ComboBox cboCurrency;

	protected ChooseOperationBase (DocumentChoiceType choiceType, OperationType operationType) : base (choiceType)
	{
		this.operationType = operationType;
		Initialize ();
	}

	/// <summary>The number of the focused document; null for none.</summary>
	public virtual long? SelectedItemId => null;

	protected override void InitializeForm ()
	{
		base.InitializeForm ();
		Image icon = GetIcon ();
		if (icon != null) {
			algDialogIcon.Add (icon);
			icon.Show ();
		}
		if (GetSmallIcon ()?.Pixbuf is Gdk.Pixbuf small)
			dlgChoose.Icon = small;
		lblGridWidth.WidthRequest = 600;
		lblGridHeight.HeightRequest = 300;
		btnAnnul = AddButton (vbxAdditionalButtons, "btnAnnul", btnAnnul_Clicked);
		btnAnnul.Visible = choiceType.IsIn (DocumentChoiceType.Edit, DocumentChoiceType.Annul, DocumentChoiceType.AnnulMultiple);
		btnPreview = new ToggleButton { Name = "btnPreview" };
		btnPreview.Add (new Label ());
		vbxAdditionalButtons.PackStart (btnPreview, false, false, 0);
		btnPreview.ShowAll ();
		lblTotal = new Label { Name = "lblTotal", Xalign = 1 };
		cboCurrency = ComboBox.NewText ();
		cboCurrency.Name = "cboCurrency";
		foreach (Currency currency in Currency.GetAll ())
			cboCurrency.AppendText (currency.Name);
		cboCurrency.Active = Currency.GetAll ().Count > 0 ? 0 : -1;
		var hboTotal = new HBox (false, 6);
		hboTotal.PackStart (lblTotal, true, true, 0);
		hboTotal.PackStart (cboCurrency, false, false, 0);
		hboTotal.ShowAll ();
		dlgChoose.VBox.PackStart (hboTotal, false, true, 0);
		preview = GetPreviewWidget ();
		btnPreview.Visible = preview != null;
		if (preview != null) {
			preview.NoShowAll = true;
			dlgChoose.VBox.PackStart (preview, true, true, 0);
			btnPreview.Toggled += (o, args) => {
				preview.Visible = btnPreview.Active;
				SetPreviewVisible (btnPreview.Active);
				LoadPreview ();
			};
			btnPreview.Active = GetPreviewVisible ();
		}
		grid.CellFocusIn += (o, args) => LoadPreview ();
		grid.Selection.Changed += (o, args) => ShowTotal ();
		cboCurrency.Changed += (o, args) => ShowTotal ();
		var columns = new ColumnController ();
		AddNumberColumn (columns);
		columns.Add (new Column (Translator.GetString ("Date"), COL_DATE, 0.1, COL_DATE) { MinWidth = 80 });
		AddPartnerColumn (columns);
		columns.Add (new Column (Translator.GetString ("Amount"), new CellTextCurrency ("TotalPlusVat"), 0.1, "TotalPlusVat") { MinWidth = 70 });
		grid.ColumnController = columns;
		InitializeFormStrings ();
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		btnAnnul.SetChildLabelText (Translator.GetString ("Annul"));
		btnPreview.SetChildLabelText (Translator.GetString ("Preview"));
	}

	protected abstract Image GetSmallIcon ();

	protected abstract Image GetIcon ();

	protected abstract bool GetPreviewVisible ();

	protected abstract void SetPreviewVisible (bool visible);

	protected abstract PreviewOperation GetPreviewWidget ();

	protected abstract void AddNumberColumn (ColumnController columns);

	protected abstract void AddPartnerColumn (ColumnController columns);

	protected abstract string GetAnnulTitle ();

	protected abstract string GetAnnulQuestion ();

	protected abstract string GetAnnulMultipleTitle ();

	protected abstract string GetAnnulMultipleQuestion (int count);

	protected abstract void AnnulOperation (T document);

	/// <summary>The document's total in the base currency, with its operation loaded.</summary>
	protected abstract double LoadOperationAndGetTotal (T document);

	/// <summary>The text of the picked documents' total in the currency given.</summary>
	protected abstract string GetTotalInCurrency (double total, Currency currency);

	void LoadPreview ()
	{
		if (preview != null && btnPreview.Active && SelectedItem is InvoiceBase document)
			preview.LoadOperation (document.GetOperation ());
	}

	/// <summary>Shows the picked documents' total in the chosen currency.</summary>
	protected void ShowTotal ()
	{
		T [] selected = SelectedItems;
		Currency currency = cboCurrency.Active >= 0 ? Currency.GetAll () [cboCurrency.Active] : null;
		lblTotal.Text = selected.Length == 0 || currency == null ? string.Empty :
			GetTotalInCurrency (selected.Sum (LoadOperationAndGetTotal), currency);
	}

	/// <summary>Answers with the documents picked; editing them needs the chooser's edit permission.</summary>
	protected override void btnOK_Clicked (object sender, EventArgs e)
	{
		if (choiceType == DocumentChoiceType.Edit && EditPermissionKey != null && !BusinessDomain.RestrictionTree.HasAccess (EditPermissionKey)) {
			MessageError.ShowDialog (Translator.GetString ("You do not have permission to edit the selected documents."), ErrorSeverity.Warning);
			return;
		}
		base.btnOK_Clicked (sender, e);
	}

	void btnAnnul_Clicked (object sender, EventArgs e)
	{
		AnnulPicked (GetAnnulTitle (), GetAnnulQuestion (), GetAnnulMultipleTitle (), GetAnnulMultipleQuestion, AnnulOperation, document => (document as InvoiceBase)?.NumberString);
	}
}
