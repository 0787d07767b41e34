/*
 * Lists the invoices a location's connector returns for a chosen date range in a chooser grid and
 * colours each row from a cached status. LoadEntities reads the date filter, lets
 * MetroMarsConnector.FixInvoiceDateRange adjust it, and polls a background download until it
 * finishes, fails or times out. While painting, GridOnCellStyleProvider creates a CacheEntry per
 * unseen invoice id, queues it and signals _checkEvent for the thread started in InitializeForm,
 * which Dispose stops and joins. Linked operations in those entries drive row colours and the
 * actions menu selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gdk;
using Gtk;
using Warehouse.Sync.Common.MetroMars;
using Warehouse.Data;
using Pango;
using Warehouse.Business;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Widgets;

internal sealed partial class MetroMarsInvoiceDialog : OperationPreviewChooser<MetroMarsInvoice>
{
	public MetroMarsInvoiceDialog(Operation operation)
		: base(operation)
	{
	}

	/// <summary>
	/// Status cache keyed by invoice id, filled on the painting path.
	/// </summary>
	private readonly Dictionary<string, CacheEntry> _invoices = new Dictionary<string, CacheEntry>();
	/// <summary>
	/// Entries waiting for the check thread; every access here locks the queue itself.
	/// </summary>
	private readonly Queue<CacheEntry> _checkQueue = new Queue<CacheEntry>();
	private Thread _checkThread;
	/// <summary>
	/// Set by Dispose to tell CheckThreadMain to end.
	/// </summary>
	private bool _threadStopped;

	/// <inheritdoc />
	public override string HelpFile
	{
		get { return "#Services.MetroMars.Invoices.htm"; }
	}

	/// <inheritdoc />
	protected override void InitializeForm()
	{
		base.InitializeForm();

		dlgChoose.Icon = FormHelper.LoadImage("Warehouse.Sync.Images.Logo16.png").Pixbuf;

		Widget icon = FormHelper.LoadImage("Warehouse.Sync.Images.MetroMarsLogo48.png");

		algDialogIcon.Add(icon);
		icon.Show();

		actionsMenu = new EntityActionsMenu(EntityActionsMenuContext.Dialog, "Invoice");
		actionsMenu.ActionExecuted += OnActionsMenu_ActionsExecuted;
		actionsMenu.Changed += OnActionsMenu_Changed;

		// Drop-down that exposes the actions menu; OnActionsMenu_Changed keeps its sensitivity in
		// step with the menu.
		_invoicesButton =
			new PictureButton(
				Translator.GetString("dropdown", null),
				"Warehouse.Sync.Images.InvoicesMenu16.png")
			{ DropDownMenu = actionsMenu.MainMenu };
		_invoicesButton.Show();
		vbxAdditionalButtons.PackStart(_invoicesButton, false, true, 0);

		var invoiceLogButton = new Button();
		invoiceLogButton.Add(FormHelper.LoadLocalImage("Warehouse.Sync.Images.MetroMarsLogsMenu16.png"));
		var invoiceLogMenu = invoiceLogButton;
		// Opens a fixed tracking page in the default browser.
		invoiceLogMenu.Clicked += delegate
		{
			ComponentHelper.OpenUrlInBrowser("https://galdevik.hu/metromars-tracking");
		};
		invoiceLogMenu.ShowAll();
		vbxAdditionalButtons.PackEnd(invoiceLogMenu, false, true, 10);

		// When the additional buttons area sits in a VBox it is made to expand and fill; otherwise
		// its packing is left as is.
		if (algAdditionalButtons.Parent is VBox parentVBox)
			parentVBox.SetChildPacking(algAdditionalButtons, true, true, 0, PackType.Start);

		InitializeFormStrings();
		InitializeGrid();
		
		// Started last, once the grid exists, so rows painted from now on can be queued for it;
		// Dispose joins this thread, so it must have been started.
		_checkThread = new Thread(CheckThreadMain);
		_checkThread.Start();
	}

	/// <summary>
	/// When an action reports the entity as closed, the dialog closes as if Cancel were pressed.
	/// </summary>
	private void OnActionsMenu_ActionsExecuted(object sender, EntityActionEventArgs e)
	{
		if (e.Result == EntityMenuActionResult.Closed)
			btnCancel_Clicked(sender, EventArgs.Empty);
	}

	/// <inheritdoc />
	protected override string GetQueryStateKey(DocumentChoiceType choiceType)
	{
		// A fixed key returned for every choice type, so they all share one saved query state.
		return "fd90fc2a-67a8-4e0a-bb6f-1f02d52a42e9";
	}

	/// <inheritdoc />
	protected override DataFilter GetDefaultDateRangeFilter()
	{
		// Start and end dates stay null and the range defaults to the current month.
		return new DataFilter { Values = new object[] { null, null, DateRanges.CurrentMonth } };
	}

	/// <inheritdoc />
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChoose.Title = Translator.GetString("title", null);
	}

	/// <inheritdoc />
	protected override void InitializeGrid()
	{
		base.InitializeGrid();

		grid.ColumnController = new ColumnController
		{
			{
				new Column(
					Translator.GetString("Id", null),
					new CellText("Id"),
					0.1,
					"Id")
				{ MinWidth = 70 }
			},
			{
				new Column(
					Translator.GetString("IssueDate", null),
					new CellTextDate("IssueDate"),
					0.1,
					"IssueDate")
				{ MinWidth = 70 }
			},
			{
				new Column(
					Translator.GetString("Series", null),
					new CellText("Series"),
					0.05,
					"Series")
				{ MinWidth = 50 }
			},
			{
				new Column(
					Translator.GetString("Amount", null),
					new CellText("Amount"),
					0.1,
					"Amount")
				{ MinWidth = 70 }
			},
		};

		// entities is the model that LoadEntities replaces.
		grid.Model = entities;
		grid.CellStyleProvider = GridOnCellStyleProvider;
		grid.Selection.Changed += OnGrid_SelectionChanged;
	}

	/// <summary>
	/// Dark red when the invoice total is positive, a linked operation exists and its TotalPlusVAT
	/// differs, e.g. invoice 120.50 against an operation of 118.00; otherwise dark green when
	/// verified; otherwise default. A row seen for the first time gets no style because its entry
	/// was just created.
	/// </summary>
	private void GridOnCellStyleProvider(object sender, CellStyleQueryEventArgs args)
	{
		MetroMarsInvoice visibleInvoice;
		try
		{
			// While the model is being replaced the row index can fall outside it; that exception
			// is swallowed.
			visibleInvoice = (MetroMarsInvoice)grid.Model[args.Cell.Row];
		}
		catch (ArgumentOutOfRangeException)
		{
			//Model is being changed, nothing to do
			return;
		}

		if (!_invoices.TryGetValue(visibleInvoice.Id, out CacheEntry foundStatus))
		{
			CacheEntry newStatus = new CacheEntry();
			newStatus.SetInvoiceId(visibleInvoice.Id);
			foundStatus = newStatus;

			// Enqueue under the queue lock because the check thread shares it, then signal the
			// event.
			lock (_checkQueue)
				_checkQueue.Enqueue(foundStatus);

			_checkEvent.Set();
			// Stored here so later paints find the entry and each invoice id is queued only once.
			_invoices[visibleInvoice.Id] = foundStatus;
		}
		else
		{
			// The red check runs first, so a mismatched total wins over a verified status.
			if (visibleInvoice.TotalAmount > decimal.Zero && foundStatus.GetOperation() != null && !Number.IsEqualTo(foundStatus.GetOperation().TotalPlusVAT, (double)visibleInvoice.TotalAmount))
			{
				args.Style = _invalidInvoiceStyle;
				return;
			}
			if (foundStatus.IsVerified())
			{
				args.Style = _publishedInvoiceStyle;
				return;
			}
		}
	}

	/// <inheritdoc />
	protected override bool LoadEntities(EventHandler progress)
	{
		try
		{
			// Without local connector settings for the location nothing is loaded and false is
			// returned with no message.
			MetroMarsConnector connector = MetroMarsConnectorSettings.GetFromLocalConfig(CurrentOperation.LocationId)?.CreateConnector();
			if (connector == null)
				return false;

			DateTime? fromDate = null;
			DateTime? toDate = null;

			DataQuery query = GetFilter();
			if (query != null && query.Filters.Count > 0)
			{
				// The first filter holds the range: Values[0] is the start and Values[1] the end,
				// either possibly null.
				DataFilter dateRangeFileter = query.Filters[0];
				if (dateRangeFileter.Values.Length != 0 &&
					dateRangeFileter.Values[0] != null)
				{
					fromDate = (DateTime)dateRangeFileter.Values[0];
				}
				if (dateRangeFileter.Values.Length > 1 &&
					dateRangeFileter.Values[1] != null)
				{
					toDate = (DateTime)dateRangeFileter.Values[1];
				}
			}

			DateTime? oldDateStart = fromDate;
			DateTime? oldDateEnd = toDate;

			// May change the range; comparing with the saved copies tells whether the user must be
			// informed.
			MetroMarsConnector.FixInvoiceDateRange(ref fromDate, ref toDate);

			bool filterChanged = fromDate != oldDateStart || toDate != oldDateEnd;

			bool loaded = false;
			bool failed = false;

			// The job sets loaded or failed, which the polling loop below reads.
			ClientSessionHelper.StartJob(() =>
			{
				try
				{
					MetroMarsInvoice[] invoices = connector.GetAllInvoices(fromDate, toDate);
					entities = new BindingListModel<MetroMarsInvoice>(invoices.ToList());

					loaded = true;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex);
					failed = true;
				}
			});

			// Waits up to the configured timeout in seconds, raising progress every 70 ms; if it
			// expires with neither flag set, false is returned with no message.
			DateTime timeout = DateTime.Now.AddSeconds(SyncConfiguration.GetInstance().ICManagingDefaultTimeout);

			while (timeout > DateTime.Now && !loaded && !failed)
			{
				progress?.Invoke(null, EventArgs.Empty);

				Thread.Sleep(70);
			}

			if (failed)
			{
				MessageError.ShowDialog(Translator.GetString("MyFirmaAccessError"), ErrorSeverity.Major, null);
				return false;
			}

			// The handler is detached while the adjusted range is written back, so setting it does
			// not raise OnReportFilterDateRangeOnFilterChanged; then the user is told the range
			// was limited.
			if (loaded && filterChanged)
			{
				reportFilterDateRange.FilterChanged -= OnReportFilterDateRangeOnFilterChanged;
				reportFilterDateRange.SetDataFilter(new DataFilter { Values = new object[] { fromDate.Value, toDate.Value, DateRanges.None } });
				reportFilterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;
				MessageError.ShowDialog(
					string.Format(Translator.GetString("dateRangeLimited"),
						BusinessDomain.GetFormattedDate(fromDate.Value),
						BusinessDomain.GetFormattedDate(toDate.Value)), ErrorSeverity.Information, null);
			}

			return loaded;
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString("MyFirmaAccessError"), ErrorSeverity.Major, ex);
			return false;
		}
	}

	/// <summary>
	/// Maps selected rows to operation ids for the actions menu; rows with no cache entry or no
	/// linked operation yet are dropped, so the menu can get fewer items than are selected.
	/// </summary>
	private void OnGrid_SelectionChanged(object sender, EventArgs e)
	{
		this.actionsMenu.SetSelection(grid.Selection.Select(id =>
		{
			MetroMarsInvoice invoice = this.entities[id];
			if (this._invoices.TryGetValue(invoice.Id, out CacheEntry status) && status.GetOperation() != null)
			{
				SourceItemId result = new SourceItemId(DbTable.Operation);
				result.Add(DataField.OperationType, status.GetOperation().OperationType);
				result.Add(DataField.OperationId, status.GetOperation().Id);
				return result;
			}

			return null;
		}).Where(item => item != null));
	}

	/// <inheritdoc />
	protected override bool IsPreviewActive()
	{
		// Preview visibility is kept in the sync configuration.
		return SyncConfiguration.GetInstance().ShowMetroMarsInvoicePreview;
	}

	/// <inheritdoc />
	protected override void OnPreviewActiveChanged(bool result)
	{
		SyncConfiguration.GetInstance().ShowMetroMarsInvoicePreview = result;
	}

	/// <inheritdoc />
	protected override PreviewOperation CreatePreview()
	{
		return new PurchasePreview(CurrentOperation.LocationId);
	}

	/// <summary>
	/// Per-invoice status: id, verified flag, operation property and linked operation, the last two
	/// null until set.
	/// </summary>
	private sealed class CacheEntry
	{
		private string _invoiceId;
		private bool _isPublished;
		private OperationProperty _property;
		private Operation _operation;

		public string GetInvoiceId()
		{
			return _invoiceId;
		}

		public void SetInvoiceId(string invoiceId)
		{
			this._invoiceId = invoiceId;
		}

		public bool IsVerified()
		{
			return _isPublished;
		}

		public void SetVerified(bool isPublished)
		{
			this._isPublished = isPublished;
		}

		public OperationProperty GetOperationProperty()
		{
			return _property;
		}

		internal void SetOperationProperty(OperationProperty property)
		{
			this._property = property;
		}

		public Operation GetOperation()
		{
			return _operation;
		}

		internal void SetOperation(Operation operation)
		{
			this._operation = operation;
		}
	}

	/// <summary>
	/// The stop flag is set before signalling so the woken thread can see it; Join then blocks
	/// until CheckThreadMain returns, before the base dialog is disposed.
	/// </summary>
	public override void Dispose()
	{
		_threadStopped = true;
		_checkEvent.Set();

		_checkThread.Join();

		base.Dispose();
	}

	private readonly PangoStyle _publishedInvoiceStyle = new PangoStyle { Color = Colors.DarkGreen };
	private readonly PangoStyle _invalidInvoiceStyle = new PangoStyle { Color = Colors.DarkRed };
	protected EntityActionsMenu actionsMenu;
	private PictureButton _invoicesButton;
	/// <summary>
	/// Starts unsignalled; set each time an entry is queued and on Dispose, and as a manual-reset
	/// event it stays set until reset.
	/// </summary>
	private readonly ManualResetEvent _checkEvent = new ManualResetEvent(false);

	/// <summary>
	/// The button is enabled only when at least one menu item is visible.
	/// </summary>
	private void OnActionsMenu_Changed(object sender, EventArgs e)
	{
		_invoicesButton.Sensitive = actionsMenu != null &&
			((IEnumerable<Widget>)actionsMenu.MainMenu.Children).Any(currentAction => currentAction.Visible);
	}

	/// <summary>
	/// Reapplies the current grid selection to the actions menu; OnGrid_SelectionChanged ignores
	/// its arguments, so passing nulls works.
	/// </summary>
	void MetroMarsInvoices_SelectionChanged()
	{
		OnGrid_SelectionChanged(null, null);
	}
}
