/*
 * Edits a package's name, rate scope (all rate types or a single one), add-or-subtract mode and
 * item list in a Glade-loaded dialog, working on a clone of the passed package that GetSettings
 * returns. Item rows live in a bind list shown by a ListView grid. Column handlers commit typed
 * text through WriteGridValue and the Set methods, and move the edit cursor with a GridNavigator.
 * Multiplier and application values come from modal chooser dialogs instead. Clicking OK copies
 * the form values, flushes the cell being edited, drops rows without a positive item id and writes
 * the remaining rows back before responding Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Gtk;
using Glade;
using Gdk;
using Item = Warehouse.Business.Entities.Item;
using Key = Gdk.Key;

internal sealed class PackageEditDialog : DialogBase
{
    #region Fields
#pragma warning disable 649, 169

    [Widget] private ScrolledWindow scwGrid;
    [Widget] private Dialog dlgEditNewPackage;
    [Widget] private Label lblName;
    [Widget] private Entry txtName;
    [Widget] private RadioButton rbnApplyToAllRateTypes;
    [Widget] private RadioButton rbnApplyToRateType;
    [Widget] private ComboBox cboApplyToRateType;
    [Widget] private RadioButton rbnAddToRate;
    [Widget] private RadioButton rbnSubtractFromRate;
    [Widget] private Button btnOK;
    [Widget] private Button btnCancel;

    #endregion
    #region Private Fields

    private readonly BookingProfile _bookingProfile;
    /// <summary>
    /// Grid rows, built from the cloned package's items; OnOKClick copies them into _package.Items
    /// only after validation succeeds.
    /// </summary>
    private readonly BindList<PackageItemSettings> _items;
    private ListView _grid;
    private GridNavigator _gridNavigator;
    /// <summary>
    /// Filled as an out value by Item.GetByAny during a name lookup. When it is true,
    /// OnItemEditNext sends the cursor to the item column of the next row instead of the default
    /// navigation.
    /// </summary>
    private bool _forceSameAction;
    /// <summary>
    /// Autocomplete model, created on the first request and reused after that.
    /// </summary>
    private IManageableListModel<Item> _entryItemModel;
    private readonly PackageSettings _package;
    
    private Column _itemColumn;
    private Column _quantityColumn;
    private Column _multiplierColumn;
    private Column _priceColumn;
    private Column _applicationColumn;

    #endregion
    #region Constructor
    
    public PackageEditDialog(PackageSettings package, BookingProfile bookingProfile)
    {
        // The dialog edits a clone, so the caller gets the edited values only through GetSettings.
        _package = (PackageSettings)package.Clone();
        _bookingProfile = bookingProfile;

        _items = new BindList<PackageItemSettings>(_package.Items);

        // Names are resolved from the item cache for display; an id the cache doesn't know gives a
        // null name.
        foreach (PackageItemSettings item in _items)
            item.ItemName = Item.Cache.GetById(item.ItemId)?.Name;

        // Guarantees at least one row, so the grid always has a cell to edit.
        if (_items.Count == 0) _items.Add(new PackageItemSettings());
        
        Initialize();
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Returns the edited clone; its fields are complete only after OK passed validation.
    /// </summary>
    public PackageSettings GetSettings()
    {
        return _package;
    }

    #endregion
    #region Public Methods

    public override Dialog DialogControl
    {
        get { return dlgEditNewPackage; }
    }

    protected override void InitializeForm()
    {
        // The [Widget] fields are filled by this Glade load, so it must run before any of them is
        // used.
        ComponentHelper.LoadLocalGlade(this, ".XmlUI.DialogEditPackate.glade", "dlgEditNewPackage");
        
        dlgEditNewPackage.Icon = FormHelper.LoadImage("Images.Icons.package_48.ico").Pixbuf;
        btnOK.SetChildImage(FormHelper.LoadImage("Images.Icons.ok_16.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("Images.Icons.cancel_16.png"));

        btnOK.Clicked += OnOKClick;
        btnCancel.Clicked += (o, _) => dlgEditNewPackage.Respond(ResponseType.Cancel);
        
        txtName.Text = _package.Name;
        // Puts focus in the name box once the widget is mapped on screen.
        txtName.Mapped += FirstItemEntry_Focused;

        // Key/value pairs of rate item id and rate type name that feed the rate-type combo.
        List<KeyValuePair<long, string>> items = _bookingProfile.RateTypesSettings.Select(o => new KeyValuePair<long, string>(o.ItemId, o.Name)).ToList();

        if (_package.RateItemId.HasValue)
        {
            rbnApplyToAllRateTypes.Active = false;
            rbnApplyToRateType.Active = true;
            cboApplyToRateType.Load(items, "Key", "Value", _package.RateItemId.Value);
        }
        else
        {
            rbnApplyToAllRateTypes.Active = true;
            rbnApplyToRateType.Active = false;
            cboApplyToRateType.Load(items, "Key", "Value", true);
        }

        // The handlers are attached only after the initial radio states are set, so the explicit
        // call below syncs the combo's sensitivity once.
        rbnApplyToRateType.Toggled += OnApplyToRateTypeToggle;
        rbnApplyToAllRateTypes.Toggled += OnApplyToRateTypeToggle;

        OnApplyToRateTypeToggle(null, null);

        if (_package.SubtractFromRate)
        {
            rbnAddToRate.Active = false;
            rbnSubtractFromRate.Active = true;
        }
        else
        {
            rbnAddToRate.Active = true;
            rbnSubtractFromRate.Active = false;
        }

        InitializeItemsList();

        base.InitializeForm();
        InitializeFormStrings();
    }

    private void OnApplyToRateTypeToggle(object sender, EventArgs e)
    {
        // The combo can be used only while the "particular rate type" option is selected.
        cboApplyToRateType.Sensitive = rbnApplyToRateType.Active;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgEditNewPackage.Title = Translator.GetString(MessageCatalog.AdvancedOperations.PACKAGE_EDITOR_CAPTION);
        lblName.SetText(Translator.GetString(MessageCatalog.Common.NAME + ":"));
        rbnApplyToAllRateTypes.Label = Translator.GetString(MessageCatalog.AdvancedOperations.PACKAGE_EDITOR_ALL_RATE_TYPES);
        rbnApplyToRateType.Label = Translator.GetString(MessageCatalog.AdvancedOperations.PACKAGE_EDITOR_PARTICULAR_RATE_TYPE);
        rbnAddToRate.Label = Translator.GetString(MessageCatalog.AdvancedOperations.PACKAGE_EDITOR_ADD_TO_RATE);
        rbnSubtractFromRate.Label = Translator.GetString(MessageCatalog.AdvancedOperations.PACKAGE_EDITOR_SUBTRACT_FROM_RATE);

        btnOK.SetChildLabelText(Translator.GetString(MessageCatalog.Common.OK_BUTTON_CAPTION));
        btnCancel.SetChildLabelText(Translator.GetString(MessageCatalog.Common.CANCEL_BUTTON_CAPTION));
    }

    #endregion
    #region List Grid Events

    /// <summary>
    /// Builds the five-column grid (item, quantity, multiplier, price, application) over _items.
    /// The columns are added in that order, which ChooseItemAndResetCurrentRow relies on when it
    /// uses the item index plus one.
    /// </summary>
    private void InitializeItemsList()
    {
        _grid = new ListView();
        _grid.Name = "List";
        scwGrid.Add(_grid);
        _grid.Show();
        _grid.WidthRequest = 500;
        _grid.HeightRequest = 200;

        ColumnController columns = new ColumnController();

        var cellText = new CellText("ItemName")
        {
            IsEditable = true,
            PlaceholderText = Translator.GetString(MessageCatalog.Dialogs.NEW_ITEMS_ENTRY_PLACEHOLDER_TEXT)
        };
        
        this._itemColumn = new Column(Translator.GetString(MessageCatalog.Dialogs.ITEM), cellText, 1) { MinWidth = 100 };
        this._itemColumn.ButtonPressEvent += OnPackageItemCellButtonPress;
        this._itemColumn.KeyPressEvent += OnPackageItemCellKeyPress;
        this._itemColumn.EditNext += OnItemEditNext;
        columns.Add(this._itemColumn);

        if (BusinessDomain.AppConfiguration.ShowAutoCompleteForItems)
        {
            // The model is created lazily, so items are loaded only when autocomplete is first
            // needed.
            var entryAutoComplete = new EntryAutoComplete<Item>("ItemName") { OnModelRequested = () => _entryItemModel ?? (_entryItemModel = Item.GetForAutoComplete()) };
            entryAutoComplete.Selected += delegate(object sender, EntryAutoCompleteSelectedEventArgs<Item> args)
            {
                // The picked item is applied through its booking variant's name. If the row
                // accepts it, the cursor moves on as if Return had been pressed.
                if (this.SetCurrentEntryItemName(this._grid.EditedCell, args.SelectedEntity.GetForOperationType(OperationType.Booking).Name)) 
                    this._gridNavigator.EditNext(this._itemColumn.Index, this._grid.EditedCell.Row, Gdk.Key.Return);
            };
            cellText.AutoComplete = (EntryAutoComplete)entryAutoComplete;
        }

        var cellTextQuantity = new CellTextQuantity("Quantity") { IsEditable = true };
        _quantityColumn = new Column(Translator.GetString(MessageCatalog.AdvancedOperations.BOOKING_EDITOR_ITEM_PACKAGE_QUANTITY_CAPTION), cellTextQuantity, 0.1) { MinWidth = 70 };
        _quantityColumn.ButtonPressEvent += OnPackageQuantityCellButtonPress;
        _quantityColumn.KeyPressEvent += OnPackageQuantityCellKeyPress;
        columns.Add(this._quantityColumn);

        // The lookup keys come back untyped and are cast to QuantityMultiplier to match the row
        // property.
        var cellTextMultiplier = new CellTextLookup<QuantityMultiplier>("QuantityMultiplier").Load(Booking.GetAllQuantityMultipliers().Select(o => new KeyValuePair<QuantityMultiplier, string>((QuantityMultiplier)o.Key, o.Value)));
        this._multiplierColumn = new Column(Translator.GetString(MessageCatalog.AdvancedOperations.TEMPLATE_EDITOR_MULTIPLIER_CAPTION), cellTextMultiplier, 0.1) { MinWidth = 70 };
        this._multiplierColumn.ButtonPressEvent += OnMultiplierCellButtonPress;
        columns.Add(this._multiplierColumn);
        
        var cellTextPrice = new CellTextCurrency("Price", PriceType.Item) { IsEditable = true };
        this._priceColumn = new Column(Translator.GetString(MessageCatalog.AdvancedOperations.BOOKING_EDITOR_ITEM_PACKAGE_PRICE_CAPTION), cellTextPrice, 0.1) { MinWidth = 70 };
        this._priceColumn.ButtonPressEvent += OnPackagePriceCellButtonPress;
        this._priceColumn.KeyPressEvent += OnPackagePriceCellKeyPress;
        columns.Add(this._priceColumn);

        var cellTextLookup = new CellTextLookup<BookingFolioItemApplication>("Application").Load(Booking.GetAllFolioItemApplicationsShort());
        this._applicationColumn = new Column(Translator.GetString(MessageCatalog.AdvancedOperations.BOOKING_EDITOR_CHARD_APPLICATION_CAPTION, "Application"), cellTextLookup, 0.1) { MinWidth = 70 };
        this._applicationColumn.ButtonPressEvent += OnApplicationCellButtonPress;
        columns.Add(this._applicationColumn);
        
        _grid.ColumnController = columns;
        _grid.Model = new BindingListModel<PackageItemSettings>(_items);
        _grid.AllowSelect = false;
        _grid.CellsFucusable = true;
        _grid.ManualFocusChange = true;
        _grid.RulesHint = true;
        _grid.CellKeyPressEvent += OnGridKeyPress;
        
        // BeginEdit is passed as the edit callback and the row callback runs RemoveCurrentRow. The
        // new-row callback appends a row and reports success, and CanCreateNewRow always allows
        // new rows.
        _gridNavigator = new GridNavigator(_grid, BeginEdit, null, null, row => RemoveCurrentRow(), () => { _items.AddNew(); return true; })
        {
            CanCreateNewRow = () => true
        };
    }

    /// <summary>
    /// Resolves typed text to an item and assigns it to the row, returning ItemEvaluate's result.
    /// If the row already holds an item with exactly this name, it returns true without a lookup.
    /// </summary>
    private bool SetCurrentEntryItemName(CellPosition pos, string value)
    {
        int row = pos.Row;
        PackageItemSettings packageItem = _items[row];
        
        if (packageItem.ItemId >= 0 && packageItem.ItemName == value) return true;
        
        double quantity;
        // The lookup also sets _forceSameAction. The parsed quantity and the other out values are
        // discarded.
        Item item = Item.GetByAny(value, out _forceSameAction, out quantity, out _, out _, OperationType.Booking);

        return packageItem.ItemEvaluate(item);
    }
    
    /// <summary>
    /// Clicking a different cell commits the pending edit and then edits the clicked cell. A double
    /// click opens item selection, seeded with the current cell text or an empty string.
    /// </summary>
    private void OnPackageItemCellButtonPress(object o, CellButtonEventArgs args)
    {
        if (this._grid.EditedCell != args.Cell)
        {
            this.WriteGridValue();
            this.BeginEdit(args.Cell.Row, args.Cell.Column);
        }

        if (args.EventButton.Type == Gdk.EventType.TwoButtonPress)
        {
            _gridNavigator.ChooseCellValue(SetCurrentEntryItemName, ChooseItemAndResetCurrentRow, this._grid.EditedCellValue?.ToString() ?? string.Empty);
        }
    }

    private void OnPackageItemCellKeyPress(object o, CellKeyPressEventArgs eventArgs)
    {
        _gridNavigator.ColumnKeyPress(eventArgs, SetCurrentEntryItemName, ChooseItemAndResetCurrentRow);
    }
    
    /// <summary>
    /// Returning false leaves navigation to the default behaviour. When forced, it appends a row if
    /// needed: with 3 rows and row 2 edited, Count 3 &lt;= 3 adds a fourth row, and editing moves
    /// to row 3.
    /// </summary>
    private bool OnItemEditNext(int row, Key direction)
    {
        if (!_forceSameAction) return false;

        if (_items.Count <= row + 1) _items.AddNew();
        this.BeginEdit(row + 1, this._itemColumn.Index);

        return true;
    }

    private bool SetQuantity(CellPosition pos, string value)
    {
        // The text is parsed as a quantity expression before it is stored.
        return this.SetQuantity(pos, Quantity.ParseExpression(value));
    }

    private bool SetQuantity(CellPosition pos, double value)
    {
        // Any parsed value is accepted, and the method always reports success.
        PackageItemSettings packageItem = _items[pos.Row];
        packageItem.Quantity = value;
        return true;
    }

    private void OnPackageQuantityCellButtonPress(object o, CellButtonEventArgs args)
    {
        this.WriteGridValue();
        this.BeginEdit(args.Cell.Row, args.Cell.Column);
    }

    private void OnPackageQuantityCellKeyPress(object o, CellKeyPressEventArgs eventArgs)
    {
        _gridNavigator.ColumnKeyPress(eventArgs, this.SetQuantity);
    }

    /// <summary>
    /// Opens a modal multiplier chooser. Cancelling or selecting nothing returns early, so the row
    /// is unchanged and the cursor stays put. The chooser is disposed in every case.
    /// </summary>
    private void OnMultiplierCellButtonPress(CellPosition cell)
    {
        PackageItemSettings packageItem = _items[cell.Row];

        QuantityMultiplierChooser selectMultiplier = new QuantityMultiplierChooser(packageItem.QuantityMultiplier);
        try
        {
            if (selectMultiplier.Run() != ResponseType.Ok || selectMultiplier.SelectedItems.Length <= 0)
                return;

            packageItem.QuantityMultiplier = (QuantityMultiplier)selectMultiplier.SelectedItem.Key;
        }
        finally
        {
            selectMultiplier.Dispose();
        }

        _gridNavigator.EditNext(this._multiplierColumn.Index, cell.Row, Key.Return);
    }

    /// <summary>
    /// Multiplier cells are not typed into, so a click on another cell commits the pending text and
    /// cancels edit mode. The chooser opens only on a double click while editing is enabled.
    /// </summary>
    private void OnMultiplierCellButtonPress(object o, CellButtonEventArgs args)
    {
        if (this._grid.EditedCell != args.Cell)
        {
            this.WriteGridValue();
            this._grid.CancelCellEdit();
        }

        if (!this._grid.DisableEdit && args.EventButton.Type == Gdk.EventType.TwoButtonPress)
        {
            OnMultiplierCellButtonPress(args.Cell);
        }
    }

    private bool SetPrice(CellPosition pos, string value)
    {
        PackageItemSettings packageItem = _items[pos.Row];
        // Parsed as a currency expression with item pricing.
        packageItem.Price = Currency.ParseExpression(value, PriceType.Item);
        return true;
    }

    private void OnPackagePriceCellButtonPress(object o, CellButtonEventArgs args)
    {
        this.WriteGridValue();
        this.BeginEdit(args.Cell.Row, args.Cell.Column);
    }

    private void OnPackagePriceCellKeyPress(object o, CellKeyPressEventArgs eventArgs)
    {
        _gridNavigator.ColumnKeyPress(eventArgs, SetPrice);
    }

    /// <summary>
    /// Same flow as the multiplier chooser: a selection equal to 0 counts as none and leaves the
    /// row unchanged.
    /// </summary>
    private void OnApplicationButtonPress(CellPosition cell)
    {
        PackageItemSettings item = _items[cell.Row];

        FolioItemApplicationChooser selectApplication = new FolioItemApplicationChooser(item.Application);
        try
        {
            if (selectApplication.Run() != ResponseType.Ok || selectApplication.GetSelectedApplications() == 0)
                return;

            item.Application = selectApplication.GetSelectedApplications();
        }
        finally
        {
            selectApplication.Dispose();
        }

        _gridNavigator.EditNext(this._applicationColumn.Index, cell.Row, Key.Return);
    }

    private void OnApplicationCellButtonPress(object o, CellButtonEventArgs args)
    {
        if (this._grid.EditedCell != args.Cell)
        {
            this.WriteGridValue();
            this._grid.CancelCellEdit();
        }

        if (!this._grid.DisableEdit && args.EventButton.Type == Gdk.EventType.TwoButtonPress)
        {
            this.OnApplicationButtonPress(args.Cell);
        }
    }

    /// <summary>
    /// Only Ctrl+Delete (the screen's control modifier) removes the current row; all other keys
    /// pass through untouched.
    /// </summary>
    private void OnGridKeyPress(object o, CellKeyPressEventArgs e)
    {
        if (!KeyShortcuts.IsScreenModifierControl(e.EventKey.State) || e.EventKey.Key != KeyShortcuts.DeleteKey.Key) 
            return;

        this.RemoveCurrentRow();
    }

    /// <summary>
    /// Asks for confirmation before deleting the row being edited. Declining sends editing back to
    /// column 0 of the same row.
    /// </summary>
    private void RemoveCurrentRow()
    {
        if (!_grid.EditedCell.IsValid) return;

        int currentRow = _grid.EditedCell.Row;

        if (Message.ShowQuestionDialog(Translator.GetString(MessageCatalog.Booking.CONFIRM), Translator.GetString(MessageCatalog.Booking.DELETE_ITEM_QUESTION), "", MessageCatalog.Common.YES_COMMAND, MessageButtons.YesNo) == ResponseType.Yes)
        {
            if (this._items.Count > 1)
            {
                // Removing the last row passes the previous index to EditPrev, because currentRow
                // no longer exists. For example, with 4 rows, deleting row 3 passes row 2.
                if (currentRow == this._items.Count - 1)
                {
                    this._items.RemoveAt(currentRow);
                    _gridNavigator.EditPrev(this._itemColumn.Index, currentRow - 1, Key.Left);
                }
                else
                {
                    // Otherwise the same index is passed, which now holds the row that followed
                    // the deleted one.
                    this._items.RemoveAt(currentRow);
                    _gridNavigator.EditPrev(this._itemColumn.Index, currentRow, Key.Left);
                }
            }
            else
            {
                // Deleting the only row resets the grid to a single blank row rather than leaving
                // it empty.
                this._items.Clear();
                this._items.Add(new PackageItemSettings());
                this.BeginEdit(0, 0);
            }
        }
        else
        {
            this.BeginEdit(currentRow, 0);
        }
    }

    /// <summary>
    /// Commits the text of the cell being edited into its row. Only the text columns are handled,
    /// because multiplier and application values are set by their chooser dialogs.
    /// </summary>
    private void WriteGridValue()
    {
        if (!_grid.EditedCell.IsValid) return;

        int edittedColumn = _grid.EditedCell.Column;

        if (edittedColumn == this._itemColumn.Index)
            this.SetCurrentEntryItemName(_grid.EditedCell, _grid.EditedCellValue.ToString());

        else if (edittedColumn == _quantityColumn.Index)
            this.SetQuantity(_grid.EditedCell, _grid.EditedCellValue.ToString());

        else if (edittedColumn == _priceColumn.Index)
            this.SetPrice(_grid.EditedCell, _grid.EditedCellValue.ToString());
    }

    /// <summary>
    /// Opens the item chooser and fills rows starting at the current one: existing rows are
    /// overwritten and further items are appended. For example, with 2 rows and row 1 current,
    /// choosing 3 items overwrites row 1 and adds rows 2 and 3. currentRow ends at 4 and the
    /// decrement brings it back to 3, the last filled row.
    /// </summary>
    private void ChooseItemAndResetCurrentRow(string value, bool selectCurrent)
    {
        int currentRow = _grid.EditedCell.Row;
        long? itemId = null;
        // For the current-row case, the row's item id is passed to the chooser.
        if (selectCurrent) itemId = _items[currentRow].ItemId;

        ChooseEditItem selectItem = new ChooseEditItem(value, itemId);
        try
        {
            if (selectItem.Run() == ResponseType.Ok)
            {
                Item[] items = selectItem.SelectedItems;
                foreach (Item item in items)
                {
                    PackageItemSettings packageItem;
                    if (currentRow < _items.Count) packageItem = _items[currentRow];
                    else
                    {
                        packageItem = new PackageItemSettings();
                        _items.Add(packageItem);
                    }

                    packageItem.ItemEvaluate(item.GetForOperationType(OperationType.Booking));
                    currentRow++;
                }
                if (items.Length > 0) currentRow--;
            }
            else
            {
                // On cancel, no row changes and editing returns to the item cell.
                BeginEdit(currentRow, _itemColumn.Index);
                return;
            }
        }
        finally
        {
            selectItem.Dispose();
        }

        // Moves on to the column after the item column, the quantity column.
        BeginEdit(currentRow, _itemColumn.Index + 1);
    }

    /// <summary>
    /// Always returns true, so it fits the GridNavigator edit callback.
    /// </summary>
    private bool BeginEdit(int row, int column)
    {
        _grid.BeginCellEdit(new CellEventArgs(column, row));
        return true;
    }

    #endregion
    #region User Events

    private void OnOKClick(object sender, EventArgs e)
    {
        // These values are written to the clone before validation, so they stay there even if
        // validation fails and the dialog stays open.
        _package.Name = txtName.Text;
        _package.RateItemId = rbnApplyToRateType.Active ? (long?)(long)cboApplyToRateType.GetSelectedValue() : null;
        _package.SubtractFromRate = rbnSubtractFromRate.Active;

        // Flushes the cell still being edited, so text typed but not yet committed is saved.
        WriteGridValue();
        
        if (!IsValidate()) return;

        // Copies the validated rows into a new list on the package.
        _package.Items = _items.Select(o => o).ToList();
        
        dlgEditNewPackage.Respond(ResponseType.Ok);
    }

    /// <summary>
    /// The name is required. Rows whose item id is 0 or less are removed from _items in place, and
    /// this happens even when the check then fails because no rows are left.
    /// </summary>
    private bool IsValidate()
    {
        if (string.IsNullOrEmpty(_package.Name))
        {
            MessageError.ShowDialog(Translator.GetString(MessageCatalog.AdvancedOperations.PACKAGE_EDITOR_TITLE_IS_REQUIRED), ErrorSeverity.UserError);
            txtName.GrabFocus();
            return false;
        }

        // Iterating backwards keeps earlier indices valid while rows are removed.
        for (var i = _items.Count - 1; i >= 0; i--)
        {
            if (_items[i].ItemId <= 0)
                _items.RemoveAt(i);
        }

        if (_items.Count == 0)
        {
            MessageError.ShowDialog(Translator.GetString(MessageCatalog.AdvancedOperations.BOOKING_EDITOR_ITEM_PACKAGE_IS_EMPTY), ErrorSeverity.UserError);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Handler for the name box's Mapped event; it gives the name box focus when the dialog
    /// appears.
    /// </summary>
    private void FirstItemEntry_Focused(object sender, EventArgs e)
    {
        txtName.GrabFocus();
    }

    #endregion
}
