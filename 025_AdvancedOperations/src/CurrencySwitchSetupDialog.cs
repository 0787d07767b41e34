/*
 * Runs the setup step before a currency switch. LoadCurrencyState reads either the values of a
 * switch already in progress, through CurrencySwitcher and LocalConfig, or the default and
 * secondary currencies. It shows a status line for each currency and enables OK only when both are
 * defined. The user chooses whether to work on a copy of the database and whether to limit
 * document edits to their owners. btnOK_Clicked validates the copy name and saves these options
 * only on a first start; a resumed switch shows them read back and locked.
 */
using System;
using Gtk;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Glade;
using static System.Math;
using Number = Warehouse.Data.Number;

sealed class CurrencySwitchSetupDialog : DialogBase
{
    /// <summary>
    /// These widgets are used only after InitializeForm has loaded CurrencySwitchCheckDialog.glade.
    /// </summary>
    [Widget] private Dialog dlgCurrencySwitchSetup;
    [Widget] private Alignment algWarning;
    [Widget] private Image imgPrimaryCurrencyStatus;
    [Widget] private Label lblPrimaryCurrency;
    [Widget] private Image imgSecondaryCurrencyStatus;
    [Widget] private Label lblSecondaryCurrency;
    [Widget] private CheckButton chkCopyTheDatabase;
    [Widget] private Alignment algCopyTheDatabase;
    [Widget] private Label lblCopyDatabaseName;
    [Widget] private Entry txtCopyDatabaseName;
    [Widget] private CheckButton chkRemoveEditPermissionsToNonOwners;
    [Widget] private Alignment algRemoveEditPermissionsToNonOwnersWarning;
    [Widget] private Button btnOK;
    [Widget] private Button btnCancel;
    
    /// <summary>
    /// Set by LoadCurrencyState. The two loaded flags gate the OK button.
    /// hasPreviouslyStartedCurrencySwitch decides the OK caption, whether the options are locked,
    /// and whether btnOK_Clicked validates and saves.
    /// </summary>
    private bool hasLoadedPrimaryCurrency;
    private bool hasLoadedSecondaryCurrency;
    private bool hasPreviouslyStartedCurrencySwitch;
    
    public CurrencySwitchSetupDialog()
    {
        Initialize();
    }

    #region Overrides from DialogBase

    public override string? HelpFile => @"Advanced_Operations/Change_Currency_Operation/Perform_Currency_Change_Operation.htm";
    public override Dialog DialogControl => dlgCurrencySwitchSetup;
    protected override bool SaveDialogSettings => false;
    
    /// <summary>
    /// Order matters here: LoadCurrencyState must run before InitializeFormStrings, because the OK
    /// caption depends on hasPreviouslyStartedCurrencySwitch, which LoadCurrencyState sets.
    /// </summary>
    protected override void InitializeForm()
    {
        Image? wrench;
        Image? xmark;

        ComponentHelper.LoadLocalGlade(this, "CurrencySwitchCheckDialog.glade");

        wrench = FormHelper.LoadImage("wrench.digital.curtail.20.png");
        xmark = FormHelper.LoadImage("xmark.digital.curtail.20.png");
        btnOK.SetChildImage(wrench);
        btnCancel.SetChildImage(xmark);

        dlgCurrencySwitchSetup.Icon = FormHelper.LoadImage("wrench.digital.curtail.64.png").Pixbuf;
 
        base.InitializeForm();

        LoadCurrencyState();
        InitializeFormStrings();
        
        chkCopyTheDatabase.Toggled += chkCopyTheDatabase_Toggled;
        // The handler is attached after LoadCurrencyState may already have set Active. Calling it
        // once by hand brings the copy section's visibility in line with the loaded state.
        chkCopyTheDatabase_Toggled(null, EventArgs.Empty);

        // Shows the red warning only while the option is checked.
        chkRemoveEditPermissionsToNonOwners.Toggled += delegate
        {
            algRemoveEditPermissionsToNonOwnersWarning.Visible = chkRemoveEditPermissionsToNonOwners.Active;
            dlgCurrencySwitchSetup.Resize(10, 10);
        };
    }

    private void chkCopyTheDatabase_Toggled(object? sender, EventArgs e)
    {
        algCopyTheDatabase.Visible = chkCopyTheDatabase.Active;
        // Requesting a size smaller than the content lets GTK shrink the window to fit after a
        // section is shown or hidden.
        dlgCurrencySwitchSetup.Resize(10, 10);
    }

    #endregion
    
