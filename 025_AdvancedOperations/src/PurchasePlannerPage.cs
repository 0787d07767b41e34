/*
 * Builds a planning page that forecasts each item's daily stock from a filter panel and shows the
 * result in a grid with one column per date. Filter and option changes go through a 500 ms
 * debouncer into LoadForecast. LoadForecast allows one run at a time by means of two volatile
 * flags. It captures the widget values, then on a worker thread saves the query and settings and
 * builds an InventoryEstimator. The new data, columns and model are then swapped in on the GTK
 * thread. The cell style callback and the purchase order button both read the most recently built
 * estimator. ReportFilter must run before the first LoadForecast, because LoadForecast reads the
 * spin buttons and the handlers use the debouncer.
 */
using Gdk;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Planning;
using Warehouse.AdvancedOperations.WorkBookPages;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;
using Warehouse.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using WorkBook = Warehouse.Component.WorkBook.WorkBook;
using FormHelper = Warehouse.Presentation.FormHelper;
using Item = Warehouse.Business.Entities.Item;
using Key = Gdk.Key;

internal sealed class PurchasePlannerPage : WbpBase
{
	/// <summary>
	/// Null until the first worker run assigns it. It is replaced on the worker thread and read on
	/// the GTK thread by InitializeGrid, the cell style callback and
	/// HandleMakePurchaseOrderClicked.
	/// </summary>
	private InventoryEstimator _analyzer;
	private readonly ListView _lsv;
	/// <summary>
	/// Assigned only inside the GTK-thread callback of LoadForecast. The style callback indexes it
	/// by row, so it must stay in step with the list view model.
	/// </summary>
	private IManageableListModel<ItemInventoryForecast> _data;
	
	#region Glade widgets
	
	[Widget] private readonly HBox hboRoot;
	[Widget] private readonly ScrolledWindow scwFilter;
	[Widget] private readonly Table tblFilter;
	[Widget] private readonly Alignment algGrid;
	[Widget] private readonly ScrolledWindow scwGrid;
	[Widget] private readonly ToggleButton btnFilter;
	[Widget] private readonly Button btnClose;
	[Widget] private readonly Button btnMakePurchaseOrder;
	[Widget] private readonly Button btnRefresh;
	[Widget] private readonly Alignment algIcon;
	
	#endregion
	#region Reports model
	
	/// <summary>
	/// The four report filters restore their last saved value from the "PurchasePlanner" query
	/// state. Any change to them signals the debounced reload.
	/// </summary>
	private readonly ReportFilterFind _rptItems = new ReportFilterFind(true, true, 
		DataFilterLabel.Item, DataField.ItemId);
	
	private readonly ReportFilterGroupFind _rptItemGroups = new ReportFilterGroupFind(
		new FilterGroupFind(true, true, DataFilterLabel.ItemGroup, DataField.ItemGroupId));
	
	private readonly ReportFilterFind _rptItemTags = new ReportFilterFind(
		new FilterTagsFind(true, true, DataFilterLabel.ItemTag, DataField.ItemTagId));
	
	private readonly ReportFilterFind _rptLocations = new ReportFilterFind(true, true, 
		DataFilterLabel.Location, DataField.LocationId);

	private SpinButton _spbPastDaysToAnalyze;
	private SpinButton _spbExpectedDaysToDelivery;
	private SpinButton _spbExpectedDaysToNextPurchaseOrder;
	private CheckButton _ckbTreatPurchaseOrdersAsPurchased;
	private Button _btnConfigurePurchaseOrderStatuses;
	private WrapLabel _lblCheckbackAfterModifyingOrder;
	private WrapLabel _lblLicenseHasExpired;
	private Column _lscUnfinishedOrders;
	private RadioButton _chbDateModeDate;
	private RadioButton _chbDateModeDayOfWeek;
	private RadioButton _chbDateModeDayOfWeekWithDate;
	/// <summary>
	/// Starts from the stored integer setting. SetDateColumnMode writes it back whenever the user
	/// picks another mode.
	/// </summary>
	private DateColumnMode _dateColumnMode = (DateColumnMode) Configuration.Addin.PurchasePlannerDateColumnMode;
	/// <summary>
	/// Created as the last step of ReportFilter. The handlers that call Signal only run after
	/// construction, so they find it set.
	/// </summary>
	private DebounceHelper _forecastDebounceHelper;
	/// <summary>
	/// Set from the start of a LoadForecast run until the GTK callback or the error handler clears
	/// it. While it is set, further calls only raise _forecastRerunRequested.
	/// </summary>
	private volatile bool _forecastInProgress;
	private volatile bool _forecastRerunRequested;
	
	#endregion

	#region Constructor
	
