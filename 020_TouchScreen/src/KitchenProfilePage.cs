/*
 * Builds a settings page for one kitchen display profile from a Glade layout, loads the profile's
 * values into its widgets, and writes them back when SaveProfile is called. Filter choices for
 * users, locations and items are held in private fields by dialog handlers and copied into the
 * profile only on save, while renamed step names go into the profile at once. Three mutually
 * exclusive setup buttons choose a preset: Kitchen and Expo fix and lock the per-step checkboxes,
 * and Custom unlocks them and chains Display, Allow bump and Measure so each depends on the one
 * before. A separate small preview widget shows the profile name and an editing hint, and the
 * hosting code assigns a page index and subscribes to remove requests. The constructor's order of
 * wiring handlers and setting values matters, because setting Active on a toggle raises its
 * Toggled handlers when the state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

/// <summary>
/// An EventBox holding the loaded Glade tree, plus the private state that stages edits until
/// SaveProfile writes them into the profile.
/// </summary>
internal sealed class KitchenProfilePage : EventBox
{
    /// <summary>
    /// The profile being edited; the same instance is returned by GetProfile and updated in place
    /// by SaveProfile and ChangeStepName.
    /// </summary>
    private readonly OrderDisplaySettings _KitchenProfile;

    /// <summary>
    /// Staged values, copied from the profile in the constructor, changed by the button handlers,
    /// and written back only in SaveProfile. A null tag id means no tag is chosen, and a true
    /// Include flag makes the label show the any-group text whatever the id array holds.
    /// </summary>
    private bool _ShowOrdersFromLoggedInUser;
    private long? _SelectedUserTagId;
    private bool _IncludeAllLocationGroups;
    private long[] _SelectedLocationGroups;
    private long? _SelectedLocationTagId;
    private bool _IncludeAllItemGroups;
    private long[] _SelectedItemGroups;
    private long? _SelectedItemTagId;
    private long? _MeasureItemTagId;

    /// <summary>
    /// Glade binds each [Widget] field by name when the constructor calls LoadLocalGlade, replacing
    /// the null initializers.
    /// </summary>
    [Widget] private ScrolledWindow scwKitchenProfilePageRoot = null;
    [Widget] private Label          lblProfileName           = null;
    [Widget] private Entry          txtProfileName           = null;
    [Widget] private Button         btnRemoveProfile         = null;
    [Widget] private Label          lblFilter                = null;
    [Widget] private Label          lblShowOrdersFromUsers   = null;
    [Widget] private ToggleButton   btnShowOrdersFromLoggedInUser;
    [Widget] private Button         btnShowOrdersFromUserTags = null;
    [Widget] private Label          lblShowOrdersFromLocations = null;
    [Widget] private Button         btnShowOrdersFromLocationGroups = null;
    [Widget] private Button         btnShowOrdersFromLocationTags   = null;
    [Widget] private Label          lblShowItems             = null;
    [Widget] private Button         btnShowItemsFromGroups   = null;
    [Widget] private Button         btnShowItemsFromTags     = null;
    [Widget] private Label          lblOrderStatuses         = null;
    [Widget] private ToggleButton   btnKitchenSetup;
    [Widget] private ToggleButton   btnExpoSetup;
    [Widget] private ToggleButton   btnCustomSetup;
    [Widget] private CheckButton chkChangeAllStatusesTogether;
    [Widget] private Label       lblStepAvailable;
    [Widget] private Label       lblDisplayItem;
    [Widget] private Label       lblAllowBump;
    [Widget] private Label       lblMeasure;
    [Widget] private Alignment     algWaitingStatus;
    [Widget] private CheckButton   chkWaitingDisplay;
    [Widget] private CheckButton   chkWaitingAllowBump;
    [Widget] private CheckButton   chkWaitingMeasure;
    [Widget] private Alignment     algPreparingStatus;
    [Widget] private CheckButton   chkUsePreparingStep;
    [Widget] private CheckButton   chkPreparingDisplay;
    [Widget] private CheckButton   chkPreparingAllowBump;
    [Widget] private CheckButton   chkPreparingMeasure;
    [Widget] private Alignment     algReadyToServeStatus;
    [Widget] private CheckButton   chkUseReadyToServeStep;
    [Widget] private CheckButton   chkReadyToServeDisplay;
    [Widget] private CheckButton   chkReadyToServeAllowBump;
    [Widget] private CheckButton   chkReadyToServeMeasure;
    [Widget] private Alignment     algServedStatus;
    [Widget] private CheckButton   chkServedDisplay;
    [Widget] private Label  lblMeasureItems;
    [Widget] private Button btnMeasureItemsWithTags;
    [Widget] private Label       lblOrderView;
    [Widget] private Label       lblLanguage;
    [Widget] private ComboBox    cboLanguage;
    [Widget] private CheckButton chkShowRecipesWhenAvailable;
    [Widget] private CheckButton chkShowOrderNumbers;
    [Widget] private CheckButton chkShowLocationNames;
    [Widget] private CheckButton chkShowPartnerNames;
    [Widget] private CheckButton chkShowOperatorNames;
    [Widget] private CheckButton chkShowFinishedOrdersToo;
    [Widget] private ComboBox    cboFinishedOrdersMaxAge;
    [Widget] private CheckButton chkSplitOrderAdditions;
    [Widget] private Label       lblNotifications;
    [Widget] private CheckButton chkEnableYellowAlertAfter;
    [Widget] private ComboBox    cboYellowAlertAfter;
    [Widget] private CheckButton chkEnableRedAlertAfter;
    [Widget] private ComboBox    cboRedAlertAfter;
    [Widget] private CheckButton chkPlaySoundNotifications;

    /// <summary>
    /// Widgets of the preview VBox, which is built here but not packed into this page.
    /// </summary>
    private readonly Label _EditIndicator;
    private readonly Label _KitchenProfileLabelFormatter;
    private readonly VBox _RootWidget;

    /// <summary>
    /// Position set by the host through SetPageIndex; the class only returns it from GetPageIndex.
    /// </summary>
    private int _ProfileIndex;

    /// <summary>
    /// Chain of host handlers raised when the Remove Profile button is clicked.
    /// </summary>
    private EventHandler _RemoveProfile;
    /// <summary>
    /// Re-entrancy guard for btnGenericStatusSetup_Toggled: while it is true, the Toggled events
    /// raised by switching the other setup buttons off return at once.
    /// </summary>
    private bool _RefreshingFlags;

    public KitchenProfilePage(OrderDisplaySettings KitchenProfile)
    {
        _KitchenProfile = KitchenProfile;
        
		// Loads the Glade subtree rooted at scwKitchenProfilePageRoot; every widget field used
		// below needs this call to run first.
		ComponentHelper.LoadLocalGlade(this, "widgets.glade.KitchenProfilePage.glade", "scwKitchenProfilePageRoot");
		Add(scwKitchenProfilePageRoot);
        
        #region Load Indicator and Root

        // The preview tree is separate from this page; GetPreviewWidget hands it to a caller to
        // place.
        _RootWidget = new VBox();

        _EditIndicator = new Label();
        _RootWidget.PackStart(_EditIndicator);

        // A 1-pixel-high label 100 pixels wide acts as a spacer that gives the preview a minimum
        // width.
        _RootWidget.PackStart(new Label { WidthRequest = 100, HeightRequest = 1 }, false, false, 0);

        _KitchenProfileLabelFormatter = new Label();
        _RootWidget.PackStart(_KitchenProfileLabelFormatter);

        // ShowAll also makes the indicator visible, so SetHintVisible(false) has to come after it
        // to hide the hint.
        _RootWidget.ShowAll();

        SetHintVisible(false);
        #endregion

        #region Load texts
        lblProfileName.SetText(Translator.GetString("Profile name"));

		btnRemoveProfile.SetChildLabelText(Translator.GetString("Remove Profile"), false);
        
        lblFilter.SetText(Translator.GetString("Filter"));
        lblShowOrdersFromUsers.SetText(Translator.GetString("Show Orders from Users"));
        lblShowOrdersFromLocations.SetText(Translator.GetString("Show Orders from Locations"));
        lblShowItems.SetText(Translator.GetString("Show Items"));
        
        lblOrderStatuses.SetText(Translator.GetString("Order Statuses"));
		btnKitchenSetup.Label = Translator.GetString("Kitchen Setup");
		btnKitchenSetup.TooltipText = Translator.GetString("Gets all available Physical Steps");
		btnExpoSetup.Label = Translator.GetString("Expo Setup");
		btnExpoSetup.TooltipText = Translator.GetString("Gets all available Digital Steps");
		btnCustomSetup.Label = Translator.GetString("Custom Setup");
        chkChangeAllStatusesTogether.Label = Translator.GetString("Change all status together");
        
        lblStepAvailable.SetText(Translator.GetString("Step available"));
        lblDisplayItem.SetText(Translator.GetString("Display item"));
        lblAllowBump.SetText(Translator.GetString("Allow bump"));
        lblMeasure.SetText(Translator.GetString("Measure"));

        // Each step title is a RenameableField tagged with its OrderStatus under ST.EnumId, which
        // ChangeStepName reads back to know which status to rename.
        algWaitingStatus.Add(
            new RenameableField(KitchenProfile.GetStatusDisplayText(OrderStatus.Waiting)).SetData(ST.EnumId, OrderStatus.Waiting).SetOnClick(this.ChangeStepName));

        algPreparingStatus.Add(
            new RenameableField(KitchenProfile.GetStatusDisplayText(OrderStatus.Preparing)).SetData(ST.EnumId, OrderStatus.Preparing).SetOnClick(this.ChangeStepName));

        algReadyToServeStatus.Add(
            new RenameableField(KitchenProfile.GetStatusDisplayText(OrderStatus.ReadyToServe)).SetData(ST.EnumId, OrderStatus.ReadyToServe)
                                                         .SetOnClick(this.ChangeStepName));

        algServedStatus.Add(
            new RenameableField(KitchenProfile.GetStatusDisplayText(OrderStatus.Served)).SetData(ST.EnumId, OrderStatus.Served).SetOnClick(this.ChangeStepName));

        lblMeasureItems.SetText(Translator.GetString("When performing measures"));
        
        lblOrderView.SetText(Translator.GetString("Order View"));
        lblLanguage.SetText(Translator.GetString("Language"));
        chkShowRecipesWhenAvailable.Label = Translator.GetString("Show recipes button when it has contents");
        chkShowOrderNumbers.Label = Translator.GetString("Show order numbers");
        chkShowLocationNames.Label = Translator.GetString("Show location names");
        chkShowPartnerNames.Label = Translator.GetString("Show partner names");
        chkShowOperatorNames.Label = Translator.GetString("Show operator names");
        chkShowFinishedOrdersToo.Label = Translator.GetString("Show finished orders");
        chkSplitOrderAdditions.Label = Translator.GetString("Separate order contents");
        
        lblNotifications.SetText(Translator.GetString("Notifications"));
        chkEnableYellowAlertAfter.Label = Translator.GetString("Enable yellow alert after");
        chkEnableRedAlertAfter.Label = Translator.GetString("Enable red alert after");
        chkPlaySoundNotifications.Label = Translator.GetString("Play sound when new orders arrive");
        #endregion

        #region Load Configurations
        // Name.
        txtProfileName.Text = _KitchenProfile.Name ?? string.Empty;
        
        // Calling the handler once with null arguments fills the preview name label before any
        // typing happens.
        txtProfileName.Changed += ProfileNameChanged;
        ProfileNameChanged(null, null);
        
        // Remove Profile.
        btnRemoveProfile.Clicked += RemoveProfile;
        
        // Show orders.
        _ShowOrdersFromLoggedInUser = _KitchenProfile.LoggedInUserOnly;
        // Active is set before the Toggled handler is attached, because the handler flips
        // _ShowOrdersFromLoggedInUser instead of reading Active; attaching it first would invert
        // the loaded value whenever the state changed.
        UpdateShowOrdersFromLoggedInUser();
        
        btnShowOrdersFromLoggedInUser.Active = _ShowOrdersFromLoggedInUser;
        btnShowOrdersFromLoggedInUser.Toggled += btnShowOrdersFromLoggedInUser_Toggled;

        // User tag.
        _SelectedUserTagId = _KitchenProfile.SelectedUserTagId;
        UpdateShowOrdersFromUserTagsText();

        btnShowOrdersFromUserTags.Clicked += btnShowOrdersFromUserTags_Clicked;

        // Show order from location group
        _IncludeAllLocationGroups = _KitchenProfile.IncludeAllLocationGroups;
        _SelectedLocationGroups = _KitchenProfile.SelectedLocationGroups;
        UpdateShowOrderFromLocationGroupsText();

        btnShowOrdersFromLocationGroups.Clicked += btnShowOrdersFromLocationGroups_Clicked;

        // Location tag.
        _SelectedLocationTagId = _KitchenProfile.SelectedLocationTagId;
        UpdateShowOrdersFromLocationTagsText();

        btnShowOrdersFromLocationTags.Clicked += btnShowOrdersFromLocationTags_Clicked;

        // Show items from groups.
        _IncludeAllItemGroups = _KitchenProfile.IncludeAllItemGroups;
        _SelectedItemGroups = _KitchenProfile.SelectedItemGroups;
        UpdateShowItemsFromGroupsText();

        btnShowItemsFromGroups.Clicked += btnShowItemsFromGroups_Clicked;

        // Item tag.
        _SelectedItemTagId = _KitchenProfile.SelectedItemTagId;
        UpdateShowItemsFromTagsText();

        btnShowItemsFromTags.Clicked += btnShowItemsFromTags_Clicked;

        // Order status view.
        btnKitchenSetup.Toggled += btnGenericStatusSetup_Toggled;
        btnExpoSetup.Toggled += btnGenericStatusSetup_Toggled;
        btnCustomSetup.Toggled += btnGenericStatusSetup_Toggled;

        // Activating a button here raises the shared handler, which runs
        // ApplyPresetForGenericStatus before the per-step handlers below are attached and before
        // the saved step flags overwrite the checkboxes.
        if (_KitchenProfile.OrderStatusView == OrderStatusViewMode.Kitchen)
            btnKitchenSetup.Active = true;

        else if (_KitchenProfile.OrderStatusView == OrderStatusViewMode.Expo)
            btnExpoSetup.Active = true;

        else
            btnCustomSetup.Active = true;

        // Status of orders.
        chkChangeAllStatusesTogether.Active = _KitchenProfile.ChangeAllStatusesTogether;

        // Handlers are attached before the saved values are assigned, so each assignment that
        // changes a checkbox also updates the Sensitive state of the checkbox that depends on it.
        chkWaitingDisplay.Toggled += OnDisplayWithWaitingStatusToggled;
        chkWaitingAllowBump.Toggled += OnAllowBumpWithWaitingStatusToggled;
        chkUsePreparingStep.Toggled += OnUsePreparingStatusToggled;
        chkPreparingDisplay.Toggled += OnDisplayWithPreparingStatusToggled;
        chkPreparingAllowBump.Toggled += OnAllowBumpWithPreparingStatusToggled;
        chkUseReadyToServeStep.Toggled += OnUseReadyToServeStatusToggled;
        chkReadyToServeDisplay.Toggled += OnDisplayWithReadyToServeStatusToggled;
        chkReadyToServeAllowBump.Toggled += OnAllowBumpWithReadyToServeStatusToggled;
        

        chkWaitingDisplay.Active = _KitchenProfile.DisplayWithWaitingStatus;
        chkWaitingAllowBump.Active = _KitchenProfile.AllowBumpWithWaitingStatus;
        chkWaitingMeasure.Active = _KitchenProfile.MeasureWithWaitingStatus;

        // The use-step box is set before the Preparing flags because toggling it reruns the
        // preset, which can overwrite those flags; the ready-to-serve step below is loaded in the
        // same order.
        chkUsePreparingStep.Active = _KitchenProfile.UsePreparingStep;
        chkPreparingDisplay.Active = _KitchenProfile.DisplayWithPreparingStatus;
        chkPreparingAllowBump.Active = _KitchenProfile.AllowBumpWithPreparingStatus;
        chkPreparingMeasure.Active = _KitchenProfile.MeasureWithStartedPreparingStatus;

        chkUseReadyToServeStep.Active = _KitchenProfile.UseReadyToServeStep;
        chkReadyToServeDisplay.Active = _KitchenProfile.DisplayWithReadyToServeStatus;
        chkReadyToServeAllowBump.Active = _KitchenProfile.AllowBumpWithReadyToServeStatus;
        chkReadyToServeMeasure.Active = _KitchenProfile.MeasureWithReadyToServeStatus;

        chkServedDisplay.Active = _KitchenProfile.DisplayWithServedStatus;

        // Measure tag.
        _MeasureItemTagId = _KitchenProfile.MeasureItemTagId;
        UpdateMeasureItemTagsText();
        btnMeasureItemsWithTags.Clicked += btnMeasureItemsWithTags_Clicked;

        // Visualization mode.
        chkShowRecipesWhenAvailable.Active = _KitchenProfile.ShowRecipeButton;
        chkShowOrderNumbers.Active = _KitchenProfile.ShowOrderNumber;
        chkShowLocationNames.Active = _KitchenProfile.ShowLocation;
        chkShowPartnerNames.Active = _KitchenProfile.ShowClientName;
        chkShowOperatorNames.Active = _KitchenProfile.ShowOperator;
        chkShowFinishedOrdersToo.Active = _KitchenProfile.ShowFinishedOrdersToo;
        chkSplitOrderAdditions.Active = _KitchenProfile.SplitOrderAdditions;

        // Language.
        var locales = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, Translator.GetString("Kitchen Default")) };
        // Installed locales are sorted by Name and shown by their native name with the first
        // letter upper-cased, with the Name as the stored key.
        locales.AddRange(
            ComponentHelper.GetAvailableLocales(BusinessDomain.AppConfiguration.LocalePackageFileName, StoragePaths.LocaleFolder)
                          .OrderBy(locale => locale.Name)
                          .Select(locale => new KeyValuePair<string, string>(locale.Name, locale.NativeName.ToFirstUpper())));
        this.cboLanguage.Load(locales, "Key", "Value", _KitchenProfile.Language ?? string.Empty);
        
        // Max age.
        var availableMinutes = new Dictionary<int, string>
        {
            { 30, string.Format(Translator.GetString("{0}(min)"), 30) },
            { 60, string.Format(Translator.GetString("{0}(min)"), 60) },
            { 90, string.Format(Translator.GetString("{0}(min)"), 90) },
            { 120, string.Format(Translator.GetString("{0}(min)"), 120) },
        };
        
        this.cboFinishedOrdersMaxAge.Load(availableMinutes, "Key", "Value", _KitchenProfile.FinishedOrdersMaxAge);
        
        // Active is set before the handler is attached, so the handler is then called directly to
        // set the combo's sensitivity to match.
        chkEnableYellowAlertAfter.Active = _KitchenProfile.EnableYellowAlert;
        chkEnableYellowAlertAfter.Toggled += chkEnableYellowAlert_Toggled;
        chkEnableYellowAlert_Toggled(null, null);

        chkEnableRedAlertAfter.Active = _KitchenProfile.EnableRedAlert;
        chkEnableRedAlertAfter.Toggled += chkEnableRedAlert_Toggled;
        chkEnableRedAlert_Toggled(null, null);
        
        // Keys are minutes, while the profile stores alert delays in milliseconds.
        var alertAfter = new Dictionary<int, string>
        {
            { 1, string.Format(Translator.GetString("{0}(min)"), 1) },
            { 2, string.Format(Translator.GetString("{0}(min)"), 2) },
            { 3, string.Format(Translator.GetString("{0}(min)"), 3) },
            { 4, string.Format(Translator.GetString("{0}(min)"), 4) },
            { 5, string.Format(Translator.GetString("{0}(min)"), 5) },
            { 10, string.Format(Translator.GetString("{0}(min)"), 10) },
            { 15, string.Format(Translator.GetString("{0}(min)"), 15) },
            { 20, string.Format(Translator.GetString("{0}(min)"), 20) },
            { 30, string.Format(Translator.GetString("{0}(min)"), 30) },
        };
        
        // Dividing by 60000 turns the stored milliseconds into the minute keys: a stored 300000
        // selects the 5 (min) entry. SaveProfile multiplies back by 60 * 1000.
        cboYellowAlertAfter.Load(alertAfter, "Key", "Value", _KitchenProfile.YellowAlertAfter / 60000);
        cboRedAlertAfter.Load(alertAfter, "Key", "Value", _KitchenProfile.RedAlertAfter / 60000);
        chkPlaySoundNotifications.Active = _KitchenProfile.PlaySoundNotifications;
        #endregion
    }

    public int GetPageIndex()
    {
        return _ProfileIndex;
    }

    public void SetPageIndex(int index)
    {
        _ProfileIndex = index;
    }

    /// <summary>
    /// Returns the preview VBox, which this page never packs, so the caller can place it elsewhere.
    /// </summary>
    public Widget GetPreviewWidget()
    {
        return _RootWidget;
    }

    public OrderDisplaySettings GetProfile()
    {
        return _KitchenProfile;
    }

    /// <summary>
    /// Shows or hides the editing hint in the preview; when hiding, the text is also cleared.
    /// </summary>
    public void SetHintVisible(bool visible)
    {
        _EditIndicator.Visible = visible;
        if (visible)
            _EditIndicator.Markup = new PangoStyle
                {
                    Text = Translator.GetString("You are editing this profile."),
                    Size = PangoStyle.TextSize.Small
                };
        else
            _EditIndicator.Text = string.Empty;
    }

    /// <summary>
    /// Adds a handler to the chain raised by RemoveProfile; a handler added twice runs twice.
    /// </summary>
    public void SubscribeRemoveRequested(EventHandler onClick)
    {
        if (_RemoveProfile == null) _RemoveProfile = onClick;
        else _RemoveProfile += onClick;
    }

    /// <summary>
    /// Removes a handler from the chain; with no handlers there is nothing to remove and the call
    /// returns.
    /// </summary>
    public void UnsubscribeRemoveRequested(EventHandler onClick)
    {
        if (_RemoveProfile == null) return;

        _RemoveProfile -= onClick;
    }

    /// <summary>
    /// Handles a click on a step title. The status comes from the field's ST.EnumId data, and the
    /// prompt shows its current display text and is prefilled with its custom name. Only on OK is
    /// the new name written straight into the profile, not staged like the filters, and the field's
    /// markup refreshed from GetStatusDisplayText.
    /// </summary>
    private void ChangeStepName(object sender, EventArgs e)
    {
        var frmField = (RenameableField)sender;
        var status = (OrderStatus)frmField.Data[ST.EnumId];
        
        using (var messageEntry = new MessageEntry(
            string.Format(Translator.GetString("Rename '{0}' order status to:"), _KitchenProfile.GetStatusDisplayText(status)),
            "Rename order status", Translator.GetString("Confirm")))
        {
            messageEntry.Text = _KitchenProfile.GetStatusCustomName(status);

            if (messageEntry.Run() != ResponseType.Ok)
                return;
            
            _KitchenProfile.SetStatusCustomName(status, messageEntry.Text);
            frmField.Markup = _KitchenProfile.GetStatusDisplayText(status);
        }
    }

    /// <summary>
    /// ConnectBefore makes GTK# run this ahead of the entry's default Changed handling. The preview
    /// shows the name in bold, or an italic (Undefined) placeholder when the text is empty or only
    /// whitespace.
    /// </summary>
    [GLib.ConnectBefore]
    private void ProfileNameChanged(object sender, EventArgs e)
    {
        _KitchenProfileLabelFormatter.SetMarkup(!string.IsNullOrWhiteSpace(txtProfileName.Text)
            ? new PangoStyle
            {
                Text = txtProfileName.Text,
                Size = PangoStyle.TextSize.Normal,
                Bold = true
            }
            : new PangoStyle
            {
                Text = Translator.GetString("(Undefined)"),
                Size = PangoStyle.TextSize.Normal,
                Italic = true
            });
    }

    /// <summary>
    /// Forwards the click to the host handlers with this page, not the button, as sender; with no
    /// handlers it does nothing.
    /// </summary>
    void RemoveProfile(object sender, EventArgs e)
    {
        if (_RemoveProfile == null) return;
        _RemoveProfile(this, EventArgs.Empty);
    }

    /// <summary>
    /// Flips the staged flag on every toggle and relabels the button Yes in bold or No.
    /// </summary>
    void btnShowOrdersFromLoggedInUser_Toggled(object sender, EventArgs e)
    {
        _ShowOrdersFromLoggedInUser = !_ShowOrdersFromLoggedInUser;
        UpdateShowOrdersFromLoggedInUser();
    }

    private void UpdateShowOrdersFromLoggedInUser()
    {
        btnShowOrdersFromLoggedInUser.SetChildLabelText(_ShowOrdersFromLoggedInUser 
            ? (string)new PangoStyle(Translator.GetString("Yes"), true) { Bold = true } 
            : Translator.GetString("No"), true);
    }
    
    /// <summary>
    /// Opens the user tag chooser; OK with at least one selection stores the first item's id, while
    /// Cancel or an empty selection sets the id to null, so the label falls back to the default
    /// text.
    /// </summary>
    void btnShowOrdersFromUserTags_Clicked(object sender, EventArgs e)
    {
        using (var response = new ChooseEditUsersTag(true, string.Empty))
        {
            _SelectedUserTagId = response.Run() == ResponseType.Ok &&
                              response.SelectedItems.Length > 0
                                 ? response.SelectedItems[0].Id
                                 : (long?)null;
        }
        
        UpdateShowOrdersFromUserTagsText();
    }

    /// <summary>
    /// Resolves the staged id through UsersTag.Cache; a null id, or a lookup that yields null,
    /// shows the default text, otherwise the tag name passed through Trim(20, true) in bold.
    /// </summary>
    private void UpdateShowOrdersFromUserTagsText()
    {
        UsersTag selectedTag = null;
        if(_SelectedUserTagId.HasValue)
        {
            selectedTag = UsersTag.Cache.GetById(_SelectedUserTagId.Value);
        }

        btnShowOrdersFromUserTags.SetChildLabelText(selectedTag == null
            ? Translator.GetString("Any user")
            : (string)new PangoStyle(selectedTag.Name.Trim(20, true), true) { Bold = true }, true);
    }

    /// <summary>
    /// Opens the group chooser with the current ids and all-groups flag. On Cancel it returns
    /// before touching the staged values, unlike the tag pickers, which clear theirs.
    /// </summary>
    void btnShowOrdersFromLocationGroups_Clicked(object sender, EventArgs e)
    {
        using (var chooser = new ChooseEditLocationsGroup(_SelectedLocationGroups, true, true))
        {
            chooser.AllGroupsSelected = _IncludeAllLocationGroups;
            if (chooser.Run() != ResponseType.Ok)
                return;

            _SelectedLocationGroups = chooser.GetEnabledGroupIds();
            _IncludeAllLocationGroups = chooser.AllGroupsSelected;
        }

        UpdateShowOrderFromLocationGroupsText();
    }

    /// <summary>
    /// Label priority: the all-groups flag comes first, then an empty id array shows a prompt, and
    /// otherwise the names of the ids found in LocationsGroup.Cache are joined with commas. Ids not
    /// found are skipped, and the joined text is passed through Trim(20, true) and bolded. Example:
    /// ids {3, 7} where only 3 resolves, to a group named Bar, give the label Bar.
    /// </summary>
    private void UpdateShowOrderFromLocationGroupsText()
    {
        if (_IncludeAllLocationGroups)
        {
            btnShowOrdersFromLocationGroups.SetChildLabelText(Translator.GetString("Any location group"), false);
            return;
        }

        if (_SelectedLocationGroups.Length == 0)
        {
            btnShowOrdersFromLocationGroups.SetChildLabelText(Translator.GetString("Select location groups"), false);
            return;
        }

        btnShowOrdersFromLocationGroups.SetChildLabelText(
                        (string)new PangoStyle(string.Join(", ",
                            _SelectedLocationGroups.Select(id => LocationsGroup.Cache.GetById(id))
                                   .Where(it => it != null)
                                   .Select(it => it.Name))
                                   .Trim(20,true), true) { Bold = true }, true
                );

    }
    
    /// <summary>
    /// Same pattern as the user tag picker, for location tags: Cancel or no selection clears the
    /// staged id.
    /// </summary>
    void btnShowOrdersFromLocationTags_Clicked(object sender, EventArgs e)
    {
        using (var response = new ChooseEditLocationsTag(true, string.Empty))
        {
            _SelectedLocationTagId = response.Run() == ResponseType.Ok &&
                              response.SelectedItems.Length > 0
                                 ? response.SelectedItems[0].Id
                                 : (long?)null;
        }

        UpdateShowOrdersFromLocationTagsText();
    }

    /// <summary>
    /// Resolves the location tag through LocationsTag.Cache with the same fallback and bold trimmed
    /// name as the user tag label.
    /// </summary>
    private void UpdateShowOrdersFromLocationTagsText()
    {
        LocationsTag selectedTag = null;
        if(_SelectedLocationTagId.HasValue)
        {
            selectedTag = LocationsTag.Cache.GetById(_SelectedLocationTagId.Value);
        }

        btnShowOrdersFromLocationTags.SetChildLabelText(selectedTag == null
            ? Translator.GetString("Any user")
            : (string)new PangoStyle(selectedTag.Name.Trim(20, true), true) { Bold = true }, true);
    }
    
    /// <summary>
    /// Same pattern as the location group picker, for item groups; Cancel leaves the staged ids and
    /// flag as they were.
    /// </summary>
    void btnShowItemsFromGroups_Clicked(object sender, EventArgs e)
    {
        using (var response = new ChooseEditItemsGroup(_SelectedItemGroups, true, true))
        {
            response.AllGroupsSelected = _IncludeAllItemGroups;
            if (response.Run() != ResponseType.Ok)
                return;

            _SelectedItemGroups = response.GetEnabledGroupIds();
            _IncludeAllItemGroups = response.AllGroupsSelected;
        }

        UpdateShowItemsFromGroupsText();
    }

    /// <summary>
    /// Same label rules as the location group label, resolving the ids through ItemsGroup.Cache.
    /// </summary>
    private void UpdateShowItemsFromGroupsText()
    {
        if (_IncludeAllItemGroups)
        {
            btnShowItemsFromGroups.SetChildLabelText(Translator.GetString("Any location group"), false);
            return;
        }

        if (_SelectedItemGroups.Length == 0)
        {
            btnShowItemsFromGroups.SetChildLabelText(Translator.GetString("Select location groups"), false);
            return;
        }

        btnShowItemsFromGroups.SetChildLabelText(
            (string)new PangoStyle(string.Join(", ",
                                            _SelectedItemGroups.Select(id => ItemsGroup.Cache.GetById(id))
                                            .Where(it => it != null)
                                            .Select(it => it.Name))
                                            .Trim(20, true), true) { Bold = true }, true
        );
    }
    
    /// <summary>
    /// Item tag picker; Cancel or no selection clears the staged id.
    /// </summary>
    void btnShowItemsFromTags_Clicked(object sender, EventArgs e)
    {
        using (var response = new ChooseEditItemsTag(true, string.Empty))
        {
            _SelectedItemTagId = response.Run() == ResponseType.Ok &&
                              response.SelectedItems.Length > 0
                                 ? response.SelectedItems[0].Id
                                 : (long?)null;
        }

        UpdateShowItemsFromTagsText();
    }

    /// <summary>
    /// Resolves the item tag through ItemsTag.Cache, falling back to the default text when nothing
    /// is found.
    /// </summary>
    private void UpdateShowItemsFromTagsText()
    {
        ItemsTag selectedTag = null;
        if(_SelectedItemTagId.HasValue)
        {
            selectedTag = ItemsTag.Cache.GetById(_SelectedItemTagId.Value);
        }

        btnShowItemsFromTags.SetChildLabelText(selectedTag == null
            ? Translator.GetString("Any user")
            : (string)new PangoStyle(selectedTag.Name.Trim(20, true), true) { Bold = true }, true);
    }

    /// <summary>
    /// Display gates Allow bump: clearing Display disables and unchecks Allow bump, and that change
    /// raises the next handler, which clears Measure. ApplyPresetForGenericStatus also calls this
    /// directly with null arguments to resync sensitivity.
    /// </summary>
    private void OnDisplayWithWaitingStatusToggled(object sender, EventArgs e)
    {
        chkWaitingAllowBump.Sensitive = chkWaitingDisplay.Active;
        if (chkWaitingDisplay.Active == false)
            chkWaitingAllowBump.Active = false;
    }

    /// <summary>
    /// Allow bump gates Measure in the same way.
    /// </summary>
    private void OnAllowBumpWithWaitingStatusToggled(object sender, EventArgs e)
    {
        chkWaitingMeasure.Sensitive = chkWaitingAllowBump.Active;
        if (chkWaitingAllowBump.Active == false)
            chkWaitingMeasure.Active = false;
    }

    /// <summary>
    /// Switching the step on or off reapplies the current preset; the null sender makes the shared
    /// handler skip its exclusivity logic.
    /// </summary>
    private void OnUsePreparingStatusToggled(object sender, EventArgs e)
    {
        btnGenericStatusSetup_Toggled(null, null);
    }

    /// <summary>
    /// Display gates Allow bump for the Preparing step.
    /// </summary>
    private void OnDisplayWithPreparingStatusToggled(object sender, EventArgs e)
    {
        chkPreparingAllowBump.Sensitive = chkPreparingDisplay.Active;
        if (chkPreparingDisplay.Active == false)
            chkPreparingAllowBump.Active = false;
    }

    /// <summary>
    /// Allow bump gates Measure for the Preparing step.
    /// </summary>
    private void OnAllowBumpWithPreparingStatusToggled(object sender, EventArgs e)
    {
        chkPreparingMeasure.Sensitive = chkPreparingAllowBump.Active;
        if (chkPreparingAllowBump.Active == false)
            chkPreparingMeasure.Active = false;
    }

    /// <summary>
    /// Switching the ready-to-serve step reapplies the current preset as well.
    /// </summary>
    private void OnUseReadyToServeStatusToggled(object sender, EventArgs e)
    {
        btnGenericStatusSetup_Toggled(null, null);
    }

    /// <summary>
    /// Display gates Allow bump for the ready-to-serve step.
    /// </summary>
    private void OnDisplayWithReadyToServeStatusToggled(object sender, EventArgs e)
    {
        chkReadyToServeAllowBump.Sensitive = chkReadyToServeDisplay.Active;
        if (chkReadyToServeDisplay.Active == false)
            chkReadyToServeAllowBump.Active = false;
    }

    /// <summary>
    /// Allow bump gates Measure for the ready-to-serve step.
    /// </summary>
    private void OnAllowBumpWithReadyToServeStatusToggled(object sender, EventArgs e)
    {
        chkReadyToServeMeasure.Sensitive = chkReadyToServeAllowBump.Active;
        if (chkReadyToServeAllowBump.Active == false)
            chkReadyToServeMeasure.Active = false;
    }

    /// <summary>
    /// Shared Toggled handler for the three setup buttons. Example: with Kitchen active the user
    /// presses Expo; Expo arrives active, Kitchen is switched off (its own Toggled returns at the
    /// guard) and Custom stays off, then the Expo preset is applied. Releasing the active button
    /// leaves none active, so Custom is switched on, that nested toggle is again stopped by the
    /// guard, and this outer call applies the Custom preset.
    /// </summary>
    private void btnGenericStatusSetup_Toggled(object sender, EventArgs e)
    {
        //  Block events during UI setup/reset.
        if (_RefreshingFlags) 
            return;

        // Flag based on who triggered change of state
        try
        {
            _RefreshingFlags = true;
            // The sender is null when called from the use-step handlers, and then only the preset
            // is reapplied.
            var currentFlag = (ToggleButton)sender;

            if (currentFlag != null)
            {
                if (currentFlag.Active)
                {
                    if (currentFlag != btnKitchenSetup)
                        btnKitchenSetup.Active = false;

                    if (currentFlag != btnExpoSetup)
                        btnExpoSetup.Active = false;

                    if (currentFlag != btnCustomSetup)
                        btnCustomSetup.Active = false;
                }
                else if (!btnKitchenSetup.Active && !btnExpoSetup.Active && !btnCustomSetup.Active)
                {
                    btnCustomSetup.Active = true;
                }
            }
        }
        finally
        {
            // Cleared in finally so an exception cannot leave every later setup toggle ignored.
            _RefreshingFlags = false;
        }

        // Runs after the guard is cleared and once per user action, since nested calls return
        // before reaching here.
        ApplyPresetForGenericStatus(null);
    }

    /// <summary>
    /// Writes checkbox states for the active preset. Kitchen shows and allows bumping in Waiting,
    /// and in Preparing only when that step is used, and shows nothing later. Expo shows Waiting,
    /// shows Preparing when used, and shows and bumps Ready to serve when used. Both lock every
    /// per-step checkbox. Custom keeps the user's values but clears Display for unused steps and
    /// unlocks the boxes again.
    /// </summary>
    private void ApplyPresetForGenericStatus(ToggleButton sender)
    {
        if (btnKitchenSetup.Active)
        {
            chkWaitingDisplay.Active = true;
            chkWaitingAllowBump.Active = true;
            chkWaitingMeasure.Active = false;

            // Preparing follows the use-step checkbox, so a profile without that step keeps it
            // hidden.
            chkPreparingDisplay.Active = chkUsePreparingStep.Active;
            chkPreparingAllowBump.Active = chkUsePreparingStep.Active;
            chkPreparingMeasure.Active = false;

            chkReadyToServeDisplay.Active = false;
            chkReadyToServeAllowBump.Active = false;
            chkReadyToServeMeasure.Active = false;

            chkServedDisplay.Active = false;

            chkWaitingDisplay.Sensitive = false;
            chkWaitingAllowBump.Sensitive = false;
            chkWaitingMeasure.Sensitive = false;

            chkPreparingDisplay.Sensitive = false;
            chkPreparingAllowBump.Sensitive = false;
            chkPreparingMeasure.Sensitive = false;

            chkReadyToServeDisplay.Sensitive = false;
            chkReadyToServeAllowBump.Sensitive = false;
            chkReadyToServeMeasure.Sensitive = false;

            chkServedDisplay.Sensitive = false;

            return;
        }

        if (btnExpoSetup.Active)
        {
            chkWaitingDisplay.Active = true;
            chkWaitingAllowBump.Active = false;
            chkWaitingMeasure.Active = false;

            chkPreparingDisplay.Active = chkUsePreparingStep.Active;
            chkPreparingAllowBump.Active = false;
            chkPreparingMeasure.Active = false;

            chkReadyToServeDisplay.Active = chkUseReadyToServeStep.Active;
            chkReadyToServeAllowBump.Active = chkUseReadyToServeStep.Active;
            chkReadyToServeMeasure.Active = false;

            chkServedDisplay.Active = false;

            chkWaitingDisplay.Sensitive = false;
            chkWaitingAllowBump.Sensitive = false;
            chkWaitingMeasure.Sensitive = false;

            chkPreparingDisplay.Sensitive = false;
            chkPreparingAllowBump.Sensitive = false;
            chkPreparingMeasure.Sensitive = false;

            chkReadyToServeDisplay.Sensitive = false;
            chkReadyToServeAllowBump.Sensitive = false;
            chkReadyToServeMeasure.Sensitive = false;

            chkServedDisplay.Sensitive = false;

            return;
        }

        // Custom mode: an unused step cannot stay displayed, so its Display box is cleared, and
        // that change raises the gate handlers that clear its Allow bump and Measure too.
        if (!chkUsePreparingStep.Active)
            chkPreparingDisplay.Active = false;

        if (!chkUseReadyToServeStep.Active)
            chkReadyToServeDisplay.Active = false;

        // Order matters: each Display handler may uncheck Allow bump before the Allow bump handler
        // reads that box to set Measure.
        chkWaitingDisplay.Sensitive = true;
        OnDisplayWithWaitingStatusToggled(null, null);
        OnAllowBumpWithWaitingStatusToggled(null, null);

        // Display for an unused step stays locked as well as unchecked, and the handlers then
        // disable its Allow bump and Measure.
        chkPreparingDisplay.Sensitive = chkUsePreparingStep.Active;
        OnDisplayWithPreparingStatusToggled(null, null);
        OnAllowBumpWithPreparingStatusToggled(null, null);

        chkReadyToServeDisplay.Sensitive = chkUseReadyToServeStep.Active;
        OnDisplayWithReadyToServeStatusToggled(null, null);
        OnAllowBumpWithReadyToServeStatusToggled(null, null);

        chkServedDisplay.Sensitive = true;
    }
    
    /// <summary>
    /// Picks the tag used when performing measures; Cancel or no selection clears it.
    /// </summary>
    void btnMeasureItemsWithTags_Clicked(object sender, EventArgs e)
    {
        using (var response = new ChooseEditItemsTag(true, string.Empty))
        {
            _MeasureItemTagId = response.Run() == ResponseType.Ok &&
                                response.SelectedItems.Length > 0
                ? response.SelectedItems[0].Id
                : (long?)null;
        }
        
        UpdateMeasureItemTagsText();
    }

    /// <summary>
    /// Same label rule as the other item tag, resolved through ItemsTag.Cache.
    /// </summary>
    private void UpdateMeasureItemTagsText()
    {
        ItemsTag selectedTag = null;
        if(_MeasureItemTagId.HasValue)
        {
            selectedTag = ItemsTag.Cache.GetById(_MeasureItemTagId.Value);
        }

        btnMeasureItemsWithTags.SetChildLabelText(selectedTag == null
            ? Translator.GetString("Any user")
            : (string)new PangoStyle(selectedTag.Name.Trim(20, true), true) { Bold = true }, true);
    }

    /// <summary>
    /// The delay combo is editable only while its alert is enabled; SaveProfile still saves the
    /// selected minutes when the alert is off.
    /// </summary>
    void chkEnableYellowAlert_Toggled(object sender, EventArgs e)
    {
        cboYellowAlertAfter.Sensitive = chkEnableYellowAlertAfter.Active;
    }

    void chkEnableRedAlert_Toggled(object sender, EventArgs e)
    {
        cboRedAlertAfter.Sensitive = chkEnableRedAlertAfter.Active;
    }

    /// <summary>
    /// Validates and commits. A blank or whitespace name shows an error, focuses the name entry and
    /// returns false with the profile untouched. Otherwise the staged fields and widget states are
    /// copied into the profile, CommitChanges is called and true is returned.
    /// </summary>
    public bool SaveProfile()
    {
        if (string.IsNullOrWhiteSpace(txtProfileName.Text))
        {
            MessageError.ShowDialog("Name of profile cannot be blank.");
            txtProfileName.GrabFocus();
            return false;
        }

        _KitchenProfile.Name = txtProfileName.Text;
        _KitchenProfile.LoggedInUserOnly = _ShowOrdersFromLoggedInUser;
        _KitchenProfile.SelectedUserTagId = _SelectedUserTagId;
        _KitchenProfile.IncludeAllLocationGroups = _IncludeAllLocationGroups;
        _KitchenProfile.SelectedLocationGroups = _SelectedLocationGroups;
        _KitchenProfile.SelectedLocationTagId = _SelectedLocationTagId;
        _KitchenProfile.IncludeAllItemGroups = _IncludeAllItemGroups;
        _KitchenProfile.SelectedItemGroups = _SelectedItemGroups;
        _KitchenProfile.SelectedItemTagId = _SelectedItemTagId;
        
        // Kitchen is checked before Expo and anything else saves as Custom; the shared setup
        // handler keeps exactly one button active.
        _KitchenProfile.OrderStatusView = btnKitchenSetup.Active
                                              ? OrderStatusViewMode.Kitchen
                                              : btnExpoSetup.Active
                                                    ? OrderStatusViewMode.Expo
                                                    : OrderStatusViewMode.Custom;

        _KitchenProfile.ChangeAllStatusesTogether = chkChangeAllStatusesTogether.Active;
        
        _KitchenProfile.DisplayWithWaitingStatus = chkWaitingDisplay.Active;
        _KitchenProfile.AllowBumpWithWaitingStatus = chkWaitingAllowBump.Active;
        _KitchenProfile.MeasureWithWaitingStatus = chkWaitingMeasure.Active;

        _KitchenProfile.UsePreparingStep = chkUsePreparingStep.Active;
        _KitchenProfile.DisplayWithPreparingStatus = chkPreparingDisplay.Active;
        _KitchenProfile.AllowBumpWithPreparingStatus = chkPreparingAllowBump.Active;
        _KitchenProfile.MeasureWithStartedPreparingStatus = chkPreparingMeasure.Active;

        _KitchenProfile.UseReadyToServeStep = chkUseReadyToServeStep.Active;
        _KitchenProfile.DisplayWithReadyToServeStatus = chkReadyToServeDisplay.Active;
        _KitchenProfile.AllowBumpWithReadyToServeStatus = chkReadyToServeAllowBump.Active;
        _KitchenProfile.MeasureWithReadyToServeStatus = chkReadyToServeMeasure.Active;
        
        _KitchenProfile.DisplayWithServedStatus = chkServedDisplay.Active;
        
        _KitchenProfile.MeasureItemTagId = _MeasureItemTagId;
        
        // The empty key saved here stands for Kitchen Default.
        _KitchenProfile.Language = (string)this.cboLanguage.GetSelectedValue();
        _KitchenProfile.ShowOrderNumber = chkShowOrderNumbers.Active;
        _KitchenProfile.ShowLocation = chkShowLocationNames.Active;
        _KitchenProfile.ShowClientName = chkShowPartnerNames.Active;
        _KitchenProfile.ShowOperator = chkShowOperatorNames.Active;
        _KitchenProfile.ShowRecipeButton = chkShowRecipesWhenAvailable.Active;
        _KitchenProfile.ShowFinishedOrdersToo = chkShowFinishedOrdersToo.Active;
        // The combo keys are int minutes, so the selected value is cast straight back to int.
        _KitchenProfile.FinishedOrdersMaxAge = (int)this.cboFinishedOrdersMaxAge.GetSelectedValue();
        _KitchenProfile.SplitOrderAdditions = chkSplitOrderAdditions.Active;
        
        _KitchenProfile.EnableYellowAlert = chkEnableYellowAlertAfter.Active;
        // Minutes back to milliseconds: a selection of 5 becomes 5 * 60 * 1000 = 300000.
        _KitchenProfile.YellowAlertAfter = (int) this.cboYellowAlertAfter.GetSelectedValue() * 60 * 1000;
        _KitchenProfile.EnableRedAlert = chkEnableRedAlertAfter.Active;
        _KitchenProfile.RedAlertAfter = (int)this.cboRedAlertAfter.GetSelectedValue() * 60 * 1000;
        _KitchenProfile.PlaySoundNotifications = chkPlaySoundNotifications.Active;
        _KitchenProfile.CommitChanges();

        return true;
    }
}
