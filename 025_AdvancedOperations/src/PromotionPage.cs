/*
 * Provides the page for creating, editing and saving a promotion. A header panel holds start and
 * end dates, optional start and end times, a day count and a price group, and below it a grid
 * lists each item with its promotional price. Every header edit goes through
 * PropertyChangedHandler, which applies the edited field to operation.Start, operation.End or
 * PriceGroup and then rewrites the other fields from those values; a flag keeps its own writes
 * from recursing. The day count and the end date follow each other through 50 ms timeouts, and
 * each timeout's text write fires the other field's Changed handler in turn. The grid drops the
 * quantity, discount, lot, VAT and total columns, forces positive quantities to 1 and refuses an
 * item that is already in another row. Saving validates, requires a licensed consumer, commits,
 * may print a receipt, and then either closes (edit mode) or resets to a new promotion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Action = System.Action;
using Item = Warehouse.Business.Entities.Item;
using Location = Warehouse.Business.Entities.Location;

/// <summary>
/// Works on a Promotion with PromotionDetail rows through the shared operation page base, which
/// supplies the grid, the operation field and the save steps called below.
/// </summary>
internal sealed class PromotionPage : WbpOperationBase<Promotion, PromotionDetail>
{
    #region Columns
    /// <summary>
    /// Assigned only in InitializeSalePriceColumn and null before the grid is built, which is why
    /// CboPriceGroupChanged checks it before renaming the header.
    /// </summary>
    private Warehouse.Component.ListView.Column colOldSalePrice;
    #endregion
    [Widget] private Gtk.Alignment algPanel = null;
    [Widget] private Label lblStart = null;
    [Widget] private Entry txtStartDate = null;
    [Widget] private Button btnStartDate = null;
    [Widget] private Label lblEnd = null;
    [Widget] private Entry txtEndDate = null;
    [Widget] private Button btnEndDate = null;
    [Widget] private Entry txtStartTime = null;
    [Widget] private Entry txtEndTime = null;
    [Widget] private Label lblDays = null;
    [Widget] private ComboBoxEntry cbeDays = null;
    [Widget] private Label lblPriceGroup = null;
    [Widget] private ComboBox cboPriceGroup = null;
    /// <summary>
    /// Re-entrancy flag held while PropertyChangedHandler runs, so the Changed events raised by its
    /// own Text writes return at once instead of running their handlers again.
    /// </summary>
    private bool myPropertyChanged;        
    /// <summary>
    /// Cleared at the start of each ItemColumnEvaluate and set when the chosen item was already in
    /// another row and this row was removed.
    /// </summary>
    private bool duplicateItemError;
    /// <summary>
    /// Looked up in the cache on every read, so it follows the operation's current LocationId; it
    /// can be null, hence the location?.Id ?? 0 uses below.
    /// </summary>
    private Location location => Location.Cache.GetById(operation.LocationId);

    #region Constructors
    public PromotionPage() : this(null)
    {
        // Runs after Initialize has built the grid, so the cursor starts on the item column of a
        // new promotion.
        cursorAtColumn = colItem.Index;
    }

    /// <summary>
    /// Applied to a new price cell when the item's current price in the chosen group is not above
    /// the promotional price.
    /// </summary>
    private readonly PangoStyle oldPriceRedStyle = new PangoStyle
    {
        Color = Colors.Red
    };

    public PromotionPage(long? o)
    {
        // A null id starts a new promotion; a value loads that promotion from the database through
        // ReInitializeForm.
        Initialize(o);
    }
    #endregion

    public override string PageDescription => "511-Description";

    public override string HelpFile => "Promotions";

    public override string PageTitle
    {
        get
        {
            // The title is computed once and kept in pageTitle: a blocked operation wins, then
            // edit mode with the operation number, otherwise the plain description.
            if (pageTitle == null)
            {
                if (operation?.State == OperationState.Blocked) pageTitle = Translator.GetString("511-Blocked");
                else if (editMode && operation != null) pageTitle = Translator.GetString("511-Edit") + " " + operation.FormattedOperationNumber;
                else pageTitle = Translator.GetString("511-Description");
            }
            return pageTitle;
        }
    }

    #region Initialization
    private void Initialize(long? o)
    {
        var icon = FormHelper.LoadLocalImage("operations-promoted-price.png");
        evbIcon.Add(icon);
        icon.Show();
        // The glade layout must load before any widget field below is used; algPanel is then moved
        // into the top add-on panel of the base page.
        ComponentHelper.LoadLocalGlade(this, "AdvancedOperations", "Promotion");
        algPanel.Reparent(algTopAddonPanel);
        algTopAddonPanel.Show();

        lblStart.SetText(Translator.GetString("511-Start"));
        lblEnd.SetText(Translator.GetString("511-End"));
        lblDays.SetText(Translator.GetString("511-Days"));
        lblPriceGroup.SetText(Translator.GetString("511-PriceGroup"));

        ChooseFieldHelper.AttachHandlers(txtStartDate, btnStartDate, DataField.Date, TxtStartDateChooseOrNext);
        txtStartDate.KeyPressEvent += TxtStartDateKeyPressEvent;
        txtStartDate.Focused += TxtStartDateFocused;
        // Only a single press runs the focus handler; GTK reports double and triple clicks as
        // separate event types, which this check ignores.
        txtStartDate.ButtonPressEvent += delegate (object sender, ButtonPressEventArgs args) { if (args.Event.Type == Gdk.EventType.ButtonPress) TxtStartDateFocused(null, null); };
        txtStartDate.Changed += TxtStartDateChanged;

        ChooseFieldHelper.AttachHandlers(txtEndDate, btnEndDate, DataField.Date, TxtEndDateChooseOrNext);
        txtEndDate.KeyPressEvent += TxtEndDateKeyPressEvent;
        txtEndDate.Focused += TxtEndDateFocused;
        txtEndDate.ButtonPressEvent += TxtEndDateButtonPressEvent;
        txtEndDate.Changed += TxtEndDateChanged;

        var values = new List<KeyValuePair<int, string>>();
        // The combo offers 1 to 10 days, but the entry also accepts typed values, and
        // CbeDaysChangedHandler parses any integer.
        for (var i = 1; i <= 10; ++i) values.Add(new KeyValuePair<int, string>(i, i.ToString(CultureInfo.InvariantCulture)));
        cbeDays.Load(values, "Key", "Value", true);
        cbeDays.Entry.Changed += CbeDaysChanged;

        cboPriceGroup.Changed += CboPriceGroupChanged;

        LocationVisible = true;
        UserVisible = true;

        // Time visibility has to be settled before ReInitializeForm, because
        // PropertyChangedHandler and the time getters use the time entries only while they are
        // visible.
        OnAddonPropertiesChangedHandler();

        ReInitializeForm(o);

        CheckLicense();

        // The import button is shown only when at least one data importer is registered.
        btnImport.Visible = BusinessDomain.DataImporters.Count > 0;
        btnClear.Clicked += btnClear_Clicked;
    }

    private void OnAddonPropertiesChangedHandler()
    {
        // The time entries appear only when the add-on properties of DocTypeManualDiscount contain
        // "HasTime".
        bool hasTime = OperationProperty.GetAddonProperties(OperationType.DocTypeManualDiscount, true).Contains("HasTime");
        txtStartTime.Visible = hasTime;
        txtEndTime.Visible = hasTime;
        // The handlers are always removed before they may be added again, so repeated calls never
        // attach them twice.
        txtStartTime.Changed -= TxtStartTimeChanged;
        txtEndTime.Changed -= TxtEndTimeChanged;
        if (hasTime)
        {
            txtStartTime.Changed += TxtStartTimeChanged;
            txtEndTime.Changed += TxtEndTimeChanged;
        }
    }
    private void TxtStartTimeChanged(object sender, EventArgs e)
    {
        // Keeps the day of operation.Start and replaces its time with the entry's; for example, a
        // start at 00:00 with "14:30" typed becomes the same day at 14:30. Nothing changes while
        // the start is unset or the time is unreadable.
        PropertyChangedHandler(sender, () =>
        {
            var value = GetTxtStartTimeValue();
            if (value == null || operation.Start == null) return;
            var time = ((DateTime)operation.Start).Date.Add((TimeSpan)value);
            if (operation.Start == time) return;
            operation.Start = time;
        });
    }
    private void TxtEndTimeChanged(object sender, EventArgs e)
    {
        // Same as for the start: the day of operation.End is kept and its time of day is replaced
        // by the entry's value.
        PropertyChangedHandler(sender, () =>
        {
            var value = GetTxtEndTimeValue();
            if (value == null || operation.End == null) return;
            var time = ((DateTime)operation.End).Date.Add((TimeSpan)value);
            if (operation.End == time) return;
            operation.End = time;
        });
    }
    public void OnAddonPropertiesChanged()
    {
        // Public hook that reapplies time visibility and then refreshes every field with a null
        // sender, which also reloads the price group combo and the time entries.
        OnAddonPropertiesChangedHandler();
        PropertyChangedHandler(null, null);
    }

    protected override void ReInitializeForm(long? o)
    {
        // The base call runs first; then the promotion is either loaded by id (throwing when it no
        // longer exists) or created with one empty detail row.
        base.ReInitializeForm(o);
        if (o != null)
        { // Load existing operation from database
            operation = Promotion.GetById((long)o);
            if (operation == null) throw new OperationNotFoundException();
            SetLocationName(operation.LocationId);
            SetUserName(operation.UserId);
            SetNote();
            // The fields are refreshed from the loaded promotion before the grid is built, so
            // colOldSalePrice is still null while the price group combo loads.
            PropertyChangedHandler(null, null);
            this.SetOperationTotalAndEditMode();
        }
        else
        { // New operation
            operation = new Promotion();
            operation.AddNewDetail();
            operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
            operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

            SetLocationName();
            SetUser(BusinessDomain.LoggedInUser);
            SetDate(BusinessDomain.Today);
            SetNote();
            PropertyChangedHandler(null, null);
            this.SetOperationTotalAndNewMode();
        }

        // The grid is built and bound last, once operation holds the promotion whose details it
        // shows.
        InitializeGrid();
        BindGrid();
        LoadGridsAndPanelsState();
    }

    public override void LoadOperation(Operation o)
    {
        base.LoadOperation(o);
        // Start, End and the price group are copied from the source operation's properties; the
        // price group falls back to the "Type" property and then to 1.
        operation.Start = o.GetDateTimePropertyValue("Start");
        operation.End = o.GetDateTimePropertyValue("End");
        operation.PriceGroup = (PriceGroup)(o.GetIntPropertyValue("PriceGroup") ?? o.GetIntPropertyValue("Type").GetValueOrDefault(1));
        PropertyChangedHandler(null, null);
        // Promotion rows carry no real quantity, so each loaded detail gets a quantity of 1.
        foreach (var od in operation.Details)
        {
            od.Quantity = 1.0;
        }
    }
    #endregion

    #region TxtStartDate
    /// <summary>
    /// Left empty because promotions show no operation total.
    /// </summary>
    protected override void SetOperationTotal()
    {
    }

    /// <summary>
    /// After the document date, focus goes on to the start date.
    /// </summary>
    protected override void DateFocusNext() { TxtStartDateFocus(true); }

    private void TxtStartDateFocus(bool focusNext)
    {
        // A disabled start date is skipped in the direction of travel.
        if (!txtStartDate.Sensitive)
        {
            if (focusNext) TxtStartDateFocusNext();
            else TxtStartDateFocusPrevious();
            return;
        }
        txtStartDate.GrabFocus();
    }

    [GLib.ConnectBefore]
    private void TxtStartDateFocused(object o, FocusedArgs args)
    {
    }

    [GLib.ConnectBefore]
    private void TxtStartDateButtonPressEvent(object o, ButtonPressEventArgs args)
    { if (args.Event.Type == Gdk.EventType.ButtonPress) TxtStartDateFocused(null, null); }

    [GLib.ConnectBefore]
    private void TxtStartDateKeyPressEvent(object o, KeyPressEventArgs args)
    {
        switch (args.Event.Key)
        {
            case Gdk.Key.ISO_Left_Tab: //Shift+Tab
            case Gdk.Key.Up: //Up Arrow
            case Gdk.Key.KP_Up: //Up Arrow
                // RetVal true stops GTK's own focus handling. Enter and Tab advance only when the
                // entry has text; an empty entry opens the date chooser through its button
                // instead.
                args.RetVal = true;
                TxtStartDateFocusPrevious();
                break;
            case Gdk.Key.Return: //Return
            case Gdk.Key.Tab: //Tab
            case Gdk.Key.KP_Enter: //Enter
                args.RetVal = true;
                if (txtStartDate.Text.Length > 0) TxtStartDateFocusNext();
                else btnStartDate.Click();
                break;
        }
    }

    private void TxtStartDateFocusPrevious()
    {
        txtDate.GrabFocus();
    }

    private void TxtStartDateFocusNext()
    {
        TxtEndDateFocus(true);
    }
    #endregion
    #region TxtEndDate
    private void TxtEndDateFocus(bool focusNext)
    {
        if (!txtEndDate.Sensitive)
        {
            // A disabled end date is skipped forward to the grid or back to the start date.
            if (focusNext) CbeDaysFocus();
            else TxtEndDateFocusPrevious();
            return;
        }
        txtEndDate.GrabFocus();
    }
    
    [GLib.ConnectBefore]
    private void TxtEndDateFocused(object o, FocusedArgs args)
    {
    }

    [GLib.ConnectBefore]
    private void TxtEndDateButtonPressEvent(object o, ButtonPressEventArgs args)
    { if (args.Event.Type == Gdk.EventType.ButtonPress) TxtEndDateFocused(null, null); }

    [GLib.ConnectBefore]
    private void TxtEndDateKeyPressEvent(object o, KeyPressEventArgs args)
    {
        switch (args.Event.Key)
        {
            case Gdk.Key.ISO_Left_Tab: //Shift+Tab
            case Gdk.Key.Up: //Up Arrow
            case Gdk.Key.KP_Up: //Up Arrow
                args.RetVal = true;
                TxtEndDateFocusPrevious();
                break;
            case Gdk.Key.Return: //Return
            case Gdk.Key.Tab: //Tab
            case Gdk.Key.KP_Enter: //Enter
                args.RetVal = true;
                if (txtEndDate.Text.Length > 0) CbeDaysFocus();
                else btnEndDate.Click();
                break;
        }
    }

    private void TxtEndDateFocusPrevious()
    {
        TxtStartDateFocus(false);
    }

    private void CbeDaysFocus()
    {
        // Despite its name, this focuses the item cell of the first grid row, not the days combo.
        EditGridField(0, colItem.Index);
    }
    #endregion
    #region TxtStartDate Methods
    private void TxtStartDateChooseOrNext(object o, string txt)
    {
        TxtStartDateFocusNext();
    }
    private void TxtStartDateChanged(object sender, EventArgs e) 
    { 
        PropertyChangedHandler(sender, TxtStartDateChangedHandler);
    }

    private void TxtStartDateChangedHandler()
    {
        // GetDateValue returns DateTime.MinValue for text it cannot read, and such text is
        // ignored.
        DateTime value = BusinessDomain.GetDateValue(txtStartDate.Text);
        if (value == DateTime.MinValue) return;

        // A date before today needs confirmation. On a refusal, an earlier stored start that is
        // later than the typed date is written back to the entry after 50 ms, once this change
        // event has finished.
        if (value < BusinessDomain.Today)
        {
            if (Message.ShowQuestionDialog(
                    Translator.GetString("511-TodayOrLaterValidation1"),
                    Translator.GetString("511-TodayOrLaterValidation2"), string.Empty,
                    "dialog-question.png", MessageButtons.YesNo) != ResponseType.Yes)
            {
                if (operation.Start != null && operation.Start > value) ComponentHelper.SafeTimeout(() => txtStartDate.Text = BusinessDomain.GetFormattedDate(operation.Start.Value), 50);
                return;
            }
        }
        // The start is the chosen day plus the start time, or midnight when the time entry is
        // hidden.
        operation.Start = value.Date + (GetTxtStartTimeValue() ?? TimeSpan.Zero);

        //dar, in orice caz, data end va fi calculata automat
        int days;
        // With a positive day count, the end date moves with the start; for example, 3 days and an
        // end time of 18:00 give the start day plus 3 at 18:00. The deferred write to txtEndDate
        // runs TxtEndDateChangedHandler, which stores operation.End.
        if (Int32.TryParse(cbeDays.Entry.Text, out days) && days > 0)
        {
            var newEndDate = value.AddDays(days) + (GetTxtEndTimeValue() ?? TimeSpan.Zero);
            if (operation.End != newEndDate) ComponentHelper.SafeTimeout(() => txtEndDate.Text = BusinessDomain.GetFormattedDate(newEndDate), 50);
        }
    }
    #endregion
    #region TxtEndDate Methods
    private void TxtEndDateChooseOrNext(object o, string txt)
    {
        CbeDaysFocus();
    }
    private void TxtEndDateChanged(object o, EventArgs args) { PropertyChangedHandler(o, TxtEndDateChangedHandler); }

    private void TxtEndDateChangedHandler()
    {
        DateTime value = BusinessDomain.GetDateValue(txtEndDate.Text);
        if (value == DateTime.MinValue) return;

        // The end is stored as the chosen day plus the end time, or midnight when the time entry
        // is hidden.
        var maxDayNoTime = value.Date + (GetTxtEndTimeValue() ?? TimeSpan.Zero);
        operation.End = maxDayNoTime;

        if (operation.Start == null) return;

        // The day count is the whole days between the end date and the stored start; for example,
        // a start at midnight and an end date 5 days later give 5. Only a positive count is
        // written back, deferred by 50 ms.
        int days = (value - ((DateTime)operation.Start)).Days;
        if (days > 0) ComponentHelper.SafeTimeout(() => cbeDays.Entry.Text = days.ToString(CultureInfo.InvariantCulture), 50);
    }
    #endregion
    #region CbeDays Methods
    private void CbeDaysChanged(object sender, EventArgs e) { PropertyChangedHandler(sender, CbeDaysChangedHandler); }

    private void CbeDaysChangedHandler()
    {
        int days;
        // Text that is not an integer is ignored; zero or a negative number is replaced by "1"
        // after 50 ms, which runs this handler again.
        if (!Int32.TryParse(cbeDays.Entry.Text, out days)) return;

        if (days <= 0)
        {
            ComponentHelper.SafeTimeout(() => cbeDays.Entry.Text = "1", 50);
            return;
        }

        if (operation.Start != null)
        {
            // The end date becomes the start plus the day count (for example, start plus 7) and is
            // written to txtEndDate after 50 ms; that entry's handler then stores operation.End
            // with the end time.
            var date = ((DateTime)operation.Start).AddDays(days);
            if (operation.End != date)
            {
                ComponentHelper.SafeTimeout(() => txtEndDate.Text = BusinessDomain.GetFormattedDate(date), 50);
            }
        }
    }
    #endregion
    #region CboPriceGroup Methods
    private void CboPriceGroupChanged(object sender, EventArgs e)
    {
        // The selected group is stored on the promotion, and the current-price column is renamed
        // and redrawn to show that group's prices.
        var priceGroup = (PriceGroup)cboPriceGroup.GetSelectedValue();
        operation.PriceGroup = priceGroup;
        if (colOldSalePrice != null)
        {
            colOldSalePrice.HeaderText = Currency.GetPriceGroupName(priceGroup);
            grid.QueueDraw();
        }
    }
    #endregion
    #region GetTime Methods
    private TimeSpan? GetTxtStartTimeValue()
    {
        // Returns null while the time entry is hidden, so callers fall back to midnight with ??
        // TimeSpan.Zero; a parsed value of zero or below is returned as TimeSpan.Zero.
        if (!txtStartTime.Visible) return null;
        var value = BusinessDomain.GetTimeValue(txtStartTime.Text);
        return value.TotalMinutes > 0 ? value : TimeSpan.Zero;
    }
    private TimeSpan? GetTxtEndTimeValue()
    {
        // Same rule as GetTxtStartTimeValue, applied to the end time entry.
        if (!txtEndTime.Visible) return null;
        var value = BusinessDomain.GetTimeValue(txtEndTime.Text);
        return value.TotalMinutes > 0 ? value : TimeSpan.Zero;
    }
    #endregion
    #region PropertyChanged
    /// <summary>
    /// Central update path. sender is the widget whose edit started the call, and its own text is
    /// never overwritten, so typing is not disturbed; a null sender means a full refresh that also
    /// reloads the price group combo and the time entries.
    /// </summary>
    private void PropertyChangedHandler(object sender, Action action)
    {
        // A call nested inside an update already in progress returns at once; this is what stops
        // the Text writes below from feeding back.
        if (myPropertyChanged) return;
        try
        {
            myPropertyChanged = true;
            if (action != null) action();

            txtStartDate.Sensitive = true;
            if (operation.Start != null)
            { if (txtStartDate != sender) txtStartDate.Text = BusinessDomain.GetFormattedDate((DateTime)operation.Start); }
            else
            {
                if (txtStartDate != sender)
                {
                    txtStartDate.Text = operation.Start != null ? BusinessDomain.GetFormattedDate(operation.Start.Value) : string.Empty;
                    txtStartDate.Sensitive = operation.Start != null || string.IsNullOrWhiteSpace(txtStartDate.Text);
                }
            }
            txtEndDate.Sensitive = true;
            if (operation.End != null)
            { if (txtEndDate != sender) txtEndDate.Text = BusinessDomain.GetFormattedDate((DateTime)operation.End); }
            else
            {
                if (txtEndDate != sender)
                {
                    txtEndDate.Text = operation.End != null ? BusinessDomain.GetFormattedDate(operation.End.Value) : string.Empty;
                    txtEndDate.Sensitive = operation.End != null || string.IsNullOrWhiteSpace(txtEndDate.Text);
                }
            }
            // The days field shows the difference between the calendar dates, ignoring times, or 1
            // when either date is unset; for example, day D at 22:00 to day D+2 at 08:00 shows 2.
            var days = operation.Start != null && operation.End != null
                ? (((DateTime)operation.End).Date - ((DateTime)operation.Start).Date).TotalDays
                : 1;
            if (cbeDays.Entry != sender) cbeDays.Entry.Text = ((int)days).ToString(CultureInfo.InvariantCulture);
            if (sender == null) cboPriceGroup.Load(Currency.GetAllSalePriceGroups(), "Key", "Value", (int)operation.PriceGroup);

            if (txtStartTime.Visible && sender == null) txtStartTime.Text = operation.Start == null ? "00:00" : BusinessDomain.GetFormattedTime((DateTime)operation.Start);
            if (txtEndTime.Visible && sender == null) txtEndTime.Text = operation.End == null ? "00:00" : BusinessDomain.GetFormattedTime((DateTime)operation.End);
        }
        finally
        {
            // Runs even if the action throws, so later edits are not blocked.
            myPropertyChanged = false;
        }
    }
    #endregion
    
    protected override bool OperationValidate(bool showDialog)
    {
        // Start and end must both be set and the end must be strictly after the start. The warning
        // text differs when time entries are shown, and focus moves to the field at fault. The
        // base validation runs only after these checks pass.
        if (operation.Start == null)
        {
            if (showDialog)
            {
                MessageError.ShowDialog(Translator.GetString("511-MissingStartDate"), ErrorSeverity.Warn);
                txtStartDate.GrabFocus();
            }

            return false;
        }
        if (operation.End == null)
        {
            if (showDialog)
            {
                MessageError.ShowDialog(Translator.GetString("511-MissingEndDate"), ErrorSeverity.Warn);
                txtEndDate.GrabFocus();
            }

            return false;
        }
        if (operation.End.Value <= operation.Start.Value)
        {
            if (showDialog)
            {
                if (txtStartTime.Visible || txtEndTime.Visible)
                {
                    MessageError.ShowDialog(Translator.GetString("511-EndDateEqualOrLowerValidation"), ErrorSeverity.Warn);
                }
                else
                {
                    MessageError.ShowDialog(Translator.GetString("511-EndDateLowerValidation"), ErrorSeverity.Warn);
                }
                txtEndDate.GrabFocus();
            }

            return false;
        }
        return base.OperationValidate(showDialog);
    }

    protected override void OnLocationChanged()
    {
        // A location change recalculates the promotion's price group and reloads the combo with it
        // selected.
        base.OnLocationChanged();
        operation.PriceGroup = operation.GetPriceGroup();
        cboPriceGroup.Load(Currency.GetAllSalePriceGroups(), "Key", "Value", (int)operation.PriceGroup);
    }
    
    /// <summary>
    /// Promotions have no quantity column.
    /// </summary>
    protected override void InitializeQuantityColumn(ColumnController o) { }

    protected override void InitializeSalePriceColumn(ColumnController o)
    {
        // Adds a column with the item's current price in the promotion's price group, placed
        // before the base price column; the base column is relabelled and holds the promotional
        // price.
        var oldSalePriceCell = new CellText(string.Empty) { Alignment = Pango.Alignment.Right };
        oldSalePriceCell.ObjectToStringRequest += OldSalePriceCellObjectToStringRequest;

        colOldSalePrice = new Warehouse.Component.ListView.Column(Currency.GetPriceGroupName(operation.PriceGroup), oldSalePriceCell, 0.1)
        {
            MinWidth = 70
        };

        o.Add(colOldSalePrice);
        base.InitializeSalePriceColumn(o);
        colSalePrice.HeaderText = Translator.GetString("PriceHistory");
        colSalePrice.ListCell.CellStyleProvider = (sender, args) =>
        {
            var operationDetail = args.RowObject as OperationDetail;
            if (operationDetail == null) return;
            // The item is resolved from the cache once and stored on the detail, so later cell
            // requests reuse it.
            var item = operationDetail.Item ?? (operationDetail.Item = Item.Cache.GetById(operationDetail.ItemId));
            if (item == null) return;
            var oldSalePrice = item.GetPriceGroupPrice(operation.PriceGroup, false, 0, location?.Id ?? 0);
            // The promotional price is coloured red when it is not below the item's current group
            // price.
            if (oldSalePrice <= operationDetail.PriceOut) args.Style = oldPriceRedStyle;
        };
    }

    private void OldSalePriceCellObjectToStringRequest(object o, TextRequestEventArgs args)
    {
        // Shows 0 when the item cannot be found; the price is read for the current location, or
        // location id 0 when there is none.
        var det = (PromotionDetail)args.Obj;
        Item item = det.Item ?? (det.Item = Item.Cache.GetById(det.ItemId));
        args.Text = Currency.ToString(item != null ? item.GetPriceGroupPrice(operation.PriceGroup, false, 0, location?.Id ?? 0) : 0.0);
    }

    /// <summary>
    /// The discount, lot, serial, date, VAT and total columns are left out of the promotion grid.
    /// </summary>
    protected override void InitializeDiscountColumn(ColumnController o) { }

    protected override void InitializeDiscountValueColumn(ColumnController o) { }

    protected override void InitializeLotNameColumn(ColumnController o) { }

    protected override void InitializeSerialNumberColumn(ColumnController o) { }

    protected override void InitializeExpirationDateColumn(ColumnController o) { }

    protected override void InitializeProductionDateColumn(ColumnController o) { }

    protected override void InitializeLotLocationColumn(ColumnController o) { }

    protected override void InitializeVatRateColumn(ColumnController o) { }

    protected override void InitializeTotalColumn(ColumnController o) { }

    public override void OnPageAdding()
    {
        // Without the "Promotions" right, page creation is aborted with an exception.
        if (!BusinessDomain.RestrictionTree.HasAccess("Promotions"))
            throw new WorkPageAddException(Translator.GetString("511-AccessRights"));
        OnPageAddingFinish();
    }

    private static void CheckLicense()
    {
        // Shows the license error at most once while feature flag 22 stays set; a licensed
        // consumer skips the dialog.
        if (LicenseStatusConsumer.GetFeatureFlag22()) return;
        var consumer = LicenseStatusConsumer.GetInstance();
        if (consumer != null && consumer.Status == LicenseConsumerStatus.Licensed) return;
        LicenseManager.ShowErrorDialog(Translator.GetString("511-LicenseRequired"));
        LicenseStatusConsumer.SetFeatureFlag22(true);
    }

    public override bool ItemColumnEvaluate(int row, Item item, bool updatePrice)
    {
        // The item is evaluated into the row with the operation's price group. Variants are
        // compared by their parent item, so two variants of one parent count as the same matrix
        // item.
        duplicateItemError = false;
        if (item == null) return false;
        AutoLogoutTimer.Restart();

        var itemParent = item.ParentId > 0 ? Item.Cache.GetById((long)item.ParentId) : null;
        var itemMatrix = itemParent ?? item;
        var detail = operation.Details[row];
        var detailItem = detail.ItemId < 0 ? null : Item.Cache.GetById(detail.ItemId);
        bool success = detail.ItemEvaluate(new ItemEvaluateArgs
        {
            Item = item,
            PriceGroup = GetOperationPriceGroup(),
            Operation = operation,
            UpdatePrice = updatePrice
        });

        if (success)
        {
            // When the row held no item or a different one, any other row with the same ItemId
            // causes this row to be removed, a warning to be shown and the cursor to move to that
            // row. The method then returns true, so the caller treats the entry as handled.
            if (detailItem == null || itemMatrix.Id != detailItem.Id)
            {
                var index = operation.Details.LastIndexOf((d) => (d != detail && d.ItemId == detail.ItemId));
                if (index >= 0)
                {
                    operation.RemoveDetail(row, false);
                    MessageError.ShowDialog(String.Format(Translator.GetString("511-ItemInOperation"), itemMatrix.Name), ErrorSeverity.Warn);
                    EditGridCell(index, colItem.Index);
                    duplicateItemError = true;
                    return true;
                }
            }
        }
        return success;
    }

    protected override bool QtyColumnEvaluate(ref int row, double qty)
    {
        // Any positive quantity becomes 1; zero or a negative value is passed to the base
        // unchanged.
        if (qty > 0) qty = 1;
        return base.QtyColumnEvaluate(ref row, qty);
    }

    public override void OnOperationSave(bool printOperation)
    {
        // Order of checks: header validation, detail validation, a licensed consumer, the base
        // pre-save hook, then an optional save-and-print confirmation. Each check stops the save
        // when it fails.
        if (!OperationValidate(true)) return;
        if (!OperationDetailsValidate(true)) return;
        var licenseConsumer = LicenseStatusConsumer.GetInstance();
        if (licenseConsumer == null || licenseConsumer.Status != LicenseConsumerStatus.Licensed) { LicenseManager.ShowErrorDialog(Translator.GetString("511-PlusSaveReport")); return; }
        if (!BeforeOperationSaved()) return;

        if (printOperation)
        {
            var dialog = editMode
                ? new MessageOkCancel(Translator.GetString("511-AskSaveEdit"), string.Empty, Translator.GetString("511-AskSaveEditAndPrint"), "dialog-question.png")
                : new MessageOkCancel(Translator.GetString("511-AskSaveNew"), string.Empty, Translator.GetString("511-AskSaveNewAndPrint"), "dialog-question.png");
            if (!TryAskForConfirmation(dialog)) return;
        }

        try
        {
            PrepareOperationForSaving();
            CommitOperation();
        }
        catch (ItemAlreadyInPromotionException exc)
        {
            // A conflict with another promotion names the item and that promotion's number and
            // focuses the item's row; without a known item, a generic error is shown.
            if (exc.ItemId > 0)
            {
                var item = Item.Cache.GetById(exc.ItemId);
                if (item != null)
                {
                    MessageError.ShowDialog(string.Format(Translator.GetString("511-ItemInOperationError"), item.Name, Operation.GetFormattedOperationNumber(exc.PromotionId)), ErrorSeverity.Warn, exc);
                    var index = operation.Details.IndexOf(d => d.ItemId == item.Id);
                    if (index >= 0) EditGridField(index, colItem.Index);
                    return;
                }
            }

            MessageError.ShowDialog(Translator.GetString("511-CouldntSaveOperationError"), ErrorSeverity.Error, exc);
            return;
        }
        catch (Exception exc)
        {
            MessageError.ShowDialog(Translator.GetString("511-CouldntSaveOperationError"), ErrorSeverity.Error, exc);
            // Other failures also clear the details from price rules before returning.
            ClearDetailsFromPriceRules();
            return;
        }
        var printNow = false;
        if (PrinterHelper.IsPrintingAvailable())
        {
            var askPrintReceipt = BusinessDomain.AppConfiguration.GetPrintDocument<PromotionReceipt>();
            // The receipt question is asked only while no choice is remembered; a remembered Yes
            // prints without asking, and the dialog is disposed even if it throws.
            if (askPrintReceipt == AskDialogState.Undefined)
            {
                var printReceipt = new MessageYesNoRemember(Translator.GetString("514-PrintOperationReceipt"), string.Empty,
                    Translator.GetString("514-AskPrintOperationReceipt"), "dialog-question.png");
                try
                {
                    var printReceiptResponse = printReceipt.Run();
                    if (printReceiptResponse == ResponseType.Yes) printNow = true;
                    if (printReceipt.RememberChoice)
                        BusinessDomain.AppConfiguration.SetPrintDocument<PromotionReceipt>(printReceiptResponse == ResponseType.Yes
                            ? AskDialogState.Yes : AskDialogState.No);
                }
                finally
                {
                    printReceipt.Dispose();
                }
            }
            else if (askPrintReceipt == AskDialogState.Yes) printNow = true;
        }

        if (printNow)
        {
            try
            {
                // A printing error is reported but does not stop the post-save steps below.
                FormHelper.PrintPreviewObject(new PromotionReceipt(operation));
            }
            catch (Exception exc)
            {
                MessageError.ShowDialog(Translator.GetString("514-ErrorPrintingOperationReceipt"), ErrorSeverity.Error, exc);
            }
        }
        OnOperationSaved();
        // An edited promotion closes its page, while a new one resets the form for the next
        // promotion.
        if (editMode) { OnPageClose(); }
        else ReInitializeForm(null);
    }

    /// <summary>
    /// Lot quantity checks and purchase price checks always pass for promotions.
    /// </summary>
    protected override bool ValidateLotQuantity(Item item, BindList<PromotionDetail> details, int row, bool isSale) { return true; }

    protected override void CommitOperation()
    {
        // Commits the promotion directly, without further steps around the commit.
        operation.Commit();
    }

    private void btnClear_Clicked(object o, EventArgs args)
    {
        // Resets the day count to 1, writing only when the value differs so the change handler
        // does not run needlessly.
        if (cbeDays.Entry.Text != "1") cbeDays.Entry.Text = "1";
    }

    protected override Message GetAskSaveEditDialog()
    {
        // Confirmation texts for saving an edited or a new promotion.
        return new MessageOkCancel(Translator.GetString("511-AskSaveEdit"), string.Empty, Translator.GetString("511-AskSaveEditAndRevalidate"), "dialog-question.png");
    }

    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(Translator.GetString("511-AskSaveNew"), string.Empty, Translator.GetString("511-AskSaveNewAndValidate"), "dialog-question.png");
    }

    protected override string GetNoValidRowsWarning()
    {
        return Translator.GetString("511-NoValidRowsWarning");
    }

    /// <summary>
    /// Promotions issue no availability warning.
    /// </summary>
    protected override string GetInsufficientAvailabilityWarning() { return string.Empty; }

    protected override bool ValidatePurchasePrice(Item item, int row, bool isSale) { return true; }

    /// <inheritdoc />
    public override AutoSavePageState GetCurrentState()
    {
        // Auto-save snapshot: a class name tag, the live operation object and the read-only flag.
        return new AutoSavePageState
        {
            ClassName = "PromotionOperation",
            Operation = operation,
            IsReadOnly = isReadOnly
        };
    }
}
