/*
 * Shows a dialog for creating or editing one cash book entry and writes the form's values back
 * into the entry the dialog was built with. InitializeForm fills the fields from that entry,
 * attaches a money-counting panel whose total is copied into the amount field, and disables the
 * location field when a location is locked. The OK handler first resolves the location by name and
 * only then copies date, description, location, type and amount into the entry. Callers read the
 * result through GetEntry and ShouldPrintCashOrder after an Ok response.
 */
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Glade;
using Gtk;
using System;
using Warehouse.Data;
using System.Linq;
using static Warehouse.AdvancedOperations.Business.Configuration;

internal sealed class CashBookEntryDialog : DialogBase
{
    /// <summary>
    /// Exposes the Glade-loaded dialog to the DialogBase plumbing.
    /// </summary>
    public override Dialog DialogControl => dlgEditNewCashBookEntry;
    /// <summary>
    /// The same instance is filled in by InitializeForm and changed in place by btnOK_Clicked, so
    /// callers see the edits through GetEntry.
    /// </summary>
    private readonly CashBookEntry cashBookEntry;

    [Widget]
    private Dialog dlgEditNewCashBookEntry;
    [Widget]
    private Table tblMain;
    [Widget]
    private Label lblDate;
    [Widget]
    private Label lblDescription;
    [Widget]
    private Label lblLocation;
    [Widget]
    private Label lblType;
    [Widget]
    private Label lblAmount;
    [Widget]
    private Entry txtDate;
    [Widget]
    private Button btnDate;
    [Widget]
    private ComboBoxEntry cbeDescriptions;
    [Widget]
    private Entry txtLocation;
    [Widget]
    private Button btnLocation;
    [Widget]
    private ComboBox cboTypes;
    [Widget]
    private Entry txtAmount;
    [Widget]
    private ToggleButton tbtnMoney;
    [Widget]
    private CheckButton chkPrintCashOrder;
    [Widget]
    private Button btnOK;
    [Widget]
    private Button btnCancel;

    /// <summary>
    /// New entries start with the last logged-in user as their owner. This title is set after the
    /// chained constructor has run.
    /// </summary>
    public CashBookEntryDialog() : this(new CashBookEntry { UserId = BusinessDomain.AppConfiguration.LastLoggedInUserId })
    {
        dlgEditNewCashBookEntry.Title = Translator.GetString("Cash book entry");
    }

    /// <summary>
    /// Starts hidden and uses the same income price type as the amount field, so its total can be
    /// copied there directly.
    /// </summary>
    private readonly ChooseMoneyPanel chooseMoneyPanel = new ChooseMoneyPanel(PriceType.Income) { Visible = false };
    /// <summary>
    /// Stays null until an existing entry or a locked location supplies one, or until OK resolves
    /// the typed name.
    /// </summary>
    private Location location;

    public CashBookEntryDialog(CashBookEntry cashBookEntry)
    {
        this.cashBookEntry = cashBookEntry;
        Initialize();
    }

    public CashBookEntry GetEntry()
    {
        return cashBookEntry;
    }
    
