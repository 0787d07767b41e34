/*
 * Dialog that collects the scope for recalculating purchase prices: locations, item groups and an
 * operation date range. InitializeForm loads the Glade layout and wires the two chooser buttons.
 * It then restores the last saved date filter and appends it as a row of the filter table. The
 * selections are held in two id arrays, where an empty array means all. Callers read the choices
 * through GetSelectedLocationIds, GetSelectedItemGroupIds and GetDataFilter after Run. Pressing OK
 * saves the date filter under a fixed class key, so the next dialog starts from it.
 */
using System;
using System.Linq;

using Glade;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;

sealed class RecalculatePurchasePricesDialog: DialogBase {
	[Widget]
	Dialog dlgRecalculatePurchasePrices;
	[Widget]
	Button btnOK;
	[Widget]
	Button btnCancel;
	[Widget]
	Button btnClear;
	[Widget]
	Label lblSelectedLocations;
	[Widget]
	Button btnSelectedLocations;
	[Widget]
	Label lblSelectedItemGroups;
	[Widget]
	Button btnSelectedItemGroups;
	[Widget]
	Alignment algDialogIcon;
	[Widget]
	Alignment algMessage;
	[Widget]
	Table tblFilters;

	ReportFilterBase filterDateRange;

	/// <summary>
	/// An empty array stands for "all", which is also what the button labels show; it is never
	/// null.
	/// </summary>
	long[] selectedLocationIds = new long[0];
	long[] selectedItemGroupsIds = new long[0];

	public RecalculatePurchasePricesDialog() {
		Initialize();
	}

	public override string HelpFile {
		get { return "recalculatePurchasePricesDialog"; }
	}

	public override Dialog DialogControl {
		get { return this.dlgRecalculatePurchasePrices; }
	}
	
	public long[] GetSelectedLocationIds() {
		return this.selectedLocationIds;
	}
	
	public long[] GetSelectedItemGroupIds() {
		return this.selectedItemGroupsIds;
	}

