/*
 * A stock-taking printer extension and an item-editor page that lists an item's available lots per
 * location and lets the user edit lot name, serial number, dates and location. The page builds its
 * grid in Load, but fills it only when the page is first mapped, from lots fetched once and then
 * cached. Cell edits go through EvaluateCellValue or the two date-dialog handlers. These write
 * into the Lot objects and record them in changedLots. CommitChanges then persists only those
 * recorded lots. A shared updatingFilter flag keeps the filter entry and the grid's auto-filter in
 * step without each change re-triggering the other.
 */
using Warehouse.Presentation;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Business.Entities;
using System;
using System.Linq;
using Warehouse.Component.ListView;
using Mono.Addins;
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Business.Licensing;
using Warehouse.Presentation.Preview;


/// <summary>
/// Printer extension for stock-taking operations. It builds one StockTakingProtocol document per
/// operation and hands them to the shared EntityPrinter.
/// </summary>
[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class StockTakingPrinter : IOperationPrinter
{
	public StockTakingPrinter() : base()
	{
	}

	public OperationType SupportedType
	{
		get
		{
			return OperationType.StockTaking;
		}
	}

	/// <summary>
	/// Printing is refused when stock taking is priced at purchase price and PresentationDomain
	/// reports purchase prices as disabled. It is also refused when the restriction tree denies
	/// access. Both conditions must pass for true.
	/// </summary>
	public bool CanPrintOperation(SourceItemId id)
	{
		return ((BusinessDomain.AppConfiguration).StockTakingPrice == PriceType.PurchasePrice && PresentationDomain.CheckPurchasePricesDisabled()) == false && BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290997295));
	}

	public bool PrintOperations(IEnumerable<long> ids)
	{
		// Repeats the CanPrintOperation checks, so a caller that skips that method still gets
		// false rather than a printout.
		if ((BusinessDomain.AppConfiguration).StockTakingPrice == PriceType.PurchasePrice && PresentationDomain.CheckPurchasePricesDisabled())
		{
			return false;
		}

		if (BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290997295)) == false)
		{
			return false;
		}

		// The first lambda turns each loaded operation into a protocol document. The second wraps
		// all documents of a multi-id print into one PrintMultipleStockTakingProtocols.
		return EntityPrinter.PrintOperations<StockTakingOperation>(ids, StockTakingOperation.GetById, delegate(StockTakingOperation stockTaking)
		{
			return new StockTakingProtocol(stockTaking);
		}, Translator.GetString(StringResolver.ResolveString(-1291000229)), (Warehouse.Business.Documents.Document[] documents) => new PrintMultipleStockTakingProtocols(documents));
	}
}

[Extension("/Warehouse/Presentation/EditNewItemPage")]
internal sealed class EditNewItemPage2 : EventBox, IEditNewItemPage
{
	[WidgetAttribute()]
	private Alignment algRoot;
	[WidgetAttribute()]
	private ScrolledWindow scwGrid;
	[WidgetAttribute()]
	private Label lblFilter;
	[WidgetAttribute()]
	private Entry txtFilter;
	[WidgetAttribute()]
	private Button btnClear;
	[WidgetAttribute()]
	private Alignment algMessage;
	/// <summary>
	/// Lots edited since the page was loaded, in edit order. Only these are written back by
	/// CommitChanges.
	/// </summary>
	private readonly List<Lot> changedLots = new List<Lot>();
	private readonly CheckButton chkVisible;
	private Item item;
	/// <summary>
	/// Re-entrancy guard shared by HandleAutoFilterChanged and HandleFilterChanged. Without it,
	/// setting one filter value would fire the other handler and loop.
	/// </summary>
	private bool updatingFilter;
	private ListView grid;
	private GridNavigator gridNavigator;
	/// <summary>
	/// Cached after the first RefreshList, so later refreshes reuse the same Lot objects, including
	/// any unsaved edits.
	/// </summary>
	private List<Lot> lots;
	private BindingListModel<Lot> lotsModel;
	private Column colName;
	private Column colSerialNumber;
	private Column colExpirationDate;
	private Column colProductionDate;
	private Column colLocation;
	private int index;
	/// <summary>
	/// Set once the grid has a model, so repeated mapping of the page does not rebuild the model.
	/// </summary>
	private bool listLoaded;

