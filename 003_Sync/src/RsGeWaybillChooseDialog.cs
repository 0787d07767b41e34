/*
 * Shows waybills fetched through an RsGeConnector in a filterable grid, choosing sent waybills for
 * sales and received ones otherwise, with an actions menu for the selected rows. The grid's style
 * callback builds a per-waybill WaybillState cache: a waybill seen for the first time is queued
 * and _theadTerminator is signaled to wake the background thread started in InitializeForm. Once
 * that state carries an operation, rows are drawn red when its total differs from the waybill
 * total, or green when marked. The same event and _closing are used by Dispose to stop and join
 * that thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using Warehouse.Business;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Widgets;
using Warehouse.Sync.Common.RsGe;

internal sealed partial class RsGeWaybillChooseDialog : OperationPreviewChooser<RsGeWaybillDescription>
{
	#region Data

	#region Fields

	private ReportFilterDateRange _filterDateRange;

	/// <summary>
	/// Filled lazily by the grid style callback, keyed by waybill id; entries have no operation
	/// until the background thread sets one.
	/// </summary>
	private readonly Dictionary<long, WaybillState> _cachedOperations = new Dictionary<long, WaybillState>();

	/// <summary>
	/// Shared with the background thread, so every access must hold a lock on the queue itself.
	/// </summary>
	private readonly Queue<WaybillState> _cachedOperationsToLoad = new Queue<WaybillState>();

	private readonly PangoStyle _successDescriptionStyle = new PangoStyle { Color = Colors.DarkGreen };

	private readonly PangoStyle _failureDescriptionStyle = new PangoStyle { Color = Colors.DarkRed };

	/// <summary>
	/// Serves both to wake the loader thread when work is queued and to stop it on Dispose; as a
	/// ManualResetEvent it stays set until reset.
	/// </summary>
	private readonly ManualResetEvent _theadTerminator = new ManualResetEvent(false);
	private Thread _thead;
	/// <summary>
	/// Set by Dispose before the event is signaled, so the woken thread can tell shutdown apart
	/// from new work.
	/// </summary>
	private bool _closing;

	private bool _clientSale;
	private bool _buy;

	protected EntityActionsMenu actionsMenu;
	private PictureButton _buttonAction;

	#endregion

	#region Properties

	public override string HelpFile
	{
		get { return StringResources.GetString(-1678075186); }
	}

	#endregion

	#endregion

	public RsGeWaybillChooseDialog(Operation operation) : base(operation)
	{
	}

	#region Methods

	#region Protected Methods

	/// <summary>
	/// _clientSale and _buy are set before anything else because InitializeGrid, LoadWaybills and
	/// CreatePreview read them. The loader thread starts last, after the grid and its style
	/// callback exist.
	/// </summary>
	protected override void InitializeForm()
	{
		_clientSale = CurrentOperation is Sale;
		_buy = CurrentOperation.OperationType == OperationType.RsGeBuyWaybill;

		base.InitializeForm();

		dlgChoose.Icon = FormHelper.LoadImage(StringResources.GetString(-1678074671)).Pixbuf;
		var image = FormHelper.LoadImage(StringResources.GetString(-1678074680));
		algDialogIcon.Add(image);
		image.Show();

		actionsMenu = new EntityActionsMenu(EntityActionsMenuContext.None, StringResources.GetString(-1678075219));
		actionsMenu.ActionExecuted += EntityMenu_ActionExecuted;
		actionsMenu.Changed += EntityMenu_Changed;

		_buttonAction = new PictureButton(Translator.GetString(StringResources.GetString(-1678074741)), StringResources.GetString(-1678075015));
		_buttonAction.DropDownMenu = actionsMenu.MainMenu;
		_buttonAction.Show();

		vbxAdditionalButtons.PackStart(_buttonAction, false, true, 0);

		InitializeFormStrings();
		InitializeGrid();

		_thead = new Thread(LoadDocuments);
		_thead.Start();
	}

	/// <summary>
	/// When the menu action removed the document, the dialog closes as if Cancel had been pressed.
	/// </summary>
	private void EntityMenu_ActionExecuted(object sender, EntityActionEventArgs e)
	{
		if (e.Result == EntityMenuActionResult.DocumentRemoved)
		{
			btnCancel_Clicked(sender, EventArgs.Empty);
		}
	}

	protected override string GetQueryStateKey(DocumentChoiceType pType)
	{
		return StringResources.GetString(-1678075531);
	}

	protected override DataFilter GetDefaultDateRangeFilter()
	{
		var filterDateRange = new DataFilter { Values = new object[] { null, null, DateRanges.CurrentMonth } };
		return filterDateRange;
	}

	/// <summary>
	/// A custom range with no bounds, in contrast to the current-month default; LoadWaybills turns
	/// the null bounds into null arguments.
	/// </summary>
	protected DataFilter GetClearedDateRangeFilter()
	{
		var dataFilterDate = new DataFilter { Values = new object[] { null, null, DateRanges.Custom } };
		return dataFilterDate;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChoose.Title = Translator.GetString(StringResources.GetString(-1678075539));
	}

	/// <summary>
	/// Columns differ by _clientSale: sales show the sent-side party columns and price amounts as
	/// sale prices, while other operations show the received-side columns with purchase prices.
	/// </summary>
	protected override void InitializeGrid()
	{
		base.InitializeGrid();

		// lookup sources
		var data = new[]
		           	{
		           		new KeyValuePair<string, string>(StringResources.GetString(-1678080608), Translator.GetString(StringResources.GetString(-1678075582), StringResources.GetString(-1678075594))),
		           		new KeyValuePair<string, string>(StringResources.GetString(-1678075612), Translator.GetString(StringResources.GetString(-1678075604), StringResources.GetString(-1678075594))),
		           		new KeyValuePair<string, string>(StringResources.GetString(-1678075620), Translator.GetString(StringResources.GetString(-1678075644), StringResources.GetString(-1678075594))),
		           		new KeyValuePair<string, string>(StringResources.GetString(-1678075637), Translator.GetString(StringResources.GetString(-1678075406), StringResources.GetString(-1678075594)))
		           	};

		var columnController = new ColumnController
			{
				new Column(Translator.GetString(StringResources.GetString(-1678074911)),
					new CellText(StringResources.GetString(-1678074911)),
				0.10, StringResources.GetString(-1678074911))
				{MinWidth = 70},
				new Column(Translator.GetString(StringResources.GetString(-1678074924)),
					new CellTextDate(StringResources.GetString(-1678075422)),
				0.10, StringResources.GetString(-1678075422))
				{MinWidth = 70},
				new Column(Translator.GetString(StringResources.GetString(-1678075438)),
					new CellTextDate(StringResources.GetString(-1678075447)),
				0.10, StringResources.GetString(-1678075447))
				{MinWidth = 70},
                !_clientSale 
                    ? new Column(Translator.GetString(StringResources.GetString(-1678075457)), new CellText(StringResources.GetString(-1678075486)), 0.20, StringResources.GetString(-1678075486)) {MinWidth = 70} 
                    : new Column(Translator.GetString(StringResources.GetString(-1678075491)), new CellText(StringResources.GetString(-1678075519)), 0.20, StringResources.GetString(-1678075519)) {MinWidth = 70}
                ,
                !_clientSale 
                    ? new Column(Translator.GetString(StringResources.GetString(-1678075791)), new CellText(StringResources.GetString(-1678075808)), 0.10, StringResources.GetString(-1678075808)) {MinWidth = 70} 
                    : new Column(Translator.GetString(StringResources.GetString(-1678075824)), new CellText(StringResources.GetString(-1678075840)), 0.10, StringResources.GetString(-1678075840)) {MinWidth = 70}
                ,
                new Column(Translator.GetString(StringResources.GetString(-1678075855)),
	                new CellTextCurrency(StringResources.GetString(-1678075855), _clientSale ? PriceType.Sale : PriceType.Purchase),
	                0.10, StringResources.GetString(-1678075855))
	                {MinWidth = 70},
				new Column(Translator.GetString(StringResources.GetString(-1678074930)),
					new CellTextLookup<string>(StringResources.GetString(-1678074930)).Load(data),
				0.10, StringResources.GetString(-1678074930)){MinWidth = 70},
			};

		grid.ColumnController = columnController;
        grid.Model = entities;
		// Rows past the end of the model, as can happen when the list changes during drawing, are
		// left unstyled.
		grid.CellStyleProvider = (sender, e) =>
			{
				RsGeWaybillDescription waybill;
				try
				{
					waybill = (RsGeWaybillDescription)grid.Model[e.Cell.Row];
				}
				catch (ArgumentOutOfRangeException)
				{
					return;
				}

				WaybillState description;
				// On first sight a state is cached with only the id and queued for the loader. The
				// row stays unstyled for this pass, and the cache entry stops the same waybill
				// from being queued twice.
				if (!_cachedOperations.TryGetValue(waybill.Id, out description))
				{
					var newDescription = new WaybillState();
					newDescription.SetWaybillId(waybill.Id);
				    description = newDescription;
                    
				    lock (_cachedOperationsToLoad)
					{
						_cachedOperationsToLoad.Enqueue(description);
					}

					_theadTerminator.Set();

					_cachedOperations[waybill.Id] = description;
					return;
				}

				if (description.GetOperation() != null)
				{
					// A loaded operation whose VAT-inclusive total differs from the waybill total
					// is drawn red, and this takes priority over the marked state.
					if (!Number.IsEqualTo(description.GetOperation().TotalPlusVAT, (double)waybill.Total))
					{
						e.Style = _failureDescriptionStyle;
						return;
					}
				}

				if (description.IsMarked())
				{
					e.Style = _successDescriptionStyle;
				}
			};

        grid.Selection.Changed += SelectionChanged;
	}

    /// <summary>
    /// A date range saved in the query state under this dialog's key is restored from index 1,
    /// matching where GetFilter appends it. Without a saved range it starts cleared rather than at
    /// the current month.
    /// </summary>
    protected override void CreateFilters()
	{
		base.CreateFilters();

        // create filter date range filter
        _filterDateRange = new ReportFilterDateRange(true, true, DataFilterLabel.DateInterval, DataField.DocumentFinalDate);

        {
			DataFilter filterDate = null;
			DataQuery queryDescriptor = null;
			if (DocumentQueryState.TryGetByClass(queryStateKey, out queryDescriptor))
			{
                filterDate = queryDescriptor.Filters.Count > 1 ? queryDescriptor.Filters[1] : null;
			}

			if (filterDate == null)
			{
                // we can set default filter value only when no previous filter values have been saved
			    filterDate = GetClearedDateRangeFilter();
			}

            _filterDateRange.SetDataFilter(filterDate);
            _filterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;
		}

        // Label in column 0 and entry across columns 1 to 3, both on row 2 of the filter table.
        tableFilter.Attach(_filterDateRange.Label, 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
        tableFilter.Attach(_filterDateRange.EntryWidget, 1, 3, 2, 3, AttachOptions.Fill | AttachOptions.Expand, AttachOptions.Shrink, 0, 0);
        tableFilter.ShowAll();
	}

	/// <summary>
	/// LoadWaybills reads this range back as Filters[1], so its position depends on the base query
	/// holding exactly one filter ahead of it.
	/// </summary>
	protected override DataQuery GetFilter()
	{
		var query = base.GetFilter();
		var filter = _filterDateRange.GetDataFilter();
		query.Filters.Add(filter);

		return query;
	}

	/// <summary>
	/// Clear resets the range to unbounded custom, not to the current-month default.
	/// </summary>
	protected override void btnClear_Clicked(object sender, EventArgs e)
	{
		base.btnClear_Clicked(sender, e);

        _filterDateRange.SetDataFilter(GetClearedDateRangeFilter());
    }

    /// <summary>
    /// On failure the error dialog is shown through ComponentHelper.Invoke and false is returned,
    /// so onLoaded is left to TryRunWithRsGe.
    /// </summary>
    protected override bool LoadEntities(EventHandler onLoaded)
	{
		if (SharedDocumentExchange2.TryRunWithRsGe(LoadWaybills, onLoaded))
			return true;

		ComponentHelper.Invoke(() => MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678075341)), ErrorSeverity.Error, null, MessageButtons.OK), false, false);
		return false;
	}

	/// <summary>
	/// Rows whose waybill has no loaded operation are dropped, so the menu only acts on rows that
	/// link to a stored operation.
	/// </summary>
	void SelectionChanged(object sender, EventArgs e)
	{
		actionsMenu.SetSelection(
				from i
				in grid.Selection
				select itemIdFromIndex(i)
				into result
				where result != null
				select result
			);
	}

	protected override bool IsPreviewActive()
	{
	    return SyncConfiguration.GetInstance().ShowRsGeWaybillPreview;
	}

	protected override void OnPreviewActiveChanged(bool value)
	{
	    SyncConfiguration.GetInstance().ShowRsGeWaybillPreview = value;
	}

	protected override PreviewOperation CreatePreview()
	{
		return _clientSale
			? (PreviewOperation) new WaybillOperationPreview()
			: new WaybillPreviewOperation();
	}

	/// <summary>
	/// _closing must be set before the event is signaled so the thread sees it when it wakes. Join
	/// blocks until the thread exits, before the base class disposes the widgets.
	/// </summary>
	public override void Dispose()
	{
		_closing = true;
		_theadTerminator.Set();
		_thead.Join();

		base.Dispose();
	}

	/// <summary>
	/// The action button is enabled only while at least one menu item is visible.
	/// </summary>
	private void EntityMenu_Changed(object sender, EventArgs e)
	{
		_buttonAction.Sensitive = actionsMenu != null && actionsMenu.MainMenu.Children.Any(w => w.Visible);
	}

	#endregion

	#region Page

	private void SelectionChanged()
	{
		SelectionChanged(null, null);
	}

	/// <summary>
	/// Filters[0] supplies one from/to pair and Filters[1] a second pair, passed as the begin-date
	/// bounds; a null value leaves that bound open. The status argument depends on _buy, and the
	/// fetched list replaces entities outright.
	/// </summary>
	private void LoadWaybills(RsGeConnector connector)
	{
		var pDataQuery = GetFilter();

        DataFilter dateFilter = pDataQuery.Filters[0];

        DateTime? from = null;
        if (dateFilter.Values[0] != null)
            from = (DateTime) dateFilter.Values[0];

        DateTime? to = null;
        if (dateFilter.Values[1] != null)
            to = (DateTime) dateFilter.Values[1];

        dateFilter = pDataQuery.Filters[1];

        DateTime? beginDateFrom = null;
        if (dateFilter.Values[0] != null)
            beginDateFrom = (DateTime)dateFilter.Values[0];

        DateTime? beginDateTo = null;
        if (dateFilter.Values[1] != null)
            beginDateTo = (DateTime)dateFilter.Values[1];

		string astatus = _buy ? StringResources.GetString(-1678075893) : StringResources.GetString(-1678075877); 
		entities = new BindingListModel<RsGeWaybillDescription>(_clientSale 
			? connector.GetAllSentWaybills(from, to, beginDateFrom, beginDateTo, string.Empty, string.Empty, astatus) 
			: connector.GetAllReceivedWaybills(from, to, beginDateFrom, beginDateTo, string.Empty, string.Empty, astatus),
			true);

		// Registers the properties the model's text filter searches; the party fields added depend
		// on _clientSale, as the grid columns do.
		entities.FilterProperties.Add(StringResources.GetString(-1678074911));
		if (_clientSale)
			entities.FilterProperties.Add(StringResources.GetString(-1678075519), StringResources.GetString(-1678075840));
		else
			entities.FilterProperties.Add(StringResources.GetString(-1678075486), StringResources.GetString(-1678075808));
		entities.FilterProperties.Add(StringResources.GetString(-1678075661));
	}

	/// <summary>
	/// Returns null when the row's waybill is not yet cached or has no operation. Otherwise it
	/// builds an Operations-table id from the operation's type and id.
	/// </summary>
	private SourceItemId itemIdFromIndex(int argument)
	{
		var d = entities[argument];
		WaybillState ab;
		if (!_cachedOperations.TryGetValue(d.Id, out ab) || ab.GetOperation()==null) return null;
		
		var x = new SourceItemId(DbTable.Operations, null);

		x.Add(DataField.OperationType, ab.GetOperation().OperationType);
		x.Add(DataField.OperationId, ab.GetOperation().Id);

		return x;
	}

    #endregion

	#endregion

	/// <summary>
	/// Cached per-waybill lookup result. Marked drives the green row style, and Operation drives
	/// both the total check and menu selection.
	/// </summary>
	private sealed class WaybillState
	{
		private int _waybillId;
		private bool _marked;
		private OperationProperty _operationProperty;
		private Operation _operation;

		public int GetWaybillId()
		{
			return _waybillId;
		}

		public void SetWaybillId(int waybillId)
		{
			_waybillId = waybillId;
		}

		public bool IsMarked()
		{
			return _marked;
		}

		public void SetMarked(bool marked)
		{
			_marked = marked;
		}

		public OperationProperty GetOperationProperty()
		{
			return _operationProperty;
		}

		internal void SetOperationProperty(OperationProperty operationProperty)
		{
			_operationProperty = operationProperty;
		}

		public Operation GetOperation()
		{
			return _operation;
		}

		internal void SetOperation(Operation operation)
		{
			_operation = operation;
		}
	}
}