	protected override void InitializeForm() {
		ComponentHelper.LoadLocalGlade(this, "Warehouse.AdvancedOperations.Glades.Dialogs.RecalculatePricesForMaterials.glade", "dlgRecalculatePurchasePrices");
		
		dlgRecalculatePurchasePrices.Icon = FormHelper.LoadImage("classic_great.ico").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage("dialog_ok.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("dialog_cancel.png"));
		btnClear.SetChildImage(FormHelper.LoadImage("clear.png"));

		var dialogIcon = FormHelper.LoadImage("price.png");
		algDialogIcon.Add(dialogIcon);
		dialogIcon.Show();
		
		// The base setup runs after the icons are set and before the strings and handlers, which
		// need the Glade widgets already bound.
		base.InitializeForm();
		InitializeFormStrings();
		
		btnSelectedLocations.Clicked += btnSelectLocations_Clicked;
		btnSelectedLocations_Refresh();
		
		btnSelectedItemGroups.Clicked += btnSelectItemGroups_Clicked;
		btnSelectItemGroups_Refresh();
		
		
		DataFilter filter = null;
		// A stored state with no filters leaves filter null, and the fallback below then applies.
		if (DocumentQueryState.TryGetByClass("Warehouse.AdvancedOperations.Dialogs.RecalculatePurchasePrices.filterDateRange", out var documentQueryState)) {
			filter = documentQueryState.Filters.Count <= 0 ? null : documentQueryState.Filters[0];
		}

		// With no saved state, the range defaults to this year, leaving the explicit from and to
		// values null.
		filter ??= new DataFilter { Values = new object[] { null, null, DateRanges.ThisYear } };

		var reportFilterDateRange = new ReportFilterDateRange(true, true, DataFilterLabel.Date, new DbField[] { DataField.OperationDate });
		reportFilterDateRange.SetDataFilter(filter);
		
		tblFilters_AddEntry(reportFilterDateRange);
	}
	
	protected override void InitializeFormStrings() {
		base.InitializeFormStrings();

		dlgRecalculatePurchasePrices.Title = Translator.GetString("Recalculate purchasing prices");

		btnOK.SetChildLabelText(Translator.GetString("OK"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
		btnClear.SetChildLabelText(Translator.GetString("Clear filters"));

		lblSelectedLocations.SetText(Translator.GetString("Selected locations"));
		lblSelectedItemGroups.SetText(Translator.GetString("Selected materials groups"));

		var lblMessage = new WrapLabel {
			Markup = new PangoStyle {
				Text = String.Format(
					Translator.GetString("For optimal performance please limit the range to only a few locations and/or material groups. " +
					                     "Please note that purchase prices will only be recalculated for materials that have {0}."),
					Translator.GetItemManagementTypeName(BusinessDomain.AppConfiguration.ItemsManagementType))
			}
		};
		lblMessage.Show();
		algMessage.Add(lblMessage);
	}

	void btnSelectLocations_Clicked(object o, EventArgs e) {
		using (var window = new ChooseEditLocation(true, null, null)) {
			// Cancelling the chooser clears the selection back to all locations; it does not keep
			// the previous choice.
			selectedLocationIds = window.Run() == ResponseType.Ok
				? window.SelectedItems.Select(o => o.Id).ToArray()
				: new long[0];
		}

		btnSelectedLocations_Refresh();
	}

	void btnSelectedLocations_Refresh() {
		// Ids whose location is no longer in the cache are dropped, and the joined names are
		// shortened with Str.Trim to 20.
		if (selectedLocationIds.Length == 0)
			btnSelectedLocations.SetChildLabelText(Translator.GetString("Selected all"));
		else
			btnSelectedLocations.SetChildLabelText(
				Str.Trim(String.Join(", ", selectedLocationIds.Select(Location.Cache.GetById).Where(o => o != null).Select(o => o.Name)), 20));
	}

	void btnSelectItemGroups_Clicked(object o, EventArgs e) {
		// The chooser opens with all groups selected when the current selection is empty.
		using (var window = new ChooseEditItemsGroup(selectedItemGroupsIds, true, true) { AllGroupsSelected = selectedItemGroupsIds.Length == 0}) {
			selectedItemGroupsIds = window.Run() == ResponseType.Ok
				? window.GetEnabledGroupIds()
				: new long[0];
		}

		btnSelectItemGroups_Refresh();
	}

	void btnSelectItemGroups_Refresh() {
		if (selectedItemGroupsIds.Length == 0)
			btnSelectedItemGroups.SetChildLabelText(Translator.GetString("Selected all"));
		else
			btnSelectedItemGroups.SetChildLabelText(Str.Trim(String.Join(", ",
			                                                             selectedItemGroupsIds.Select(
			                                                             	o => ItemsGroup.Cache.GetById(o)).Where(
			                                                             	o => o != null).Select(o => o.Name)), 20));
	}

	/// <summary>
	/// The filter row is added in code after the Glade widgets are shown, so the table is shown
	/// again before the dialog appears.
	/// </summary>
	public override void Show() {
		tblFilters.ShowAll();
		base.Show();
	}
	
	public override ResponseType Run() {
		tblFilters.ShowAll();
		return base.Run();
	}

	void tblFilters_AddEntry(ReportFilterBase entry) {
		filterDateRange = entry;
		var lblExpander = new Gtk.VBox { WidthRequest = 4 };

		// The new row goes below the existing ones: label in column 0, a 4-pixel spacer in column
		// 1, and the entry widget in column 2.
		uint top = tblFilters.NRows;

		tblFilters.Attach(filterDateRange.Label, 0, 1, top, top + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
		tblFilters.Attach(lblExpander, 1, 2, top, top + 1);

		tblFilters.Attach(filterDateRange.EntryWidget, 2, 3, top, top + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
	}

	/// <summary>
	/// Valid only after InitializeForm has set filterDateRange; before that the field is null.
	/// </summary>
	public DataFilter GetDataFilter() {
		return filterDateRange.GetDataFilter();
	}

	void btnOK_Clicked(object o, EventArgs e) {
		// Saving here under the same key read in InitializeForm is what carries the range over to
		// the next time the dialog opens.
		DocumentQueryState.SetByClass("Warehouse.AdvancedOperations.Dialogs.RecalculatePurchasePrices.filterDateRange", new DataQuery(filterDateRange.GetDataFilter()));
		
		dlgRecalculatePurchasePrices.Respond(ResponseType.Ok);
	}

	void btnCancel_Clicked(object o, EventArgs e) {
		dlgRecalculatePurchasePrices.Respond(ResponseType.Cancel);
	}
	void btnClear_Clicked(object o, EventArgs e) {
		// Only the date range filter is cleared; the location and item group selections stay as
		// they are.
		this.filterDateRange.ClearFilter();
	}
}