    private void LoadCurrencyState()
    {
        double currencyChangeRate;
        Currency? fromCurrency;
        Currency? toCurrency;

        hasLoadedPrimaryCurrency = false;
        hasLoadedSecondaryCurrency = false;
        // The started flag reads as false when the key was never saved.
        hasPreviouslyStartedCurrencySwitch = LocalConfig.GetBoolValue(ConfigKey.AdvancedOperationsCurrencySwitchStarted, false);

        // if the currency switcher is already started, take the initial currency values
        if (hasPreviouslyStartedCurrencySwitch)
        {
            CurrencySwitcher currencySwitch = new CurrencySwitcher();
            // After the swap step, the rate is the saved exchange amount; before it, the rate is
            // the target currency's current rate. Both fall back to 0.
            bool hasCompletedSetup = currencySwitch.IsStepCompleted(CurrencySwitcher.STEP_SWAP_CURRENCIES);

            fromCurrency = currencySwitch.GetDisplayFromCurrency();
            toCurrency = currencySwitch.GetDisplayToCurrency();
            currencyChangeRate = hasCompletedSetup
                ? LocalConfig.GetDoubleValue(ConfigKey.AdvancedOperationsCurrencySwitchExchangeAmount, 0)
                : toCurrency?.ExchangeRate ?? 0;
        }
        else
        {
            // if the currency switcher hasn't been started yet, take the default values
            fromCurrency = Currency.Default;
            toCurrency = Currency.Secondary;
            currencyChangeRate = toCurrency?.ExchangeRate ?? 0;
        }

        // The primary currency counts as loaded only with a non-blank name. The label still falls
        // back to Description, or to "unknown" when there is no currency.
        hasLoadedPrimaryCurrency = !String.IsNullOrWhiteSpace(fromCurrency?.Name);
        imgPrimaryCurrencyStatus.Pixbuf = FormHelper.LoadImage(hasLoadedPrimaryCurrency ? "checkmark.12.png" : "xmark.digital.4.12.png").Pixbuf;
        lblPrimaryCurrency.Markup = new PangoStyle
        {
            Bold = true,
            Color = hasLoadedPrimaryCurrency ? Colors.DarkGreen : Colors.Red,
            Text = String.Format(Translator.GetString("The primary currency is {0}."), fromCurrency != null ? fromCurrency.Name ?? fromCurrency.Description : Translator.GetString("unknown"))
        }.ToString();
        
        // The secondary currency needs a rate that differs from 1 by more than 0.0001: 1.95583
        // passes, but 1.00005 does not.
        hasLoadedSecondaryCurrency = toCurrency != null && Abs(currencyChangeRate - 1d) > 0.0001;
        imgSecondaryCurrencyStatus.Pixbuf = FormHelper.LoadImage(hasLoadedSecondaryCurrency ? "checkmark.12.png" : "xmark.digital.4.12.png").Pixbuf;
        // The format string and the fragments joined around the name and the rate come from
        // StringResolver. When the currency is not loaded, the whole argument is the "Undefined
        // currency" text.
        lblSecondaryCurrency.Markup = new PangoStyle
        {
            Bold = true,
            Color = hasLoadedSecondaryCurrency ? Colors.DarkGreen : Colors.Red,
            Text = String.Format(Translator.GetString(StringResolver.ResolveString(-1290976372)), hasLoadedSecondaryCurrency ?
                (toCurrency!.Name ?? toCurrency.Description) + StringResolver.ResolveString(-1290976311) +
                Translator.GetString("the new currency") + StringResolver.ResolveString(-1290976466) +
                Number.ToEditString(currencyChangeRate) + StringResolver.ResolveString(-1290957967) :
                Translator.GetString("Undefined currency"))
        }.ToString();
        
        // if the user did not define two currencies for the conversion, the currency switcher setup can't proceed
        btnOK.Sensitive = (hasLoadedPrimaryCurrency && hasLoadedSecondaryCurrency);

        // The default copy name is the current database, an underscore and the lower-case primary
        // currency name. For example, shop and EUR give shop_eur, and a missing name gives shop__.
        // For a resumed switch this is only the fallback for the saved name.
        txtCopyDatabaseName.Text = BusinessDomain.DataAccessProvider.Database + "_" + (fromCurrency?.Name?.ToLowerInvariant() ?? "_");

        // if the setup for the currency switcher has already been started, prefill all the values that have previously been used
        if (hasPreviouslyStartedCurrencySwitch)
        {
            chkCopyTheDatabase.Active = LocalConfig.GetBoolValue(ConfigKey.AdvancedOperationsCurrencySwitchCopyDatabase, false);
            txtCopyDatabaseName.Text = LocalConfig.GetStringValue(ConfigKey.AdvancedOperationsCurrencySwitchCopyDatabaseName, txtCopyDatabaseName.Text);
            chkRemoveEditPermissionsToNonOwners.Active = LocalConfig.GetBoolValue(ConfigKey.AdvancedOperationsCurrencySwitchDocumentsReadonly, false);

            // the user can't change these settings if the currency switcher process is in progress
            chkCopyTheDatabase.Sensitive = false;
            txtCopyDatabaseName.Sensitive = false;
            chkRemoveEditPermissionsToNonOwners.Sensitive = false;
        }
    }