	public PurchasePlannerPage()
	{
		// Single selection keeps the later fix-up in LoadForecast, which only looks at
		// Selection[0], consistent.
		_lsv = new ListView {Name = "lsv", FooterVisible = true, AllowMultipleSelect = false};

		// Load
		ComponentHelper.LoadLocalGlade(this, "Int", "PurchasePlanner.ui");
		Add(hboRoot);
		// Escape and other shortcuts are handled the same way whether the key event reaches the
		// root box or arrives through the page's OuterKeyPressed event.
		hboRoot.KeyPressEvent += HandleKeyPressed;
		OuterKeyPressed += HandleKeyPressed;
		
		var icon = FormHelper.LoadLocalImage("AdvancedOperations-Planning_64.png");
		algIcon.Add(icon);
		icon.Show();
		
		// The loading animation is shown up front. SetDataLoadingWidget later only moves it in and
		// out of algGrid.
		_gandalf = FormHelper.LoadAnimation("Thinking_64.gif");
		_gandalf.Show();
		
		// Set up grid
		_lsv.Header1Visible = true;
		// Styling is computed per cell at draw time from _data and the column Tag. A change of
		// date mode therefore only needs a redraw.
		_lsv.CellStyleProvider = HandleItemStyleCellStyleQuery;
		scwGrid.Add(_lsv);
		_lsv.Show();
		
		// Set up filter
		ReportFilter();
		
		// Set images, text
		btnClose.SetChildImage(FormHelper.LoadImage("System-Back_24.png"));
		btnMakePurchaseOrder.SetChildImage(FormHelper.LoadLocalImage("AdvancedOperations-PurchaseOrder_24.png"));
		btnFilter.SetChildImage(FormHelper.LoadImage("System-Filter_24.png"));
		btnRefresh.SetChildImage(FormHelper.LoadImage("System-Refresh_24.png"));
		btnClose.SetChildLabelText(Translator.GetString("Back"), false);
		btnMakePurchaseOrder.SetChildLabelText(Translator.GetString("Make Purchase Order"), false);
		btnFilter.SetChildLabelText(Translator.GetString("Hide filter"), false);
		btnRefresh.SetChildLabelText(Translator.GetString("Refresh"), false);
		
		// Calculate forecast
		LoadForecast();
		
		// Event handlers
		btnClose.Clicked += (o, _) => RequestClose();
		btnMakePurchaseOrder.Clicked += HandleMakePurchaseOrderClicked;
		btnFilter.Toggled += HandleShowHideFilterToggled;
		btnRefresh.Clicked += HandleRefreshClicked;
		
		// Runs after the first forecast has been started. It only shows a dialog and does not stop
		// the page.
		CheckUserLicense();
	}
	
	/// <summary>
	/// Returns at once when the feature flag is already set. Otherwise, when the license consumer
	/// is missing or its secondary status is not Ok, it shows the error and sets the flag, so later
	/// calls return at the first check.
	/// </summary>
	private static void CheckUserLicense()
	{
		if (LicenseStatusConsumer.GetFeatureFlag24()) { return; }

		var consumer = LicenseStatusConsumer.GetInstance();
		if (consumer != null && consumer.GetSecondaryStatus() == LicenseConsumerStatus.Ok) { return; }
		
		LicenseManager.ShowErrorDialog(Translator.GetString("Your license has expired, so Purchase Planner worksheet will not work. " +
			"Please close this tab and renew the license first."));
		LicenseStatusConsumer.SetFeatureFlag24(true);
	}
	
	#endregion
	#region Header & Footer

	public override string PageTitle => Translator.GetString("Purchase Planner");

	public override string PageDescription => "Purchase Planner";
	#endregion
	#region Events

	/// <summary>
	/// Escape closes the page. Every other key is passed on to FormHelper.TryHandleKeyPress
	/// together with the page's icon name.
	/// </summary>
	private void HandleKeyPressed(object o, KeyPressEventArgs args)
	{
		// Check if ESC is pressed -> Close
		if (args.Event.Key == Key.Escape) 
		{
			RequestClose();
			return;
		}
		
		FormHelper.TryHandleKeyPress(o, args, "AdvancedOperations-PurchaseOrder_24.png");
	}

	#region Report

