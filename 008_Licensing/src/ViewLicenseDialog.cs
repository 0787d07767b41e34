/*
 * Shows the details of one license in a dialog loaded from a Glade file, with a red warning text
 * chosen from the license status. The constructor stores the license before calling Initialize,
 * because InitializeFormStrings reads _license. Optional dates hide their label pair when null.
 * User and company each show either a filled label or an entry. Dialog settings are not saved.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Res = Warehouse.Business.Resources.LicensingTexts;

internal sealed class ViewLicenseDialog : DialogBase
{
    protected override bool SaveDialogSettings => false;
    private readonly License _license;

    /// <summary>
    /// Fields marked [Widget] are bound by name to widgets in FrmLicense.glade when that file is
    /// loaded.
    /// </summary>
    [Widget] private Dialog dlgViewLicense;

    [Widget] private Alignment algLogo;
    [Widget] private Button btnClose;

    [Widget] private Label lblLicenseTypeValue;
    [Widget] private Label lblNumber;
    [Widget] private Label lblNumberValue;
    [Widget] private Label lblUser;
    [Widget] private Label lblUserValue;
    [Widget] private Entry txtUserValue;
    [Widget] private Label lblCompany;
    [Widget] private Label lblCompanyValue;
    [Widget] private Entry txtCompanyValue;
    [Widget] private Label lblIssuedAt;
    [Widget] private Label lblIssuedAtValue;
    [Widget] private Label lblUpdatesUntil;
    [Widget] private Label lblUpdatesUntilValue;
    [Widget] private Label lblValidFrom;
    [Widget] private Label lblValidFromValue;
    [Widget] private Label lblValidUntil;
    [Widget] private Label lblValidUntilValue;
    [Widget] private Label lblDistributor;
    [Widget] private Label lblDistributorValue;
    [Widget] private Alignment algWarning;

    public ViewLicenseDialog(License license)
    {
        _license = license;
        Initialize();
    }

    public override Dialog DialogControl => dlgViewLicense;
    public override string HelpFile => "WM.LicensingAndOnlineUpdates.html";

    protected override void InitializeForm()
    {
        // The Glade widgets must be loaded before anything below touches them.
        this.LoadLocalGlade("FrmLicense.glade");

        var img = FormHelper.LoadImage("warehousemanagerlogo.png");
        img.Show();
        algLogo.Add(img);

        btnClose.SetChildImage(FormHelper.LoadImage("exit.png"));

        dlgViewLicense.Icon = FormHelper.LoadLocalImage("licence.png").Pixbuf;
        dlgViewLicense.Title = Translator.GetString(Res.License);

        btnClose.Clicked += BtnCloseOnClick;

        base.InitializeForm();
        InitializeFormStrings();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        lblLicenseTypeValue.SetText(_license.Type);

        lblUser.SetText(Translator.GetString(Res.User));
        // Without a user name the value label is hidden and the entry stays; with one, the label
        // shows it and the entry is hidden. Company follows the same rule.
        if (string.IsNullOrEmpty(_license.User))
        {
            lblUserValue.Visible = false;
        }
        else
        {
            lblUserValue.SetText(_license.User);
            txtUserValue.Visible = false;
        }

        lblCompany.SetText(Translator.GetString(Res.Company));
        if (string.IsNullOrEmpty(_license.Company))
        {
            lblCompanyValue.Visible = false;
        }
        else
        {
            lblCompanyValue.SetText(_license.Company);
            txtCompanyValue.Visible = false;
        }

        lblDistributor.SetText(Translator.GetString(Res.Distributor));
        lblDistributorValue.SetText(_license.Distributer);

        lblIssuedAt.SetText(Translator.GetString(Res.IssuedAtXdatetime, "date"));
        // A missing issue date is shown as today's date.
        lblIssuedAtValue.SetText(BusinessDomain.GetFormattedDate(_license.IssuedDate ?? DateTime.Today));

        // The updates, valid-from and valid-until rows are each hidden as a label pair when their
        // value is null.
        if (_license.UpdatesUntil != null)
        {
            lblUpdatesUntil.SetText(Translator.GetString(Res.UpdatesUntil));
            lblUpdatesUntilValue.SetText(BusinessDomain.GetFormattedDate(_license.UpdatesUntil.Value));
        }
        else
        {
            lblUpdatesUntil.Visible = false;
            lblUpdatesUntilValue.Visible = false;
        }

        if (_license.ValidFrom != null)
        {
            lblValidFrom.SetText(Translator.GetString(Res.ValidFromXdatetime, "date"));
            // Times are converted to UTC before formatting.
            lblValidFromValue.SetText(BusinessDomain.GetFormattedDateTime(_license.ValidFrom.Value.ToUniversalTime()));
        }
        else
        {
            lblValidFrom.Visible = false;
            lblValidFromValue.Visible = false;
        }

        if (_license.ValidUntil != null)
        {
            lblValidUntil.SetText(Translator.GetString(Res.ValidUntilXdatetime, "date"));
            lblValidUntilValue.SetText(BusinessDomain.GetFormattedDateTime(_license.ValidUntil.Value.ToUniversalTime()));
        }
        else
        {
            lblValidUntil.Visible = false;
            lblValidUntilValue.Visible = false;
        }

        lblNumber.SetText(Translator.GetString(Res.LicenseCode));
        lblNumberValue.SetText(_license.Code);

        // Only a valid license within its limits hides the warning area. A valid online license
        // that exceeds a limit shows the text from GetLimitWarning instead.
        switch (_license.GetLicenseStatus())
        {
            case LicenseStatus.Valid:
                var limiterWarningMessage = _license.GetLimitWarning();
                if (!string.IsNullOrWhiteSpace(limiterWarningMessage))
                {
                    AddWarningMessage(limiterWarningMessage);
                    break;
                }

                algWarning.Visible = false;
                break;
            case LicenseStatus.OutdatedVersion:
                // Without an update date, one year from today is assumed. The year is passed as
                // two digits by subtracting 2000, so a year in this century gives its last two
                // digits.
                var value1 = _license.UpdatesUntil ?? DateTime.Today.AddYears(1);
                AddWarningMessage(string.Format(Translator.GetString(Res.YouCanOnlyUpdateXTo000XUntil0yy00mm00dd), DataHelper.ProductName, value1.Year - 2000, value1.Month, value1.Day));
                break;
            case LicenseStatus.Expired:
                AddWarningMessage(Translator.GetString(Res.YourLicenseHasExpired));
                break;
            case LicenseStatus.Immature:
                AddWarningMessage(Translator.GetString(Res.LicenseIsNotValid));
                break;
            case LicenseStatus.InvalidCode:
            case LicenseStatus.ValidationError:
                AddWarningMessage(Translator.GetString(Res.YouHaveMadeAMistakeWhenTypingTheLicenseCode));
                break;
            case LicenseStatus.ChallengeCodeMissing:
                // Component-specific challenge types get the trial prompt; all other types ask for
                // the code that was received.
                AddWarningMessage(_license.ChallengeCodeType == ChallengeCodeType.ComponentSpecific
                    ? Translator.GetString(Res.EnterAChallengeCodeToStartYourTrail)
                    : Translator.GetString(Res.EnterTheChallengeCodeYouHaveRecieved));
                break;
            case LicenseStatus.InvalidProduct:
                AddWarningMessage(string.Format(Translator.GetString(Res.ThisLicenseCanNotBeUsedWithTInfoproductPlural), DataHelper.ProductFullName));
                break;
            // UnsupportedChallengeType and any other unlisted status end up here.
            default:
                AddWarningMessage(Translator.GetString(Res.UnsupportedLicenseError));
                break;
        }

        btnClose.SetChildLabelText(Translator.GetString(Res.Close), false);
    }

    /// <summary>
    /// Each call adds a new red label to algWarning; the switch above makes at most one call each
    /// time the strings are filled.
    /// </summary>
    private void AddWarningMessage(string text)
    {
        var value = new WrapLabel
        {
            Markup = new PangoStyle
            {
                Color = Colors.Red,
                Size = PangoStyle.TextSize.Medium,
                Text = text
            }
        };

        value.Show();
        algWarning.Add(value);
    }

    private void BtnCloseOnClick(object sender, EventArgs e)
    {
        // Responding with Close ends the dialog's Run.
        dlgViewLicense.Respond(ResponseType.Close);
    }
}
