/*
 * Dialog that collects the parameters for recalculating automatic productions: a date range, an
 * optional set of locations and whether to void the previous productions. The form is loaded from
 * a glade file. A date range filter is then added as a new row of the filters table, seeded from
 * the last saved query state or defaulting to yesterday. After Run, callers read the results
 * through GetSelectedLocationIds, IsAnnulOldProductionsChecked and GetDataFilter. Pressing OK
 * saves the current date filter so the next opening starts from it.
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
using GtkWidget = Gtk.Widget;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;

sealed class RecalculateAutomaticProductionsDialog : DialogBase
{
	#region Controls
#pragma warning disable CS0649
	[Widget] readonly Dialog dlgRecalculateAutomaticProductions;
	[Widget] readonly Alignment algMessage;
	[Widget] readonly Table tblFilters;
	[Widget] readonly Label lblSelectedLocations;
	[Widget] readonly Button btnSelectedLocations;
	[Widget] readonly CheckButton chkAnnulOldAutomaticProductions;
	[Widget] readonly Button btnOK, btnCancel, btnClear;
	[Widget] readonly Alignment algDialogIcon;
#pragma warning restore CS0649
	#endregion

	ReportFilterBase _reportFilter;
	/// <summary>
	/// An empty array means no explicit selection, shown as "All". Cancelling the chooser also
	/// resets the array to empty.
	/// </summary>
	long[] _locationIds = new long[0];

	public RecalculateAutomaticProductionsDialog()
	{
		Initialize();
	}

	public override string HelpFile => "Refresh-Accountability";
	public override Dialog DialogControl => dlgRecalculateAutomaticProductions;

	public long[] GetSelectedLocationIds() => _locationIds;
	public bool IsAnnulOldProductionsChecked() => chkAnnulOldAutomaticProductions.Active;		

	protected override void InitializeForm()
	{
		// Loading the glade file binds the Widget fields, so it must run before any of them is
		// used below.
		ComponentHelper.LoadLocalGlade(this, "DialogAutomaticProductions.glade", "dlgRecalculateAutomaticProductions");

		dlgRecalculateAutomaticProductions.Icon = FormHelper.LoadImage("WarehouseRecalculateAutomaticProductions.png").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage("Ok.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png"));
		btnClear.SetChildImage(FormHelper.LoadImage("Controls.ClearTextButton.png"));

		var dialogImage = FormHelper.LoadImage("WarehouseRecalculateAutomaticProductions.png");
		algDialogIcon.Add(dialogImage);
		dialogImage.Show();

		base.InitializeForm();
		InitializeFormStrings();

		btnSelectedLocations.Clicked += OpenSelectLocationDialog;
		RefreshLocationsLabel();

		// Retrieve date range from last time.
		DataFilter dateFilter = null;
		// Only the first filter of the saved query is reused, matching the single filter that OK
		// stores.
		if(DocumentQueryState.TryGetByClass("AutomaticProductionsQueryState", out DataQuery lastQuery))
			dateFilter = lastQuery.Filters.Count > 0 ? lastQuery.Filters[0] : null;
		if(dateFilter == null)
			dateFilter = new DataFilter { Values = new object[] { null, null, DateRanges.Yesterday } };

		// Insert date range filter.
		var dateRange = new ReportFilterDateRange(true, true, DataFilterLabel.Period, (DbField) DataField.OperationDate);
		dateRange.SetDataFilter(dateFilter);
		InsertFilter(dateRange);
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgRecalculateAutomaticProductions.Title = Translator.GetString("Refresh accountability");
		btnOK.SetChildLabelText(Translator.GetString("OK"), false);
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);
		btnClear.SetChildLabelText(Translator.GetString("Clear"), false);
		lblSelectedLocations.SetText(Translator.GetString("Selected locations:"));

		// Info message.
		var infoLabel = new WrapLabel { Markup = new PangoStyle { Text = Translator.GetString("This procedure will recalculate the remainders based on all the sales and purchasing inventory movements within the selected date range. By default all locations will be recalculated.\n\nIf there are canceled or in present moment voided sales or warehouse purchasing inventory movements, it might be good to recalculate the remainders.") } };
		infoLabel.Show();
		algMessage.Add(infoLabel);

		// Checkbox for deleting all the old automatic productions.
		chkAnnulOldAutomaticProductions.Label = Translator.GetString("Void all the previous inventory productions");
	}

	void OpenSelectLocationDialog(object sender, EventArgs args)
	{
		using(var dialog = new ChooseEditLocation(multiSelect: true)) {
			// Cancelling the chooser clears any earlier selection instead of keeping it, so all
			// locations apply again.
			_locationIds = dialog.Run() == ResponseType.Ok ? dialog.SelectedItems.Select(o => o.Id).ToArray() : new long[0];
		}
		RefreshLocationsLabel();
	}

	void RefreshLocationsLabel()
	{
		if(_locationIds.Length == 0) {
			btnSelectedLocations.SetChildLabelText(Translator.GetString("All (click to select)"), false);
			return;
		}

		// Ids missing from the location cache are skipped. The joined names are passed through
		// Trim(20, true) so the button label stays short.
		var value = string.Join(", ", _locationIds.Select(o => Warehouse.Business.Entities.Location.Cache.GetById(o)).Where(o => o != null).Select(o => o.Name)).Trim(20, true);
		btnSelectedLocations.SetChildLabelText(value, false);
	}

	public override void Show()
	{
		// The filters table is shown before the dialog so the widgets of the inserted filter row
		// become visible.
		tblFilters.ShowAll();
		base.Show();
	}

	public override ResponseType Run()
	{
		// Same as Show: the filter row widgets are made visible before the modal run.
		tblFilters.ShowAll();
		return base.Run();
	}

	void InsertFilter(ReportFilterBase reportFilter)
	{
		_reportFilter = reportFilter;
		var vbox = new Gtk.VBox { WidthRequest = 4 };

		// The row is appended at NRows, after the existing rows. The label goes in column 0, a
		// 4-pixel spacer in column 1 and the entry widget in column 2.
		var row = tblFilters.NRows;
		tblFilters.Attach(_reportFilter.Label, 0, 1, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
		tblFilters.Attach(vbox, 1, 2, row, row + 1);
		tblFilters.Attach(_reportFilter.EntryWidget, 2, 3, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
	}

	/// <summary>
	/// Reads the current value from the inserted date filter. It relies on InitializeForm having
	/// set _reportFilter.
	/// </summary>
	public DataFilter GetDataFilter() => _reportFilter.GetDataFilter();

	void btnOK_Clicked(object sender, EventArgs e)
	{
		// The filter is saved under the same class key that InitializeForm reads.
		DocumentQueryState.SetByClass("AutomaticProductionsQueryState", new DataQuery(_reportFilter.GetDataFilter()));			
		dlgRecalculateAutomaticProductions.Respond(ResponseType.Ok);
	}

	void btnCancel_Clicked(object sender, EventArgs e) => dlgRecalculateAutomaticProductions.Respond(ResponseType.Cancel);
	/// <summary>
	/// Clear resets only the date filter; the location selection and the checkbox are left
	/// unchanged.
	/// </summary>
	void btnClear_Clicked(object sender, EventArgs e) => _reportFilter.ClearFilter();
}