	/// <summary>
	/// Loads the page layout from the local Glade resource, then wires filter and clear handlers.
	/// Both the check button and the page's own visibility start from the ShowInItemLots setting.
	/// </summary>
	public EditNewItemPage2() : base()
	{
		ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290960998), StringResolver.ResolveString(-1290964136));
		Add(algRoot);
		WrapLabel lblMessage = new WrapLabel()
		{
			Markup = (string)new PangoStyle()
			{
				Text = Translator.GetString(StringResolver.ResolveString(-1290960937)),
				Size = PangoStyle.TextSize.Small
			},
			HorizontalAlignment = HorizontalAlignment.Middle,
			VerticalAlignment = VerticalAlignment.Middle
		};
		lblMessage.Show();
		algMessage.Add(lblMessage);
		lblFilter.SetText(Translator.GetString(StringResolver.ResolveString(-1290961191)));
		txtFilter.FocusInEvent += HandleEntryFocusIn;
		txtFilter.Changed += HandleFilterChanged;
		btnClear.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290945139)), false);
		btnClear.Clicked += HandleClearClicked;
		chkVisible = new CheckButton(Translator.GetString(StringResolver.ResolveString(-1290961136)))
		{
			Active = (BusinessDomain.AppConfiguration).ShowInItemLots
		};
		chkVisible.Show();
		chkVisible.Toggled += VisibilityWidgetToggled;
		Visible = (BusinessDomain.AppConfiguration).ShowInItemLots;
	}

	public Widget PageLabel
	{
		get
		{
			return new Label(Translator.GetString(StringResolver.ResolveString(-1290961056)));
		}
	}

	public Widget VisibilityWidget
	{
		get
		{
			return chkVisible;
		}
	}

	public int Priority
	{
		get
		{
			return 10;
		}
	}

	public int Index
	{
		get
		{
			return index;
		}

		set
		{
			index = value;
		}
	}

	public bool HandlesEnterKeyPress
	{
		get
		{
			return true;
		}
	}

	public bool SupportsMultiple
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Persists the choice in the application configuration and shows or hides the page
	/// immediately.
	/// </summary>
	private void VisibilityWidgetToggled(object sender, EventArgs e)
	{
		(BusinessDomain.AppConfiguration).ShowInItemLots = chkVisible.Active;
		Visible = chkVisible.Active;
	}

	public bool SupportsGroupType(GroupType groupType)
	{
		return groupType != GroupType.OldApparel;
	}

	/// <summary>
	/// Only rebuilds the grid and its columns. Lot data is fetched later, in RefreshList, when the
	/// page is mapped.
	/// </summary>
	public void Load(Item newItem)
	{
		item = newItem;
		ReloadGrid();
	}

	public void LoadMultiple(Item[] items)
	{
		throw new NotSupportedException();
	}

	protected override void OnMapped()
	{
		base.OnMapped();
		RefreshList(false);
	}

	/// <summary>
	/// Returns early when already loaded (unless force is true) or when no item has been loaded
	/// yet. Example: mapping the page before Load leaves listLoaded false, so the next mapping
	/// after Load fills the grid.
	/// </summary>
	private void RefreshList(bool force)
	{
		if (listLoaded && force == false)
		{
			return;
		}

		if (item == null)
		{
			return;
		}

		if (lots == null)
		{
			lots = Lot.GetAvailablePerLocation(item.Id);
		}

		// The model is recreated over the cached list each time. The four filter properties decide
		// which lot fields the auto-filter matches.
		lotsModel = new BindingListModel<Lot>(lots, true);
		lotsModel.FilterProperties.Add(StringResolver.ResolveString(-1290961388), StringResolver.ResolveString(-1290938453), StringResolver.ResolveString(-1290954703), StringResolver.ResolveString(-1290940784));
		grid.Model = lotsModel;
		listLoaded = true;
	}

	private void ReloadGrid()
	{
		grid = new ListView()
		{
			Name = StringResolver.ResolveString(-1290961029)
		};
		// EditCellValue is the navigator's callback for starting an edit on a target row and
		// column.
		gridNavigator = new GridNavigator(grid, EditCellValue, null, null, null, null);
		// When the configuration uses lots, the name, serial, date and location cells are made
		// read-only; otherwise they are editable.
		bool useLots = (BusinessDomain.AppConfiguration).ItemsManagementUseLots;
		ColumnController columns = new ColumnController();
		columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290940784)), new CellText(StringResolver.ResolveString(-1290961388)), 0.1, StringResolver.ResolveString(-1290961388))
		{
			MinWidth = 80
		});
		columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290937214)), new CellTextItemQuantity(StringResolver.ResolveString(-1290961078)), 0.1, StringResolver.ResolveString(-1290961078))
		{
			MinWidth = 70
		});
		colName = columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290954626)), new CellText(StringResolver.ResolveString(-1290938453)) { IsEditable = useLots == false }, 0.1, StringResolver.ResolveString(-1290938453))
		{
			MinWidth = 70
		});
		colSerialNumber = columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290954724)), new CellText(StringResolver.ResolveString(-1290954703)) { IsEditable = useLots == false }, 0.1, StringResolver.ResolveString(-1290954703))
		{
			MinWidth = 80
		});
		colExpirationDate = columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290971379)), new CellTextDate(StringResolver.ResolveString(-1290961070)) { IsEditable = useLots == false }, 0.1)
		{
			MinWidth = 70
		});
		// The two date columns also react to button presses, so a double-click can open a date
		// chooser.
		colExpirationDate.ButtonPressEvent += EditExpirationDateButtonPressEvent;
		colProductionDate = columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290971365)), new CellTextDate(StringResolver.ResolveString(-1290961729)) { IsEditable = useLots == false }, 0.1)
		{
			MinWidth = 70
		});
		colProductionDate.ButtonPressEvent += EditProductionDateButtonPressEvent;
		colLocation = columns.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290971280)), new CellText(StringResolver.ResolveString(-1290940784)) { IsEditable = useLots == false }, 0.1, StringResolver.ResolveString(-1290940784))
		{
			MinWidth = 70
		});
		grid.ColumnController = columns;
		grid.AllowSelect = false;
		grid.CellsFucusable = true;
		grid.ManualFocusChange = true;
		grid.RulesHint = true;
		grid.CellButtonPressEvent += HandleCellButtonPressEvent;
		grid.CellKeyPressEvent += NavigateCell;
		grid.EnableAutoFilter = true;
		grid.AutoFilterChanged += HandleAutoFilterChanged;
		scwGrid.Add(grid);
		grid.Show();
	}

	private void HandleAutoFilterChanged(object sender, EventArgs e)
	{
		if (updatingFilter)
		{
			return;
		}

		updatingFilter = true;
		txtFilter.Text = grid.AutoFilterValue;
		updatingFilter = false;
	}

	private void HandleFilterChanged(object sender, EventArgs e)
	{
		if (updatingFilter)
		{
			return;
		}

		updatingFilter = true;
		grid.AutoFilterValue = txtFilter.Text;
		updatingFilter = false;
	}

	/// <summary>
	/// Commits any cell still being edited before starting an edit on the clicked cell, so the
	/// previous value is not lost.
	/// </summary>
	private void HandleCellButtonPressEvent(object sender, CellButtonEventArgs e)
	{
		FinishEdit();
		EditCellValue(e.Cell.Row, e.Cell.Column);
	}

	private void EditExpirationDateButtonPressEvent(object sender, CellButtonEventArgs e)
	{
		// Single clicks are ignored here; only a double-click opens the dialog.
		if (e.EventButton.Type != Gdk.EventType.TwoButtonPress)
		{
			return;
		}

		object value = grid.EditedCellValue;
		// The current edited value, or an empty string when there is none, is passed as the
		// dialog's starting text.
		gridNavigator.ChooseCellValue(EvaluateCellValue, EditCellDate, (value == null ? null : value.ToString()) ?? string.Empty);
	}

	private void EditProductionDateButtonPressEvent(object sender, CellButtonEventArgs e)
	{
		if (e.EventButton.Type != Gdk.EventType.TwoButtonPress)
		{
			return;
		}

		object value = grid.EditedCellValue;
		gridNavigator.ChooseCellValue(EvaluateCellValue, EditProductionDate, (value == null ? null : value.ToString()) ?? string.Empty);
	}

	private bool EditCellValue(int row, int column)
	{
		return grid.BeginCellEdit(new CellEventArgs(column, row));
	}

	/// <summary>
	/// Maps the edited column to a Lot property by comparing column indexes. A column that matches
	/// none, such as the quantity column, changes nothing but still marks the lot changed. The
	/// method always returns true, so the navigator accepts every value.
	/// </summary>
	private bool EvaluateCellValue(CellPosition position, string value)
	{
		Lot lot = lotsModel[position.Row];
		if (position.Column == colName.Index)
		{
			// Blank or whitespace-only names are stored as an empty string.
			lot.Name = string.IsNullOrWhiteSpace(value) ?
				string.Empty :
				value;
		}
		else if (position.Column == colSerialNumber.Index)
		{
			lot.SerialNumber = value;
		}
		else if (position.Column == colExpirationDate.Index)
		{
			// GetDateValue yields DateTime.MinValue for text it cannot turn into a date, which is
			// stored as no date.
			DateTime expirationDate = BusinessDomain.GetDateValue(value);
			lot.ExpirationDate = expirationDate == DateTime.MinValue ? null : (DateTime?)expirationDate;
		}
		else if (position.Column == colProductionDate.Index)
		{
			DateTime productionDate = BusinessDomain.GetDateValue(value);
			lot.ProductionDate = productionDate == DateTime.MinValue ? null : (DateTime?)productionDate;
		}
		else if (position.Column == colLocation.Index)
		{
			lot.Location = value;
		}

		MarkLotChanged(lot);

		return true;
	}

	private void MarkLotChanged(Lot lot)
	{
		// Adds the lot unless the same object with the same LocationId is already listed. Example:
		// editing a row's name and then its serial adds that lot once.
		if (changedLots.All(changed => changed != lot || changed.LocationId != lot.LocationId))
		{
			changedLots.Add(lot);
		}
	}

	/// <summary>
	/// Date columns get their dialog handler as the key-press chooser; other columns get none.
	/// </summary>
	private void NavigateCell(object sender, CellKeyPressEventArgs e)
	{
		if (e.Cell.Column == colExpirationDate.Index)
		{
			gridNavigator.ColumnKeyPress(e, EvaluateCellValue, EditCellDate);
			return;
		}

		if (e.Cell.Column == colProductionDate.Index)
		{
			gridNavigator.ColumnKeyPress(e, EvaluateCellValue, EditProductionDate);
			return;
		}

		gridNavigator.ColumnKeyPress(e, EvaluateCellValue, null);
	}

	/// <summary>
	/// Pushes the grid's in-progress text into the lot, as if the edit had been confirmed.
	/// </summary>
	private void FinishEdit()
	{
		CellPosition editedCell = grid.EditedCell;
		if (editedCell.IsValid)
		{
			EvaluateCellValue(editedCell, grid.EditedCellValue.ToString());
		}
	}

	/// <summary>
	/// Pre-selects the cell's current date when it parses. On any response other than Ok, the same
	/// expiration cell goes back into edit mode.
	/// </summary>
	private void EditCellDate(string value, bool keyPressed)
	{
		DateTime date = BusinessDomain.GetDateValue(value);
		using (ChooseDate dialog = new ChooseDate())
		{
			if (date != DateTime.MinValue)
			{
				dialog.Selection = date;
			}

			if (dialog.Run() != ResponseType.Ok)
			{
				EditCellValue(grid.EditedCell.Row, colExpirationDate.Index);
				return;
			}

			// The chosen date goes straight to the lot and, like EvaluateCellValue, adds the lot to
			// changedLots.
			Lot lot = lotsModel[grid.EditedCell.Row];
			lot.ExpirationDate = dialog.Selection;
			MarkLotChanged(lot);
			// After a confirmed date, editing moves on as though Return had been pressed in the
			// expiration column.
			gridNavigator.EditNext(colExpirationDate.Index, grid.EditedCell.Row, Gdk.Key.Return);
		}
	}

	/// <summary>
	/// Same flow as EditCellDate, but writes ProductionDate and returns to or advances from the
	/// production date column.
	/// </summary>
	private void EditProductionDate(string value, bool keyPressed)
	{
		DateTime date = BusinessDomain.GetDateValue(value);
		using (ChooseDate dialog = new ChooseDate())
		{
			if (date != DateTime.MinValue)
			{
				dialog.Selection = date;
			}

			if (dialog.Run() != ResponseType.Ok)
			{
				EditCellValue(grid.EditedCell.Row, colProductionDate.Index);
				return;
			}

			Lot lot = lotsModel[grid.EditedCell.Row];
			lot.ProductionDate = dialog.Selection;
			MarkLotChanged(lot);
			gridNavigator.EditNext(colProductionDate.Index, grid.EditedCell.Row, Gdk.Key.Return);
		}
	}

	/// <summary>
	/// Validation never fails. Its only effect is to save a pending cell edit before the editor
	/// commits.
	/// </summary>
	public bool Validate()
	{
		FinishEdit();
		return true;
	}

	/// <summary>
	/// Saves each changed lot against the id of the item passed to Load.
	/// </summary>
	public void CommitChanges(Item committedItem)
	{
		foreach (Lot lot in changedLots)
		{
			lot.CommitChanges(item.Id);
		}
	}

	public void CommitMultiple(Item[] items)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Focusing the filter entry cancels any open cell edit, so the edit does not stay open while
	/// the user types a filter.
	/// </summary>
	private void HandleEntryFocusIn(object sender, FocusInEventArgs e)
	{
		grid.CancelCellEdit();
	}

	/// <summary>
	/// Clears the grid's auto-filter. The AutoFilterChanged handler then empties the entry as well.
	/// </summary>
	private void HandleClearClicked(object sender, EventArgs e)
	{
		grid.SetAutoFilter(string.Empty, false);
	}
}
