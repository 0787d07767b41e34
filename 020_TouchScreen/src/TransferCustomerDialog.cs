/*
 * Lets an operator move order lines from a restaurant order to another order for a target
 * location, customer and operator, or back again; the target order is the first existing match or
 * a new one. Two list views are built over the two orders' detail lists, and every move goes
 * through MoveConsumedItem, which finds or creates a matching line on the other side, shifts the
 * quantity and refreshes both panes. Lines added by price rules are taken out of both orders on
 * load so they cannot be moved. OK re-prices both orders if anything moved and puts those lines
 * back with zero quantity; Cancel puts them back unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Container = Gtk.Container;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// A Dialog for transfer a customer order.
/// </summary>
internal sealed class TransferCustomerDialog : DialogBase, ITouchFriendlyCustomizable
{
    /// <summary>
    /// Set by the first move in either direction; btnOK_Clicked re-prices both orders only when it
    /// is true.
    /// </summary>
    private bool _isPriceRulesApplied;
    private ListView _sourceListView;
    /// <summary>
    /// Stays -1 until the first CreateListView call measures a row; both list views then read that
    /// one height through their RowHeightProvider.
    /// </summary>
    private int _rowHeight = -1;
    private readonly RestaurantOrder _sourceCustomerOperation;
    /// <summary>
    /// Chosen in LoadSource from the source partner's and location's price groups, and used on OK
    /// to re-price the source order.
    /// </summary>
    private PriceGroup _sourcePriceGroup;
    private ListView _targetListView;
    private RestaurantOrder _targetCustomerOperation;
    private readonly Location _targetCustomerLocation;
    private readonly Partner _targetCustomerPartner;
    private readonly long _currentOperatorId;
    private PriceGroup _targetPriceGroup;
    /// <summary>
    /// Copies of each order's detail list taken after Initialize. On OK, lines from these copies
    /// whose DetailId is no longer in the order are added back with zero quantity. The target copy
    /// is refilled whenever the target operator changes.
    /// </summary>
    private readonly List<RestaurantOrderDetail> _sourceOperationPriceRuleDetails;
    private readonly List<RestaurantOrderDetail> _targetOperationPriceRuleDetails;
    /// <summary>
    /// Lines flagged IsAddedByPriceRule, pulled out of the orders by LoadSource and LoadTarget so
    /// they cannot be moved. OK re-adds them with zero quantity, and Cancel re-adds them as they
    /// were.
    /// </summary>
    private List<RestaurantOrderDetail> _sourceOperationRetainedDetails;
    private List<RestaurantOrderDetail> _targetOperationRetainedDetails;

#pragma warning disable 649

    [Glade.Widget]
    private Dialog dlgTransferCustomer;
    [Glade.Widget]
    private Label lblSourceLocation;
    [Glade.Widget]
    private Alignment algSourceLocationValue;
    [Glade.Widget]
    private Label lblSourceLocationValue;
    [Glade.Widget]
    private Label lblSourceCustomer;
    [Glade.Widget]
    private Alignment algSourceCustomerValue;
    [Glade.Widget]
    private Label lblSourceCustomerValue;
    [Glade.Widget]
    private Label lblSourceOperator;
    [Glade.Widget]
    private Alignment algSourceOperatorValue;
    [Glade.Widget]
    private Label lblSourceOperatorValue;
    [Glade.Widget]
    private Label lblTargetLocation;
    [Glade.Widget]
    private Alignment algTargetLocationValue;
    [Glade.Widget]
    private Label lblTargetLocationValue;
    [Glade.Widget]
    private Label lblTargetCustomer;
    [Glade.Widget]
    private Alignment algTargetCustomerValue;
    [Glade.Widget]
    private Label lblTargetCustomerValue;
    [Glade.Widget]
    private Label lblTargetOperator;
    [Glade.Widget]
    private Alignment algTargetOperator;
    [Glade.Widget]
    private ComboBox cboTargetOperator;
    [Glade.Widget]
    private Button btnMoveAllRight;
    [Glade.Widget]
    private Button btnMoveWholeQuantityRight;
    [Glade.Widget]
    private Button btnMoveRight;
    [Glade.Widget]
    private Button btnMoveLeft;
    [Glade.Widget]
    private Button btnMoveWholeQuantityLeft;
    [Glade.Widget]
    private Button btnMoveAllLeft;
    [Glade.Widget]
    private Button btnOK;
    [Glade.Widget]
    private Button btnCancel;
    [Glade.Widget]
    private ScrolledWindow swnSrcOperation;
    [Glade.Widget]
    private ScrolledWindow swnDstOperation;

#pragma warning restore 649

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferCustomerDialog" /> class.
    /// </summary>
    /// <param name="sourceCustomerOperation">The source customer operation.</param>
    /// <param name="targetCustomerLocation">The target customer location.</param>
    /// <param name="targetCustomerPartner">The target customer partner.</param>
    /// <param name="operatorId">The identifier of the operator who opens current dialog</param>
    /// <param name="showAll">Whether move all items on load</param>
    public TransferCustomerDialog(RestaurantOrder sourceCustomerOperation, Location targetCustomerLocation, Partner targetCustomerPartner, long operatorId, bool showAll)
    {
        if (sourceCustomerOperation == null)
            throw new ArgumentNullException("sourceCustomerOperation");
        if (targetCustomerLocation == null)
            throw new ArgumentNullException("targetCustomerLocation");
        if (targetCustomerPartner == null)
            throw new ArgumentNullException("targetCustomerPartner");
        _sourceCustomerOperation = sourceCustomerOperation;
        _targetCustomerLocation = targetCustomerLocation;
        _targetCustomerPartner = targetCustomerPartner;
        _currentOperatorId = operatorId;

        Initialize();

        // Both snapshots read Details after Initialize, so _targetCustomerOperation must already
        // be set by then, or this line throws a NullReferenceException.
        _sourceOperationPriceRuleDetails = _sourceCustomerOperation.Details.ToList();
        _targetOperationPriceRuleDetails = _targetCustomerOperation.Details.ToList();
        // With showAll, every source line is moved to the target before the user acts, exactly as
        // if the right "All" button had been pressed.
        if (showAll)
            this.btnMoveAllRight_Clicked(this.btnMoveAllRight, EventArgs.Empty);
    }

    #endregion

    #region Properties

    public override Dialog DialogControl
    {
        get { return dlgTransferCustomer; }
    }

    public override string HelpFile
    {
        get { return @"transferring_customers"; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Both getters return the live order objects, so callers see the moves and, after OK, the
    /// re-priced and re-added lines.
    /// </summary>
    public RestaurantOrder GetSourceOrder()
    {
        return _sourceCustomerOperation;
    }

    public RestaurantOrder GetTargetOrder()
    {
        return _targetCustomerOperation;
    }

    #endregion

    #region Protected Methods

    protected override void InitializeForm()
    {
        // The glade load must come first because every later line uses the widget fields.
        // LoadTarget reads the operator combo's selected value, so it has to run after
        // InitializeFormStrings fills that combo, and after InitializeListViews creates the list
        // it binds.
        this.LoadLocalGlade(@"CustomerTransferDialog.glade", @"dlgTransferCustomer");
        dlgTransferCustomer.Icon = FormHelper.LoadLocalImage("%customer-transfer16.png").Pixbuf;
        btnMoveWholeQuantityRight.SetChildImage(FormHelper.LoadImage("%operation-detail-insert-all.png"));
        btnMoveRight.SetChildImage(FormHelper.LoadImage("%operation-detail-insert-one.png"));
        btnMoveAllRight.SetChildImage(FormHelper.LoadImage("%operation-detail-insert-one.png"));
        btnMoveLeft.SetChildImage(FormHelper.LoadImage(@"%operation-detail-delete-one.png"));
        btnMoveAllLeft.SetChildImage(FormHelper.LoadImage(@"%operation-detail-delete-one.png"));
        btnMoveWholeQuantityLeft.SetChildImage(FormHelper.LoadImage("%operation-detail-delete-all.png"));
        btnOK.SetChildImage(FormHelper.LoadImage("%OK16.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("%Cancel16.png"));
        dlgTransferCustomer.HeightRequest = 550;
        dlgTransferCustomer.WidthRequest = 640;
        dlgTransferCustomer.Shown += this.CustomerTransferDialog_Shown;
        base.InitializeForm();
        this.InitializeFormStrings();
        InitializeListViews();
        LoadSource();
        LoadTarget();
        // Subscribed only after the first LoadTarget, so filling the combo in
        // InitializeFormStrings does not run the reload handler.
        cboTargetOperator.Changed += cboTargetOperator_Changed;
        cboTargetOperator.SetEllipsize(Pango.EllipsizeMode.End);
        btnMoveRight.Clicked += btnMoveRight_Clicked;
        btnMoveLeft.Clicked += btnMoveLeft_Clicked;
        btnMoveWholeQuantityRight.Clicked += btnMoveWholeQuantityRight_Clicked;
        btnMoveWholeQuantityLeft.Clicked += (sender, e) => this.MoveConsumedItem(_targetListView, _targetCustomerOperation, _sourceCustomerOperation, true);
        btnMoveAllRight.Clicked += btnMoveAllRight_Clicked;
        btnMoveAllLeft.Clicked += btnMoveAllLeft_Clicked;
        btnOK.Clicked += btnOK_Clicked;
        btnCancel.Clicked += btnCancel_Clicked;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgTransferCustomer.Title = Translator.GetString("Transfer Customer");
        
        btnMoveAllRight.SetChildLabelText(Translator.GetString("All"), false);
        btnMoveAllLeft.SetChildLabelText(Translator.GetString("All"), false);
        
        lblSourceLocation.SetText(Translator.GetString("Location:"));
        lblSourceCustomer.SetText(Translator.GetString("Customer:"));
        lblSourceOperator.SetText(Translator.GetString("Operator:"));
        lblSourceLocationValue.SetText(_sourceCustomerOperation.Location);
        lblSourceCustomerValue.SetText(_sourceCustomerOperation.PartnerName);
        lblSourceOperatorValue.SetText(_sourceCustomerOperation.UserName);

        lblTargetLocation.SetText(Translator.GetString("Location:"));
        lblTargetCustomer.SetText(Translator.GetString("Customer:"));
        lblTargetOperator.SetText(Translator.GetString("Operator:"));
        lblTargetLocationValue.SetText(_targetCustomerLocation.Name);
        lblTargetCustomerValue.SetText(_targetCustomerPartner.Name);
        // The location rows and the customer rows are each hidden when source and target share
        // that value, so only what differs is shown.
        if (_sourceCustomerOperation.LocationId == _targetCustomerLocation.Id)
        {
            lblSourceLocation.Visible = false;
            algSourceLocationValue.Visible = false;
            lblTargetLocation.Visible = false;
            algTargetLocationValue.Visible = false;
        }
        if (_sourceCustomerOperation.PartnerId == _targetCustomerPartner.Id)
        {
            lblSourceCustomer.Visible = false;
            algSourceCustomerValue.Visible = false;
            lblTargetCustomer.Visible = false;
            algTargetCustomerValue.Visible = false;
        }

        // When location and partner both match, the source order's own operator is left out, so
        // the target cannot use the same location, partner and operator as the source. Otherwise
        // every user is offered.
        var operators = _sourceCustomerOperation.LocationId == _targetCustomerLocation.Id && _sourceCustomerOperation.PartnerId == _targetCustomerPartner.Id
            ? User.GetAll().Where(delegate(User user) { return user.Id != _sourceCustomerOperation.UserId; }).ToList()
            : User.GetAll().ToList();
        if (operators.Count > 1)
        {
            // With more than one candidate, the user with Id 1 is dropped and the rest are sorted
            // by name. A single candidate is kept even if its Id is 1.
            operators = operators.Where(delegate(User user) { return user.Id != 1; }).OrderBy(delegate(User user) { return user.Name; }).ToList();
        }
        cboTargetOperator.Load(operators, @"GetAllAsOperators", @"UserFriendlyName", _currentOperatorId);
        cboTargetOperator.Sensitive = TouchScreenConfiguration.AllowOperatorsManage;
        // Operator rows are hidden only when the source belongs to the current operator and the
        // choice cannot change, because managing operators is not allowed or only one candidate is
        // left.
        if (_sourceCustomerOperation.UserId == _currentOperatorId)
        {
            if (!TouchScreenConfiguration.AllowOperatorsManage || operators.Count == 1)
            {
                lblSourceOperator.Visible = false;
                algSourceOperatorValue.Visible = false;
                lblTargetOperator.Visible = false;
                algTargetOperator.Visible = false;
            }
        }
        btnOK.SetChildLabelText(Translator.GetString("_OK"), false);
        btnCancel.SetChildLabelText(Translator.GetString("_Cancel"), false);
    }

    #endregion

    #region Private Methods

    private void InitializeListViews()
    {
        // Left ListView
        _sourceListView = CreateListView(swnSrcOperation, _sourceCustomerOperation);
        // The single-row right moves need a selected source row. The right "All" button is
        // switched separately by SourceListViewModel_ListChanged.
        _sourceListView.Selection.Changed += (sender, e) =>
                                             {
                                                 var enableMove = _sourceListView.Selection.Count > 0;
                                                 btnMoveRight.Sensitive = enableMove;
                                                 btnMoveWholeQuantityRight.Sensitive = enableMove;
                                             };

        // Right ListView
        _targetListView = CreateListView(swnDstOperation, _targetCustomerOperation);
        _targetListView.Selection.Changed += targetListView_Selection_Changed;
    }

    private ListView CreateListView(Container scrolledWindow, RestaurantOrder operationModel)
    {
        var operation = operationModel;
        var listView = new ListView { Name = "ListView" };
        scrolledWindow.Add(listView);
        listView.Show();

        // For the target pane the provider reads the field each time it is asked, because
        // LoadTarget replaces _targetCustomerOperation when the operator changes. For the source
        // pane the captured order is enough.
        var renderer = new OrderDetailCell { OperationProvider = () => scrolledWindow == swnDstOperation ? _targetCustomerOperation : operation };
        renderer.SetTextScale(TouchScreenConfig.Addin.GridRowHeight);
        listView.ColumnController = new ColumnController { new Column(string.Empty, renderer, 1) { MinWidth = 100 } };
        listView.AllowSelect = true;
        listView.AllowMultipleSelect = false;
        listView.CellsFucusable = false;
        listView.RulesHint = true;
        listView.SortColumnsHint = true;
        listView.HeaderVisible = false;
        listView.RowHeightProvider = _ => _rowHeight;
        // Measured only on the first call, using a layout from the list view's Pango context.
        if (_rowHeight < 0)
        {
            using (var layout = new Pango.Layout(listView.PangoContext))
            {
                _rowHeight = renderer.MeasureHeight(layout);
            }
        }

        return listView;
    }

    private void CustomerTransferDialog_Shown(object sender, EventArgs e)
    {
        cboTargetOperator.GrabFocus();
    }

    private void cboTargetOperator_Changed(object sender, EventArgs e)
    {
        // Reloads the target for the newly chosen operator and retakes the target snapshot from
        // the reloaded order.
        LoadTarget();
        _targetOperationPriceRuleDetails.Clear();
        _targetOperationPriceRuleDetails.AddRange(_targetCustomerOperation.Details);
    }

    private void LoadSource()
    {
        _sourceOperationRetainedDetails = new List<RestaurantOrderDetail>();
        // Walks backwards so that RemoveAt does not shift the indices still to be visited. For
        // example, with price-rule lines at 1 and 3, index 3 goes first and index 1 stays in
        // place. The retained list therefore ends up in reverse order.
        for (var i = _sourceCustomerOperation.Details.Count - 1; i >= 0; --i)
        {
            if (_sourceCustomerOperation.Details[i].IsAddedByPriceRule)
            {
                _sourceOperationRetainedDetails.Add(_sourceCustomerOperation.Details[i]);
                _sourceCustomerOperation.Details.RemoveAt(i);
            }
        }

        // The model is built over the order's own Details list, which MoveConsumedItem edits
        // directly.
        _sourceListView.Model = new BindingListModel<OperationDetail>(_sourceCustomerOperation.Details, true);
        ((Warehouse.Data.Model.IListModel) _sourceListView.Model).ListChanged += this.SourceListViewModel_ListChanged;

        if (_sourceListView.Model.Count > 0)
        {
            _sourceListView.Selection.Select(0);
        }

        var sourceLocation = EntityLookup.FindLocation(_sourceCustomerOperation.LocationId);
        var sourcePartner = EntityLookup.FindPartner(_sourceCustomerOperation.PartnerId);
        // Partner and location price groups are combined by Operation.GetPriceGroup. The result is
        // only used for re-pricing on OK.
        _sourcePriceGroup = Operation.GetPriceGroup(sourcePartner.PriceGroup, sourceLocation.PriceGroup);
    }

    private void LoadTarget()
    {
        // The cast expects the combo to hold a long value, so the combo must be loaded before this
        // runs.
        var operatorId = (long)cboTargetOperator.GetSelectedValue();
        var operations = RestaurantOrder.Get(_targetCustomerLocation.Id, _targetCustomerPartner.Id, operatorId);

        if (operations.Count == 0) // Does not exist any operation of current Operator
        {
            // A new, empty order for the target location, partner and operator on the current
            // workstation. Properties are cloned from the source with Id -1, the same marker this
            // file uses for new lines.
            _targetCustomerOperation =
                new RestaurantOrder
                {
                    LocationId = _targetCustomerLocation.Id,
                    Location = _targetCustomerLocation.Name,
                    Location2 = _targetCustomerLocation.Name2,
                    PartnerId = _targetCustomerPartner.Id,
                    PartnerName = _targetCustomerPartner.Name,
                    PartnerName2 = _targetCustomerPartner.Name2,
                    UserId = operatorId,
                    LoggedUserId = operatorId,
                    WorkstationId = BusinessDomain.CurrentWorkstation.Id
                };
            _targetCustomerOperation.ChildLocationId = Warehouse.TouchScreen.Entity.GetRootLocation(_targetCustomerOperation.LocationId);
            foreach (var left in _sourceCustomerOperation.Properties)
            {
                var clone = (OperationProperty)left.Clone();
                clone.Id = -1;
                _targetCustomerOperation.Properties.Add(clone);
            }
        }
        else
        {
            // When several orders match, the first one returned is used.
            _targetCustomerOperation = operations[0];
        }
        _targetOperationRetainedDetails = new List<RestaurantOrderDetail>();
        // The same extraction as in LoadSource, repeated on each operator change. Retained lines
        // of the replaced target are no longer tracked.
        for (var i = _targetCustomerOperation.Details.Count - 1; i >= 0; --i)
        {
            if (_targetCustomerOperation.Details[i].IsAddedByPriceRule)
            {
                _targetOperationRetainedDetails.Add(_targetCustomerOperation.Details[i]);
                _targetCustomerOperation.Details.RemoveAt(i);
            }
        }

        // Each call binds a fresh model and subscribes TargetListViewModel_ListChanged to it.
        _targetListView.Model = new BindingListModel<OperationDetail>(_targetCustomerOperation.Details, true);
        ((Warehouse.Data.Model.IListModel) _targetListView.Model).ListChanged += this.TargetListViewModel_ListChanged;

        if (_targetListView.Model.Count > 0)
        {
            _targetListView.Selection.Select(0);
        }

        var targetLocation = EntityLookup.FindLocation(_targetCustomerOperation.LocationId);
        var targetPartner = EntityLookup.FindPartner(_targetCustomerOperation.PartnerId);
        _targetPriceGroup = Operation.GetPriceGroup(targetPartner.PriceGroup, targetLocation.PriceGroup);
    }

    private void targetListView_Selection_Changed(object sender, EventArgs e)
    {
        // The single-row left moves need a selected target row.
        var enableMove = _targetListView.Selection.Count > 0;
        btnMoveLeft.Sensitive = enableMove;
        btnMoveWholeQuantityLeft.Sensitive = enableMove;
    }

    private void btnMoveRight_Clicked(object sender, EventArgs e)
    {
        this.MoveConsumedItem(_sourceListView, _sourceCustomerOperation, _targetCustomerOperation, false);
    }

    private void btnMoveLeft_Clicked(object sender, EventArgs e)
    {
        this.MoveConsumedItem(_targetListView, _targetCustomerOperation, _sourceCustomerOperation, false);
    }

    private void btnMoveWholeQuantityRight_Clicked(object sender, EventArgs e)
    {
        this.MoveConsumedItem(_sourceListView, _sourceCustomerOperation, _targetCustomerOperation, true);
    }

    /// <summary>
    /// Each pass focuses row 0. MoveConsumedItem with moveAll zeroes and removes that line, then
    /// selects row 0 again, so the loop ends when the list is empty.
    /// </summary>
    private void btnMoveAllRight_Clicked(object sender, EventArgs e)
    {
        while (_sourceListView.Model.Count > 0)
        {
            _sourceListView.FocusRow(0);
            this.MoveConsumedItem(_sourceListView, _sourceCustomerOperation, _targetCustomerOperation, true);
        }
    }

    private void btnMoveAllLeft_Clicked(object sender, EventArgs e)
    {
        while (_targetListView.Model.Count > 0)
        {
            _targetListView.FocusRow(0);
            this.MoveConsumedItem(_targetListView, _targetCustomerOperation, _sourceCustomerOperation, true);
        }
    }

    private void MoveConsumedItem(ListView srcListView, Operation<RestaurantOrderDetail> srcOperation, Operation<RestaurantOrderDetail> dstOperation, bool moveAll)
    {
        // Acts on the first selected row, so a row must be selected. The move buttons are disabled
        // while the selection is empty.
        var sourceConsumedItem = srcOperation.Details[srcListView.Selection[0]];
        var targetConsumedItem = GetOperationDetail(dstOperation, sourceConsumedItem);

        // A single move takes at most one unit: quantity 2.5 moves 1 and leaves 1.5, while
        // quantity 0.4 moves all 0.4. With moveAll the whole quantity moves.
        var quantity = moveAll ? sourceConsumedItem.Quantity : Math.Min(1, sourceConsumedItem.Quantity);
        targetConsumedItem.Quantity += quantity;
        // Compared before the quantity changes. If QuantityDB equalled MaxQuantity, MaxQuantity is
        // set to QuantityDB again after the subtraction.
        var isMax = Number.IsEqualTo(sourceConsumedItem.QuantityDB, sourceConsumedItem.MaxQuantity);
        sourceConsumedItem.Quantity -= quantity;

        if (isMax)
        {
            sourceConsumedItem.MaxQuantity = sourceConsumedItem.QuantityDB;
        }

        // An emptied line leaves the source. The selection moves to the row before the focused
        // one, or to row 0.
        if (Number.IsZero(sourceConsumedItem.Quantity))
        {
            srcOperation.Details.Remove(sourceConsumedItem);
            if (srcOperation.Details.Count > 0)
            {
                srcListView.Selection.Clear();
                int selectIndex;
                if (srcListView.FocusedRow > 0)
                    selectIndex = srcListView.FocusedRow - 1;
                else
                    selectIndex = 0;
                srcListView.Selection.Select(selectIndex);
                srcListView.FocusRow(selectIndex);
            }
        }

        // Both panes are rebound by setting the model to null and back, whichever way the line
        // moved, so both redraw. Row 0 is then selected again through QuietClear and Select.
        var model = _sourceListView.Model;
        _sourceListView.Model = null;
        _sourceListView.Model = model;
        if (_sourceListView.Model.Count > 0)
        {
            _sourceListView.Selection.QuietClear();
            _sourceListView.Selection.Select(0);
        }

        var targetModel = _targetListView.Model;
        _targetListView.Model = null;
        _targetListView.Model = targetModel;
        if (_targetListView.Model.Count > 0)
        {
            _targetListView.Selection.QuietClear();
            _targetListView.Selection.Select(0);
        }
        //The detail from external source can not add by internal operator.
        cboTargetOperator.Sensitive = false;
        _isPriceRulesApplied = true;
    }

    /// <summary>
    /// Returns the destination line to merge into, or creates one. A line matches on item and
    /// discount.
    /// </summary>
    private static RestaurantOrderDetail GetOperationDetail(Operation<RestaurantOrderDetail> operation, OperationDetail detail)
    {
        foreach (var each in operation.Details)
        {
            // Quantities appear on both sides and cancel out, so the last test compares Discount ×
            // OriginalPriceOut. With discount 10 and prices 5 and 6 that is 50 against 60, so
            // there is no merge. With discount 0 both sides are 0, so lines merge whatever their
            // price.
            if (each.ItemId == detail.ItemId && Number.IsEqualTo(each.Discount, detail.Discount) && Number.IsEqualTo(each.Discount * each.OriginalPriceOut * each.Quantity * detail.Quantity / 100, detail.Discount * detail.OriginalPriceOut * detail.Quantity * each.Quantity / 100))
                return each;
        }
        // No match, so the source line is cloned as a new line with DetailId -1 and quantity 0,
        // leaving the caller to add the moved amount. Properties are deep-copied with Id -1.
        var item = (RestaurantOrderDetail)detail.Clone();

        item.DetailId = -1;
        item.Quantity = 0;
        item.MaxQuantity = item.QuantityDB;
        item.Properties.Clear();

        foreach (var p in detail.Properties)
        {
            var new_p = (OperationProperty)p.Clone();
            new_p.Id = -1;
            item.Properties.Add(new_p);
        }
        operation.Details.Add(item);
        return item;
    }

    /// <summary>
    /// Re-prices every line for the order's root location, partner and price group, then runs the
    /// price rules. DetailIds are set to -1 around PriceRule.ApplyBeforeOperationSaved and restored
    /// afterwards, keyed by detail object. Lines that the rules add are not in the dictionary and
    /// keep the ids they got.
    /// </summary>
    private static void ApplyPriceOnDetails(Operation<RestaurantOrderDetail> customerOperation, PriceGroup priceGroup)
    {
        var operationPriceRuleDetails = new Dictionary<OperationDetail, long>();
        var rootLocationId = Warehouse.TouchScreen.Entity.GetRootLocation(customerOperation.LocationId);
        foreach (var detail in customerOperation.Details)
        {
            operationPriceRuleDetails.Add(detail, detail.DetailId);

            // Uses the item presentation whose unit name and ratio match the line, and falls back
            // to the item itself when none matches.
            var item = EntityLookup.FindItem(detail.ItemId)?.GetPresentations().FirstOrDefault(sub => sub.MUnit == detail.MUnitName && Number.IsEqualTo(sub.MUnitRatio, detail.UnitRatio)) ?? EntityLookup.FindItem(detail.ItemId);
            detail.ItemEvaluate(new ItemEvaluateArgs
            {
                Item = item,
                PriceGroup = priceGroup,
                LocationId = rootLocationId,
                PartnerId = customerOperation.PartnerId,
                UpdatePrice = true
            });
            // (This core's lines keep no flags of the rules applied, so no consumption discount is cleared.)
            detail.DetailId = -1;
        }

        PriceRule.ApplyBeforeOperationSaved(customerOperation, null, false, null);

        // Avoid price rule operation number changed, because number was assigned when apply price rule.
        foreach (var detail in customerOperation.Details)
        {
            if (operationPriceRuleDetails.ContainsKey(detail))
            {
                detail.DetailId = operationPriceRuleDetails[detail];
            }
        }
    }

    /// <summary>
    /// Puts snapshot lines back as clones with zero quantity. A line whose DetailId is already in
    /// the order is skipped, so nothing is added twice.
    /// </summary>
    private static void AddPriceRuleDetails(Operation<RestaurantOrderDetail> customerOperation, List<RestaurantOrderDetail> details)
    {
        foreach (var detail in details)
        {
            var detailToAdd = (RestaurantOrderDetail)detail.Clone();

            if (customerOperation.Details.All(each => each.DetailId != detailToAdd.DetailId))
            {
                customerOperation.Details.Add(detailToAdd);
                detailToAdd.Quantity = 0;
            }
        }
    }

    protected void OnDialogClose(object sender, EventArgs e)
    {
        // Closing the window answers Reject, which differs from the Cancel response.
        dlgTransferCustomer.Respond(Gtk.ResponseType.Reject);
    }

    private void btnOK_Clicked(object sender, EventArgs e)
    {
        // Skipped when nothing moved, so orders that were left alone keep their current prices.
        if (_isPriceRulesApplied)
        {
            // Apply Rule on target details and source details that has added. Shuold do befor add source retained details.
            ApplyPriceOnDetails(_sourceCustomerOperation, _sourcePriceGroup);
            AddPriceRuleDetails(_sourceCustomerOperation, _sourceOperationPriceRuleDetails);
            ApplyPriceOnDetails(_targetCustomerOperation, _targetPriceGroup);
            AddPriceRuleDetails(_targetCustomerOperation, _targetOperationPriceRuleDetails);
        }
        // Add retained detail for source address.
        foreach (var detail in _sourceOperationRetainedDetails)
        {
            detail.Quantity = 0;
            _sourceCustomerOperation.Details.Add(detail);
        }
        // Add retained detail for target address.
        foreach (var detail in _targetOperationRetainedDetails)
        {
            detail.Quantity = 0;
            _targetCustomerOperation.Details.Add(detail);
        }

        dlgTransferCustomer.Respond(Gtk.ResponseType.Ok);
    }

    /// <summary>
    /// Only the retained price-rule lines are put back, with their quantities unchanged.
    /// </summary>
    private void btnCancel_Clicked(object sender, EventArgs e)
    {
        foreach (var detail in _sourceOperationRetainedDetails)
        {
            _sourceCustomerOperation.Details.Add(detail);
        }
        foreach (var detail in _targetOperationRetainedDetails)
        {
            _targetCustomerOperation.Details.Add(detail);
        }

        dlgTransferCustomer.Respond(Gtk.ResponseType.Cancel);
    }
    #endregion

    #region ITouchFriendlyCustomizable Members

    public void MakeForTouchFriendly()
    {
        // Only OK and Cancel are enlarged; the move buttons keep their size.
        FormHelper.MakeButtonBigger(btnOK);
        FormHelper.MakeButtonBigger(btnCancel);

    }

    #endregion

    /// <summary>
    /// With rows present, only "All" is enabled again. The single-row buttons follow the selection
    /// handler set up in InitializeListViews.
    /// </summary>
    private void SourceListViewModel_ListChanged(object sender, ListChangedEventArgs e)
    {
        if (_sourceListView.Model.Count == 0)
        {
            btnMoveRight.Sensitive = false;
            btnMoveWholeQuantityRight.Sensitive = false;
            btnMoveAllRight.Sensitive = false;
        }
        else
        {
            btnMoveAllRight.Sensitive = true;
        }
        return;
    }

    private void TargetListViewModel_ListChanged(object sender, ListChangedEventArgs e)
    {

        // The mirror of SourceListViewModel_ListChanged for the left-move buttons.
        if (_targetListView.Model.Count == 0)
        {
            btnMoveLeft.Sensitive = false;
            btnMoveWholeQuantityLeft.Sensitive = false;
            btnMoveAllLeft.Sensitive = false;
        }
        else
        {
            btnMoveAllLeft.Sensitive = true;
        }
        return;
    }
}