	/// <summary>
	/// Every Attach uses tblFilter.NRows as its row, so each call adds a row below the previous
	/// ones and the call order is the visual order. Rows attached with columns 0 to 2 span both the
	/// label column and the value column.
	/// </summary>
	private void ReportFilter()
	{
		// Load last filter from database
		DataQuery queryState = null;
		// queryState stays null when nothing was saved. ReportFilterItem handles that case with a
		// null-conditional lookup.
		DocumentQueryState.TryGetByClass("PurchasePlanner", out queryState);

		// Add filter items
		ReportFilterItem(_rptItems, queryState);
		ReportFilterItem(_rptItemGroups, queryState);
		ReportFilterItem(_rptItemTags, queryState);
		ReportFilterItem(_rptLocations, queryState);
		
		// Create days to analyze
		_spbPastDaysToAnalyze = new SpinButton(3, 1000, 1) { Digits = 0, Value = Configuration.Addin.PurchasePlannerDaysToAnalyze };
		// The range is 3 to 1000 days. No value-changed handler is attached to the spin buttons,
		// so a new value is picked up by the next forecast run, for example through Refresh. It is
		// saved to configuration only by that run.
		ReportFilterItem(Translator.GetString("Past days to analyze"), _spbPastDaysToAnalyze, Translator.GetString("Consider past sales for estimating how many items will be sold in the future"));
		
		// Add something
		var lblDaysToAnalyzeHelp = new WrapLabel { Markup = new PangoStyle { Italic = true, Text = Translator.GetString("For example, 90.") } };
		tblFilter.Attach(lblDaysToAnalyzeHelp, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		tblFilter.Attach(new Label { HeightRequest = 10 }, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Create expected days to delivery
		_spbExpectedDaysToDelivery = new SpinButton(0, 1000, 1) { Digits = 0, Value = Configuration.Addin.PurchasePlannerExpectedDaysToDelivery };
		// The range is 0 to 1000 days, so zero is accepted here, unlike the past-days field.
		ReportFilterItem(Translator.GetString("Expected days to delivery"), _spbExpectedDaysToDelivery, Translator.GetString("The average number of days it takes for a purchase order to be processed, and items to be added to inventory"));
		
		// Add something
		var lblDeliveryTimesHelp = new WrapLabel { Markup = new PangoStyle { Italic = true, Text = Translator.GetString("Prefer setting this to a slightly higher value, to be able to always stay in stock.") } };
		tblFilter.Attach(lblDeliveryTimesHelp, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		tblFilter.Attach(new Label { HeightRequest = 10 }, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		
		// Create expected days to next purchase order
		_spbExpectedDaysToNextPurchaseOrder = new SpinButton(0, 1000, 1) { Digits = 0, Value = Configuration.Addin.PurchasePlannerExpectedDaysToNextPurchaseOrder };
		ReportFilterItem(Translator.GetString("Expected days between two purchase orders"), _spbExpectedDaysToNextPurchaseOrder, Translator.GetString("The average number of days it takes for a purchase order to be processed, and items to be added to inventory"));
		
		// Add something
		var lblNextPurchaseOrderHelp = new WrapLabel { Markup = new PangoStyle { Italic = true, Text = Translator.GetString("Prefer setting this to a slightly higher value, to be able to always stay in stock.") } };
		tblFilter.Attach(lblNextPurchaseOrderHelp, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		tblFilter.Attach(new Label { HeightRequest = 10 }, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		
		// Create ignore unfinished purchase order options
		_ckbTreatPurchaseOrdersAsPurchased = new CheckButton(Translator.GetString("Treat purchase orders as purchased items")) { Active = Configuration.Addin.PurchasePlannerTreatPurchaseOrdersAsPurchased };
		// The setting is saved before the debounced reload because the worker reads it from
		// configuration when building the estimator settings. InitializeGrid also reads it for the
		// visibility of the unfinished orders column.
		_ckbTreatPurchaseOrdersAsPurchased.Toggled += (_, _) =>
		{
			Configuration.Addin.PurchasePlannerTreatPurchaseOrdersAsPurchased = _ckbTreatPurchaseOrdersAsPurchased.Active;
			UpdateTreatPurchaseOrdersAsPurchasedUiState();
			_forecastDebounceHelper.Signal();
		};
		// This initial sensitivity is replaced right away by
		// UpdateTreatPurchaseOrdersAsPurchasedUiState, which also requires the premium property.
		_btnConfigurePurchaseOrderStatuses = new Button(Translator.GetString("Configure statuses")) { Sensitive = _ckbTreatPurchaseOrdersAsPurchased.Active, Xalign = 0f };
		_btnConfigurePurchaseOrderStatuses.Clicked += ConfigurePoStatusesClicked;
		var boxTreatPoAsPurchased = new HBox { Spacing = 4 };
		boxTreatPoAsPurchased.PackStart(_ckbTreatPurchaseOrdersAsPurchased, true, true, 0);
		boxTreatPoAsPurchased.PackStart(_btnConfigurePurchaseOrderStatuses, false, true, 0);
		tblFilter.Attach(boxTreatPoAsPurchased, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		_lblCheckbackAfterModifyingOrder = new WrapLabel
		{
			Markup = new PangoStyle
			{
				Italic = true,
				Text = Translator.GetString("You will be able to review and update Purchase Order before creating it")
			}
		};
		tblFilter.Attach(_lblCheckbackAfterModifyingOrder, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		_lblLicenseHasExpired = new WrapLabel
		{
			Markup = new PangoStyle
			{
				Color = Colors.Red,
				Text = Translator.GetString("This feature is only available in Premium or advanced corporate editions.")
			}
		};
		tblFilter.Attach(_lblLicenseHasExpired, 0, 2, tblFilter.NRows, tblFilter.NRows + 1,
			AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Add something
		tblFilter.Attach(new Label { HeightRequest = 10 }, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		
		// Add something
		var lblNextPurchaseOrderHelp1 = new WrapLabel { Markup = new PangoStyle { Italic = true, Text = Translator.GetString("For example, 3.") } };
		tblFilter.Attach(lblNextPurchaseOrderHelp1, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		tblFilter.ShowAll();
		UpdateTreatPurchaseOrdersAsPurchasedUiState();
		ReportDateColumnModeFilter();
		// Constructed only after all filter rows exist. Signals raised within 500 ms of each other
		// result in one LoadForecast call.
		_forecastDebounceHelper = new GtkDebounceHelper(LoadForecast, debounceTimeMs: 500);
	}

	/// <summary>
	/// All three radio buttons share the group of _chbDateModeDate. Toggled fires both for the
	/// button being turned off and the one turned on, so each handler acts only when its own button
	/// is Active. Changing the mode relabels headers and redraws; it does not recompute the
	/// forecast.
	/// </summary>
	private void ReportDateColumnModeFilter()
	{
		_chbDateModeDate = new RadioButton(Translator.GetString("Date"));
		_chbDateModeDayOfWeek = new RadioButton(_chbDateModeDate, Translator.GetString("Day of the week (Mon, Tue, Wed, ...)"));
		_chbDateModeDayOfWeekWithDate = new RadioButton(_chbDateModeDate, Translator.GetString("Day of the week and date (Mon 15, Tue 16, Wed 17...)"));
 
		// The initial state is set before any handler is attached, so restoring the saved mode
		// does not call SetDateColumnMode.
		_chbDateModeDate.Active = _dateColumnMode == DateColumnMode.Date;
		_chbDateModeDayOfWeek.Active = _dateColumnMode == DateColumnMode.DayOfTheWeek;
		_chbDateModeDayOfWeekWithDate.Active = _dateColumnMode == DateColumnMode.DayOfTheWeekWithDate;
 
		_chbDateModeDate.Toggled += (_, _) =>
		{
			if (_chbDateModeDate.Active)
			{
				SetDateColumnMode(DateColumnMode.Date);
			}
		};

		_chbDateModeDayOfWeek.Toggled += (_, _) =>
		{
			if (_chbDateModeDayOfWeek.Active)
			{
				SetDateColumnMode(DateColumnMode.DayOfTheWeek);
			}
		};

		_chbDateModeDayOfWeekWithDate.Toggled += HandleDateColumnModeToggled;

		var box = new VBox(false, 2);
		box.PackStart(_chbDateModeDate, false, false, 0);
		box.PackStart(_chbDateModeDayOfWeek, false, false, 0);
		box.PackStart(_chbDateModeDayOfWeekWithDate, false, false, 0);
		
		tblFilter.Attach(new Label { HeightRequest = 10 }, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		tblFilter.Attach(box, 0, 2, tblFilter.NRows, tblFilter.NRows + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		scwFilter.ShadowType = ShadowType.None;
		// Runs again so that the rows added after ReportFilter's ShowAll are realized too.
		tblFilter.ShowAll();
	}
	
	/// <summary>
	/// The dialog starts from the saved statuses. On Ok the selection is saved and the forecast
	/// reloads at once, without the debouncer. The finally block disposes the dialog on cancel as
	/// well.
	/// </summary>
	private void ConfigurePoStatusesClicked(object o, EventArgs args)
	{
		var dialog = new ChooseOperationStatuses(Configuration.Addin.PurchasePlannerStatuses);
		
		try
		{
			dialog.DialogControl.Icon = FormHelper.LoadLocalImage("AdvancedOperations-PurchaseOrder_24.png").Pixbuf;
			
			// Both values are cast to int because Run returns the dialog's own response type.
			if ((int) dialog.Run() != (int) ResponseType.Ok)
			{
				return;
			}

			Configuration.Addin.PurchasePlannerStatuses = dialog.SelectedValues.ToArray();
			LoadForecast();
		}
		finally
		{
			dialog.Dispose();
		}
	}

	/// <summary>
	/// Premium availability is decided by a "Premium" entry in the purchase order addon properties.
	/// The configure button needs both premium and an active checkbox. The two labels show exactly
	/// one of the two messages.
	/// </summary>
	private void UpdateTreatPurchaseOrdersAsPurchasedUiState()
	{
		var isPremiumEnabled = OperationProperty.GetAddonProperties(OperationType.PurchaseOrder).Contains("Premium");
		_ckbTreatPurchaseOrdersAsPurchased.Sensitive = isPremiumEnabled;
		_btnConfigurePurchaseOrderStatuses.Sensitive = isPremiumEnabled && _ckbTreatPurchaseOrdersAsPurchased.Active;
		_lblCheckbackAfterModifyingOrder.Visible = isPremiumEnabled;
		_lblLicenseHasExpired.Visible = !isPremiumEnabled;
	}

	/// <summary>
	/// Puts the label in column 0 and the entry widget in column 1 of a new row. It restores the
	/// first saved filter whose fields include this item's first filtered field; for example,
	/// _rptLocations picks the filter that contains LocationId.
	/// </summary>
	private void ReportFilterItem(ReportFilterBase item, DataQuery queryState)
	{
		// Add items labels
		uint i = tblFilter.NRows;
		tblFilter.Attach(item.Label, 0, 1, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		tblFilter.Attach(item.EntryWidget, 1, 2, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Load last filter data
		var filter = queryState?.Filters.FirstOrDefault(o => o.FilteredFields.Contains(item.FilteredFields[0]));
		if (filter != null) { item.SetDataFilter(filter); }

		// Handle changed filter
		item.FilterChanged += (_, _) => { _forecastDebounceHelper.Signal(); };
	}
	
	/// <summary>Add some item to report filter table</summary>
	private void ReportFilterItem(string name, SpinButton value, string description)
	{
		// The spin button and its description sit side by side in the value column; the name label
		// goes in column 0.
		var hboxValue = new HBox {Spacing = 4};
		hboxValue.PackStart(value, false, true, 0);
		hboxValue.PackStart(new Label(description) {Xalign = 0}, false, true, 0);

		uint i = tblFilter.NRows;
		tblFilter.Attach(new Label(name) {Xalign = 0}, 0, 1, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		tblFilter.Attach(hboxValue, 1, 2, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
	}
	#endregion
	#region Grid

	/// <summary>Initializes the grid control</summary>
	 private void InitializeGrid()
	{
		// Columns
		var lsc = new ColumnController();
		// A fresh ColumnController is built on every load. The footer count uses _data, which
		// LoadForecast assigns just before calling this method.
		lsc.Add(new Column(Translator.GetString("Item"), "ItemName", 5, "ItemName")
		{
			MinWidth = 80, FooterText = $"{_data?.Count ?? 0} {Translator.GetString("Items")}"
		});
		lsc.Add(new Column(Translator.GetString("Promotion status"),
			new CellTextPromotionStatus("PromotionStatus"), 1, "PromotionStatus") {MinWidth = 120});
		// Visibility comes from configuration when the grid is built, so toggling the checkbox
		// shows or hides the column only after the debounced reload.
		_lscUnfinishedOrders = new Column($"{Translator.GetString("Unfinished purchase orders", "already included in stock")} ({Translator.GetString("already included in stock")}",
			new CellTextUnfinishedOrders("UnfinishedOrdersQuantity"), 1, "UnfinishedOrdersQuantity")
		{
			MinWidth = 80,
			Visible = Configuration.Addin.PurchasePlannerTreatPurchaseOrdersAsPurchased
		};
		((CellText) _lscUnfinishedOrders.HeaderCell).Alignment = Pango.Alignment.Center;
		lsc.Add(_lscUnfinishedOrders);
		
		// Without a finished estimator only the three fixed columns exist.
		if (_analyzer != null)
		{
			string header1 = null;
			CellTextHeader header1Cell = null;

			// Adds one column per day, both ends included; a range from the 1st to the 14th gives
			// 14 columns. The DateTime in Tag is what the style callback and SetDateColumnMode use
			// to recognise date columns.
			for (var c = _analyzer.ExtrapolatedInventoryStartDate; c <= _analyzer.ExtrapolatedInventoryEndDate; c = c.AddDays(1))
			{
				var header2 = c.ToString("ddd d");
				var nextHeader1 = GetDateColumnModePrefix() + "\n" + c.ToString("MMM yyyy");

				var column = new Column(header2, new ForecastCellText(GetDateColumnMode), 1) { MinWidth = 40, Tag = c };
				((CellText) column.HeaderCell).Alignment = Pango.Alignment.Center;
				
				// The group header text changes with the month, so the first column of each month
				// gets a new header cell and later days of that month widen it. From Jan 30 to Feb
				// 2, Jan 30 opens a header and Jan 31 adds one to its span; Feb 1 opens another
				// and Feb 2 adds one to that.
				if (header1 != nextHeader1)
				{
					var headerCell = new CellTextHeader { Alignment = Pango.Alignment.Center, CellTextSource = CellTextHeader.TextSource.ColumnFooterText1 };
					column.Header1Text = nextHeader1;
					column.Header1Cell = headerCell;
					header1 = nextHeader1;
					header1Cell = headerCell;
				}
				else
				{
					if (header1Cell != null)
					{
						header1Cell.ColumnSpan++;
					}
				}

				// Because of the else-if, a date that is both a delivery date and a purchase order
				// date gets only the "Delivery" footer.
				if (_analyzer.DeliveryDate == c ||_analyzer.NextDeliveryDate == c)
				{
					column.FooterText = Translator.GetString("Delivery");
				}
				else if (_analyzer.ExtrapolatedInventoryStartDate == c || _analyzer.NextPurchaseOrderDate == c)
				{
					column.FooterText = Translator.GetString("Make Purchase Order");
				}
				
				lsc.Add(column);
			}
		}
		
		_lsv.ColumnController = lsc;
	}
	
	/// <summary>
	/// Only date columns whose row has an inventory value for that date are styled. Delivery
	/// columns are bold, and a stock value of zero or less is red only in Date mode. For example,
	/// -2 on a delivery date in a selected row uses the bold light red style; the same value in a
	/// day-of-week mode is just bold.
	/// </summary>
	private void HandleItemStyleCellStyleQuery(object sender, CellStyleQueryEventArgs args)
	{
		if (_lsv.ColumnController[args.Cell.Column].Tag == null) return;
		if (!_data[args.Cell.Row].Inventory.TryGetValue((DateTime) _lsv.ColumnController[args.Cell.Column].Tag, out var value)) return;

		var isByDate = (DateTime) _lsv.ColumnController[args.Cell.Column].Tag == _analyzer?.DeliveryDate
							|| (DateTime) _lsv.ColumnController[args.Cell.Column].Tag == _analyzer?.NextDeliveryDate;
		
		var isNegative = _dateColumnMode == DateColumnMode.Date && value <= 0;
		if (isByDate)
		{
			args.Style = isNegative ? args.State == StateType.Selected ? _redBoldSelectedPangoStyle : _redBoldPangoStyle : _boldPangoStyle;
			return;
		}

		args.Style = isNegative ? args.State == StateType.Selected ? _redSelectedPangoStyle : _redPangoStyle : null;
	}

	/// <summary>
	/// This text becomes the first line of each month group header; the second line holds the month
	/// and year.
	/// </summary>
	private string GetDateColumnModePrefix()
	{
		switch (_dateColumnMode)
		{
			case DateColumnMode.DayOfTheWeek:
				return Translator.GetString("Day of the week");
			case DateColumnMode.DayOfTheWeekWithDate:
				return Translator.GetString("Day of the week and date");
			default:
				return Translator.GetString("Date");
		}
	}

	/// <summary>
	/// Does nothing when the mode is unchanged, and otherwise saves it. Only columns that open a
	/// month group have a non-empty Header1Text, so only those are relabeled. Forecast cells read
	/// the mode through the GetDateColumnMode delegate, so a redraw is enough for them.
	/// </summary>
	private void SetDateColumnMode(DateColumnMode mode)
	{
		if (_dateColumnMode == mode) { return; }

		_dateColumnMode = mode;
		Configuration.Addin.PurchasePlannerDateColumnMode = (int) mode;

		// Before the first grid exists there is nothing to relabel; InitializeGrid will use the
		// new mode.
		if (_lsv.ColumnController is null) { return; }

		// update column header texts
		var modePrefix = GetDateColumnModePrefix();

		for (var i = 0; i < _lsv.ColumnController.Count; i++)
		{
			var column = _lsv.ColumnController[i];
			
			if (column.Tag is DateTime date && !string.IsNullOrEmpty(column.Header1Text))
			{
				column.Header1Text = modePrefix + "\n" + date.ToString("MMM yyyy");
			}
		}

		_lsv.QueueDraw();
	}
	
	/// <summary>
	/// The footer shows the sum of UnfinishedOrdersQuantity across all rows, or stays empty while
	/// the option is off.
	/// </summary>
	private void UpdateUnfinishedPurchaseOrdersColumn()
	{
		if (_lscUnfinishedOrders is null || _data is null)
		{
			return;
		}

		if (!Configuration.Addin.PurchasePlannerTreatPurchaseOrdersAsPurchased)
		{
			_lscUnfinishedOrders.FooterText = string.Empty;
			return;
		}

		var total = _data.Sum(o => o.UnfinishedOrdersQuantity);
		_lscUnfinishedOrders.FooterText = Quantity.ToString(total);
	}
	#endregion

	#region Process
	
	/// <summary>Loads the grid with (calculated) data</summary>
	private void LoadForecast()
	{
		// Debounced or idle callbacks can still arrive after disposal.
		if (disposed)
		{
			return;
		}

		// A call made during a run is not queued. It sets a flag, and the running job restarts
		// once it reaches the GTK thread.
		if (_forecastInProgress)
		{
			_forecastRerunRequested = true;
			return;
		}
		
		_forecastInProgress = true;
		_forecastRerunRequested = false;
		
		// The animation replaces the grid until the GTK callback or the error handler puts scwGrid
		// back.
		SetDataLoadingWidget(_gandalf);

		// The query and spin values are read here on the GTK thread, because the worker does not
		// touch widgets.
		var query = CreateFilter();
		
		var pastDaysToAnalyze = _spbPastDaysToAnalyze.ValueAsInt;
		var expectedDaysToDelivery = _spbExpectedDaysToDelivery.ValueAsInt;
		var expectedDaysToNextPurchaseOrder = _spbExpectedDaysToNextPurchaseOrder.ValueAsInt;

		DataHelper.FireAndForget(() =>
		{
			try
			{
				// We store document filter in database in order to restore filter the next time document opened
				DocumentQueryState.SetByClass("PurchasePlanner", query);

				// Take only items filter and pass it to _analyzer object
				// we need this to determine forecast for specific items need to be purchased
				// because of these filters
				// Yes, we have many ifs here but it is much easier to write than to store items in database
				// in some nice structure and then read from db
				var itemsFilter = query.Filters.FirstOrDefault(o => o.FilteredFields.Any(x => x == DataField.ItemId));

				// Each filter value is turned into a string and split on ';', and the parts are
				// trimmed. Only parts wrapped in single quotes are kept, with the quotes removed,
				// and then looked up by name. For example, "'Apple'; 'Pear'" gives the ids of
				// Apple and Pear. Names that are not found are dropped. With no valid filter the
				// list stays null; if every name is unknown it is an empty list.
				List<long> itemIds = null;
				if (itemsFilter?.IsValid == true)
				{
					itemIds = itemsFilter.Values.Cast<object>()
						.SelectMany(o => o.ToString().Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
						.Select(o => o.Trim())
						.Where(o => o.Length > 1 && o.StartsWith("'") && o.EndsWith("'"))
						.Select(o => Item.Cache.GetByName(o.Substring(1, o.Length - 2)))
						.Where(o => o != null)
						.Select(o => o.Id)
						.ToList();
				}
				
				// Same as above
				var groupsFilter = query.Filters.FirstOrDefault(o => o.FilteredFields.Any(x => x == DataField.ItemGroupId));
				// Group names are parsed the same way and resolved through ItemsGroup.Cache.
				List<long> itemGroupIds = null;
				if (groupsFilter?.IsValid == true)
				{
					itemGroupIds = groupsFilter.Values.Cast<object>()
						.SelectMany(o => o.ToString().Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
						.Select(o => o.Trim())
						.Where(o => o.Length > 1 && o.StartsWith("'") && o.EndsWith("'"))
						.Select(o => ItemsGroup.Cache.GetByName(o.Substring(1, o.Length - 2)))
						.Where(o => o != null)
						.Select(o => o.Id)
						.ToList();
				}
				
				var tagsFilter = query.Filters.FirstOrDefault(o => o.FilteredFields.Any(x => x == DataField.ItemTagId));
				// Tag names are parsed the same way and resolved through ItemsTag.Cache.
				List<long> itemTagIds = null;
				if (tagsFilter?.IsValid == true)
				{
					itemTagIds = tagsFilter.Values.Cast<object>()
						.SelectMany(o => o.ToString().Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
						.Select(o => o.Trim())
						.Where(o => o.Length > 1 && o.StartsWith("'") && o.EndsWith("'"))
						.Select(o => ItemsTag.Cache.GetByName(o.Substring(1, o.Length - 2)))
						.Where(o => o != null)
						.Select(o => o.Id)
						.ToList();
				}
				
				var locationFilter = query.Filters.FirstOrDefault(o => o.FilteredFields.Any(x => x == DataField.LocationId));
				// Location names are parsed the same way and resolved through Location.Cache.
				List<long> locationIds = null;
				if (locationFilter?.IsValid == true)
				{
					locationIds = locationFilter.Values.Cast<object>()
						.SelectMany(o => o.ToString().Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
						.Select(o => o.Trim())
						.Where(o => o.Length > 1 && o.StartsWith("'") && o.EndsWith("'"))
						.Select(o => Location.Cache.GetByName(o.Substring(1, o.Length - 2)))
						.Where(o => o != null)
						.Select(o => o.Id)
						.ToList();
				}
				
				// Save config
				Configuration.Addin.PurchasePlannerDaysToAnalyze = pastDaysToAnalyze;
				// Saved only once a run gets this far. A run that throws while parsing the filters
				// leaves the previous values stored.
				Configuration.Addin.PurchasePlannerExpectedDaysToDelivery = expectedDaysToDelivery;
				Configuration.Addin.PurchasePlannerExpectedDaysToNextPurchaseOrder = expectedDaysToNextPurchaseOrder;
				
				// Create new analyzer
				_analyzer = new InventoryEstimator(new InventoryEstimatorSettings
				{
					ItemIds = itemIds?.ToArray(),
					ItemGroupIds = itemGroupIds?.ToArray(),
					ItemTagIds = itemTagIds?.ToArray(),
					LocationIds = locationIds?.ToArray(),
					PastDaysToAnalyze = pastDaysToAnalyze,
					ExpectedDaysToDelivery = expectedDaysToDelivery,
					ExpectedDaysToNextPurchaseOrder = expectedDaysToNextPurchaseOrder,
					TreatPurchaseOrdersAsPurchased = Configuration.Addin.PurchasePlannerTreatPurchaseOrdersAsPurchased,
					SelectedPurchaseOrderStatuses = Configuration.Addin.PurchasePlannerStatuses
				});

				// _analyzer is replaced on the worker thread while the GTK thread may still be
				// drawing with the old one. The data, columns and model are swapped in only
				// inside Invoke.
				var data = new BindingListModel<ItemInventoryForecast>(_analyzer.GetInventoryForecast(), true);

				// The result is applied on the GTK thread. The flags are cleared there as well, so
				// a new run cannot start until this callback has run.
				ComponentHelper.Invoke(() =>
				{
					if (disposed) { return; }
					// A result that a newer request has overtaken is dropped. The run is restarted
					// from the idle loop so that it reads the current filter values, and the
					// loading animation stays in place.
					if (_forecastRerunRequested)
					{
						_forecastInProgress = false;
						GLib.Idle.Add(() => { LoadForecast(); return false; });
						return;
					}

					// Set data
					_data = data;
					// Initialize columns
					InitializeGrid();
					// _data is set before InitializeGrid because the item count footer reads it.
					// The model is attached after the new columns are in place.
					_lsv.Model = _data;
					UpdateUnfinishedPurchaseOrdersColumn();

					// An empty result clears the selection. With no selection the first row is
					// picked. A selection past the end moves to the last row; for example, a
					// selected row 12 with 10 rows left becomes row 9.
					if (_data.Count == 0)
					{
						_lsv.Selection.Clear();
					}
					else if (_lsv.Selection.Count == 0)
					{
						_lsv.Selection.Select(0);
					}
					else if (_lsv.Selection[0] >= _data.Count)
					{
						_lsv.Selection.Select(_data.Count - 1);
					}

					// Clearing the flag as the last step keeps LoadForecast from starting another
					// run before the grid is back.
					SetDataLoadingWidget(scwGrid);
					_forecastInProgress = false;
				});
			}
			catch (Exception ex)
			{
				// Queued to the main loop, as the worker must not touch the widgets.
				GLib.Idle.Add(() =>
				{
					// Queued to the main loop so the flag and the grid are reset there. The
					// exception is then reported to the GLib handler as not terminating.
					_forecastInProgress = false;
					if (!disposed) { SetDataLoadingWidget(scwGrid); }
					return false;
				});
				GLib.ExceptionManager.RaiseUnhandledException(ex, false);
			}
		});
	}

	/// <summary>
	/// The same query object is saved to the database and parsed for ids in LoadForecast.
	/// </summary>
	private DataQuery CreateFilter() => new DataQuery(_rptItems.GetDataFilter(),
						_rptItemGroups.GetDataFilter(),
						_rptItemTags.GetDataFilter(),
						_rptLocations.GetDataFilter());
	
	/// <summary>
	/// algGrid holds a single child, either the animation or the grid. It is swapped only when the
	/// requested widget is not already shown.
	/// </summary>
	private void SetDataLoadingWidget(Widget widget)
	{
		if (algGrid.Children.Length > 0)
		{
			if (!ReferenceEquals(algGrid.Children[0], widget))
			{
				algGrid.Remove(algGrid.Children[0]);
				algGrid.Add(widget);
			}
		}
		else
		{
			algGrid.Add(widget);
		}
	}
	
	/// <summary>
	/// Requires a valid license. It then asks the most recently built estimator for order lines and
	/// opens them in a new PurchaseOrderPage. It does nothing before any estimator exists.
	/// </summary>
	private void HandleMakePurchaseOrderClicked(object o, EventArgs args)
	{
		var license = LicenseStatusConsumer.GetInstance();
		if (license == null || license.GetSecondaryStatus() != LicenseConsumerStatus.Ok)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("License has expired. Estimated stock will be computed based on Sale orders only, without taking into account the unfinished env Purchase orders."));
			return;
		}

		if (_analyzer == null)
		{
			return;
		}

		var purchaseOrder = _analyzer.CalculatePurchaseOrderItems();

		// An empty order opens no page and only shows an explanation.
		if (purchaseOrder.Details.Count == 0)
		{
			MessageError.ShowDialog(
				Translator.GetString("No items were selected. Please select more items or increase \"Past days to analyze\" setting."), 
				ErrorSeverity.None, null, MessageButtons.Ok);
			return;
		}
		
		var page = new PurchaseOrderPage();
		page.LoadOperation(purchaseOrder);
		
		PresentationDomain.MainForm.AddNewPage(page, true);
	}

	/// <summary>
	/// Hides or shows the filter panel and switches the button label to match.
	/// </summary>
	private void HandleShowHideFilterToggled(object o, EventArgs args)
	{
		scwFilter.Visible = btnFilter.Active;
		btnFilter.SetChildLabelText(btnFilter.Active ? Translator.GetString("Hide filter") : Translator.GetString("Show filter"), false);
	}
	#endregion
	
	/// <summary>
	/// The debouncer is disposed and cleared before base disposal.
	/// </summary>
	public override void Dispose()
	{
		_forecastDebounceHelper.Dispose();
		_forecastDebounceHelper = null;
		base.Dispose();
	}
	
	private void HandleRefreshClicked(object o, EventArgs args)
	{
		LoadForecast();
	}

	/// <summary>
	/// Handler for the third radio button, following the same Active check as the two inline
	/// handlers.
	/// </summary>
	private void HandleDateColumnModeToggled(object o, EventArgs args)
	{
		if (_chbDateModeDayOfWeekWithDate.Active)
		{
			SetDateColumnMode(DateColumnMode.DayOfTheWeekWithDate);
		}
	}

	#endregion
	#region Styles
	
	/// <summary>
	/// Passed as a delegate to each ForecastCellText, so cells read the current mode at draw time.
	/// </summary>
	private DateColumnMode GetDateColumnMode() => _dateColumnMode;
	
	#region PangoMarkup

	/// <summary>
	/// The styles are shared by all cells. The light red variants are used for selected rows.
	/// </summary>
	private readonly PangoStyle _redPangoStyle = new PangoStyle {Color = Colors.Red};
	private readonly PangoStyle _redSelectedPangoStyle = new PangoStyle {Color = Colors.LightRed};
	private readonly PangoStyle _boldPangoStyle = new PangoStyle { Bold = true };
	private readonly PangoStyle _redBoldPangoStyle = new PangoStyle { Color = Colors.Red, Bold = true };
	private readonly PangoStyle _redBoldSelectedPangoStyle = new PangoStyle { Color = Colors.LightRed, Bold = true };
	#endregion
	
	/// <summary>
	/// The loading animation that SetDataLoadingWidget puts in algGrid while a forecast runs.
	/// </summary>
	private readonly Gtk.Image _gandalf;
	#endregion
}
