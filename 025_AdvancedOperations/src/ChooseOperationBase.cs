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

	protected OperationType operationType;
	protected Button btnAnnul;
	protected ToggleButton btnPreview;
	protected PreviewOperation preview;
	protected Label lblTotal;
	protected ComboBox cboCurrency;
	/// <summary>The entity actions the picked documents are offered on a right click; null while no add-ins are loaded.</summary>
	protected EntityActionsMenu actionsMenu;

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
		btnPreview.Toggled += (o, args) => {
			if (preview != null)
				preview.Visible = btnPreview.Active;
			SetPreviewVisible (btnPreview.Active);
			LoadPreview ();
		};
		UpdatePreviewWidget ();
		btnPreview.Active = preview != null && GetPreviewVisible ();
		grid.CellFocusIn += (o, args) => LoadPreview ();
		if (Mono.Addins.AddinManager.IsInitialized)
			actionsMenu = new EntityActionsMenu (EntityActionsMenuContext.Dialog, GetType ().Name);
		grid.CellButtonPressEvent += (o, args) => {
			if (args.EventButton.Button != 3 || actionsMenu == null || !actionsMenu.MainMenu.Children.Any (item => item.Visible))
				return;
			args.RetVal = true;
			actionsMenu.MainMenu.Popup ();
		};
		grid.Selection.Changed += SelectionOnChanged;
		cboCurrency.Changed += (o, args) => ShowTotal ();
		InitializeGrid ();
		InitializeFormStrings ();
	}

	protected override void InitializeGrid ()
	{
		base.InitializeGrid ();
		RefreshGridColumns ();
	}

	/// <summary>Sets the grid's columns again from the column hooks, for a chooser whose columns follow a choice.</summary>
	protected void RefreshGridColumns ()
	{
		var columns = new ColumnController ();
		AddNumberColumn (columns);
		AddDateColumn (columns);
		AddPartnerColumn (columns);
		AddLocationColumn (columns);
		AddTotalColumn (columns);
		grid.ColumnController = columns;
	}

	/// <summary>Puts the preview GetPreviewWidget gives in place of the one shown.</summary>
	protected void UpdatePreviewWidget ()
	{
		preview?.Destroy ();
		preview = GetPreviewWidget ();
		btnPreview.Visible = preview != null;
		if (preview == null)
			return;
		preview.NoShowAll = true;
		preview.Visible = btnPreview.Active;
		dlgChoose.VBox.PackStart (preview, true, true, 0);
	}

	protected virtual void AddDateColumn (ColumnController columns)
	{
		columns.Add (new Column (Translator.GetString ("Date"), new CellTextDate ("Date"), 0.1, "Date") { MinWidth = 80 });
	}

	protected virtual void AddLocationColumn (ColumnController columns)
	{
		columns.Add (new Column (Translator.GetString ("Location"), "Location", 0.2, "Location") { MinWidth = 70 });
	}

	protected virtual void AddTotalColumn (ColumnController columns)
	{
		columns.Add (new Column (Translator.GetString ("Amount"), new CellTextCurrency ("TotalPlusVat"), 0.1, "TotalPlusVat") { MinWidth = 70 });
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		btnAnnul.SetChildLabelText (Translator.GetString ("Annul"));
		btnPreview.SetChildLabelText (Translator.GetString ("Preview"));
	}

	protected abstract Image GetSmallIcon ();

	protected abstract Image GetIcon ();

	protected virtual bool GetPreviewVisible ()
	{
		return false;
	}

	protected virtual void SetPreviewVisible (bool visible)
	{
	}

	/// <summary>The preview of the focused document; null for none.</summary>
	protected virtual PreviewOperation GetPreviewWidget ()
	{
		return null;
	}

	protected virtual void AddNumberColumn (ColumnController columns)
	{
		columns.Add (new Column (Translator.GetString ("Number"), new CellTextDocumentNumber ("Id"), 0.1, "Id") { MinWidth = 70 });
	}

	protected abstract void AddPartnerColumn (ColumnController columns);

	protected abstract void AnnulOperation (T document);

	/// <summary>The document's total in the base currency, with its operation loaded.</summary>
	protected abstract double LoadOperationAndGetTotal (T document);

	/// <summary>The text of the picked documents' total in the currency given.</summary>
	protected abstract string GetTotalInCurrency (double total, Currency currency);

	void LoadPreview ()
	{
		if (preview != null && btnPreview.Active && SelectedItem != null)
			preview.LoadOperation (SelectedItem);
	}

	protected virtual void SelectionOnChanged (object sender, EventArgs e)
	{
		ShowTotal ();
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
