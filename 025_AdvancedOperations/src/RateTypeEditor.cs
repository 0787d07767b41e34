/*
 * Lets the user edit a booking profile's rate types in a grid, where each row pairs a name with an
 * item and shows one rate per location type of the profile. Rows are copied from the profile's
 * RateTypesSettings into a bindable list, and a GridNavigator sends key presses, double clicks and
 * row requests to per-column evaluators that write into the row objects. A row's rates come from
 * existing sale-document price rules that match its item and location type, or otherwise from the
 * item's retail price. On OK the pending cell edit is committed and the rows are validated. Price
 * rules are then updated or created, and the rows are written back to the profile as settings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Glade;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Data.DataBinding;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using o = Warehouse.AdvancedOperations.Business.StringResources;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business.Bookings;
using Object = System.Object;

internal sealed class RateTypeEditor: DialogBase {
    [Widget]
    private ScrolledWindow scwGrid;
    [Widget]
    private Dialog dlgEditRateTypes;
    [Widget]
    private Button btnOK;
    [Widget]
    private Button btnCancel;

    private readonly BookingProfile mBookingProfile;
    /// <summary>
    /// Rows shown by the grid. The constructor and mDeleteRow keep at least one row here, while
    /// mValidateRuleSettings may drop blank rows just before saving.
    /// </summary>
    private readonly BindList<RateTypeRow> mRates;
    private ListView mListView;
    private GridNavigator mGrid;
    /// <summary>
    /// Set as an out value by Item.GetByAny in mRateType_CellValueEvaluator and read later by
    /// mRateType_EditNext to decide where editing moves after the item column.
    /// </summary>
    private bool mIsEditQuantity;
    /// <summary>
    /// Keys are the CellText objects of the location columns and values are location tag ids, so
    /// the shared location handlers can tell which tag the column being edited belongs to.
    /// </summary>
    private readonly Dictionary<Object, Int64> mLocationColumnLoctionTypeMap = new Dictionary<Object, Int64>();
    /// <summary>
    /// Built on the first autocomplete request and reused after that.
    /// </summary>
    private IManageableListModel<Item> mItemAutoCompleteModel;
    private Column mItemNameColumn;
    private Column mRateColumn;

    public RateTypeEditor(BookingProfile bookingProfile) {
        mBookingProfile = bookingProfile;
        // One row per saved rate type; each row loads its item and current per-location rates
        // while it is built.
        mRates = new BindList<RateTypeRow>(mBookingProfile.RateTypesSettings.Select(o => 
                new RateTypeRow(o, mBookingProfile)));
        // An empty profile still gets one blank row, so the grid has a cell to start editing in.
        if (mRates.Count == 0)
            mRates.Add(new RateTypeRow());

        // Called only after mRates is filled, because InitializeForm builds the grid and binds it
        // to mRates.
        this.Initialize();
    }

    public override Dialog DialogControl {
        get {
            return this.dlgEditRateTypes;
        }
    }

    protected override void InitializeForm() {
        // The Glade load fills the [Widget] fields, so it has to run before any of them is used
        // below.
        ComponentHelper.LoadLocalGlade(this, RateTypeEditorResources.BookingProfileSettingsDialog);
        this.dlgEditRateTypes.Icon = FormHelper.LoadLocalImage(RateTypeEditorResources.IconImage).Pixbuf;
        btnOK.SetChildImage(FormHelper.LoadImage(RateTypeEditorImages.btnOK));
        btnCancel.SetChildImage(FormHelper.LoadImage(RateTypeEditorImages.btnCancel));

        this.btnOK.Clicked += btnOK_Clicked;
        // Cancel only responds to the dialog; nothing is written to the profile or to price rules.
        this.btnCancel.Clicked += (o, v) => this.dlgEditRateTypes.Respond(ResponseType.Cancel);

        // The grid is built before base.InitializeForm runs.
        this.initializeGrid();

        base.InitializeForm();
        this.InitializeFormStrings();
    }
    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();
        this.dlgEditRateTypes.Title = Translator.GetString(o.RateTypesOfThisProfile);
        // The OK button is labelled with the Create string.
        this.btnOK.SetChildLabelText(Translator.GetString(o.Create), false);
        this.btnCancel.SetChildLabelText(Translator.GetString(o.Cancel), false);
    }

    #region grid

    /// <summary>
    /// Builds the columns in a fixed order: name, item, then one rate column per location type.
    /// Column indices therefore run name, item, then locations, and mRateType_ItemChoose relies on
    /// that order.
    /// </summary>
    private void initializeGrid() {
        this.mListView = new ListView { Name = "Types" };
        this.scwGrid.Add(this.mListView);
        this.mListView.Show();
        this.mListView.WidthRequest = 500;
        this.mListView.HeightRequest = 200;
        // The location types of the profile decide how many rate columns are added.
        var locationTags = this.mBookingProfile.GetAllLocationTypes();

        var cc = new ColumnController();
        CellText cell = new CellText(nameof(RateTypeRow.Name))
            {
                IsEditable = true
            };
        this.mItemNameColumn = new Column(Translator.GetString(o.RateTypesEdit_GridHeader_RateTypeName), cell, 1.0d) { MinWidth = 100};
        this.mItemNameColumn.ButtonPressEvent += gvColumn_LocationTypeName_ButtonPressEvent;
        this.mItemNameColumn.KeyPressEvent += gvColumn_LocationTypeName_KeyPressEvent;
        cc.Add(this.mItemNameColumn);

        cell = new CellText(nameof(RateTypeRow.ItemName)) { IsEditable = true };
        cell.PlaceholderText = Translator.GetString(o.RateTypesEdit_ColumnPlaceholderText_RateType);
        this.mRateColumn = new Column(Translator.GetString(o.RateTypesEdit_GridHeader_Item, o.StringWithBrackets),
            cell, 1.0d) { MinWidth = 100};
        this.mRateColumn.ButtonPressEvent += gvColumn_LocationType_ButtonPressEvent;
        this.mRateColumn.KeyPressEvent += gvColumn_LocationType_KeyPressEvent;
        this.mRateColumn.EditNext += mRateType_EditNext;
        cc.Add(this.mRateColumn);

        // Item autocomplete is attached only when the application configuration enables it.
        if (BusinessDomain.AppConfiguration.ShowAutoCompleteForItems) {
            var autoComplete = new EntryAutoComplete<Item>(nameof(Item.Name)) {
                OnModelRequested = () => this.mItemAutoCompleteModel ??
                                         (this.mItemAutoCompleteModel = Item.GetForAutoComplete(false))
            };
            autoComplete.Selected += mRowAutoComplete_Selected;
            cell.AutoComplete = autoComplete;
        }
        // Each location column gets its own cell with an empty property name. Its text is supplied
        // through events, because the rate lives in the row's LocationTypeRate dictionary keyed by
        // tag id.
        foreach (LocationsTag locationTag in locationTags) {
            cell = new CellText(string.Empty) { IsEditable = true };
            cell.ObjectToStringRequest += LocationColumn_CellText_Requested;
            // The edit text uses the editable currency form. A tag with no stored rate shows 0.
            cell.ObjectToEditStringRequest += delegate(object cellObj, TextRequestEventArgs e) {
                RateTypeRow profile = (RateTypeRow)e.Obj;
                Int64 tagId = this.mLocationColumnLoctionTypeMap[cellObj];
                Double rate = 0;
                profile.LocationTypeRate.TryGetValue(tagId, out rate);
                e.Text = Currency.ToEditString(rate, PriceType.Sale);
            };
            // Registers this cell's tag id so that the text handlers and evaluators can look it up
            // from the cell.
            this.mLocationColumnLoctionTypeMap[cell] = locationTag.Id;
            // The weight .1 against 1.0 for the name and item columns keeps the rate columns
            // narrow.
            var rateColumn = new Column(String.Format(Translator.GetString(o.RateTypesEdit_LACCol_Header,
                    o.RateTitle), locationTag.Name), cell, .1d) { MinWidth = 70 };
            rateColumn.ButtonPressEvent += LocationColumn_ButtonPressEvent;
            rateColumn.KeyPressEvent += LocationColumn_KeyPressEvent;
            cc.Add(rateColumn);
        }
        this.mListView.ColumnController = cc;
        this.mListView.Model = new BindingListModel<RateTypeRow>(this.mRates);
        this.mListView.AllowSelect = false;
        this.mListView.CellsFucusable = true;
        this.mListView.ManualFocusChange = true;
        this.mListView.RulesHint = true;
        this.mListView.CellKeyPressEvent += mListView_CellKeyPressEvent;
        this.mListView.Mapped += mListView_Mapped;
        // The navigator gets callbacks to start a cell edit, delete a row and add a new row. The
        // two other slots are passed null.
        this.mGrid = new GridNavigator(this.mListView,
            this.mListView_CellStartEdit, null, null,
            this.mGrid_RowDeleteAction,
            this.mGrid_NewRowRequested);

        #region premissions

        // New rows may always be created from the grid.
        this.mGrid.CanCreateNewRow = () => true;

        #endregion
        return;
    }
    /// <summary>
    /// Stores the typed name in the row and always accepts it.
    /// </summary>
    private Boolean gridNameCellValueEvaluator(CellPosition position, String newValue) {
        this.mRates[position.Row].Name = newValue;
        return true;
    }
    /// <summary>
    /// Commits whatever is typed in the current cell before editing moves to the clicked cell.
    /// </summary>
    private void gvColumn_LocationTypeName_ButtonPressEvent(object sender, CellButtonEventArgs e) {
        this.finishCellEdit();
        this.mListView_CellStartEdit(e.Cell.Row, e.Cell.Column);
    }
    private void gvColumn_LocationTypeName_KeyPressEvent(object sender, CellKeyPressEventArgs e) {
        // No chooser is passed, so the name column has only a typed value.
        this.mGrid.ColumnKeyPress(e, this.gridNameCellValueEvaluator, null);
    }
    /// <summary>
    /// Opens the item chooser and writes the selected items into consecutive rows, starting at the
    /// edited row and appending rows past the end. For example, with the edit on row 2 of 3 rows
    /// and 3 items chosen, row 2 is overwritten and rows 3 and 4 are added. The row counter ends at
    /// 5 and is stepped back to 4, and editing moves to the column after the item column on row 4.
    /// </summary>
    private void mRateType_ItemChoose(String name, bool invertIncludeSearch) {
        long? selectedItemId = null;
        var row = this.mListView.EditedCell.Row;
        // With invertIncludeSearch the chooser is opened with the row's current item preselected.
        if (invertIncludeSearch)
            selectedItemId = this.mRates[row].ItemId;
        var dlg = new ChooseEditItem(name, selectedItemId);
        try {
            if (dlg.Run() == ResponseType.Ok) {
                Item[] rateTypes = dlg.SelectedItems;
                foreach (Item rateType in rateTypes) {
                    RateTypeRow ltp;
                    if (row >= this.mRates.Count) {
                        ltp = new RateTypeRow();
                        this.mRates.Add(ltp);
                    } else
                        ltp = this.mRates[row];
                    // Each item is loaded in its invoice form, which also loads the row's
                    // per-location rates.
                    ltp.LoadItem(rateType.GetForOperationType(OperationType.Invoice), this.mBookingProfile);
                    ++row;
                }
                if (rateTypes.Length > 0) --row;
            } else {
                // If the chooser is cancelled, editing returns to the item cell and no row
                // changes.
                this.mListView_CellStartEdit(row, this.mRateColumn.Index);
                return;
            }
        }
        finally {
            dlg.Dispose();
        }
        // The column after the item column is the first location rate column when the profile has
        // location types.
        this.mListView_CellStartEdit(row, this.mRateColumn.Index + 1);
    }

    /// <summary>
    /// Resolves typed text to an item. Text equal to the row's current item name is accepted
    /// without a lookup. Otherwise Item.GetByAny resolves it, and LoadItem returns false for an
    /// unknown item, after resetting the row to id -1 and an empty name.
    /// </summary>
    private Boolean mRateType_CellValueEvaluator(CellPosition position, String newValue) {
        var ltp = this.mRates[position.Row];
        if (ltp.ItemId >= 0 && ltp.ItemName == newValue)
            return true; //edit existing value, but not changed
        var item = Item.GetByAny(newValue, out mIsEditQuantity, out _, out _, out _);
        return ltp.LoadItem(item, this.mBookingProfile);
    }
    /// <summary>
    /// A single click moves editing to the clicked cell, committing the previous cell first. A
    /// double click then opens the item chooser with the cell's current text.
    /// </summary>
    private void gvColumn_LocationType_ButtonPressEvent(object sender, CellButtonEventArgs e) {
        if (this.mListView.EditedCell != e.Cell) {
            this.finishCellEdit();
            this.mListView_CellStartEdit(e.Cell.Row, e.Cell.Column);
        }
        if (e.EventButton.Type == Gdk.EventType.TwoButtonPress) {
            this.mGrid.ChooseCellValue(this.mRateType_CellValueEvaluator,
                this.mRateType_ItemChoose, this.mListView.EditedCellValue?.ToString() ?? string.Empty);
        }
    }

    private void gvColumn_LocationType_KeyPressEvent(object sender, CellKeyPressEventArgs e) {
        this.mGrid.ColumnKeyPress(e, this.mRateType_CellValueEvaluator, this.mRateType_ItemChoose);
    }
    /// <summary>
    /// When the last item lookup set mIsEditQuantity, editing jumps to the item cell of the next
    /// row, and a row is appended if none exists. Otherwise the method returns false.
    /// </summary>
    private bool mRateType_EditNext(int rowNumber, Gdk.Key key) {
        if (this.mIsEditQuantity) {
            if (mRates.Count <= rowNumber + 1)
                mRates.AddNew();
            this.mListView_CellStartEdit(rowNumber + 1, mRateColumn.Index);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Display text for a location cell. The tag id is found through the sender cell, and a tag
    /// with no stored rate displays 0.
    /// </summary>
    private void LocationColumn_CellText_Requested(object sender, TextRequestEventArgs e) {
        RateTypeRow ltp = (RateTypeRow)e.Obj;
        Int64 tagId = this.mLocationColumnLoctionTypeMap[sender];
        Double rate;
        ltp.LocationTypeRate.TryGetValue(tagId, out rate);
        e.Text = Currency.ToString(rate, PriceType.Sale);
    }

    /// <summary>
    /// Opens the price rule dialog on a template rule for the edited row's item and this column's
    /// location type. The template carries the cell's current value as a retail price change for
    /// sale documents. Afterwards the price rule cache is searched for a rule equal to the
    /// template. If one is found, its first action value becomes the row's rate for that tag, and
    /// editing then advances as if Return were pressed.
    /// </summary>
    private void mLocationType_ItemChoose(String name, bool invertIncludeSearch) {
        var priceRule = new PriceRule();
        var tableControl = this.mListView.ColumnController;
        // The column's cell object is the key into the tag map.
        var tagId = this.mLocationColumnLoctionTypeMap[tableControl[this.mListView.EditedCell.Column].ListCell];
        var editedRow = this.mListView.EditedCell.Row;
        var itemId = this.mRates[editedRow].ItemId;
        priceRule.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.LocationType, new object[] { tagId }, false));
        priceRule.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.Item, new object[] { itemId }, false));
        priceRule.Actions.Add(new PriceRuleAction(PriceRuleAction.ActionType.ChangeRetailPrice,
            new object[] { Convert.ToDouble(this.mListView.EditedCellValue) }));
        priceRule.Operations.Add(OperationType.SaleDocument);

        using (var c = new PriceRuleFilterDialog(priceRule))
            c.Run();

        // The comparison passes false as the first flag, so the filled condition values of the
        // template take part in the match.
        var editedPriceRule = PriceRule.Cache.GetAll(false).FirstOrDefault(o => o.IsEqual(priceRule, false, true));
        if (editedPriceRule != null)
            this.mRates[editedRow].LocationTypeRate[tagId] =
                Convert.ToDouble(editedPriceRule.Actions[0].Values[0]);

        this.mGrid.EditNext(this.mListView.EditedCell.Column,
            editedRow,
            Gdk.Key.Return
        );
    }

    /// <summary>
    /// Parses the typed text as a sale price expression and stores it as the row's rate for this
    /// column's tag. It always accepts.
    /// </summary>
    private Boolean mLocationType_CellValueEvaluator(CellPosition position, String newValue) {
        var cell = this.mListView.ColumnController[position.Column].ListCell;
        Int64 tagId = this.mLocationColumnLoctionTypeMap[cell];
        this.mRates[position.Row].LocationTypeRate[tagId] = Currency.ParseExpression(newValue, PriceType.Sale);
        return true;
    }

    private void LocationColumn_ButtonPressEvent(object sender, CellButtonEventArgs e) {
        if (this.mListView.EditedCell != e.Cell) {
            this.finishCellEdit();
            this.mListView_CellStartEdit(e.Cell.Row, e.Cell.Column);
        }
        if (e.EventButton.Type == Gdk.EventType.TwoButtonPress) {
            this.mGrid.ChooseCellValue(this.mLocationType_CellValueEvaluator,
                this.mLocationType_ItemChoose, this.mListView.EditedCellValue?.ToString() ?? string.Empty);
        }
    }

    private void LocationColumn_KeyPressEvent(object sender, CellKeyPressEventArgs e) {
        this.mGrid.ColumnKeyPress(e, this.mLocationType_CellValueEvaluator, this.mLocationType_ItemChoose);
    }

    /// <summary>
    /// Only Control together with the delete shortcut key deletes a row from a cell; every other
    /// key is ignored here.
    /// </summary>
    private void mListView_CellKeyPressEvent(object sender, CellKeyPressEventArgs e) {
        if (!e.EventKey.State.IsScreenModifierControl() ||
            e.EventKey.Key != KeyShortcuts.DeleteKey.Key) return;
        this.mDeleteRow();
    }
    /// <summary>
    /// Deletes the edited row after a confirmation. If the user answers anything but Yes, editing
    /// returns to the row's first column.
    /// </summary>
    private void mDeleteRow() {
        if (!this.mListView.EditedCell.IsValid)
            return;
        
        var row = this.mListView.EditedCell.Row;

        if (Message.ShowQuestionDialog(
            Translator.GetString(o.RateTypesEdit_DeleteQuestion),
            Translator.GetString(o.RateTypesEdit_DeleteQuestion_MainText),
            string.Empty,
            RateTypeEditorImages.btnDelete) != ResponseType.Yes) {
            this.mListView_CellStartEdit(row, 0);
            return;
        }

        // With more than one row, the row is removed. Deleting the last row moves editing to the
        // row above it. Any other index keeps its number, which now points to the row that moved
        // up. For example, deleting row 2 of 3 edits row 1, and deleting row 0 edits the former
        // row 1.
        if (this.mRates.Count > 1) {
            Int32 editRow;
            if (row == this.mRates.Count - 1) {
                this.mRates.RemoveAt(row);
                editRow = row - 1;
            } else {
                this.mRates.RemoveAt(row);
                editRow = row;
            }
            this.mGrid.EditPrev(this.mRateColumn.Index,
                editRow,
                Gdk.Key.Left
            );
        } else {
            // Deleting the only row leaves a fresh blank row, so the grid is never empty.
            this.mRates.Clear();
            this.mRates.Add(new RateTypeRow());
            this.mListView_CellStartEdit(0, 0);
        }
    }
    /// <summary>
    /// Pushes the text of the edited cell through the evaluator for its column. Any column other
    /// than the name and item columns is treated as a location column. It runs before editing moves
    /// to another cell and before saving, so typed text that has not been committed is not lost.
    /// </summary>
    private void finishCellEdit() {
        if(!this.mListView.EditedCell.IsValid)
            return;

        Int32 eci = this.mListView.EditedCell.Column;
        if(eci == this.mItemNameColumn.Index) {
            this.gridNameCellValueEvaluator(this.mListView.EditedCell, this.mListView.EditedCellValue.ToString());
            return;
        }
        if(eci == this.mRateColumn.Index) {
            this.mRateType_CellValueEvaluator(this.mListView.EditedCell, this.mListView.EditedCellValue.ToString());
            return;
        }
        this.mLocationType_CellValueEvaluator(this.mListView.EditedCell, this.mListView.EditedCellValue.ToString());
    }
    /// <summary>
    /// Always returns true, as the navigator's start-edit callback expects a Boolean.
    /// </summary>
    private bool mListView_CellStartEdit(int row, int column) {
        this.mListView.BeginCellEdit(new CellEventArgs(column, row));
        return true;
    }
    /// <summary>
    /// Saves the dialog: it commits the pending edit, validates and drops blank rows, then syncs
    /// price rules for every row with an item and every location type of the profile. Finally it
    /// stores the rows as settings and closes with Ok.
    /// </summary>
    private void btnOK_Clicked(object sender, EventArgs actionEventArgs) {
        PriceRule rulesToBeUpdated;
        this.finishCellEdit();
        if (!this.mValidateRuleSettings())
            return;
        rulesToBeUpdated = new PriceRule();
        // The template's conditions and action start with empty values. They are matched once with
        // IsEqual(..., true, true), and then filled per row and tag and matched with IsEqual(...,
        // false, true).
        rulesToBeUpdated.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.LocationType, new object[] { }, false));
        rulesToBeUpdated.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.Item, new object[] { }, false));
        rulesToBeUpdated.Actions.Add(new PriceRuleAction(PriceRuleAction.ActionType.ChangeRetailPrice, new object[] { }));
        rulesToBeUpdated.Operations.Add(OperationType.SaleDocument);
        var allPriceRules = PriceRule.Cache.GetAll(false);
        // New rules get priorities above all existing ones. With a current maximum of 7, two new
        // rules get 8 and 9, and an empty cache starts the first new rule at 1.
        Int32 maxPriceRulePriority = allPriceRules.Count > 0 ? allPriceRules.Max(krf => krf.Priority) : 0;

        // Sorted by descending priority, so the FirstOrDefault calls below pick the
        // highest-priority match.
        var existingRules = allPriceRules.Where(o => o.IsEqual(rulesToBeUpdated, true, true))
            .OrderByDescending(o => o.Priority).ToList();

        foreach (var ruleHolder in this.mRates) {
            // Rows without an item, or whose item is no longer in the cache, produce no rules.
            if (ruleHolder.ItemId <= 0)
                continue;
            var item = Item.Cache.GetById(ruleHolder.ItemId);
            if (item == null) continue;


            foreach (LocationTypeSettings locationTypesSetting in this.mBookingProfile.LocationTypesSettings) {
                var tag = LocationsTag.Cache.GetById(locationTypesSetting.TagId);
                // Location types whose tag is missing from the cache are skipped.
                if (tag == null)
                    continue;
                rulesToBeUpdated.Conditions[0].SetValues(new object[] { locationTypesSetting.TagId });
                rulesToBeUpdated.Conditions[1].SetValues(new object[] { ruleHolder.ItemId });
                var editedRuleName = String.Format(
                    Translator.GetString(o.RateTypesEdit_RuleName,
                        o.RateTitle),
                    ruleHolder.Name,
                    mBookingProfile.LocationSingleName,
                    tag.Name);
                // The rate for this tag was filled by LoadItem or by editing the cell.
                var locationTypeRate = ruleHolder.LocationTypeRate[locationTypesSetting.TagId];
                var existingRule = existingRules.FirstOrDefault(o => o.IsEqual(rulesToBeUpdated, false, true));
                // An existing rule is renamed and committed only when its value differs from the
                // row's rate.
                if (existingRule != null) {
                    if (!Number.IsEqualTo(Convert.ToDouble(existingRule.Actions[0].Values[0]), locationTypeRate)) {
                        existingRule.Name = editedRuleName;
                        existingRule.Actions[0].SetValues(new object[] { locationTypeRate });
                        existingRule.CommitChanges();
                    }
                } else if (!Number.IsEqualTo(item.RetailPrice, locationTypeRate)) {
                    // A clone is committed because the template is reused and changed for the next
                    // tag and row.
                    existingRule = (PriceRule)rulesToBeUpdated.Clone();
                    existingRule.Name = editedRuleName;
                    existingRule.Actions[0].SetValues(new object[] { locationTypeRate });
                    existingRule.Priority = ++maxPriceRulePriority;
                    existingRule.CommitChanges();
                }
            }
        }
        // Only names and item ids are stored in the profile; the rates themselves are kept as
        // price rules.
        this.mBookingProfile.RateTypesSettings = this.mRates.Select(o => o.ToSettings()).ToList();
        this.dlgEditRateTypes.Respond(ResponseType.Ok);
    }
    /// <summary>
    /// Walks the rows from last to first, so RemoveAt does not shift rows that are still to be
    /// visited. Rows with neither a name nor an item are dropped. A row missing one of the two
    /// shows an error and puts the cursor on the missing cell. A second pass compares every pair of
    /// rows and reports a duplicate on the later row.
    /// </summary>
    private bool mValidateRuleSettings() {

        for (Int32 i = this.mRates.Count - 1; i >= 0; i--) {
            var ltp = this.mRates[i];
            if (string.IsNullOrWhiteSpace(ltp.Name) &&
                ltp.ItemId <= 0) {
                this.mRates.RemoveAt(i);
                continue;
            }
            if (string.IsNullOrWhiteSpace(ltp.Name)) {
                MessageError.ShowDialog(Translator.GetString(o.RateTypesEdit_MissingName));
                this.mListView_CellStartEdit(i, this.mItemNameColumn.Index);
                return false;
            }

            if (ltp.ItemId <= 0) {
                MessageError.ShowDialog(Translator.GetString(o.RateTypesEdit_MissingBannerModel));
                this.mListView_CellStartEdit(i, this.mRateColumn.Index);
                return false;
            }
        }

        for (Int32 i = this.mRates.Count - 1; i >= 0; i--) {
            for (Int32 j = i - 1; j >= 0; j--) {
                // Names are compared exactly, so names that differ only in case count as
                // different. Because of the else-if, item ids are compared only when the names
                // differ. For example, rows A with item 5 and B with item 5 give the item
                // duplicate error on row 1.
                if (this.mRates[i].Name == this.mRates[j].Name) {
                    MessageError.ShowDialog(Translator.GetString(o.RateTypesEdit_NameDuplicated));
                    this.mListView_CellStartEdit(i, this.mItemNameColumn.Index);
                    return false;
                } else if (this.mRates[i].ItemId == this.mRates[j].ItemId) {
                    MessageError.ShowDialog(Translator.GetString(o.RateTypesEdit_BannerModelDuplicated));
                    this.mListView_CellStartEdit(i, this.mRateColumn.Index);
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// The selected item is run through the item evaluator using its invoice-form name. On success
    /// editing moves on as if Return were pressed.
    /// </summary>
    private void mRowAutoComplete_Selected(object sender, EntryAutoCompleteSelectedEventArgs<Item> e) {
        if (this.mRateType_CellValueEvaluator(this.mListView.EditedCell,
            e.SelectedEntity.GetForOperationType(OperationType.Invoice).Name))
            this.mGrid.EditNext(this.mRateColumn.Index, this.mListView.EditedCell.Row,
                Gdk.Key.Return);
    }
    /// <summary>
    /// Starts editing the top-left cell once the grid is shown.
    /// </summary>
    void mListView_Mapped(object sender, EventArgs e) {
        this.mListView_CellStartEdit(0, 0);
    }

    #region grid callbacks

    private void mGrid_RowDeleteAction(Int32 row) {
        this.mDeleteRow();
    }
    private Boolean mGrid_NewRowRequested() {
        mRates.AddNew();
        return true;
    }
    #endregion

    #endregion
        
    #region Nested classes

    /// <summary>
    /// One grid row holding a rate type's name, its item and the rates per location tag. Changes to
    /// Name, ItemId and ItemName raise PropertyChanged only when the value actually changes.
    /// LocationTypeRate raises it for every tag that LoadItem sets.
    /// </summary>
    private sealed class RateTypeRow : INotifyPropertyChanged {
        private String mName;
        private long mItemId;

        private String mItemName;

        private Dictionary<Int64, Double> mLocationTypeRate;

        public RateTypeRow() { }

        /// <summary>
        /// Builds a row from saved settings. An item missing from the cache leaves the row with id
        /// -1, an empty item name and no rates.
        /// </summary>
        public RateTypeRow(RateTypeSettings rateTypeSettings, BookingProfile bookingProfile) {
            this.mName = rateTypeSettings.Name;
            this.LoadItem(Warehouse.Business.Entities.Item.Cache.GetById(rateTypeSettings.ItemId), bookingProfile);
        }

        public String Name {
            get { return this.mName; }
            set {
                if (this.mName == value) return;
                this.mName = value;
                this.onPropertyChanged(nameof(RateTypeRow.Name));
            }
        }
        public long ItemId {
            get { return this.mItemId; }
            set {
                if (this.mItemId == value) return;
                this.mItemId = value;
                this.onPropertyChanged(nameof(RateTypeRow.ItemId));
            }
        }

        public String ItemName {
            get { return this.mItemName; }
            set {
                if (this.mItemName == value) return;
                this.mItemName = value;
                this.onPropertyChanged(nameof(RateTypeRow.ItemName));
            }
        }

        public Dictionary<Int64, Double> LocationTypeRate {
            // Created on first access, so callers never get null.
            get { return this.mLocationTypeRate ?? (this.mLocationTypeRate = new Dictionary<long, double>()); }
        }
        /// <summary>
        /// Sets the row's item and fills a rate for each location type of the profile. The rate is
        /// the first action value of the highest-priority matching sale-document price rule for
        /// that tag and item, or else the item's retail price. For example, with a retail price of
        /// 10 and a rule for tag 3 set to 12, the rates become 12 for tag 3 and 10 for every other
        /// tag. It returns false only for a null item.
        /// </summary>
        public bool LoadItem(Item item, BookingProfile bookingProfile) {
            this.ItemId = item?.Id ?? -1;
            this.ItemName = item?.Name ?? string.Empty;
            if (item == null)
                return false;
            var existingRuleFilter = new PriceRule();
            existingRuleFilter.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.LocationType, new object[] { }, false));
            existingRuleFilter.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.Item, new object[] { }, false));
            existingRuleFilter.Actions.Add(new PriceRuleAction(PriceRuleAction.ActionType.ChangeRetailPrice, new object[] { }));
            existingRuleFilter.Operations.Add(OperationType.SaleDocument);
            var existingRules = PriceRule.Cache.GetAll(false).
                Where(o => o.IsEqual(existingRuleFilter, true, true)).
                OrderByDescending(o => o.Priority).ToList();
            foreach (LocationTypeSettings locationTypeSettings in bookingProfile.LocationTypesSettings) {
                existingRuleFilter.Conditions[0].SetValues(new object[] { locationTypeSettings.TagId });
                existingRuleFilter.Conditions[1].SetValues(new object[] { this.ItemId });

                PriceRule findPriceRule = existingRules.FirstOrDefault(o => o.IsEqual(existingRuleFilter, false, true));
                if (findPriceRule != null) {
                    this.LocationTypeRate[locationTypeSettings.TagId] = Convert.ToDouble(findPriceRule.Actions[0].Values[0]);
                } else {
                    this.LocationTypeRate[locationTypeSettings.TagId] = item.RetailPrice;
                }
                onPropertyChanged(nameof(RateTypeRow.LocationTypeRate));
            }

            return true;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Only the name and item id go into the settings.
        /// </summary>
        public RateTypeSettings ToSettings() =>
            new RateTypeSettings {
                Name = this.mName,
                ItemId = this.mItemId
            };

    }

    #endregion
}
