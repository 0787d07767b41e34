/*
 * Provides a GTK page that creates or edits a warranty card on top of a shared operation page
 * base, which supplies the item grid, the header fields and validation. Construction either loads
 * a stored card by id or starts a new card with one blank detail, then builds and binds the grid
 * from the card's details. The base lot column is repurposed to edit each detail's warranty serial
 * number, and the lot location column to edit its warranty period. Several base columns are
 * skipped through empty overrides. Saving runs validation and a license check, commits the card,
 * may show a print preview, and then closes the page.
 */
using System;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class WarrantyCardPage : WbpOperationBase<WarrantyCard, WarrantyCardDetail>
{
	#region Constructors
    /// <summary>
    /// Chains to the id constructor with null, so a new card is created. The cursor column is set
    /// only after that constructor has built the grid, which is when colItem.Index can be read.
    /// </summary>
    public WarrantyCardPage() : this(null)
    {
        cursorAtColumn = colItem.Index;
    }
	/// <summary>
	/// A null id starts a new card. A non-null id loads the stored card, and
	/// OperationNotFoundException is thrown from ReInitializeForm when no card has that id.
	/// </summary>
	public WarrantyCardPage(Int64? o)
	{
        IntializeOperationUi(o);
    }
    #endregion

    #region Public/Settings
    public override string PageDescription { get { return StringResolver.ResolveString(-1291008144); } }
    public override string HelpFile { get { return StringResolver.ResolveString(-1291029625); } }
    /// <summary>
    /// The title is computed on first read and cached in pageTitle, so later state changes leave it
    /// unchanged unless pageTitle is cleared. A pending card takes priority over edit mode, and
    /// only edit mode with a loaded card includes the formatted operation number.
    /// </summary>
    public override string PageTitle
    {
        get
        {
            if (pageTitle == null)
            {
                if (operation is { State: OperationState.Pending })
                {
                    pageTitle = Translator.GetString(StringResolver.ResolveString(-1291029521));
                }
                else if (editMode && operation != null)
                {
                    pageTitle = String.Format(StringResolver.ResolveString(-1291023339), Translator.GetString(StringResolver.ResolveString(-1291029554)), operation.FormattedOperationNumber);
                }
                else
                {
                    pageTitle = Translator.GetString(StringResolver.ResolveString(-1291008144));
                }
            }

            return pageTitle;
        }
    }
    #endregion

    #region UI Initialization
    /// <summary>
    /// The support check runs after the form is fully loaded and returns nothing, so the page opens
    /// whatever the license status is.
    /// </summary>
    private void IntializeOperationUi(Int64? o)
    {
        Image imgIconPicture = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290975560));
        evbIcon.Add(imgIconPicture);
        imgIconPicture.Show();
        PartnerVisible = true;
        LocationVisible = true;
        UserVisible = true;
        DateVisible = true;
        ReInitializeForm(o);
        ValidateSupportStatusAtOpen();
    }
    /// <summary>
    /// The base reset runs first, then the operation is replaced. Grid setup and binding come last
    /// because they read operation.Details.
    /// </summary>
    protected override void ReInitializeForm(Int64? o)
    {
        base.ReInitializeForm(o);

        if (o != null)
        {
            operation = WarrantyCard.GetById(o.Value);
            if (operation == null)
            {
                // The header setters below would otherwise read fields from a null operation.
                throw new OperationNotFoundException();
            }

            SetPartnerName(operation.PartnerId);
            SetLocationName(operation.LocationId);
            SetUserName(operation.UserId);
            SetDate(operation.Date);
            SetNote();
            SetOperationTotalAndEditMode();
        }
        else
        {
            operation = new WarrantyCard();
            // A new card starts with one empty detail row so the grid has a row to edit. The user
            // and workstation ids are stamped from the current session, and the null-forgiving
            // operator assumes a user is logged in.
            operation.AddNewDetail();
            operation.LoggedUserId = BusinessDomain.LoggedInUser!.Id;
            operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;
            SetPartnerName();
            SetLocationName();
            SetUser(BusinessDomain.LoggedInUser);
            SetDate(BusinessDomain.Today);
            SetNote();
            SetOperationTotalAndNewMode();
        }

        InitializeGrid();
        BindGrid();
        LoadGridsAndPanelsState();
    }
    #endregion

    #region Grid Column Initialization
    /// <summary>
    /// These empty overrides do not call base, so the price, discount, serial, date and total
    /// columns are not set up on this page.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController o)
    {
    }
    protected override void InitializeSalePriceColumn(ColumnController o)
    {
    }
    protected override void InitializeDiscountColumn(ColumnController o)
    {
    }
    protected override void InitializeDiscountValueColumn(ColumnController o)
    {
    }
    protected override void InitializeLotNameColumn(ColumnController o)
    {
        Initialize(o);
    }
    protected override void InitializeDisabledLotNameColumn(ColumnController o)
    {
        Initialize(o);
    }
    /// <summary>
    /// Shared by the enabled and disabled lot column variants, so both end up editable. The cell is
    /// bound to a detail property selected by a resolved name, and the header text is translated.
    /// </summary>
    private void Initialize(ColumnController o)
    {
        base.InitializeLotNameColumn(o);
        colLot.ListCell.PropertyName = StringResolver.ResolveString(-1290997517);
        colLot.HeaderText = Translator.GetString(StringResolver.ResolveString(-1290997546));
        colLot.ListCell.IsEditable = true;
        colLot.ParentListView = grid;
    }
    /// <summary>
    /// Stores the typed text as the row's warranty serial number and always accepts it. When the
    /// value is unchanged the method returns early, so the split question is not asked again on
    /// every re-edit.
    /// </summary>
    protected override Boolean LotColumnEvaluate(CellPosition o, String s)
    {
        Int32 row = o.Row;
        WarrantyCardDetail d = operation!.Details[row];

        if (d.WarrantySerialNumber == s)
        {
            return true;
        }

        d.WarrantySerialNumber = s;

        // Splitting is offered only for unsaved details (DetailId below zero) with a quantity
        // above one. The message shows the quantity rounded up, so 2.5 is shown as 3.
        if (d.Quantity > 1 && d.DetailId < 0 && Message.ShowQuestionDialog(Translator.GetString(StringResolver.ResolveString(-1291029549)), String.Format(Translator.GetString(StringResolver.ResolveString(-1291029710)), Math.Ceiling(d.Quantity)), String.Empty, StringResolver.ResolveString(-1290936915), MessageButtons.YesNo) == ResponseType.Yes)
        {
            // The split runs later through SafeTimeout with zero delay rather than inside this
            // evaluate call.
            ComponentHelper.SafeTimeout(() =>
            {
                // Each pass inserts a clone with quantity 1 and a blank serial directly below the
                // row. Tracing quantity 3 with serial A: two blank rows are inserted and the
                // original keeps A with quantity 1. Tracing quantity 2.5: the values go 2.5, 1.5,
                // 0.5, so two clones are added and the original is left with 0.5.
                while (d.Quantity > 1)
                {
                    WarrantyCardDetail wecd = (WarrantyCardDetail)d.Clone();
                    wecd.Quantity = 1;
                    wecd.WarrantySerialNumber = String.Empty;
                    operation!.Details.Insert(row + 1, wecd);
                    d.Quantity--;
                }

                // Puts the editor on the first inserted row's lot cell, so the next serial can be
                // typed straight away.
                EditGridCell(row + 1, colLot.Index);
            }, 0);
        }

        return true;
    }
    protected override void InitializeSerialNumberColumn(ColumnController o)
    {
    }
    protected override void InitializeExpirationDateColumn(ColumnController o)
    {
    }

    protected override void InitializeProductionDateColumn(ColumnController o)
    {
    }
    protected override void InitializeLotLocationColumn(ColumnController o)
    {
        Initialize2(o);
    }
    protected override void InitializeDisabledLotLocationColumn(ColumnController o)
    {
        Initialize2(o);
    }
    private void Initialize2(ColumnController o)
    {
        base.InitializeLotLocationColumn(o);
        colLotLocation.ListCell.PropertyName = StringResolver.ResolveString(-1290997726);
        colLotLocation.HeaderText = Translator.GetString(StringResolver.ResolveString(-1290997705));
        colLotLocation.ListCell.IsEditable = true;
        colLotLocation.ParentListView = grid;
    }
    /// <summary>
    /// The period is stored as the raw text that was typed, without any parsing.
    /// </summary>
    protected override Boolean LotLocationColumnEvaluate(CellPosition o, String s)
    {
        operation!.Details[o.Row].Period = s;
        return true;
    }
    protected override void InitializeTotalColumn(ColumnController o)
    {
    }
    #endregion

    #region Operations Events
    /// <summary>
    /// Replaces all details with copies of another operation's details. Each copy gets DetailId -1
    /// so it counts as a new row. Its period is the configured default when that is not blank.
    /// Otherwise it is the formatted source expiration date, or the card date plus one year when
    /// the expiration date is missing or its year is 1 or less.
    /// </summary>
    protected override void LoadOperationDetails(Operation o)
    {
        operation!.Details.Clear();

        foreach (OperationDetail originalDetail in o.DetailsBase)
        {
            WarrantyCardDetail detail = new WarrantyCardDetail();
            detail.PopulateFrom(originalDetail, false);
            detail.DetailId = -1;

            String warranty = Configuration.Addin.DefaultWarrantyPeriod;

            if (String.IsNullOrWhiteSpace(warranty))
            {
                DateTime exp = (originalDetail.ExpirationDate == null || originalDetail.ExpirationDate.Value.Year <= 1) ? operation.Date.AddYears(1) : originalDetail.ExpirationDate!.Value;
                warranty = BusinessDomain.GetFormattedDate(exp);
            }

            detail.Period = warranty;

            operation.Details.Add(detail);
        }
    }
    protected override void OperationTotalHide()
    {
        lblTotalValue.Hide();
        lblTotal.Hide();
    }
    /// <summary>
    /// A zero total (per Number.IsZero) hides both the value and its caption, and the value text is
    /// only updated when the total is non-zero.
    /// </summary>
    protected override void SetOperationTotal()
    {
        Double total = operation!.TotalPlusVAT;
        Boolean show = !Number.IsZero(total);

        if (show)
        {
            lblTotalValue.SetText(Warehouse.Business.Entities.Currency.ToString(total, operation!.TotalsPriceType));
        }

        lblTotalValue.Visible = show;
        lblTotal.Visible = show;
    }
    /// <summary>
    /// Steps run in order: card validation, detail validation, a license check, then
    /// BeforeOperationSaved. Any failure returns without saving and leaves the page open. A missing
    /// license consumer instance fails the check, because the null-conditional gives null, which is
    /// not Ok.
    /// </summary>
    public override void OnOperationSave(Boolean askForConfirmation)
    {
        if (!OperationValidate(true))
        {
            return;
        }

        if (!OperationDetailsValidate(true, false, false))
        {
            return;
        }

        if (LicenseStatusConsumer.GetInstance()?.Status != LicenseConsumerStatus.Ok)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291030358)));
            return;
        }

        if (BeforeOperationSaved())
        {
            Boolean printIt = false;
            if (askForConfirmation)
            {
                Message confirmationDialog = editMode ? new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1291030311)), String.Empty, Translator.GetString(StringResolver.ResolveString(-1291024377)), StringResolver.ResolveString(-1290936915)) : new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1291030494)), String.Empty, Translator.GetString(StringResolver.ResolveString(-1291024316)), StringResolver.ResolveString(-1290936915));

                if (!TryAskForConfirmation(confirmationDialog))
                {
                    return;
                }
            }

            // If preparing or committing throws, the error is shown, price-rule data is cleared
            // from the details, and the page stays open for another attempt.
            try
            {
                PrepareOperationForSaving();
                CommitOperation();
            }
            catch (Exception exception)
            {
                MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291030523)), ErrorSeverity.Error, exception);
                ClearDetailsFromPriceRules(true);
                return;
            }

            if (PrinterHelper.IsPrintingAvailable())
            {
                // A stored state of Default or No both cause the question to be asked, while Yes
                // prints without asking. Remembering a No answer therefore still brings the
                // question back next time.
                AskDialogState askDialogState = BusinessDomain.AppConfiguration.GetPrintDocument<WarrantyCardDocument>();
                if ((askDialogState == AskDialogState.Default) || (askDialogState == AskDialogState.No))
                {
                    using MessageYesNoRemember question = new(Translator.GetString(StringResolver.ResolveString(-1291018356)), String.Empty, Translator.GetString(StringResolver.ResolveString(-1291030451)), StringResolver.ResolveString(-1290936915));
                    ResponseType result = question.Run();
                    if (result == ResponseType.Yes)
                    {
                        printIt = true;
                    }

                    if (question.RememberChoice)
                    {
                        BusinessDomain.AppConfiguration.SetPrintDocument<WarrantyCardDocument>(result == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
                    }
                }
                else
                {
                    if (askDialogState == AskDialogState.Yes)
                    {
                        printIt = true;
                    }
                }
            }

            // Printing also waits on WaitForPendingOperationCompletion. A print failure is only
            // reported and does not undo the committed save.
            if (printIt && WaitForPendingOperationCompletion())
            {
                try
                {
                    WarrantyCardDocument built = new WarrantyCardDocument(operation!);
                    FormHelper.PrintPreviewObject(built);
                }
                catch (Exception ex)
                {
                    MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291000332)), ErrorSeverity.Error, ex);
                }
            }

            // Reached whenever the commit succeeded, whether printing was skipped, done or failed.
            OnOperationSaved();
            OnPageClose();
        }
    }
    protected override void CommitOperation()
    {
        operation.Commit();
    }
    protected override Message GetAskSaveEditDialog()
    {
        return new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1291030311)), String.Empty, Translator.GetString(StringResolver.ResolveString(-1291024109)), StringResolver.ResolveString(-1290936915));
    }
    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1291030494)), String.Empty, Translator.GetString(StringResolver.ResolveString(-1291030109)), StringResolver.ResolveString(-1290936915));
    }
    protected override String GetNoValidRowsWarning()
    {
        return Translator.GetString(StringResolver.ResolveString(-1291030128));
    }
    /// <summary>
    /// Does nothing when feature flag 06 is already set or the license status is Ok. Otherwise it
    /// shows the error and sets the flag, so later opens skip the dialog for as long as the flag
    /// stays set.
    /// </summary>
    private static void ValidateSupportStatusAtOpen()
    {
        if (LicenseStatusConsumer.GetFeatureFlag06())
        {
            return;
        }

        if (LicenseStatusConsumer.GetInstance()?.Status == LicenseConsumerStatus.Ok)
        {
            return;
        }

        LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291030052)));
        LicenseStatusConsumer.SetFeatureFlag06(true);
    }
    #endregion
}
