/*
 * Adds a tab page to operation screens of the listed document types, showing user-chosen operation
 * properties as name and editor pairs, and adds chosen property columns to the details and totals
 * grids. InitializePanel and InitializeGrid both start with LoadCustomizations, which stores the
 * page and reads two JSON key sets for its operation type; every later rebuild reads those fields.
 * The Customize button lets the user pick new sets, checks the license, saves the sets, drops the
 * buttons the editors added, and rebuilds the panel and any grids already set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.ListView;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/WbpOperationBase/Customizer")]
sealed partial class OperationPanelCustomizer : EntityBookPage, IOperationScreenCustomizer
{
	/// <summary>
	/// Passed to each editor's Initialize. After a new selection, every button in it is taken off
	/// the page's AdditionalButtons and the list is emptied before the editors run again.
	/// </summary>
	private readonly List<Button> _buttons = new List<Button>();
	private WbpOperationBase _wbpOperationBase;
	/// <summary>
	/// Stored per operation type under the "Panel" and "Grid" entries. Their key sets decide which
	/// editors the panel shows and which columns both grids get.
	/// </summary>
	private CustomConfig _configPanel;
	private CustomConfig _configGrid;
	private HashSet<string> _configPanelProperties;
	private HashSet<string> _configGridProperties;
	private Table _mainContainer;
	/// <summary>
	/// Set true once InitializeGrid has built the details grid columns, so a new selection also
	/// rebuilds that grid.
	/// </summary>
	private bool _currentlyAppliedPanel = false;
	/// <summary>
	/// Maps each column added to the details grid to its editor, so the columns can be removed
	/// before a rebuild and read-only state can be passed on.
	/// </summary>
	private Dictionary<Column, OperationPropertyEditor> _currentlyAppliedGridProperties;
	private ListView _currentlyAppliedGrid;
	private GridNavigator _currentlyAppliedGridGridNavigator;
	private Column _currentlyAppliedGridFirstColumn;
	private bool _currentlyAppliedTotals = false;
	private Dictionary<Column, OperationPropertyEditor> _currentlyAppliedTotalsProperties;
	private ListView _currentlyAppliedTotalsGrid;

	private GridNavigator _currentlyAppliedTotalsGridGridNavigator;
	private Column _currentlyAppliedTotalsFirstColumn;

	#region Constructor

	/// <summary>
	/// Builds only the tab button: a toggle holding the bold translated label with two pixels of
	/// side padding. The page content waits for the first InitializePanel.
	/// </summary>
	public OperationPanelCustomizer()
	{
		#region Tab creation

		var labelWidget = new Label
		{
			Markup = (string) new PangoStyle { Bold = true, Text = Translator.GetString("Warehouse") },
		};
		var al = new Alignment(1, 1, 1, 1)
		{
			TopPadding = 0,
			BottomPadding = 0,
			LeftPadding = 2,
			RightPadding = 2
		};
		al.Add(labelWidget);
		var pageButton = new ToggleButton { al };
		pageButton.ShowAll();

		TabButton = pageButton;

		#endregion
	}

	#endregion

	#region Public methods

	public int Order { get { return 1; } }

	public void InitializePanel(WbpOperationBase wbpOperation, CustomEntityBook book)
	{
		// Check if the customizations are to be made in the current document
		if (!IsValidOperation(wbpOperation))
			return;

		// Ensure all properties are loaded
		wbpOperation.Operation.LoadAllProperties();

		// Load persisted customizations
		LoadCustomizations(wbpOperation);
		// The first accepted call builds the widget tree: the table sits in a scroller beside an
		// optional Customize button, padded and framed, and the page is then added to the book.
		// Later calls only refill the table.
		if (_mainContainer == null)
		{
			_mainContainer = new Table(1, 1, false) { ColumnSpacing = 10, RowSpacing = 2 };
			// True when at least one editor was placed; AddPage receives it along with the page.
			bool hasProperties = ReloadOperationPanel();
			var viewPorts = new Viewport
			{
				ShadowType = ShadowType.None
			};
			viewPorts.Add(_mainContainer);
			var scroller = new ScrolledWindow
			{
				HscrollbarPolicy = PolicyType.Automatic,
				VscrollbarPolicy = PolicyType.Automatic,
				ShadowType = ShadowType.None
			};
			scroller.Add(viewPorts);
			var enclosingBox = new HBox { Spacing = 2 };

			enclosingBox.PackStart(scroller, true, true, 0);
			// The Customize button is added only when the restriction tree grants access to this
			// path.
			if (BusinessDomain.RestrictionTree.HasAccess("AvailabemovementalOperation/Customizer/Edit"))
			{
				Button personalizeButton = new Button(Translator.GetString("Customize"));
				personalizeButton.Clicked += CheckInCustomizeClicked;
				enclosingBox.PackStart(personalizeButton, false, true, 0);
			}

			var alignment = new Alignment(0.5f, 0.5f, 1, 1)
			{
				LeftPadding = 2,
				RightPadding = 2,
				TopPadding = 2,
				BottomPadding = 2
			};
			alignment.Add(enclosingBox);

			var paned = new Viewport
			{
				ShadowType = ShadowType.EtchedIn
			};
			paned.Add(alignment);
			Add(paned);
			ShowAll();

			// Add this page to the wbp's book
			book.AddPage(this, hasProperties);
			return;
		}
		ReloadOperationPanel();
	}

	/// <summary>
	/// Walks the available editors in Order and keeps those meant for the panel and not the details
	/// grid whose key is in the panel set. Each one gets the next slot index and is initialized
	/// after its widgets are attached. Returns whether any editor was placed.
	/// </summary>
	bool ReloadOperationPanel()
	{
		// Destroy the children or it would append the new fields to the end instead of placing them correctly
		_mainContainer.DestroyChildren();

		int i = 0;
		foreach (var ope in GetAvailableEditors())
		{
			if (ope.AppliesToDetailsGrid || !ope.AppliesToOperationPanel || !_configPanelProperties.Contains(ope.Key))
				continue;
			AddOperationPropertyToOperationPanel(i++, ope);
			ope.Initialize(_wbpOperationBase, _buttons);
		}

		return i > 0;
	}

	/// <summary>
	/// Slots fill downward, three to a group. Each group uses a name column and an editor column,
	/// with a separator column between groups. Example: i = 4 gives column 3 and row 1, so the
	/// separator goes in column 2, the name in 3 and the editor in 4.
	/// </summary>
	void AddOperationPropertyToOperationPanel(int i, OperationPropertyEditor operationPropertyEditor)
	{
		var column = (uint)(i / 3 * 3);
		var row = (uint) (i % 3);

		if (column > 0)
		{
			Gtk.Label separator = new Label();
			separator.Show();
			_mainContainer.Attach(separator, column - 1, column, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		}

		var label = operationPropertyEditor.NameWidget;
		var cell = operationPropertyEditor.EditorWidget;
		if (label != null && cell != null)
		{
			_mainContainer.Attach(label, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			_mainContainer.Attach(cell, column + 1, column + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			return;
		}

		// With only one of the two widgets, that widget spans both columns. With neither, the slot
		// stays empty, because the caller has already advanced the index.
		if (label != null)
		{
			_mainContainer.Attach(label, column, column + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			return;
		}

		if (cell != null)
		{
			_mainContainer.Attach(cell, column, column + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		}
	}

	/// <summary>
	/// The dialog receives the current panel and grid sets and the available editors. Any answer
	/// but OK returns with nothing changed, and the dialog is disposed in both cases.
	/// </summary>
	void CheckInCustomizeClicked(object sender, EventArgs e)
	{
		ChooseItemsDialog propertySelection = new ChooseItemsDialog(_configPanelProperties, _configGridProperties, GetAvailableEditors());
		string[] payload, payload1;
		try
		{
			if (propertySelection.Run() != ResponseType.Ok)
				return;
			payload = propertySelection.GetSelectedKeys();
			payload1 = propertySelection.GetRequiredKeys();
		}
		finally
		{
			propertySelection.Dispose();
		}

		// The license is checked after the dialog closes. With force set, a missing license always
		// shows the error and the new selection is discarded.
		if (!CheckAdvOpsLicense(true))
			return;

		_configPanelProperties = new HashSet<string>(payload);
		if (_configPanel.SetJsonData(_configPanelProperties))
			_configPanel.CommitChanges();

		_configGridProperties = new HashSet<string>(payload1);
		if (_configGrid.SetJsonData(_configGridProperties))
			_configGrid.CommitChanges();

		// Remove all buttons added by the property editors
		foreach (var btn in _buttons)
		{
			_wbpOperationBase.AdditionalButtons.Remove(btn);
		}

		// Clear the button list
		_buttons.Clear();

		// Set the visibility of the additional buttons based on it having children or not
		_wbpOperationBase.AdditionalButtonsVisible = _wbpOperationBase.AdditionalButtons.Children.Length != 0;

		// The panel is rebuilt first, then only the grids that InitializeGrid has set up, and the
		// page is notified last.
		ReloadOperationPanel();
		if (_currentlyAppliedPanel)
			InitializeGridProperties();
		if (_currentlyAppliedTotals)
			InitializeTotalsProperties();
		_wbpOperationBase.OnAddonPropertiesChanged();
	}

	/// <summary>
	/// Keeps the grid, its navigator and its first column in the details or totals fields chosen by
	/// isTotals, so a later selection can rebuild them. It then builds the columns and sets the
	/// matching flag.
	/// </summary>
	public void InitializeGrid(WbpOperationBase wbpOperation, ListView listView, GridNavigator listViewGridNavigator, Column firstColumn, bool isTotals)
	{
		// Check if the customizations are to be made in the current document
		if (!IsValidOperation(wbpOperation))
			return;
		LoadCustomizations(wbpOperation);
		if (!isTotals)
		{
			_currentlyAppliedGrid = listView;
			_currentlyAppliedGridGridNavigator = listViewGridNavigator;
			_currentlyAppliedGridFirstColumn = firstColumn;
			InitializeGridProperties();
			_currentlyAppliedPanel = true;
		}
		else
		{
			_currentlyAppliedTotalsGrid = listView;
			_currentlyAppliedTotalsGridGridNavigator = listViewGridNavigator;
			_currentlyAppliedTotalsFirstColumn = firstColumn;
			InitializeTotalsProperties();
			_currentlyAppliedTotals = true;
		}			
	}
	

	/// <summary>
	/// Only grids that have had columns added are visited, and each editor receives its own column.
	/// </summary>
	public void OnSetReadOnly(WbpOperationBase wbpOperation)
	{
		if (!IsValidOperation(wbpOperation))
			return;
		
		if(_currentlyAppliedGridProperties != null)
			foreach (KeyValuePair<Column, OperationPropertyEditor> ope in _currentlyAppliedGridProperties)
			{
				ope.Value.OnSetReadOnly(ope.Key);
			}

		if (_currentlyAppliedTotalsProperties != null)
			foreach (KeyValuePair<Column, OperationPropertyEditor> ope in _currentlyAppliedTotalsProperties)
			{
				ope.Value.OnSetReadOnly(ope.Key);
			}
	}

	/// <summary>
	/// Accepts only the listed operation types. It then also rejects pages whose description
	/// contains the string that StringResolver returns for that number.
	/// </summary>
	private static bool IsValidOperation(WbpOperationBase wbpOperation)
	{
		var type = wbpOperation.Operation.OperationType;
		if (type != OperationType.Quotation && type != OperationType.Order && type != OperationType.ProForma
			&& type != OperationType.ShippingGuide && type != OperationType.ProductionOrder && type != OperationType.OperationType34 &&
			type != OperationType.CreditNote && type != OperationType.DebitNote
			&& type != OperationType.PurchaseInvoice && type != OperationType.FinancialMovement && type != OperationType.PurchaseCreditNote &&
			type != OperationType.PurchaseDebitNote
			&& type != OperationType.PurchaseOrder && type != OperationType.PurchaseOffer &&
			type != OperationType.PurchaseCentral)
			return false;

		return !wbpOperation.PageDescription.Contains(StringResolver.ResolveString(-1290990976));
	}

	/// <summary>
	/// Cancels any cell edit and removes the columns added last time. Then, for each available
	/// details-grid editor whose key is in the grid set, it initializes the editor and gets its
	/// column. The editor may attach the column itself; otherwise the column goes in at the first
	/// column's index, or at the end when no first column was given.
	/// </summary>
	void InitializeGridProperties()
	{
		_currentlyAppliedGrid.CancelCellEdit();

		if (_currentlyAppliedGridProperties != null)
		{
			foreach (KeyValuePair<Column, OperationPropertyEditor> grObj in _currentlyAppliedGridProperties)
			{
				_currentlyAppliedGrid.ColumnController.Remove(grObj.Key);
			}
			_currentlyAppliedGridProperties.Clear();
		}
		else
			_currentlyAppliedGridProperties = new Dictionary<Column, OperationPropertyEditor>();

		foreach (OperationPropertyEditor o in GetAvailableEditors())
		{
			// The grid selection is read from the grid property set.
			if (!o.AppliesToDetailsGrid || !_configGridProperties.Contains(o.Key))
				continue;

			o.Initialize(_wbpOperationBase, _buttons);
			var column = o.GetColumn(_currentlyAppliedGridGridNavigator);
			if (!o.TryCustomAttachColumn(_currentlyAppliedGrid.ColumnController, column))
			{
				if (_currentlyAppliedGridFirstColumn != null)
					_currentlyAppliedGrid.ColumnController.Insert(_currentlyAppliedGridFirstColumn.Index, column);
				else
					_currentlyAppliedGrid.ColumnController.Add(column);
			}
			_currentlyAppliedGridProperties.Add(column, o);
		}
	}

	/// <summary>
	/// Mirrors InitializeGridProperties for the totals grid, with the same editor filter and grid
	/// key set but the totals navigator and first column.
	/// </summary>
	void InitializeTotalsProperties()
	{
		_currentlyAppliedTotalsGrid.CancelCellEdit();

		if (_currentlyAppliedTotalsProperties != null)
		{
			foreach (KeyValuePair<Column, OperationPropertyEditor> grObj in _currentlyAppliedTotalsProperties)
			{
				_currentlyAppliedTotalsGrid.ColumnController.Remove(grObj.Key);
			}
			_currentlyAppliedTotalsProperties.Clear();
		}
		else
			_currentlyAppliedTotalsProperties = new Dictionary<Column, OperationPropertyEditor>();

		foreach (OperationPropertyEditor o in GetAvailableEditors())
		{
			if (!o.AppliesToDetailsGrid || !_configGridProperties.Contains(o.Key))
				continue;

			o.Initialize(_wbpOperationBase, _buttons);
			var column = o.GetColumn(_currentlyAppliedTotalsGridGridNavigator);
			if (!o.TryCustomAttachColumn(_currentlyAppliedTotalsGrid.ColumnController, column))
			{
				if (_currentlyAppliedTotalsFirstColumn != null)
					_currentlyAppliedTotalsGrid.ColumnController.Insert(_currentlyAppliedTotalsFirstColumn.Index, column);
				else
					_currentlyAppliedTotalsGrid.ColumnController.Add(column);
			}
			_currentlyAppliedTotalsProperties.Add(column, o);
		}
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Filters by the operation type of the stored page, so LoadCustomizations must have run first.
	/// Results are ordered by each editor's Order.
	/// </summary>
	IEnumerable<OperationPropertyEditor> GetAvailableEditors()
	{
		return OperationPropertyEditor.GetAll().Where(CheckAvailableFor).OrderBy(o => o.Order);
	}

	/// <summary>
	/// True only when a license consumer exists with Licensed status. Otherwise the error dialog
	/// shows when feature flag 18 is unset or force is true, and the flag is then set, so without
	/// force the dialog shows once.
	/// </summary>
	static bool CheckAdvOpsLicense(bool force)
	{
		LicenseStatusConsumer Lic = LicenseStatusConsumer.GetInstance();
		if (Lic != null && Lic.Status == LicenseConsumerStatus.Licensed)
			return true;

		if (!LicenseStatusConsumer.GetFeatureFlag18() || force)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("A license is needed to use the AdvancedOperations add-in."));
			LicenseStatusConsumer.SetFeatureFlag18(true);
		}
		return false;
	}

	/// <summary>
	/// Takes the page and reads the two selections kept for its document type: the properties the
	/// panel and the grids show, and those the user made required.
	/// </summary>
	void LoadCustomizations(WbpOperationBase wbpOperation)
	{
		_wbpOperationBase = wbpOperation;
		string key = wbpOperation.Operation.OperationType.ToString();
		_configPanel = CustomConfig.GetOrNew("OperationPanelCustomizer", string.Empty, key, "Panel", null, null, "JSON");
		_configGrid = CustomConfig.GetOrNew("OperationPanelCustomizer", string.Empty, key, "Grid", null, null, "JSON");
		// A null result becomes an empty set, so later Contains checks simply find nothing.
		_configPanelProperties = new HashSet<string>(_configPanel.GetJsonData<string[]>() ?? new string[0]);
		_configGridProperties = new HashSet<string>(_configGrid.GetJsonData<string[]>() ?? new string[0]);
	}

	bool CheckAvailableFor(OperationPropertyEditor o)
	{
		return o.CheckAvailableFor(_wbpOperationBase.Operation.OperationType);
	}

	#endregion
}
