/*
 * Adds three pieces to the operation screens. A currency editor keeps a combo box of all
 * currencies in step with the operation. It follows the partner's preferred currency when a
 * partner is set, and writes each choice back to the operation with its exchange rate. A dialog
 * lists a base measurement unit and alternative units with their ratios, and preselects the one
 * matching the current unit. A details-grid column shows an item's availability at a transfer's
 * target location, keeping the figure in a per-row property until the item, unit or location
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Addins;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Item = Warehouse.Business.Entities.Item;

[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class PartnerCurrencyEditor : OperationPropertyEditor
{
	/// <summary>
	/// Assigned in Initialize; HandleChange and UpdatePartner both read it.
	/// </summary>
	WbpOperationBase operation;
	ComboBox cmbCurrencies;
	
	public override bool AppliesToDetailsGrid
	{
		get { return false; }
	}
	
	public override string Key
	{
		get { return "Currency"; }
	}
	
	public override string Name
	{
		get { return Translator.GetString ("Currency"); }
	}

	public override int Order
	{
		get { return 3; }
	}
	
	public override Gtk.Widget NameWidget
	{
		get
		{
			Label label = new Label (Translator.GetString ("Currency"));
			label.Xalign = 0;
			label.Show ();
			return label;
		}
	}
	
	public override Gtk.Widget EditorWidget
	{
		get
		{
			// Builds the combo lazily, so the same instance exists whether this getter or
			// Initialize is reached first.
			InitializeEditor ();
			return cmbCurrencies;
		}
	}
	
	public PartnerCurrencyEditor () : base ()
	{
	}

	public override bool CheckAvailableFor (OperationType type)
	{
		return true;
	}	

	public override void Initialize (WbpOperationBase operation, List<Button> opButtons)
	{
		InitializeEditor ();
		
		// Assign the operation.
		
		this.operation = operation;
		// Removing the handler before adding it keeps a single subscription when Initialize runs
		// again for the same operation.
		this.operation.PartnerSet -= HandlePartnerSet;
		this.operation.PartnerSet += HandlePartnerSet;

		Operation baseOperation = operation.Operation;
		Int64 currencyId = baseOperation.GetCurrencyId ();

		// A new operation still at currency 1 takes the partner's preferred currency; any other
		// operation shows the currency it already holds.
		if (currencyId == 1 && baseOperation.State == SaveState.New)
			UpdatePartner ();
		else
			cmbCurrencies.SetSelection (currencyId);
	}

	void HandlePartnerSet (object sender, EventArgs e)
	{
		UpdatePartner ();
	}
	
	void InitializeEditor()
	{
		// Only the first call loads the currencies and hooks Changed, so repeated calls add no
		// duplicate handlers.
		if (cmbCurrencies != null)
			return;
		
		cmbCurrencies = new ComboBox ();
		cmbCurrencies.Load (Currency.GetAll (), "Id", "Name");
		cmbCurrencies.Changed += HandleChange;
		cmbCurrencies.Show ();
	}
	
	void UpdatePartner ()
	{
		// The partner may be null here, for example when none is chosen yet; the selection below
		// then falls back to 1.
		Partner partner = Partner.Cache.GetById (operation.Operation.PartnerId);
		
		// Changed is detached while the selection moves and HandleChange is called once by hand,
		// so the currency is applied exactly once, even when the selection does not change.
		cmbCurrencies.Changed -= HandleChange;
		cmbCurrencies.SetSelection (partner?.Properties.OfType<PartnerPreferredCurrencyProperty> ().FirstOrDefault ()?.CurrencyId ?? 1); // Default currency
		HandleChange (null, EventArgs.Empty);
		cmbCurrencies.Changed += HandleChange;
	}

	[GLib.ConnectBefore]
	void HandleChange (object sender, EventArgs e)
	{
		// An id missing from the cache leaves the operation untouched.
		Currency currency = Currency.Cache.GetById ((long)cmbCurrencies.GetSelectedValue ());
		if (currency == null)
			return;

		operation.CurrentColumnEvaluate ();
		operation.Operation.SetCurrency (currency.Id, currency.ExchangeRate);
	}
}

/// <summary>
/// Modal picker for one of an item's measurement units. GetSelectedItem returns the Item behind the
/// focused row, or null when no valid row is focused.
/// </summary>
sealed class ChooseMeasUnitDialog : DialogBase
{
	/// <summary>
	/// Index 0 is the base unit and the other units follow in the given order; Value2 holds the
	/// displayed text.
	/// </summary>
	readonly List<ObjectsContainer<Item, string>> MUnits = new List<ObjectsContainer<Item, string>> ();
	ListView listView;
	int rowHeight;

	public Item GetSelectedItem ()
	{
		if (listView.FocusedRow < 0 || listView.FocusedRow >= MUnits.Count)
			return null;
		
		return MUnits[listView.FocusedRow].Value1;
	}

	public ChooseMeasUnitDialog (Item baseUnit, Item[] otherUnits, string currentUnit, double currentUnitRatio)
	{
		// The passed base unit object is changed to ratio 1, so it can match a current ratio of 1
		// below.
		baseUnit.MUnitRatio = 1d;
		MUnits.Add (new ObjectsContainer<Item, string> (baseUnit, baseUnit.MUnit));
		// For example, a unit box with ratio 12 over base pcs is shown as 1box = 12pcs.
		foreach (var unit in otherUnits)
			MUnits.Add (new ObjectsContainer<Item, string> (unit, string.Format ("1{0} = {1}{2}", unit.MUnit, unit.MUnitRatio, baseUnit.MUnit)));
		
		Initialize ();
		
		// A unique unit-name match decides on its own. With several rows of that name, the first
		// whose ratio equals currentUnitRatio wins, else the first by name. With no match, row 0
		// (the base unit) stays selected. Example: two box rows with ratios 6 and 12, and
		// currentUnitRatio 12, select the 12 row.
		int newSelection = 0;
		var byCurrentUnit = MUnits.Where (o => o.Value1.MUnit == currentUnit).ToArray ();
		if (byCurrentUnit.Length == 1) {
			newSelection = MUnits.IndexOf (byCurrentUnit[0]);
		} else if (byCurrentUnit.Length > 1) {
			var srrRatio = byCurrentUnit.Where (o => Warehouse.Data.Number.IsEqualTo (o.Value1.MUnitRatio, currentUnitRatio)).ToArray ();
			newSelection = MUnits.IndexOf (srrRatio.Length > 0 ? srrRatio[0] : byCurrentUnit[0]);
		}

		// Selection and focus are applied once the list is mapped, so OK without any click returns
		// the preselected unit.
		listView.Mapped += (o, e) => {
			listView.Selection.Select (newSelection);
			listView.FocusRow (newSelection, true);
		};
		btnOK.Clicked += HandleBtnOKClicked;
		btnCancel.Clicked += (o, e) => dlgChooseMeasUnit.Respond (ResponseType.Cancel);
	}

	public override Dialog DialogControl
	{
		get { return dlgChooseMeasUnit; }
	}
	#pragma warning disable 649
	[Glade.Widget]
	Dialog dlgChooseMeasUnit;
	[Glade.Widget]
	ScrolledWindow scwGrid;
	[Glade.Widget]
	Button btnOK;
	[Glade.Widget]
	Button btnCancel;
	#pragma warning restore 649
	protected override void InitializeForm ()
	{
		ComponentHelper.LoadLocalGlade (this, "ChooseMeasUnitDialog.glade", "dlgChooseMeasUnit");
		btnOK.SetChildImage (FormHelper.LoadImage ("dialog_ok_20px"));
		btnCancel.SetChildImage (FormHelper.LoadImage ("dialog_cancel_20px"));
		btnOK.SetChildLabelText (Translator.GetString ("OK"));
		btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		base.InitializeForm ();
		InitializeFormStrings ();
		InitializeGrid ();
	}
	
	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		
		dlgChooseMeasUnit.Title = Translator.GetString ("ChooseMeasUnit");
	}
	
	void InitializeGrid ()
	{
		scwGrid.Add (listView = new ListView { Name = "listView" });
		listView.Show ();
		listView.Model = new BindingListModel<ObjectsContainer<Item, string>> (MUnits);
		listView.ColumnController = new ColumnController () {
			new Column (string.Empty, "Value2", 1d, "Value2") { MinWidth = 100 }
		};
		listView.HeaderVisible = false;
		listView.AllowSelect = true;
		listView.AllowMultipleSelect = false;
		listView.CellsFucusable = false;
		listView.RulesHint = true;
		listView.RowActivated += HandleRowActivated;
		listView.EnableAutoFilter = true;
		listView.CellStyleProvider = (o, e) => e.Style = new PangoStyle {
			Size = PangoStyle.TextSize.NormalPlus
		};
		listView.RowHeightProvider = (w) => rowHeight;
		listView.GrabFocus ();
		
		// Row height is measured from sample text at the NormalPlus size and doubled.
		// RowHeightProvider reads rowHeight when called, so rows get this later value.
		Pango.Layout layout = new Pango.Layout (listView.PangoContext);
		layout.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.NormalPlus }.GetMarkup ("Tmp"));
		layout.GetPixelSize (out _, out rowHeight);
		rowHeight *= 2;
	}

	
	void HandleBtnOKClicked (object sender, EventArgs e)
	{
		dlgChooseMeasUnit.Respond (ResponseType.Ok);
	}

	/// <summary>
	/// Activating a row acts like pressing OK.
	/// </summary>
	void HandleRowActivated (object sender, Warehouse.Data.RowActivatedArgs e)
	{
		HandleBtnOKClicked (null, null);
	}

}

/// <summary>
/// Grid column for expenditure and transfer operations, hidden from users with
/// HideItemsAvailability. It shows the item's availability at a transfer's target location in the
/// row's unit.
/// </summary>
[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class AvailabilityColumnEditor : OperationPropertyEditor
{
	WbpOperationBase operation;

	public override bool AppliesToDetailsGrid => true;
		
	public override string Key => "TechnologicalCardId";
		
	public override string Name => Translator.GetString ("TechnologicalCard", "TechnologicalCard");

	public override int Order => 7;

	public override bool CheckAvailableFor (OperationType operationType) =>
		(operationType == OperationType.Expenditure
		|| operationType == OperationType.Transfer) && !BusinessDomain.LoggedInUser.HideItemsAvailability;
		
	public override void Initialize (WbpOperationBase operation, List<Button> opButtons)
	{
		this.operation = operation;
	}
	
	public override Column GetColumn (GridNavigator gridNavigator)
	{
		CellText cellText = new CellText (string.Empty) { Alignment = Pango.Alignment.Right };
		cellText.ObjectToStringRequest += HandleObjectToStringRequest;
		return new Column (Translator.GetString ("TechnologicalCardId", "TechnologicalCard"), cellText, 0.1) {
			MinWidth = 70
		};
	}
	
	public override bool TryCustomAttachColumn (ColumnController cc, Column column)
	{
		// Places the column just before Expenditure_Quantity. If that column is not found or is
		// first, false leaves placement to the caller.
		int index = cc.IndexOf (cc.FirstOrDefault (o => o.ListCell.PropertyName == "Expenditure_Quantity"));
		if (index <= 0)
			return false;
		
		cc.Insert (index, column);
		return true;
	}

	void HandleObjectToStringRequest (object sender, TextRequestEventArgs e)
	{
		// Each row gets a TechnologicalCardId property on first render: StringValue holds a marker
		// and NumberValue the computed availability.
		OperationDetail detail = (OperationDetail)e.Obj;
		var card = detail.Properties.FirstOrDefault (o => o.Key == "TechnologicalCardId");
		if (card == null) {
			card = new OperationProperty { Key = "TechnologicalCardId" };
			detail.Properties.Add (card);
		}
		// When the operation is not a Transfer there is no target location, so the cell stays
		// empty.
		Transfer transfer = operation.Operation as Transfer;
		if (transfer == null) {
			e.Text = string.Empty;
			return;
		}
		
		// The marker joins item id, unit name and target location, for example 42:kg:3.
		// Availability is recomputed only when the marker differs.
		string currentMarker = detail.ItemId.ToString (System.Globalization.CultureInfo.InvariantCulture) +
			":" + detail.MUnitName + ":" + transfer.TargetLocationId.ToString (System.Globalization.CultureInfo.InvariantCulture);
		if (card.StringValue != currentMarker) {
			Item item = Item.Cache.GetById (detail.ItemId);
			if (item != null) {
				// Availability is divided by MeasureRatio: 24 base units at ratio 12 show 2.
				// Non-inventory items store null and show blank. An item missing from the cache
				// keeps the old value, but the marker is still updated.
				card.NumberValue = item.IsNonInventory ? (double?)null :
					Item.GetAvailability (detail.ItemId, transfer.TargetLocationId) / detail.MeasureRatio; 
			}
			card.StringValue = currentMarker;
		}
		e.Text = card.NumberValue.HasValue ? Quantity.ToString (card.NumberValue.Value) : string.Empty;
	}
}