    public bool ShouldPrintCashOrder()
    {
        // A ticked box counts only while it is enabled. It is disabled for the Expense type, so
        // expenses never report a cash order to print.
        return chkPrintCashOrder.Active && chkPrintCashOrder.Sensitive;
    }
    
    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, "Warehouse.AdvancedOperations.Gui.Forms.CashBook.EditNewCashBookEntry.glade", StringResolver.ResolveString(-1290974279));
        tbtnMoney.Image = FormHelper.LoadImage("moneychoose.png");
        btnOK.SetChildImage(FormHelper.LoadImage("save.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("cancel.png"));
        dlgEditNewCashBookEntry.Icon = FormHelper.LoadImage("central_document_32.png").Pixbuf;
        txtDate.Text = BusinessDomain.GetFormattedDate(cashBookEntry.Date);
        ChooseFieldHelper.AttachHandlers(txtDate, btnDate, DataField.CashOperationDate, null, null);
        ChooseFieldHelper.AttachHandlers(txtLocation, btnLocation, DataField.CashOperationLocationName, null, null);
        // Union keeps the current description first and drops duplicates. For example, "Rent" with
        // recent descriptions "Fuel" and "Rent" gives "Rent", "Fuel".
        cbeDescriptions.Load(new string[] { cashBookEntry.Description }.Union(CashBookEntry.GetRecentDescriptions()),
                             string.Empty,
                             string.Empty,
                             cashBookEntry.Description);
        // A location object is prebuilt only for a positive id. Otherwise location stays null and
        // OK has to look it up by name.
        if (cashBookEntry.LocationId > 0)
        {
            location = new Location
            {
                Id = cashBookEntry.LocationId,
                Name = cashBookEntry.LocationName,
                Code = cashBookEntry.LocationCode
            };
        }
        bool isLocked = false;
        // Only entries with a negative Number are checked for a locked location. TryGetLocked may
        // replace location by reference, and a locked result disables both location controls.
        if (cashBookEntry.Number < 0)
        {
            isLocked = Location.TryGetLocked(ref location);
        }
        txtLocation.Sensitive = !isLocked;
        btnLocation.Sensitive = !isLocked;
        if (location != null)
        {
            txtLocation.Text = location.Name;
        }
        cboTypes.Load(TurnoverType.GetAllBaseTypes(), "Description", "TurnoverType", (int)cashBookEntry.TurnoverType);
        // The amount uses the same edit format that ChooseMoneyPanel_TotalChanged writes, so both
        // sources look alike in the field.
        txtAmount.Text = Currency.ToEditString(cashBookEntry.Amount, PriceType.Income);
        // The panel fills both table columns of row 5, under the existing rows.
        tblMain.Attach(chooseMoneyPanel,
                                   0, 2,
                                   5, 6,
                                   AttachOptions.Fill,
                                   AttachOptions.Fill,
                                   0, 0);
        chooseMoneyPanel.TotalChanged += ChooseMoneyPanel_TotalChanged;
        tbtnMoney.Active = BusinessDomain.AppConfiguration.LastChooseMoneyVisible;
        chkPrintCashOrder.Active = Addin.PrintCashOrder;
        // Uses the same Expense rule as cboTypes_Changed, so the initial state matches what a
        // later type change would give.
        chkPrintCashOrder.Sensitive = cashBookEntry.TurnoverType != BaseTurnoverType.Expense;
        base.InitializeForm();
        InitializeFormStrings();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        btnOK.SetChildLabelText(Translator.GetString("Save"));
        btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
        dlgEditNewCashBookEntry.Title = Translator.GetString("New cash book entry");
        lblDate.SetText(Translator.GetString("Date:"));
        lblDescription.SetText(Translator.GetString("Description:"));
        lblLocation.SetText(Translator.GetString("Location code:"));
        lblType.SetText(Translator.GetString("Type:"));
        lblAmount.SetText(Translator.GetString("Amount:"));
        chkPrintCashOrder.Label = Translator.GetString("print cash order");
    }

    private void cboTypes_Changed(object o, EventArgs @as)
    {
        // Keeps the checkbox's sensitivity in step with the chosen type. ShouldPrintCashOrder
        // depends on this sensitivity.
        chkPrintCashOrder.Sensitive = cboTypes.GetSelectedValue<BaseTurnoverType>() != BaseTurnoverType.Expense;
    }

    private void tbtnMoney_Toggled(object o, EventArgs @as)
    {
        chooseMoneyPanel.Visible = tbtnMoney.Active;
        if (!chooseMoneyPanel.Visible)
        {
            // Asking for a tiny size makes the window shrink back to what its remaining content
            // needs once the panel is hidden.
            dlgEditNewCashBookEntry.Resize(10, 10);
        }
        // Remembers the panel state, which InitializeForm restores into tbtnMoney for the next
        // dialog.
        BusinessDomain.AppConfiguration.LastChooseMoneyVisible = tbtnMoney.Active;
    }

    private void btnOK_Clicked(object o, EventArgs @as)
    {
        // Reached when no location was prebuilt or locked, or the field no longer shows its name; a
        // name that is not in the cache stops the save and returns focus to the field.
        if (location == null || location.Name != txtLocation.Text)
        {
            location = Location.Cache.GetByName(txtLocation.Text.Trim());
            if (location == null)
            {
                MessageError.ShowDialog(Translator.GetString("Wrong location code"), ErrorSeverity.Error);
                txtLocation.GrabFocus();
                return;
            }
        }
        // The entry is changed only after a location has been found, so a failed lookup leaves it
        // untouched.
        cashBookEntry.Date = BusinessDomain.GetDateValue(txtDate.Text);
        cashBookEntry.Description = cbeDescriptions.Entry.Text;
        cashBookEntry.LocationId = location.Id;
        cashBookEntry.TurnoverType = cboTypes.GetSelectedValue<BaseTurnoverType>();
        // The amount is parsed as an expression rather than a plain number.
        cashBookEntry.Amount = Currency.ParseExpression(txtAmount.Text, PriceType.Income);
        // Stores the box's Active state even while the box is disabled, which keeps the user's
        // choice for the next dialog.
        Addin.PrintCashOrder = chkPrintCashOrder.Active;
        dlgEditNewCashBookEntry.Respond(ResponseType.Ok);
    }

    private void btnCancel_Clicked(object o, EventArgs @as)
    {
        dlgEditNewCashBookEntry.Respond(ResponseType.Cancel);
    }

    private void ChooseMoneyPanel_TotalChanged(object sender, EventArgs e)
    {
        // Each change in the counted money replaces whatever amount was typed.
        txtAmount.Text = Currency.ToEditString(chooseMoneyPanel.GetTotal(), PriceType.Income);
    }
}
