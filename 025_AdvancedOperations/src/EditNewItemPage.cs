/*
 * Shows an item editor tab with one grid row per location of the item, where a user can set a
 * per-location price, minimal quantity and nominal quantity, or leave a cell empty to use the
 * item's own value. The host calls Load first, which builds the grid; the rows are created on the
 * first map from the item's properties, keyed by location id. Edits from clicks and key presses
 * pass through QuantityCellChanged, which writes into LocationRow wrappers and records the touched
 * rows. CommitChanges then stamps the saved item's id on those rows and commits their property
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using CellTextCurrency = Warehouse.Component.ListView.CellTextCurrency;

/// <summary>
/// Registered as a Mono.Addins extension at this path, so the item editor can find and create the
/// page without referencing the class directly.
/// </summary>
[Extension("/Warehouse/Presentation/EditNewItemPage")]
class EditNewItemPage : EventBox, IEditNewItemPage
{
    /// <summary>
    /// Glade widget fields, filled by the LoadLocalGlade call in the constructor; they stay null
    /// until that call runs.
    /// </summary>
    [Widget] private Alignment algRoot;
    [Widget] private ScrolledWindow scwGrid;
    [Widget] Label lblFilter;
    [Widget] Entry txtFilter;
    [Widget] Button btnClear;
    [Widget] Alignment algMessage;

    /// <summary>
    /// Built in code rather than from Glade and handed to the host through VisibilityWidget, so the
    /// host decides where the checkbox appears.
    /// </summary>
    readonly CheckButton chkVisibility;
    /// <summary>
    /// Rows that received at least one edit; CommitChanges saves only these, so rows that were
    /// never touched are not written.
    /// </summary>
    readonly List<LocationRow> _collectedLocationPricesChanges = new List<LocationRow>();

    private Item _item;
    /// <summary>
    /// Re-entrancy guard shared by the two filter handlers, so the text box and the grid's auto
    /// filter can mirror each other without echoing changes back and forth.
    /// </summary>
    bool _ignoreFilterTextEvents;
    private ListView _gridControl;
    private GridNavigator _gridNavigator;
    private IManageableListModel<Location> _locations;
    /// <summary>
    /// Property lookups keyed by location id, built once from the item's properties on the first
    /// refresh and reused when rows are rebuilt.
    /// </summary>
    private Dictionary<long, ItemLocationPriceProperty> _locationPriceLookup;
    private Dictionary<long, ItemLocationMinimalQuantityProperty> _locationMinimalQuantityLookup;
    private Dictionary<long, ItemLocationNominalQuantityProperty> _locationMinimalNominalQuantityLookup;
    private BindingListModel<LocationRow> _locationItems;
    /// <summary>
    /// Translucent black applied to cells that have no value of their own and so show the item's
    /// inherited value.
    /// </summary>
    private ColorD _zeroQuantityColor;
    private Column _priceColumn;
    private Column _minQtyColumn;
    private Column _nomQtyColumn;
    private int index;
    /// <summary>
    /// Set after the first model build, so later maps keep the existing rows and any unsaved edits
    /// in them.
    /// </summary>
    bool _isMapped;

    public EditNewItemPage()
    {
        // Must run before any Glade widget field is used; Add(algRoot) and the filter wiring below
        // need those fields.
        ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290961272), StringResolver.ResolveString(-1290964136));

        Add(algRoot);

        lblFilter.SetText(Translator.GetString("Filter"));

        txtFilter.FocusInEvent += OnFilterGotFocus;
        txtFilter.Changed += OnFilterChanged;

        btnClear.SetChildLabelText(Translator.GetString("Clear"), false);
        btnClear.Clicked += OnFilterClearClick;

        chkVisibility = new CheckButton(Translator.GetString("Include Location Settings"));
        chkVisibility.Show();
        // The checkbox state and the page visibility both start from the same stored setting, so
        // the page is hidden when location settings are turned off.
        chkVisibility.Active = BusinessDomain.AppConfiguration.ShowInItemLocationSettings;
        chkVisibility.Toggled += OnShowInDoccumentsToggled;
        Visible = BusinessDomain.AppConfiguration.ShowInItemLocationSettings;
    }

    #region IEditNewItemPage Members

    public Widget PageLabel
    {
        get { return new Label(Translator.GetString("Locations")); }
    }

    public Widget VisibilityWidget
    {
        get { return chkVisibility; }
    }

    public int Priority
    {
        get { return 9; }
    }

    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    public bool HandlesEnterKeyPress
    {
        get { return true; }
    }

    public bool SupportsMultiple
    {
        get { return false; }
    }

    /// <summary>
    /// Writes the choice back to the application configuration, so it persists for the next item
    /// opened, and shows or hides the page at once.
    /// </summary>
    void OnShowInDoccumentsToggled(object sendert, EventArgs eventArgs)
    {
        BusinessDomain.AppConfiguration.ShowInItemLocationSettings = chkVisibility.Active;
        Visible = chkVisibility.Active;
    }

    /// <summary>
    /// Location settings are offered for every group type except services.
    /// </summary>
    public bool SupportsGroupType(GroupType type)
    {
        return type != GroupType.Service;
    }

    /// <summary>
    /// Only builds the grid and its columns here; rows are loaded later in OnMapped, once the page
    /// is first shown.
    /// </summary>
    public void Load(Item item)
    {
        _item = item;

        InitConrollers();
    }

    public void LoadMultiple(Item[] items)
    {
        throw new NotSupportedException();
    }

    protected override void OnMapped()
    {
        base.OnMapped();

        // Passing false means the rows are built on the first map only.
        RefreshModelData(false);
    }

    /// <summary>
    /// Returns early when the rows are already built and force is false, or when Load has not set
    /// an item. Locations and lookups are fetched only if still null, so a forced refresh rebuilds
    /// the rows from cached data without querying again.
    /// </summary>
    private void RefreshModelData(bool force)
    {
        if (_isMapped && !force)
            return;

        if (_item == null)
            return;

        if (_locations == null)
            _locations = Location.GetAllByItem(_item.Id);

        if (_locationPriceLookup == null)
            _locationPriceLookup = ItemLocationPriceProperty.GetLocationLookup(_item.Properties);

        if (_locationMinimalQuantityLookup == null)
            _locationMinimalQuantityLookup = ItemLocationMinimalQuantityProperty.GetLocationLookup(_item.Properties);

        if (_locationMinimalNominalQuantityLookup == null)
            _locationMinimalNominalQuantityLookup = ItemLocationNominalQuantityProperty.GetLocationLookup(_item.Properties);

        // Each location becomes a LocationRow, and the auto filter matches the text against
        // LocationName only.
        _locationItems = new BindingListModel<LocationRow>(_locations.Select(CreateLocationPriceItem), true);
        _locationItems.FilterProperties.Add("LocationName");
        _gridControl.Model = _locationItems;
        _isMapped = true;
    }

    private void InitConrollers()
    {
        _gridControl = new ListView
        {
            Name = "_gridControl"
        };
        // The navigator moves between cells by calling EvaluateCellValue, which opens the target
        // cell for editing.
        _gridNavigator = new GridNavigator(_gridControl, EvaluateCellValue);
        ColumnController colCtrl = new ColumnController
            {
                new Column(Translator.GetString("Site"), new CellText("LocationName"), 1.0, "LocationName")
                    {
                        MinWidth = 80
                    },
                new Column(Translator.GetString(StringResolver.ResolveString(-1290937214)), new CellText(StringResolver.ResolveString(-1290937165)), 0.1, StringResolver.ResolveString(-1290937165))
                    {
                        MinWidth = 70
                    }
            };

        // Colour used by RowStyleProvider for cells that show an inherited value.
        _zeroQuantityColor = Colors.Black;
        _zeroQuantityColor.A = 0.3;

        CellTextQuantity minQtyCell = new CellTextQuantity("MinimalQuantity")
        {
            IsEditable = true,
        };

        // Display text falls back to the item's own minimal quantity, so a location with no value
        // shows the inherited figure, greyed by RowStyleProvider.
        minQtyCell.ObjectToStringRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                var locItem = _locationItems[args.Cell.Row];
                args.Text = Quantity.ToString(locItem.MinimalQuantity ?? _item.MinimalQuantity);
            };

        minQtyCell.ObjectToEditStringRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                var locItem = _locationItems[args.Cell.Row];
                // The editor opens empty when the location has no value of its own, so committing
                // an empty editor keeps the value inherited rather than copying the item's figure.
                args.Text = locItem.MinimalQuantity.HasValue ? Quantity.ToEditString(locItem.MinimalQuantity.Value) : string.Empty;
            };

        minQtyCell.ParseTextRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                // Empty text parses to null, which clears the location's own value.
                args.Obj = string.IsNullOrEmpty(args.Text) ? null : (object)Quantity.ParseExpression(args.Text);
            };

        minQtyCell.CellStyleProvider = RowStyleProvider;

        _minQtyColumn =
            colCtrl.Add(new Column(Translator.GetString("Minimal quantity"), minQtyCell, 0.1, "MinimalQuantity")
                {
                    MinWidth = 70
                });

        CellTextQuantity nomQtyCell = new CellTextQuantity("NominalQuantity")
            {
                IsEditable = true
            };

        // Same scheme as the minimal quantity cell: show the location value or fall back to the
        // item's nominal quantity.
        nomQtyCell.ObjectToStringRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                var locItem = _locationItems[args.Cell.Row];
                args.Text = Quantity.ToString(locItem.NominalQuantity ?? _item.NominalQuantity);
            };

        nomQtyCell.ObjectToEditStringRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                var locItem = _locationItems[args.Cell.Row];
                args.Text = locItem.NominalQuantity.HasValue ? Quantity.ToEditString(locItem.NominalQuantity.Value) : string.Empty;
            };

        nomQtyCell.ParseTextRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                args.Obj = string.IsNullOrEmpty(args.Text) ? null : (object) Quantity.ParseExpression(args.Text);
            };

        nomQtyCell.CellStyleProvider = RowStyleProvider;

        _nomQtyColumn =
            colCtrl.Add(new Column(Translator.GetString("Nominal quantity"), nomQtyCell, 0.1, "NominalQuantity")
                {
                    MinWidth = 70
                });

        // Price cell; its fallback is the item's price for the location's price group rather than
        // a single item price.
        CellTextCurrency priceCell = new CellTextCurrency("Price", PriceType.PriceSource)
        {
            IsEditable = true,
        };

        priceCell.ObjectToStringRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                LocationRow localItem = _locationItems[args.Cell.Row];
                PriceGroup priceGroup = localItem.GetLocation().PriceGroup;
                // For example, a location in a price group whose item price is 12.50 and which has
                // no price of its own shows 12.50 in grey; after the user types 11 it shows 11 in
                // normal colour.
                args.Text = Currency.ToString(localItem.Price ?? _item.GetPriceGroupPrice(priceGroup));
            };

        priceCell.ObjectToEditStringRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                LocationRow localItem = _locationItems[args.Cell.Row];
                args.Text = localItem.Price.HasValue ? Currency.ToEditString(localItem.Price.Value, PriceType.PriceSource) : string.Empty;
            };

        priceCell.ParseTextRequest +=
            delegate(object o, TextRequestEventArgs args)
            {
                args.Obj = string.IsNullOrEmpty(args.Text) ? null : (object) Number.ParseExpression(args.Text);
            };

        priceCell.CellStyleProvider = RowStyleProvider;

        _priceColumn =
            colCtrl.Add(new Column(Translator.GetString("Price"), priceCell, 0.1, "Price")
            {
                MinWidth = 70
            });

        _gridControl.ColumnController = colCtrl;
        _gridControl.AllowSelect = false;
        // Cells take focus and focus moves manually, so the click and key handlers below decide
        // which cell gets edited next.
        _gridControl.CellsFucusable = true;
        _gridControl.ManualFocusChange = true;
        _gridControl.RulesHint = true;
        _gridControl.CellButtonPressEvent += OnCellButtonPress;
        _gridControl.CellKeyPressEvent += OnCellKeyPress;
        _gridControl.EnableAutoFilter = true;
        _gridControl.AutoFilterChanged += OnFilterUpdated;
        scwGrid.Add(_gridControl);
        _gridControl.Show();
    }

    /// <summary>
    /// Greys a price or quantity cell only when its row has no value of its own, that is, when the
    /// displayed figure is inherited. Other columns keep the default style.
    /// </summary>
    void RowStyleProvider(object sender, CellStyleQueryEventArgs eventArgs)
    {
        LocationRow localItem = _locationItems[eventArgs.Cell.Row];

        if (eventArgs.Cell.Column == _priceColumn.Index)
        {
            if (!localItem.Price.HasValue)
                eventArgs.Style = new PangoStyle {Color = _zeroQuantityColor};
        }

        if (eventArgs.Cell.Column == _minQtyColumn.Index)
        {
            if (!localItem.MinimalQuantity.HasValue)
                eventArgs.Style = new PangoStyle { Color = _zeroQuantityColor };
        }

        if (eventArgs.Cell.Column == _nomQtyColumn.Index)
        {
            if (!localItem.NominalQuantity.HasValue)
                eventArgs.Style = new PangoStyle { Color = _zeroQuantityColor };
        }
    }

    /// <summary>
    /// Copies the grid's auto filter into the text box; the guard stops the Changed event from
    /// pushing the same value straight back.
    /// </summary>
    void OnFilterUpdated(object o, EventArgs args)
    {
        if (_ignoreFilterTextEvents) return;
        _ignoreFilterTextEvents = true;
        txtFilter.Text = _gridControl.AutoFilterValue;
        _ignoreFilterTextEvents = false;
    }

    /// <summary>
    /// Mirror of OnFilterUpdated: copies typed text into the grid filter while the guard is held.
    /// </summary>
    void OnFilterChanged(object o, EventArgs args)
    {
        if (_ignoreFilterTextEvents) return;
        _ignoreFilterTextEvents = true;
        _gridControl.AutoFilterValue = txtFilter.Text;
        _ignoreFilterTextEvents = false;
    }

    /// <summary>
    /// Saves the cell being edited before moving to the clicked cell, so a click elsewhere does not
    /// lose the typed value. If the new cell cannot start editing, any edit is cancelled.
    /// </summary>
    void OnCellButtonPress(object o, CellButtonEventArgs args)
    {
        CommitCurrentEditCell();

        if (!EvaluateCellValue(args.Cell.Row, args.Cell.Column))
            _gridControl.CancelCellEdit();
    }

    /// <summary>
    /// Sends the pending editor text, if any cell is being edited, through the same path as a
    /// committed key press.
    /// </summary>
    void CommitCurrentEditCell()
    {
        CellPosition pos = _gridControl.EditedCell;
        if (pos.IsValid)
            QuantityCellChanged(pos, _gridControl.EditedCellValue?.ToString());
    }
    
    bool EvaluateCellValue(int row, int col)
    {
        return _gridControl.BeginCellEdit(new CellEventArgs(col, row));
    }

    /// <summary>
    /// Stores the text in the row field that matches the column. Blank text or text that fails to
    /// parse becomes null, clearing the location's own value. Always returns true, so the navigator
    /// treats every entry as accepted.
    /// </summary>
    bool QuantityCellChanged(CellPosition pos, string value)
    {
        double price;
        double minQuantity;
        double nomQuantity;

        LocationRow collectorItem = _locationItems[pos.Row];

        if (pos.Column == _priceColumn.Index)
        {
            // For example, "abc" in the price column sets Price to null, so the cell falls back to
            // the price group price.
            collectorItem.Price =
                !string.IsNullOrWhiteSpace(value) && Currency.TryParseExpression(value, out price)
                    ? (double?) price
                    : null;
        }
        else if (pos.Column == _minQtyColumn.Index)
        {
            collectorItem.MinimalQuantity =
                !string.IsNullOrWhiteSpace(value) && Quantity.TryParseExpression(value, out minQuantity)
                    ? (double?) minQuantity
                    : null;
        }
        else if (pos.Column == _nomQtyColumn.Index)
        {
            collectorItem.NominalQuantity =
                !string.IsNullOrWhiteSpace(value) && Quantity.TryParseExpression(value, out nomQuantity)
                    ? (double?) nomQuantity
                    : null;
        }

        // A row is recorded when it has a property with an Id above zero, which needs saving even
        // when cleared, or when it now holds a value.
        if ((collectorItem.GetPriceProperty()?.Id ?? 0L) > 0 ||
            collectorItem.Price.HasValue ||
            (collectorItem.GetMinimalQuantityProperty()?.Id ?? 0L) > 0 ||
            collectorItem.MinimalQuantity.HasValue ||
            (collectorItem.GetNominalQuantityProperty()?.Id ?? 0L) > 0 ||
            collectorItem.NominalQuantity.HasValue)
        {
            // All returns true when no recorded row is this same reference, so each row is added
            // to the list once, however many times it is edited.
            bool isDuplicate = _collectedLocationPricesChanges.All(i => i != collectorItem);

            if (isDuplicate)
                _collectedLocationPricesChanges.Add(collectorItem);
        }

        return true;
    }

    void OnCellKeyPress(object o, CellKeyPressEventArgs args)
    {
        // Key presses go to the navigator, which uses QuantityCellChanged to store the edited text
        // when a cell is left.
        _gridNavigator.ColumnKeyPress(args, QuantityCellChanged, null);
    }

    /// <summary>
    /// Always returns true; empty or unparsable input is not rejected but becomes null in
    /// QuantityCellChanged.
    /// </summary>
    public bool Validate()
    {
        return true;
    }

    /// <summary>
    /// The item argument supplies the id, which for a new item exists only after it has been saved;
    /// rows are committed with that id.
    /// </summary>
    public void CommitChanges(Item item)
    {
        // попытка закоммитить ячейку, которая незакончила редактироваться
        CommitCurrentEditCell();

        foreach (var locationPriceItem in _collectedLocationPricesChanges)
        {
            locationPriceItem.SetItemId(item.Id);
            // Null-conditional calls skip properties that were never loaded or created for this
            // row.
            locationPriceItem.GetPriceProperty()?.CommitChanges();
            locationPriceItem.GetMinimalQuantityProperty()?.CommitChanges();
            locationPriceItem.GetNominalQuantityProperty()?.CommitChanges();
        }
    }

    public void CommitMultiple(Item[] items)
    {
        throw new NotSupportedException();
    }

    #endregion

    void OnFilterGotFocus(object o, FocusInEventArgs args)
    {
        // Abandons any cell edit when the filter gets focus, so the edit does not linger while the
        // rows are being filtered.
        _gridControl.CancelCellEdit();
    }

    void OnFilterClearClick(object o, EventArgs args)
    {
        // Clearing through the grid raises AutoFilterChanged, which empties the text box through
        // OnFilterUpdated.
        _gridControl.SetAutoFilter("", false);
    }

    /// <summary>
    /// TryGetValue leaves a property null when the location has none, and the row then creates it
    /// on the first assignment.
    /// </summary>
    private LocationRow CreateLocationPriceItem(Location location)
    {
        _locationPriceLookup.TryGetValue(location.Id, out ItemLocationPriceProperty priceProp);
        _locationMinimalQuantityLookup.TryGetValue(location.Id, out ItemLocationMinimalQuantityProperty minQtyProp);
        _locationMinimalNominalQuantityLookup.TryGetValue(location.Id, out ItemLocationNominalQuantityProperty nomQtyProp);

        return new LocationRow(location, priceProp, minQtyProp, nomQtyProp);
    }

    /// <summary>
    /// Binds one location to its three per-item property objects. Each getter returns null when
    /// there is no property, and each setter creates the property for this location on first use,
    /// so only locations that are edited gain new properties.
    /// </summary>
    sealed class LocationRow
    {
        private ItemLocationPriceProperty _priceProperty;
        private ItemLocationMinimalQuantityProperty _minimalQuantityProperty;
        private ItemLocationNominalQuantityProperty _nominalQuantityProperty;
        private readonly Location _location;

        public LocationRow(Location location, ItemLocationPriceProperty priceProperty, ItemLocationMinimalQuantityProperty minimalQuantityProperty, ItemLocationNominalQuantityProperty nominalQuantityProperty)
        {
            _location = location;
            _priceProperty = priceProperty;
            _minimalQuantityProperty = minimalQuantityProperty;
            _nominalQuantityProperty = nominalQuantityProperty;
        }

        public ItemLocationPriceProperty GetPriceProperty()
        {
            return _priceProperty;
        }

        public ItemLocationMinimalQuantityProperty GetMinimalQuantityProperty()
        {
            return _minimalQuantityProperty;
        }

        public ItemLocationNominalQuantityProperty GetNominalQuantityProperty()
        {
            return _nominalQuantityProperty;
        }

        public void SetItemId(long itemId)
        {
            // при создании create id в атрибуте пока не существует
            // нужно поставить в объект id с бд для записи в бд
            if (_priceProperty != null)
                _priceProperty.ItemId = itemId;

            if(_minimalQuantityProperty != null)
                _minimalQuantityProperty.ItemId = itemId;

            if (_nominalQuantityProperty != null)
                _nominalQuantityProperty.ItemId = itemId;
        }

        public Location GetLocation() => _location;

        /// <summary>
        /// Read by the Site column and by the auto filter, which is set to match LocationName.
        /// </summary>
        public string LocationName { get { return _location.Name; } }
        public double Quantity { get { return _location.Quantity; } }

        /// <summary>
        /// Setting null on a row without a property still creates one, holding a null value.
        /// </summary>
        public double? MinimalQuantity
        {
            get { return _minimalQuantityProperty?.NumberValue; }
            set
            {
                if (_minimalQuantityProperty == null)
                    _minimalQuantityProperty = new ItemLocationMinimalQuantityProperty { TypeId = ItemLocationMinimalQuantityProperty.StaticTypeId, LocationId = _location.Id };

                _minimalQuantityProperty.NumberValue = value;
            }
        }

        public double? NominalQuantity
        {
            get { return _nominalQuantityProperty?.NumberValue; }
            set
            {
                if (_nominalQuantityProperty == null)
                    _nominalQuantityProperty = new ItemLocationNominalQuantityProperty { TypeId = ItemLocationNominalQuantityProperty.StaticTypeId, LocationId = _location.Id };

                _nominalQuantityProperty.NumberValue = value;
            }
        }

        // Grid bound property
        public double? Price
        {
            get { return _priceProperty?.NumberValue; }
            // Same lazy creation as the quantity setters; TypeId and LocationId are set here,
            // while ItemId is set only in SetItemId.
            set
            {
                if (_priceProperty == null)
                    _priceProperty = new ItemLocationPriceProperty { TypeId = ItemLocationPriceProperty.StaticTypeId, LocationId = _location.Id };

                _priceProperty.NumberValue = value;
                
            }
        }
    }
}