    protected override void InitializeFormStrings()
    {
        WrapLabel warningMessage;

        base.InitializeFormStrings();

        // The notices are built in code as WrapLabel widgets with Pango markup and placed in the
        // alignments from the Glade file.
        warningMessage = new WrapLabel { Markup = (string)new PangoStyle { Bold = true, Text = Translator.GetString("Document processing cannot be completed while the Currency switch operation is in progress.") } };
        warningMessage.Show();
        algWarning.Add(warningMessage);
        
        // The caption is Continue for a switch already in progress and Start operation otherwise.
        btnOK.SetChildLabelText(hasPreviouslyStartedCurrencySwitch ? Translator.GetString("Continue") : Translator.GetString("Start operation"));
        btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

        dlgCurrencySwitchSetup.Title = Translator.GetString("Currency switch setup");
        
        chkCopyTheDatabase.Label = Translator.GetString("Copy the database, make the changes on the new database");
        lblCopyDatabaseName.SetText(Translator.GetString("Database name:"));
        
        chkRemoveEditPermissionsToNonOwners.Label = Translator.GetString("Grant the edit permissions on documents only to their owners");
        warningMessage = new WrapLabel { Markup = (string)new PangoStyle { Color = Colors.Red, Text = Translator.GetString("This option applies to all the users of the program, except for the logged user, the program will restart to follow the change.") } };
        warningMessage.Show();
        algRemoveEditPermissionsToNonOwnersWarning.Add(warningMessage);
    }

    private void btnOK_Clicked(object? sender, EventArgs e)
    {
        // The copy-name checks run only on a first start with copying chosen; a resumed switch has
        // the fields locked and skips them.
        if (!hasPreviouslyStartedCurrencySwitch && chkCopyTheDatabase.Active)
        {
            string databaseName = txtCopyDatabaseName.Text.Trim();

            // Each failed check shows a warning, puts focus back on the name and returns without a
            // response, so the dialog stays open for another try.
            if (databaseName.Length == 0)
            {
                Message.ShowDialog("Setup incomplete", null, Translator.GetString("The database name cannot be empty."), "Icons.Warning32.png");
                txtCopyDatabaseName.GrabFocus();
                return;
            }
            if (!DataProvider.IsValidDatabaseName(databaseName))
            {
                Message.ShowDialog("Setup incomplete", null, Translator.GetString("The database name can only contain alphanumeric characters, space, - (hyphen), @(hyphen), .(dot), _(hyphen)."), "Icons.Warning32.png");
                txtCopyDatabaseName.GrabFocus();
                return;
            }
            // The checks run in the order empty name, invalid characters, then an existing
            // database, so only the first problem found is reported.
            if (BusinessDomain.DataAccessProvider.CheckDatabaseExists(databaseName))
            {
                Message.ShowDialog("Setup incomplete", null, String.Format(Translator.GetString("The database named '{0}' already exists."), databaseName), "Icons.Warning32.png");
                txtCopyDatabaseName.GrabFocus();
                return;
            }
        }

        // save the config options only if the currency switcher has not been started yet
        if (!hasPreviouslyStartedCurrencySwitch)
        {
            // The trimmed name is saved, matching what was validated. For a resumed switch nothing
            // is written, so the values read back in LoadCurrencyState stay unchanged.
            LocalConfig.SaveValue(ConfigKey.AdvancedOperationsCurrencySwitchCopyDatabase, chkCopyTheDatabase.Active);
            LocalConfig.SaveValue(ConfigKey.AdvancedOperationsCurrencySwitchCopyDatabaseName, txtCopyDatabaseName.Text.Trim());
            LocalConfig.SaveValue(ConfigKey.AdvancedOperationsCurrencySwitchDocumentsReadonly, chkRemoveEditPermissionsToNonOwners.Active);
        }

        // The response is sent only after every check that applies has passed.
        dlgCurrencySwitchSetup.Respond(ResponseType.Ok);
    }

    private void btnCancel_Clicked(object? sender, EventArgs e)
    {
        dlgCurrencySwitchSetup.Respond(ResponseType.Cancel);
    }
}
