/*
 * Builds an editing page for one kiosk profile. The constructor loads the Glade layout, translates
 * the labels, fills the widgets from the KioskSettings it was given and wires the click handlers.
 * SaveProfile later writes the widget values and the chosen ids back onto that same object and
 * commits it. Partner, location, user, administrator users tag and payment type choices are held
 * in nullable id fields between the picker dialogs and the save, and their Update methods turn
 * each id into a button caption through the entity caches. The languages picker and the sub
 * dialogs skip that staging and are handed the live profile object. Remove and Copy raise events
 * for subscribers instead of changing any list themselves, and a separate VBox holds a small
 * preview of the title and current name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen.Kiosk;
using Message = Warehouse.Presentation.Dialogs.Message;

internal sealed partial class KioskProfilePage : EventBox
{
  /// <summary>
  /// The profile being edited. It is readonly, so the copy path, the sub dialogs and SaveProfile
  /// all work on this one object.
  /// </summary>
  readonly KioskSettings _kioskProfile;

  /// <summary>
  /// Name as it was when the page was built. SaveProfile compares the typed name with it to decide
  /// whether config records must be moved to a new name; it is not updated after a save.
  /// </summary>
  readonly string _originalName;

  /// <summary>
  /// Staged partner id, taken from the profile, changed by the picker and written back only in
  /// SaveProfile. Null means none chosen, which shows as a red Required caption.
  /// </summary>
  long? _operationPartnerId;

  /// <summary>
  /// Staged location id with the same life cycle as the partner id; null shows a red Required
  /// caption.
  /// </summary>
  long? _operationLocationId;

  /// <summary>
  /// Staged user id with the same life cycle as the partner id; null shows a red Required caption.
  /// </summary>
  long? _operationUserId;

  /// <summary>
  /// Staged administrator users tag id; null shows Any Tag.
  /// </summary>
  long? _administratorUsersTagId;

  /// <summary>
  /// Staged payment type id for finishing; null shows Optional.
  /// </summary>
  long? _finishPaymentTypeId;

  /// <summary>
  /// LoadLocalGlade binds this and the other [Widget] fields by name, so each field name must match
  /// a widget id in the layout; until then they are null.
  /// </summary>
  [Widget]
  Table tblKioskProfilePageRoot = null;

  [Widget]
  Label lblProfileName = null;

  [Widget]
  Entry txtProfileName = null;

  [Widget]
  Button btnCopyProfile = null;

  [Widget]
  Button btnRemoveProfile = null;

  [Widget]
  Label lblGeneralInfo = null;

  [Widget]
  Label lblLanguage = null;

  [Widget]
  ComboBox cboLanguage = null;

  [Widget]
  CheckButton chkShowLanguageSelection = null;

  [Widget]
  Button btnAvailableLanguages = null;

  [Widget]
  CheckButton chkShowWelcomeScreen = null;

  [Widget]
  Button btnCustomizeWelcomeScreen = null;

  [Widget]
  RadioButton rbnLightMode = null;

  [Widget]
  RadioButton rbnDarkMode = null;

  [Widget]
  Label lblOperation = null;

  [Widget]
  Label lblOperationDefaultPartner = null;

  [Widget]
  Button btnOperationDefaultPartner = null;

  [Widget]
  Label lblOperationLocation = null;

  [Widget]
  Button btnOperationLocation = null;

  [Widget]
  Label lblOperationUser = null;

  [Widget]
  Button btnOperationUser = null;

  [Widget]
  Label lblAdministratorUsersTag = null;

  [Widget]
  Button btnAdministratorUsersTag = null;

  [Widget]
  Alignment algAdministratorDescription = null;

  [Widget]
  Label lblAutoCancelAfterInactivity = null;

  [Widget]
  ComboBox cboAutoCancelAfterInactivity = null;

  [Widget]
  Label lblClient = null;

  [Widget]
  RadioButton rbnDontShowClientCardScreen = null;

  [Widget]
  RadioButton rbnShowClientCardScreenAfterWelcome = null;

  [Widget]
  RadioButton rbnShowClientCardScreenBeforePayment = null;

  [Widget]
  RadioButton rbnShowClientCardScreenAfterWelcomeAndBeforePayment = null;

  [Widget]
  CheckButton chkAllowManualCardEntry = null;

  [Widget]
  Button btnCustomizeClientCardScreen = null;

  [Widget]
  CheckButton chkAskForCardInSaleScreen = null;

  [Widget]
  Button btnCustomizeSaleScreenCardMessage = null;

  [Widget]
  Label lblFinishing = null;

  [Widget]
  RadioButton rbnFinishAsOrder = null;

  [Widget]
  Label lblProLicenseRequired = null;

  [Widget]
  RadioButton rbnFinishAsSaleWithCard = null;

  [Widget]
  Label lblFinishPaymentType = null;

  [Widget]
  Button btnFinishPaymentType = null;

  [Widget]
  Label lblDoubleProLicenseRequired = null;

  [Widget]
  CheckButton chkEnableWeightValidation = null;

  [Widget]
  Button btnWeightValidationSettings = null;

  [Widget]
  CheckButton chkAskForPaymentConfirmation = null;

  [Widget]
  CheckButton chkEnableAdvancesUse = null;

  [Widget]
  Label lblTripleProLicenseRequired = null;

  /// <summary>
  /// Second line of the preview, showing the typed profile name or Untitled; kept current by
  /// OnTextBoxChanged.
  /// </summary>
  readonly Label lblInfo;

  /// <summary>
  /// First line of the preview, visible only after SetNoticeVisible(true).
  /// </summary>
  readonly Label lblTitle;

  /// <summary>
  /// Preview container returned by GetPreviewWidget; it is not added to this page's own layout.
  /// </summary>
  readonly VBox _rootContainer;

  /// <summary>
  /// Page number stored for the caller; nothing in this class reads it except GetSelectedIndex.
  /// </summary>
  int _currentPageNumber;

  /// <summary>
  /// Raised by the Remove button. This class removes nothing itself and only notifies the handlers
  /// added through AddRemovedHandler.
  /// </summary>
  event EventHandler _backClicked;

  /// <summary>
  /// Raised with the newly committed copy once Copy succeeds.
  /// </summary>
  event EventHandler<KioskSettings> _kioskProfileAdded;

  /// <summary>
  /// Order matters here: the Glade load must come first because the widget fields are null until
  /// then, and lblInfo must exist before OnTextBoxChanged is called to seed the preview. Widgets
  /// are filled from the profile before their handlers are attached, and the sensitivity handlers
  /// are invoked once by hand so the first state matches the values.
  /// </summary>
  public KioskProfilePage(KioskSettings kioskProfile)
  {
    _kioskProfile = kioskProfile;

    _originalName = kioskProfile.Name;

    // Loading of GUI
    ComponentHelper.LoadLocalGlade(this, this.GetType().Name, nameof(tblKioskProfilePageRoot));

    // Only the root table from the layout is added to this EventBox.
    this.Add(tblKioskProfilePageRoot);

    _rootContainer = new VBox();

    lblTitle = new Label();
    _rootContainer.PackStart(lblTitle);

    // An empty 100 by 1 label acts as a spacer that also gives the preview a minimum width.
    _rootContainer.PackStart(new Label { WidthRequest = 100, HeightRequest = 1 }, false, false, 0);

    lblInfo = new Label();
    _rootContainer.PackStart(lblInfo);

    _rootContainer.ShowAll();

    // Hides the title until the caller asks for it; lblTitle must already exist at this point.
    SetNoticeVisible(false);

    // Setup GUI
    lblProfileName.SetText(Translator.GetString("Profile name") + ":");

    btnCopyProfile.SetChildLabelText(Translator.GetString("Copy this profile"), false);

    btnRemoveProfile.SetChildLabelText(Translator.GetString("Remove this profile"), false);

    lblGeneralInfo.SetText(Translator.GetString("General"));

    ((Button)rbnLightMode).Label = Translator.GetString("Light");
    ((Button)rbnDarkMode).Label = Translator.GetString("Dark");

    lblLanguage.SetText(Translator.GetString("Language") + ":");

    ((Button)chkShowLanguageSelection).Label = Translator.GetString("Show language selection");

    ((Button)chkShowWelcomeScreen).Label = Translator.GetString("Show welcome screen");

    btnCustomizeWelcomeScreen.SetChildLabelText(Translator.GetString("Customize"), false);

    lblOperation.SetText(Translator.GetString("Operation"));
    lblOperationDefaultPartner.SetText(Translator.GetString("Partner") + ":");
    lblOperationLocation.SetText(Translator.GetString("Location") + ":");
    lblOperationUser.SetText(Translator.GetString("User") + ":");
    lblAdministratorUsersTag.SetText(Translator.GetString("Administrator users tag") + ":");
    // The tag description is created in code and placed into the alignment reserved for it. It
    // needs an explicit Show because GTK widgets start hidden.
    var label =
      new WrapLabel
        {
          Markup =
            new PangoStyle
              {
                Size = PangoStyle.TextSize.Small,
                Text =
                  Translator.GetString("Users having this tag, will automatically get their own login credentials. Additionally, they will get administrator rights in the login dialog which will give access to advanced functions.")
                  + Environment.NewLine + string.Format(Translator.GetString("Select the profile selection button in the startup screen to still Disable kiosk mode in the {0} application on your device."), DataHelper.ProductName)
              }
        };
    label.Show();
    algAdministratorDescription.Add(label);

    lblAutoCancelAfterInactivity.SetText(Translator.GetString("Auto cancel after inactivity:"));

    lblClient.SetText(Translator.GetString("Client"));
    ((Button)rbnDontShowClientCardScreen).Label = Translator.GetString("Don't show the client card screen at all");
    ((Button)rbnShowClientCardScreenAfterWelcome).Label = Translator.GetString("Show the client card screen after the welcome screen ends");
    ((Button)rbnShowClientCardScreenBeforePayment).Label = Translator.GetString("Show the client card screen just before the payment");
    ((Button)rbnShowClientCardScreenAfterWelcomeAndBeforePayment).Label = Translator.GetString("Show the client card screen after the welcome screen ends and also just before the payment");
    ((Button)chkAllowManualCardEntry).Label = Translator.GetString("Allow the user to enter the card number manually");
    btnCustomizeClientCardScreen.SetChildLabelText(Translator.GetString("Customize"), false);

    ((Button)chkAskForCardInSaleScreen).Label = Translator.GetString("Ask for client card also while user is in front of the scale");
    btnCustomizeSaleScreenCardMessage.SetChildLabelText(Translator.GetString("Customize client card message"), false);

    // May be null. Each license label below treats null like unlicensed and is dark red, turning
    // dark green only when its own status is Licensed.
    var licenseConsumer = KioskFinishingLicense.GetInstance();
    const string finalizingOperationAs = "Finalizing the operation as:";
    lblFinishing.SetText(Translator.GetString(finalizingOperationAs));
    ((Button)rbnFinishAsOrder).Label = Translator.GetString("Finish operation as Order");
    // Colored by the order status, matching the Finish as Order option.
    lblProLicenseRequired.SetMarkup(
      new PangoStyle
      {
        Bold = true,
        Color = licenseConsumer != null && licenseConsumer.GetOrderStatus() == LicenseConsumerStatus.Licensed
        ? Colors.DarkGreen : Colors.DarkRed,
        Text = Translator.GetString("Pro license required")
      });
    ((Button)rbnFinishAsSaleWithCard).Label = Translator.GetString("Finish operation as Sale with card (Customer pays with card)");
    lblFinishPaymentType.SetText(Translator.GetString("Payment type:"));
    // Colored by the card status, matching the Sale with card option.
    lblDoubleProLicenseRequired.SetMarkup(
      new PangoStyle
      {
        Bold = true,
        Color = licenseConsumer != null && licenseConsumer.GetCardStatus() == LicenseConsumerStatus.Licensed
          ? Colors.DarkGreen : Colors.DarkRed,
        Text = Translator.GetString("Pro license required")
      });

    ((Button)chkEnableWeightValidation).Label = Translator.GetString("Enable weight validation");
    ((Button)chkAskForPaymentConfirmation).Label = Translator.GetString("Add a payment confirmation step");
    ((Button)chkEnableAdvancesUse).Label = Translator.GetString("Enable advances use");
    // Colored by the weight status, matching the weight validation option.
    lblTripleProLicenseRequired.SetMarkup(
      new PangoStyle
      {
        Bold = true,
        Color = licenseConsumer != null && licenseConsumer.GetWeightStatus() == LicenseConsumerStatus.Licensed
          ? Colors.DarkGreen : Colors.DarkRed,
        Text = Translator.GetString("Pro license required")
      });

    // Setup values
    txtProfileName.Text = kioskProfile.Name ?? string.Empty;
    txtProfileName.Changed += OnTextBoxChanged;
    // Called once with null arguments so the preview shows the initial name before any edit.
    OnTextBoxChanged(null, null);

    // After a Yes answer the profile is cloned, given Id -1 and the old name plus " Copy", for
    // example "Front" becomes "Front Copy", and committed. The clone takes the fields currently on
    // _kioskProfile, not unsaved widget values, except where a dialog has already written to the
    // object, such as the available languages.
    btnCopyProfile.Clicked += delegate
     {
       var yesNo = Message.ShowDialog(Translator.GetString("Do you want to copy these kiosk profile preferences to a new kiosk profile?"), "info", Translator.GetString("Copy kiosk profile"), "Copy", MessageButtons.YesNo);

       if (yesNo != ResponseType.Yes)
       {
         return;
       }

       var newKiosk = (KioskSettings)_kioskProfile.Clone();
       newKiosk.Id = -1;
       newKiosk.Name = _kioskProfile.Name + " Copy";
       newKiosk.CommitChanges();

       // Reassigns the config records stored under the original name for each listed sub key to
       // the copy's name, then hands the new object to the subscribers.
       ChangeKioskProfilePreferences(_kioskProfile.Name, newKiosk.Name);

       // Null-conditional, so a copy with no subscriber still completes.
       _kioskProfileAdded?.Invoke(this, newKiosk);
     };

    btnRemoveProfile.Clicked += btnRemoveProfile_Click;

    btnCustomizeWelcomeScreen.Clicked += btnCustomizeWelcomeScreen_Clicked;

    // Any mode other than Light selects Dark.
    if (kioskProfile.Mode == ScreenMode.Light)
    {
      ((ToggleButton)rbnLightMode).Active = true;
    }
    else
    {
      ((ToggleButton)rbnDarkMode).Active = true;
    }

    // The empty-string key stands for the system language. It comes first, and a null profile
    // language is mapped to it when the combo is loaded.
    var languages = new List<KeyValuePair<string, string>>
                {
                  new KeyValuePair<string, string>(string.Empty, Translator.GetString("Use system language", "Language"))
                };

    // Available locales follow, sorted by culture name and shown by their native name with a
    // capital first letter.
    languages.AddRange(BusinessDomain.GetAvailableLocales().OrderBy(l => l.Name).Select(l => new KeyValuePair<string, string>(l.Name, l.NativeName.ToFirstUpper())));

    cboLanguage.Load(languages, "Key", "Value", kioskProfile.Language ?? string.Empty);
    ((ToggleButton)chkShowLanguageSelection).Active = kioskProfile.ShowLanguageSelection;

    // Seeds the sensitivity of the languages button from the checkbox before the click handler is
    // attached.
    chkShowLanguageSelection_LanguageChange(null, null);
    ((Button)chkShowLanguageSelection).Clicked += chkShowLanguageSelection_LanguageChange;

    UpdateAvailableLanguages();
    // The chosen languages are written straight onto the profile instead of being staged, so they
    // change the object even if SaveProfile never runs. Cancel leaves them unchanged.
    btnAvailableLanguages.Clicked += delegate
      {
        using (var languagesToShow = new ChooseLanguages(_kioskProfile.AvailableLanguages))
        {
          if (languagesToShow.Run() != ResponseType.Ok) { return; }

          _kioskProfile.AvailableLanguages = languagesToShow.SelectedValues.ToArray();
          UpdateAvailableLanguages();
        }
      };

    ((ToggleButton)chkShowWelcomeScreen).Active = kioskProfile.ShowWelcomeScreen;

    // Each id is copied from the profile, the caption is refreshed, then the picker handler is
    // attached; the same pattern repeats for location, user and tag.
    _operationPartnerId = kioskProfile.DefaultPartnerId;
    UpdateOperationPartner();
    btnOperationDefaultPartner.Clicked += btnChoosePartner_Click;

    _operationLocationId = kioskProfile.LocationId;
    UpdateOperationLocation();
    btnOperationLocation.Clicked += btnChooseLocation_Click;

    _operationUserId = kioskProfile.UserId;
    UpdateOperationUser();
    btnOperationUser.Clicked += btnChooseUser_Click;

    _administratorUsersTagId = kioskProfile.AdministratorUsersTagId;
    UpdateAdministratorUsersTag();
    // Cancel or an empty selection clears the tag to null, which shows as Any Tag. Otherwise the
    // first selected tag is kept.
    btnAdministratorUsersTag.Clicked += delegate
      {
        using (var usersTag = new ChooseEditUsersTag(_administratorUsersTagId, true))
        {
          if (usersTag.Run() != ResponseType.Ok || usersTag.SelectedItems.Length <= 0)
          {
            _administratorUsersTagId = null;
          }
          else
          {
            _administratorUsersTagId = usersTag.SelectedItems[0].Id;
          }
        }

        UpdateAdministratorUsersTag();
      };

    // Keys are milliseconds that match their captions, for example 300000 ms is 5 minutes; -1
    // means never. The profile's stored value selects the matching entry.
    var inactivityTimeouts = new List<KeyValuePair<int, string>>
                            {
                              new KeyValuePair<int, string>(-1, Translator.GetString("Never")),
                              new KeyValuePair<int, string>(60000, Translator.GetString("After 1 minute")),
                              new KeyValuePair<int, string>(120000, Translator.GetString("After 2 minutes")),
                              new KeyValuePair<int, string>(180000, Translator.GetString("After 3 minutes")),
                              new KeyValuePair<int, string>(240000, Translator.GetString("After 4 minutes")),
                              new KeyValuePair<int, string>(300000, Translator.GetString("After 5 minutes")),
                              new KeyValuePair<int, string>(600000, Translator.GetString("After 10 minutes")),
                              new KeyValuePair<int, string>(1200000, Translator.GetString("After 20 minutes")),
                              new KeyValuePair<int, string>(1800000, Translator.GetString("After 30 minutes"))
                            };

    cboAutoCancelAfterInactivity.Load(inactivityTimeouts, "Key", "Value", kioskProfile.AutoCancelAfterInactivity);

    // The client card settings dialog works on the live profile; its response is ignored here.
    btnCustomizeClientCardScreen.Clicked += delegate
      {
        using (var messagePage = new ClientCardSettingsDialog(_kioskProfile))
        {
          messagePage.Run();
        }
      };

    // Any request type other than the three named ones, including Never, selects the don't-show
    // button, and SaveProfile maps that button back to Never.
    switch (kioskProfile.ClientCardRequest)
    {
      case ClientCardRequestType.AfterWelcome:
        ((ToggleButton)rbnShowClientCardScreenAfterWelcome).Active = true;
        break;
      case ClientCardRequestType.BeforePayment:
        ((ToggleButton)rbnShowClientCardScreenBeforePayment).Active = true;
        break;
      case ClientCardRequestType.AfterWelcomeAndBeforePayment:
        ((ToggleButton)rbnShowClientCardScreenAfterWelcomeAndBeforePayment).Active = true;
        break;
      default:
        ((ToggleButton)rbnDontShowClientCardScreen).Active = true;
        break;
    }

    ((ToggleButton)chkAllowManualCardEntry).Active = kioskProfile.AllowManualCardEntry;

    ((ToggleButton)chkAskForCardInSaleScreen).Active = kioskProfile.AskForCardInSaleScreen;
    // Sets the message button's sensitivity once before the handler is attached.
    chkAskForCardInSaleScreen_Clicked(null, null);
    ((Button)chkAskForCardInSaleScreen).Clicked += chkAskForCardInSaleScreen_Clicked;

    btnCustomizeSaleScreenCardMessage.Clicked += btnCustomizeSaleScreenCardMessage_Clicked;

    var finishAddChanges = kioskProfile.FinishOperationAs;
    // Only Order and SaleWithCard are handled. Any other stored value throws, and the page cannot
    // be constructed.
    switch (finishAddChanges)
    {
      case KioskFinishing.Order:
        ((ToggleButton)rbnFinishAsOrder).Active = true;
        break;
      case KioskFinishing.SaleWithCard:
        ((ToggleButton)rbnFinishAsSaleWithCard).Active = true;
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }

    _finishPaymentTypeId = kioskProfile.FinishPaymentTypeId;
    UpdateFinishPaymentType();
    btnFinishPaymentType.Clicked += btnChoosePaymentType_Click;

    ((ToggleButton)chkEnableWeightValidation).Active = kioskProfile.EnableWeightValidation;
    // Colors the settings button from the current scale and checkbox state. It is recomputed only
    // here and after the settings dialog closes.
    UpdateWeightValidationSettings();
    btnWeightValidationSettings.Clicked += btnWeightValidationSettings_Clicked;

    ((ToggleButton)chkAskForPaymentConfirmation).Active = kioskProfile.AskForPaymentConfirmation;
    ((ToggleButton)chkEnableAdvancesUse).Active = kioskProfile.EnableAdvancesUse;
  }

  #region Methods

  #region Logic

  /// <summary>
  /// Together with SetSelectedIndex this only stores and returns a page number for the caller.
  /// </summary>
  public int GetSelectedIndex()
  {
    return _currentPageNumber;
  }

  public void SetSelectedIndex(int pageNumber)
  {
    _currentPageNumber = pageNumber;
  }

  /// <summary>
  /// Returns the preview VBox built in the constructor, holding the title, the spacer and the name
  /// line.
  /// </summary>
  public Widget GetPreviewWidget()
  {
    return _rootContainer;
  }

  public KioskSettings GetProfile()
  {
    return _kioskProfile;
  }

  /// <summary>
  /// When shown, the title gets the small Kiosk Profile markup; when hidden, its text is also
  /// cleared.
  /// </summary>
  public void SetNoticeVisible(bool showTitle)
  {
    lblTitle.Visible = showTitle;

    if (showTitle)
    {
      lblTitle.Markup = new PangoStyle { Text = Translator.GetString("Kiosk Profile", "Kiosk"), Size = PangoStyle.TextSize.Small };
    }
    else
    {
      lblTitle.Text = string.Empty;
    }
  }

  /// <summary>
  /// These four methods only add or remove delegates: Removed maps to _backClicked and Copied maps
  /// to _kioskProfileAdded.
  /// </summary>
  public void AddRemovedHandler(EventHandler handler)
  {
    _backClicked += handler;
  }

  public void RemoveRemovedHandler(EventHandler handler)
  {
    _backClicked -= handler;
  }

  public void AddCopiedHandler(EventHandler<KioskSettings> profileAdded)
  {
    _kioskProfileAdded += profileAdded;
  }

  public void RemoveCopiedHandler(EventHandler<KioskSettings> profileAdded)
  {
    _kioskProfileAdded -= profileAdded;
  }

  #endregion

  #region GUI Events

  /// <summary>
  /// ConnectBefore makes GLib run this handler before the default handlers of the signal. A blank
  /// or whitespace-only name shows an italic Untitled instead of the text.
  /// </summary>
  [GLib.ConnectBefore]
  void OnTextBoxChanged(object sender, EventArgs e)
  {
    lblInfo.SetMarkup(!string.IsNullOrWhiteSpace(txtProfileName.Text)
      ? new PangoStyle { Text = txtProfileName.Text, Size = PangoStyle.TextSize.Large, Bold = true }
      : new PangoStyle { Text = Translator.GetString("Untitled"), Size = PangoStyle.TextSize.Large, Italic = true });
  }

  /// <summary>
  /// Reassigns the Kiosk config records under four sub keys, plus the Scales records under SubKey4,
  /// from one profile name to another; the copy path calls it.
  /// </summary>
  static void ChangeKioskProfilePreferences(string originalName, string newName)
  {
    ChangeCustomConfigProfile(ConfigurationSetting.Kiosk, originalName, newName, "SubKey1");
    ChangeCustomConfigProfile(ConfigurationSetting.Kiosk, originalName, newName, "SubKey2");
    ChangeCustomConfigProfile(ConfigurationSetting.Kiosk, originalName, newName, "SubKey3");
    ChangeCustomConfigProfile(ConfigurationSetting.Kiosk, originalName, newName, "SubKey4");
    ChangeCustomConfigProfile(ConfigurationSetting.Scales, originalName, newName, "SubKey4");
  }

  /// <summary>
  /// Fetches the config records for the base key, the original profile name and the optional key.
  /// It then sets each record's Profile to the new name and commits it separately. When the query
  /// returns no records, nothing changes.
  /// </summary>
  static void ChangeCustomConfigProfile(string baseKey, string originalSubKey, string newSubKey, string key = null)
  {
    var notPerUserCustomConfigs = CustomConfig.Get(baseKey, originalSubKey, key, null, null, null, true);

    foreach (var notPerUserCustomConfig in notPerUserCustomConfigs)
    {
      notPerUserCustomConfig.Profile = newSubKey;
      notPerUserCustomConfig.CommitChanges();
    }
  }

  /// <summary>
  /// Only notifies subscribers; with none, the click does nothing.
  /// </summary>
  void btnRemoveProfile_Click(object sender, EventArgs e)
  {
    _backClicked?.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// The languages button is enabled only while language selection is on.
  /// </summary>
  void chkShowLanguageSelection_LanguageChange(object sender, EventArgs e)
  {
    btnAvailableLanguages.Sensitive = chkShowLanguageSelection.Active;
  }

  /// <summary>
  /// Builds a map from locale name to display name. The caption is Use all available languages when
  /// the profile list is null or empty, and otherwise the display names of the listed codes joined
  /// by commas and passed through Trim(20, true). Codes that are not among the available locales
  /// are dropped, so a list holding only such codes shows an empty caption.
  /// </summary>
  void UpdateAvailableLanguages()
  {
    var cultures = BusinessDomain.GetAvailableLocales().ToDictionary(c => c.Name, c => c.DisplayName.ToFirstUpper());
    btnAvailableLanguages.SetChildLabelText(
      new PangoStyle
      {
        Bold = true,
        Text =
          !(_kioskProfile.AvailableLanguages?.Length > 0) ? Translator.GetString("Use all available languages", "Languages")
          : string.Join(", ", _kioskProfile.AvailableLanguages.Select(lang =>
            { return cultures.TryGetValue(lang, out var name) ? name : null; })
          .Where(name => name != null)).Trim(20, true)
      }
      , true
    );
  }

  /// <summary>
  /// Cancel or an empty selection sets the id to null, so closing the picker without choosing
  /// clears an earlier partner. Otherwise the first selected item is kept.
  /// </summary>
  void btnChoosePartner_Click(object sender, EventArgs e)
  {
    using (var operationPartner = new ChooseEditPartner(true, _operationPartnerId))
    {
      _operationPartnerId = operationPartner.Run() == ResponseType.Ok
                         && operationPartner.SelectedItems.Length > 0
                         ? (long?)operationPartner.SelectedItems[0].Id
                         : null;
    }

    UpdateOperationPartner();
  }

  /// <summary>
  /// Looks the id up in the partner cache. A null id and an id missing from the cache both give the
  /// red Required caption; otherwise the name is passed through Trim(20, true).
  /// </summary>
  void UpdateOperationPartner()
  {
    Partner operationPartner = null;
    if (_operationPartnerId.HasValue)
    {
      operationPartner = Partner.Cache.GetById(_operationPartnerId.Value);
    }

    btnOperationDefaultPartner.SetChildLabelText(operationPartner != null
                                 ? new PangoStyle
                                     {
                                       Bold = true,
                                       Text = operationPartner.Name.Trim(20, true)
                                     }
                                 : new PangoStyle
                                     {
                                       Bold = true,
                                       Text = Translator.GetString("Required", "Partner"),
                                       Color = Colors.Red
                                     },
      true);
  }

  /// <summary>
  /// Same picker rule as the partner: Cancel or an empty selection clears the location.
  /// </summary>
  void btnChooseLocation_Click(object sender, EventArgs e)
  {
    using (var operationLocation = new ChooseEditLocation(true, _operationLocationId, null))
    {
      _operationLocationId = operationLocation.Run() == ResponseType.Ok
                             && operationLocation.SelectedItems.Length > 0
                             ? (long?)operationLocation.SelectedItems[0].Id
                             : null;
    }

    UpdateOperationLocation();
  }

  /// <summary>
  /// A null or unknown location id gives the red Required caption.
  /// </summary>
  void UpdateOperationLocation()
  {
    Location operationLocation = null;
    if (_operationLocationId.HasValue)
    {
      operationLocation = Location.Cache.GetById(_operationLocationId.Value);
    }

    btnOperationLocation.SetChildLabelText(operationLocation != null
                                 ? new PangoStyle
                                     {
                                       Bold = true,
                                       Text = operationLocation.Name.Trim(20, true)
                                     }
                                 : new PangoStyle
                                     {
                                       Bold = true,
                                       Text = Translator.GetString("Required", "Location"),
                                       Color = Colors.Red
                                     },
      true);
  }

  /// <summary>
  /// Same picker rule as the partner: Cancel or an empty selection clears the user.
  /// </summary>
  void btnChooseUser_Click(object sender, EventArgs e)
  {
    using (var operationUser = new ChooseEditUser(true, _operationUserId))
    {
      _operationUserId = operationUser.Run() == ResponseType.Ok
                         && operationUser.SelectedItems.Length > 0
                          ? (long?)operationUser.SelectedItems[0].Id
                         : null;
    }

    UpdateOperationUser();
  }

  /// <summary>
  /// A null or unknown user id gives the red Required caption.
  /// </summary>
  void UpdateOperationUser()
  {
    User operationUser = null;
    if (_operationUserId.HasValue)
    {
      operationUser = User.Cache.GetById(_operationUserId.Value);
    }

    btnOperationUser.SetChildLabelText(operationUser != null
                                         ? new PangoStyle
                                             {
                                               Bold = true,
                                               Text = operationUser.Name.Trim(20, true)
                                             }
                                         : new PangoStyle
                                             {
                                               Bold = true,
                                               Text = Translator.GetString("Required", "User"),
                                               Color = Colors.Red
                                             },
      true);
  }

  /// <summary>
  /// The caption is red by default. It turns black only when the tag exists and at least one user
  /// fetched for it has a non-blank card number. A null or unknown tag shows Any Tag in red.
  /// </summary>
  void UpdateAdministratorUsersTag()
  {
    var color = Colors.Red;

    UsersTag administratorUsersTag = null;
    if (_administratorUsersTagId.HasValue)
    {
      administratorUsersTag = UsersTag.Cache.GetById(_administratorUsersTagId.Value);
    }

    if (administratorUsersTag != null)
    {
      var usersByGroups = User.GetAll(null, new[] { administratorUsersTag.Id });

      if (usersByGroups.Any(u => !string.IsNullOrWhiteSpace(u.CardNo)))
      {
        color = Colors.Black;
      }
    }

    btnAdministratorUsersTag.SetChildLabelText(
      new PangoStyle
        {
          Bold = true,
          Text = administratorUsersTag == null ? Translator.GetString("Any Tag") : administratorUsersTag.Name.Trim(20, true),
          Color = color
        },
      true);
  }

  /// <summary>
  /// The card message button is enabled only while asking for the card in the sale screen is on.
  /// </summary>
  void chkAskForCardInSaleScreen_Clicked(object sender, EventArgs e)
  {
    btnCustomizeSaleScreenCardMessage.Sensitive = chkAskForCardInSaleScreen.Active;
  }

  /// <summary>
  /// Same picker rule as the partner: Cancel or an empty selection clears the payment type.
  /// </summary>
  void btnChoosePaymentType_Click(object sender, EventArgs e)
  {
    using (var paymentType = new ChooseEditPaymentType(true, _finishPaymentTypeId))
    {
      _finishPaymentTypeId = paymentType.Run() == ResponseType.Ok
                    && paymentType.SelectedItems.Length > 0
                             ? (long?)paymentType.SelectedItems[0].Id
                    : null;
    }

    UpdateFinishPaymentType();
  }

  /// <summary>
  /// A missing payment type shows Optional, red while Sale with card is selected and black
  /// otherwise. The finishing radio buttons have no handler that calls this method, so the color
  /// reflects the selection at the last call.
  /// </summary>
  void UpdateFinishPaymentType()
  {
    PaymentType paymentType = null;
    if (_finishPaymentTypeId.HasValue)
    {
      paymentType = PaymentType.Cache.GetById(_finishPaymentTypeId.Value);
    }

    btnFinishPaymentType.SetChildLabelText(paymentType != null
                                ? new PangoStyle
                                    {
                                      Bold = true,
                                      Text = paymentType.Name.Trim(20, true)
                                    }
                                : new PangoStyle
                                    {
                                      Bold = true,
                                      Text = Translator.GetString("Optional", "PaymentType"),
                                      Color = ((ToggleButton)rbnFinishAsSaleWithCard).Active ? Colors.Red : Colors.Black
                                    },
      true);
  }

  /// <summary>
  /// The dialog gets the live profile. The caption is refreshed afterwards because it depends on
  /// the profile's ValidationScaleId.
  /// </summary>
  void btnWeightValidationSettings_Clicked(object sender, EventArgs e)
  {
    using (var weightSettings = new WeightValidationDialog(_kioskProfile))
    {
      weightSettings.Run();
    }

    UpdateWeightValidationSettings();
  }

  /// <summary>
  /// The caption is red only when the validation checkbox is on and either the profile has no
  /// ValidationScaleId or IsWeightMeasurementMissing returns false for that device; otherwise it is
  /// black. The checkbox has no handler that calls this method.
  /// </summary>
  void UpdateWeightValidationSettings()
  {
    var isValidationScale = false;
    if (_kioskProfile.ValidationScaleId.HasValue)
    {
      isValidationScale = KioskSettings.IsWeightMeasurementMissing(Device.GetById(_kioskProfile.ValidationScaleId.Value));
    }

    btnWeightValidationSettings.SetChildLabelText(
      new PangoStyle
        {
          Text = Translator.GetString("Weight Validation Settings"),
          Color = !isValidationScale && chkEnableWeightValidation.Active ?
                    Colors.Red : Colors.Black
        },
      true);
  }

  #endregion

  #region Validation

  /// <summary>
  /// With a blank name it shows an error, focuses the entry and returns false without touching the
  /// profile. Otherwise it moves config records on a rename, copies the widget values and staged
  /// ids onto the profile, commits it, reinitializes the finishing license and returns true.
  /// </summary>
  public bool SaveProfile()
  {
    if (string.IsNullOrWhiteSpace(txtProfileName.Text))
    {
      MessageError.ShowDialog("Type a name to this profile.", ErrorSeverity.Error, null, MessageButtons.OK);
      txtProfileName.GrabFocus();
      return false;
    }

    var newName = txtProfileName.Text;

    // Records are moved only when there was an original name and it differs from the new one, so a
    // profile that started without a name skips this. Unlike the copy path, no key argument is
    // passed here.
    if (!string.IsNullOrWhiteSpace(_originalName) && _originalName != newName)
    {
      ChangeCustomConfigProfile(ConfigurationSetting.Kiosk, _originalName, newName);
      ChangeCustomConfigProfile(ConfigurationSetting.Scales, _originalName, newName);
    }

    _kioskProfile.Name = newName;

    // The system-language entry stores an empty string rather than null.
    _kioskProfile.Language = (string)cboLanguage.GetSelectedValue();

    _kioskProfile.ShowLanguageSelection = ((ToggleButton)chkShowLanguageSelection).Active;

    _kioskProfile.ShowWelcomeScreen = ((ToggleButton)chkShowWelcomeScreen).Active;

    _kioskProfile.Mode = ((ToggleButton)rbnLightMode).Active
                           ? ScreenMode.Light
                           : ScreenMode.Dark;

    _kioskProfile.DefaultPartnerId = _operationPartnerId;

    _kioskProfile.LocationId = _operationLocationId;

    _kioskProfile.UserId = _operationUserId;

    _kioskProfile.AdministratorUsersTagId = _administratorUsersTagId;

    // Milliseconds from the inactivity list, or -1 for never.
    _kioskProfile.AutoCancelAfterInactivity = (int)cboAutoCancelAfterInactivity.GetSelectedValue();

    // The buttons are checked in order; if none of the three is active, the request is Never.
    if (((ToggleButton)rbnShowClientCardScreenAfterWelcome).Active)
    {
      _kioskProfile.ClientCardRequest = ClientCardRequestType.AfterWelcome;
    }
    else if (((ToggleButton)rbnShowClientCardScreenBeforePayment).Active)
    {
      _kioskProfile.ClientCardRequest = ClientCardRequestType.BeforePayment;
    }
    else if (((ToggleButton)rbnShowClientCardScreenAfterWelcomeAndBeforePayment).Active)
    {
      _kioskProfile.ClientCardRequest = ClientCardRequestType.AfterWelcomeAndBeforePayment;
    }
    else
    {
      _kioskProfile.ClientCardRequest = ClientCardRequestType.Never;
    }

    _kioskProfile.AllowManualCardEntry = ((ToggleButton)chkAllowManualCardEntry).Active;

    _kioskProfile.AskForCardInSaleScreen = ((ToggleButton)chkAskForCardInSaleScreen).Active;

    // If neither radio button is active, the previous FinishOperationAs is kept.
    if (((ToggleButton)rbnFinishAsOrder).Active)
    {
      _kioskProfile.FinishOperationAs = KioskFinishing.Order;
    }
    else if (((ToggleButton)rbnFinishAsSaleWithCard).Active)
    {
      _kioskProfile.FinishOperationAs = KioskFinishing.SaleWithCard;
    }

    _kioskProfile.FinishPaymentTypeId = _finishPaymentTypeId;

    _kioskProfile.EnableWeightValidation = ((ToggleButton)chkEnableWeightValidation).Active;

    _kioskProfile.AskForPaymentConfirmation = ((ToggleButton)chkAskForPaymentConfirmation).Active;

    _kioskProfile.EnableAdvancesUse = ((ToggleButton)chkEnableAdvancesUse).Active;

    // The assignments above only change the object in memory; this commit stores them.
    _kioskProfile.CommitChanges();

    KioskFinishingLicense.GetInstance().Reinit();

    return true;
  }

  #endregion

  /// <summary>
  /// The dialog gets the mode from the radio buttons as they are now, which can differ from the
  /// profile's saved mode before SaveProfile runs.
  /// </summary>
  void btnCustomizeWelcomeScreen_Clicked(object sender, EventArgs e)
  {
    // Show sub dialog
    using (var welcomeScreenPage = new Warehouse.TouchScreen.WelcomeScreenSettingsDialog(_kioskProfile, ((ToggleButton)rbnLightMode).Active ? ScreenMode.Light : ScreenMode.Dark))
    {
      welcomeScreenPage.Run();
    }
  }

  /// <summary>
  /// The sale screen card message dialog works on the live profile; its response is ignored.
  /// </summary>
  void btnCustomizeSaleScreenCardMessage_Clicked(object sender, EventArgs e)
  {
    // Show sub dialog
    using (var messagePage = new SaleScreenCardMessageDialog(_kioskProfile))
    {
      messagePage.Run();
    }
  }

  #endregion
}
