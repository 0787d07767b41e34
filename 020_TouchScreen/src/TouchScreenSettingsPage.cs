/*
 * Adds the touch screen page to the settings dialog. It loads Glade widgets, fills them from a
 * TouchScreenConfig add-in in LoadSettings and writes them back in SaveSettings. It also manages
 * named layout profiles through Entity. Choosing the "[New]" entry creates a profile, the remove
 * button deletes one, and export and import move a profile's entities as JSON plus icon images
 * inside a zip archive. Export and import point Entity.StaticEntity.DatabaseProfile at the chosen
 * profile only for their own work and restore it in finally, while SaveSettings sets it for good.
 * The _initialized flag keeps the layout combo's Changed handler from reacting to the page's own
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Glade;
using Gtk;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Settings = Warehouse.Presentation.Dialogs.Settings;
using Warehouse.Presentation.OS;
using Entity = Warehouse.TouchScreen.Entity;

/// <summary>
/// Mono.Addins registers this page under the settings extension path, so the settings dialog finds
/// it without a direct reference.
/// </summary>
[Extension("/Warehouse/Presentation/Settings")]
internal sealed class TouchScreenSettingsPage : SettingsPage
{
	/// <summary>
	/// Remembers the last folder used for export or import. It comes from LastLayoutExportFolder in
	/// LoadSettings and goes back into the configuration in SaveSettings. When it is null or no
	/// longer exists, both file dialogs fall back to the user's personal folder.
	/// </summary>
	private string _layoutExportFolder;

	/// <summary>
	/// The [Widget] fields are filled by the Glade loader in the constructor, so they are null
	/// until that call has run.
	/// </summary>
	[Widget] private ScrolledWindow scwTouchScreenSetupRoot;

	[Widget] private Alignment algLayoutStyle;
	[Widget] private Label lblLayoutStyle;
	[Widget] private ComboBox cboLayoutStyle;
	[Widget] private Button btnRemoveLayoutStyle;
	[Widget] private Button btnExportLayoutStyle;
	[Widget] private Button btnImportLayoutStyle;

	[Widget] private Alignment algStatusRefresh;
	[Widget] private Label lblStatusRefresh;
	[Widget] private ComboBox cboStatusRefresh;

	[Widget] private Label lblFrameLocations;
	[Widget] private CheckButton chkAutoChooseSingleLocations;
	[Widget] private Alignment algLocationMoveSnap;
	[Widget] private Label lblLocationMoveSnap;
	[Widget] private ComboBox cboLocationMoveSnap;
	[Widget] private CheckButton chkShowOpenOrdersByDefault;

	[Widget] private Label lblFrameCustomers;
	[Widget] private Alignment algAutoChooseCustomer;
	[Widget] private Label lblAutoChooseCustomer;
	[Widget] private ComboBox cboAutoChooseCustomer;
	[Widget] private Label lblAskTransferCustomerOnCardScanned;
	[Widget] private ComboBox cboAskTransferCustomerOnCardScanned;
	[Widget] private Alignment algAskTransferCustomerOnCardScanned;
	[Widget] private CheckButton chkShowCustomerAddressAndPhone;
	[Widget] private CheckButton chkChooseLocationAfterCustomer;

	[Widget] private CheckButton chkAskForNumberOfPeople;
	[Widget] private HBox hboDefaultNumberOfPeople;
	[Widget] private Label lblDefaultNumberOfPeople;
	[Widget] private SpinButton spnDefaultNumberOfPeople;
	[Widget] private Alignment algDefaultNumberOfPeople;

	[Widget] private Label lblFrameItems;
	[Widget] private CheckButton chkShowLabelWithItemIcon;
	[Widget] private CheckButton chkShowPricesInItemButtons;
	[Widget] private CheckButton chkDisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction;
	[Widget] private CheckButton chkAllowDuplicateItems;
	[Widget] private Label lblLimitSearchItemsByTag;
	[Widget] private Button btnLimitSearchItemsByTag;
	[Widget] private Alignment algLimitSearchItemsByTag;
	
	[Widget] private Label lblFrameOrderRequests;
	[Widget] private CheckButton chkAutoCheckForOrderRequests;
	[Widget] private CheckButton chkMergeOrderRequestsToExistingOrders;
	[Widget] private CheckButton chkAutoOrderRequests;
	[Widget] private CheckButton chkPlaySoundOnOrderRequest;

	[Widget] private CheckButton chkAutoLogoutOnOperationSave;
	[Widget] private CheckButton chkCombineDetailsOnOrder;
	[Widget] private CheckButton chkCombineDetailsOnFinish;
	[Widget] private CheckButton chkSplitQuantityIncrementsOnOrder;
	[Widget] private CheckButton chkCheckAvailability;
	[Widget] private CheckButton chkUseWideScrollbars;
	[Widget] private CheckButton chkShowBigDialogs;
	[Widget] private CheckButton chkPrintPartialCustomerReceipts;
	[Widget] private CheckButton chkAskForSavingOperation;
	[Widget] private CheckButton chkAskForPaymentNotePrinting;
	[Widget] private CheckButton chkAllowFinishSale;
	[Widget] private CheckButton chkOpenCashDrawerOnFinish;
	[Widget] private CheckButton chkOpenVirtualKeyboard;
	[Widget] private CheckButton chkPreserveKitchenStatusOnSaleFinish;

	[Widget] private Alignment algExternalLoyaltyProgram;
	[Widget] private CheckButton chkEnableExternalLoyaltyProgram;
	[Widget] private ComboBox cboExternalLoyaltyProgram;
	[Widget] private Button btnLoyaltyConfigure;

	[Widget] private Alignment algDefaultReservationStay;
	[Widget] private Label lblDefaultReservationStay;
	[Widget] private ComboBox cboDefaultReservationStay;

	[Widget] private Alignment algPriceCheckerPriceGroup;
	[Widget] private Label lblPriceCheckerPriceGroup;
	[Widget] private ComboBox cboPriceCheckerPriceGroup;
	[Widget] private Label lblPriceCheckerLocation;
	[Widget] private Button btnPriceCheckerLocation;

	/// <summary>
	/// Set at the end of LoadSettings and handed to LoyaltyProviderDialog. The loyalty configure
	/// button therefore relies on LoadSettings having run first.
	/// </summary>
	private TouchScreenConfig _originalConfiguration;
	/// <summary>
	/// Id of the item tag that limits item search. A value of zero or less means no tag: the label
	/// then reads "all tags", and -1 is stored when the chooser is cancelled.
	/// </summary>
	private long _limitSearchItemsTag;
	/// <summary>
	/// Id of the location used by the price checker. A value of zero or less means "all locations":
	/// the chooser then opens with no preselection and the label shows the "all" text.
	/// </summary>
	private long _selectedPriceCheckerLocationId;
	/// <summary>
	/// Reentrancy guard for OnLayoutSelectionChanged. While it is true, Changed events raised by
	/// the page's own combo updates are ignored.
	/// </summary>
	private bool _initialized;
	/// <summary>
	/// The layout profile key selected by the last LoadLayoutStylesComboBox call. It is restored
	/// when creating a new profile is cancelled.
	/// </summary>
	private string _originalSelectedLayoutStyle;

	public TouchScreenSettingsPage() : base()
	{
		// Fills every [Widget] field from the "TouchScreenSetup" root of the Glade file. No widget
		// may be touched before this call.
		ComponentHelper.LoadLocalGlade(this, "StaticSettings.glade", "TouchScreenSetup");
		Add(scwTouchScreenSetupRoot);

		chkAskForNumberOfPeople.Toggled += chkAskForNumberOfPeople_Toggled;
		// The option is hidden when the workflow does not allow automatic orders. Its Active value
		// is still loaded and saved like the others.
		chkAutoOrderRequests.Visible = BusinessDomain.WorkflowManager.AllowAutomaticOrders;
		btnLimitSearchItemsByTag.Clicked += OnLimitSearchItemsTag_Clicked;

		// Opens the location chooser preselected with the current id, or with none when the id is
		// zero or less. An OK with a selection stores the first selected id. Cancel or an empty
		// selection stores -1, which clears any earlier choice.
		btnPriceCheckerLocation.Clicked += (sender, e) =>
		{
			using (ChooseEditLocation choose = new ChooseEditLocation(true,
				_selectedPriceCheckerLocationId <= 0 ? (long?) null : _selectedPriceCheckerLocationId))
			{
				_selectedPriceCheckerLocationId = choose.Run() == ResponseType.Ok && choose.SelectedItems.Length > 0
					? choose.SelectedItems[0].Id
					: -1;
			}

			UpdatePriceCheckerLocationLabel();
		};

		// The location button only makes sense for one price group, so its sensitivity is
		// recalculated on every price group change.
		cboPriceCheckerPriceGroup.Changed += (sender, e) => { OverridePriceCheckerLocationSensitivity(); };

		cboLayoutStyle.Changed += OnLayoutSelectionChanged;
		// Asks for confirmation, then deletes the profile selected in the combo. The combo is
		// reloaded with an empty selection, which also disables the Remove button again.
		btnRemoveLayoutStyle.Clicked += (sender, e) =>
		{
			if (Message.ShowDialog(Translator.GetString("TouchscreenSettingsPage_RemoveChoice_MultipleQuestion"),
					null, Translator.GetString("TouchscreenSettingsPage_RemoveConfirmation_Question"), "gtk-remove",
					MessageButtons.YesNo) !=
			    ResponseType.Yes)
			{
				return;
			}

			// Entity.DeleteProfile receives the combo's key, not its displayed text. The default
			// profile's key is empty or whitespace, and the Remove button is insensitive for it.
			Entity.DeleteProfile(GtkExtensions.GetSelectedValue<string>(cboLayoutStyle));
			LoadLayoutStylesComboBox(string.Empty);
		};

		btnExportLayoutStyle.Clicked += OnExportLayout;
		btnImportLayoutStyle.Clicked += OnImportLayout;

		chkEnableExternalLoyaltyProgram.Toggled += chkEnableExternalLoyaltyProgram_Toggled;
		btnLoyaltyConfigure.Clicked += OnConfigureLoyaltyProgram;
	}

	public override string PageTitle => Translator.GetString("TouchscreenSettingsPage_PageTitle");

	public override int Priority => 10;

	/// <summary>
	/// Sets translated labels and registers widgets with the dialog's search index so the settings
	/// search can find each option. AddToSearchIndexAndSetLabel does both steps for check buttons.
	/// Plain labels are set first and their container alignment is indexed instead.
	/// </summary>
	public override void InitializeStrings(Settings dialog)
	{
		lblLayoutStyle.SetText(Translator.GetString("TouchscreenSettingsPage_LayoutStyle_Label"));
		btnRemoveLayoutStyle.SetChildLabelText(Translator.GetString("TouchscreenSettingsPage_RemoveFromProfile_Button"));
		btnExportLayoutStyle.SetChildLabelText(Translator.GetString("TouchscreenSettingsPage_ExportConfig_Button"));
		btnImportLayoutStyle.SetChildLabelText(Translator.GetString("TouchscreenSettingsPage_LoadConfig_Button"));
		dialog.AddToSearchIndex(algLayoutStyle, Translator.GetString("TouchscreenSettingsPage_LayoutStyle_Label"));

		lblStatusRefresh.SetText(Translator.GetString("TouchscreenSettingsPage_StatusRefreshTime_Label"));
		dialog.AddToSearchIndex(algStatusRefresh, Translator.GetString("TouchscreenSettingsPage_StatusRefreshTime_Label"));

		lblFrameLocations.SetText(Translator.GetString("TouchscreenSettingsPage_Locations_FrameLabel"));
		dialog.AddToSearchIndexAndSetLabel(chkAutoChooseSingleLocations,
			Translator.GetString("TouchscreenSettingsPage_AutoChooseSingleLocations_CheckBox"));

		lblLocationMoveSnap.SetText(Translator.GetString("TouchscreenSettingsPage_LocationMoveSnap_Label"));
		dialog.AddToSearchIndex(algLocationMoveSnap, Translator.GetString("TouchscreenSettingsPage_LocationMoveSnap_Label"));
		dialog.AddToSearchIndexAndSetLabel(chkShowOpenOrdersByDefault,
			Translator.GetString("TouchscreenSettingsPage_ShowOrdersListByDefault_CheckBox"));

		lblFrameCustomers.SetText(Translator.GetString("TouchscreenSettingsPage_Customers_FrameLabel"));
		lblAutoChooseCustomer.SetText(Translator.GetString("TouchscreenSettingsPage_CustomerOptions_Label"));
		dialog.AddToSearchIndex(algAutoChooseCustomer, Translator.GetString("TouchscreenSettingsPage_CustomerOptions_Label"));

		lblAskTransferCustomerOnCardScanned.SetText(Translator.GetString("TouchscreenSettingsPage_AskTransferCustomerOnCardScanned_Label"));
		dialog.AddToSearchIndex(algAskTransferCustomerOnCardScanned, Translator.GetString("TouchscreenSettingsPage_AskTransferCustomerOnCardScanned_Label"));

		dialog.AddToSearchIndexAndSetLabel(chkShowCustomerAddressAndPhone,
			Translator.GetString("TouchscreenSettingsPage_ShowCustomerAddressAndPhone_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkChooseLocationAfterCustomer,
			Translator.GetString("TouchscreenSettingsPage_ChooseLocationAfterCustomer_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkAskForNumberOfPeople,
			Translator.GetString("TouchscreenSettingsPage_AskForNumberOfPeople_CheckBox"));

		lblDefaultNumberOfPeople.SetText(Translator.GetString("TouchscreenSettingsPage_DefaultNumberOfPeople_Label"));
		dialog.AddToSearchIndex(algDefaultNumberOfPeople,
			Translator.GetString("TouchscreenSettingsPage_DefaultNumberOfPeople_Label"));

		lblFrameItems.SetText(Translator.GetString("TouchscreenSettingsPage_Items_FrameLabel"));
		dialog.AddToSearchIndexAndSetLabel(chkShowLabelWithItemIcon,
			Translator.GetString("TouchscreenSettingsPage_ShowLabelWithItemIcon_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkShowPricesInItemButtons,
			Translator.GetString("TouchscreenSettingsPage_ShowPricesInItemButtons_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkDisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction,
			Translator.GetString("TouchscreenSettingsPage_DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkAllowDuplicateItems,
			Translator.GetString("TouchscreenSettingsPage_AllowDuplicateItems_CheckBox", "TouchscreenSettingsPage_AllowDuplicateItems_CheckBox_Tooltip"));

		lblLimitSearchItemsByTag.SetText(Translator.GetString("TouchscreenSettingsPage_LimitSearchItemsByTag_Label", "TouchscreenSettingsPage_AllowDuplicateItems_CheckBox_Tooltip"));
		dialog.AddToSearchIndex(algLimitSearchItemsByTag, Translator.GetString("TouchscreenSettingsPage_LimitSearchItemsByTag_Label", "TouchscreenSettingsPage_AllowDuplicateItems_CheckBox_Tooltip"));

		lblFrameOrderRequests.SetText(Translator.GetString("TouchscreenSettingsPage_OrderRequests_FrameLabel"));
		dialog.AddToSearchIndexAndSetLabel(chkAutoCheckForOrderRequests,
			Translator.GetString("TouchscreenSettingsPage_AutoCheckForOrderRequests_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkMergeOrderRequestsToExistingOrders,
			Translator.GetString("TouchscreenSettingsPage_MergeOrderRequestsToExistingOrders_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkAutoOrderRequests,
			Translator.GetString("TouchscreenSettingsPage_AutoOrderRequests_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkPlaySoundOnOrderRequest,
			Translator.GetString("TouchscreenSettingsPage_PlaySoundOnIncomingOrders_CheckBox"));

		dialog.AddToSearchIndexAndSetLabel(chkAutoLogoutOnOperationSave,
			Translator.GetString("TouchscreenSettingsPage_AutoLogoutOnOperationSave_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkCombineDetailsOnOrder,
			Translator.GetString("TouchscreenSettingsPage_CombineDetailsOnOrder_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkCombineDetailsOnFinish,
			Translator.GetString("TouchscreenSettingsPage_CombineDetailsOnFinish_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkSplitQuantityIncrementsOnOrder,
			Translator.GetString("TouchscreenSettingsPage_SplitQuantityIncrementsOnOrder_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkCheckAvailability,
			Translator.GetString("TouchscreenSettingsPage_CheckAvailability_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkUseWideScrollbars,
			Translator.GetString("TouchscreenSettingsPage_UseWideScrollbars_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkShowBigDialogs,
			Translator.GetString("TouchscreenSettingsPage_ShowBigDialogs_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkPrintPartialCustomerReceipts,
			Translator.GetString("TouchscreenSettingsPage_PrintPartialCustomerReceipts_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkAskForSavingOperation,
			Translator.GetString("TouchscreenSettingsPage_AskForSavingOperation_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkAskForPaymentNotePrinting,
			Translator.GetString("TouchscreenSettingsPage_AskForPaymentNotePrinting_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkAllowFinishSale,
			Translator.GetString("TouchscreenSettingsPage_AllowFinishSale_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkOpenCashDrawerOnFinish,
			Translator.GetString("TouchscreenSettingsPage_OpenCashDrawerOnFinish_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkOpenVirtualKeyboard,
			Translator.GetString("TouchscreenSettingsPage_OpenVirtualKeyboard_CheckBox"));
		dialog.AddToSearchIndexAndSetLabel(chkPreserveKitchenStatusOnSaleFinish,
			Translator.GetString("TouchscreenSettingsPage_PreserveKitchenStatusOnSaleFinish_CheckBox"));

		// This check button gets its label directly rather than through
		// AddToSearchIndexAndSetLabel. The surrounding alignment is indexed instead, so a search
		// hit points at the whole row with the combo and the configure button.
		chkEnableExternalLoyaltyProgram.Label =
			Translator.GetString("TouchscreenSettingsPage_EnableExternalLoyaltyProgram_CheckBox");
		btnLoyaltyConfigure.SetChildLabelText(Translator.GetString("StaticSettingsLoyaltyConfiguration.glade"));
		dialog.AddToSearchIndex(algExternalLoyaltyProgram,
			Translator.GetString("TouchscreenSettingsPage_EnableExternalLoyaltyProgram_CheckBox"));

		lblDefaultReservationStay.SetText(Translator.GetString("TouchscreenSettingsPage_DefaultReservationStay_Label"));
		dialog.AddToSearchIndex(algDefaultReservationStay, Translator.GetString("TouchscreenSettingsPage_DefaultReservationStay_Label"));

		lblPriceCheckerPriceGroup.SetText(Translator.GetString("TouchscreenSettingsPage_PriceCheckerPriceGroup_Label"));
		dialog.AddToSearchIndex(algPriceCheckerPriceGroup, Translator.GetString("TouchscreenSettingsPage_PriceCheckerPriceGroup_Label"));
		lblPriceCheckerLocation.SetText(Translator.GetString("TouchscreenSettingsPage_PriceCheckerLocation_Label"));
	}

	/// <summary>
	/// Keeps the provider combo and its configure button usable only while the external loyalty
	/// program is enabled. LoadSettings calls it directly so the state matches the loaded value.
	/// </summary>
	private void chkEnableExternalLoyaltyProgram_Toggled(object sender, EventArgs e)
	{
		cboExternalLoyaltyProgram.Sensitive = chkEnableExternalLoyaltyProgram.Active;
		btnLoyaltyConfigure.Sensitive = chkEnableExternalLoyaltyProgram.Active;
	}

	/// <summary>
	/// The default number of people only applies when the app asks for it, so the row is greyed out
	/// otherwise.
	/// </summary>
	private void chkAskForNumberOfPeople_Toggled(object sender, EventArgs e)
	{
		hboDefaultNumberOfPeople.Sensitive = chkAskForNumberOfPeople.Active;
	}

	/// <summary>
	/// Handles a user change of layout profile. Picking "[New]" prompts for a name, creates the
	/// profile and selects it. Any other pick reloads the combo with that key, which refreshes the
	/// Remove button and _originalSelectedLayoutStyle.
	/// </summary>
	private void OnLayoutSelectionChanged(object sender, EventArgs e)
	{
		// Skips events raised while the page itself is changing the combo, including the
		// SetSelection and reload calls made below.
		if (_initialized)
		{
			return;
		}

		try
		{
			_initialized = true;

			string result = cboLayoutStyle.GetSelectedValue<string>();

			// The prompt is shown only when the selected key is the "[New]" sentinel and the
			// visible text differs from that literal.
			if (result == "[New]" && cboLayoutStyle.GetSelectedText() != "[New]")
			{
				using (MessageEntry entry = new MessageEntry(Translator.GetString("TouchscreenSettingsPage_LayoutStyle_CreateNew_Title"), null,
					Translator.GetString("TouchscreenSettingsPage_LayoutStyle_CreateNew_Instructions"), null))
				{
					// A cancelled dialog or a blank name puts the combo back on the profile that
					// was selected before, and nothing is created.
					if (entry.Run() != ResponseType.Ok || string.IsNullOrWhiteSpace(entry.Text))
					{
						cboLayoutStyle.SetSelection(_originalSelectedLayoutStyle);
						return;
					}

					Entity.CreateProfile(entry.Text);

					result = entry.Text;
				}
			}

			LoadLayoutStylesComboBox(result);
		}
		finally
		{
			// Cleared in finally so an exception or an early return cannot leave the handler
			// disabled for good.
			_initialized = false;
		}
	}

	/// <summary>
	/// Rebuilds the layout combo from Entity.GetAllProfiles() and selects `selection`. A null or
	/// whitespace profile name is shown with the translated "default profile" text, and a "[New]"
	/// entry is always appended last.
	/// </summary>
	private void LoadLayoutStylesComboBox(string selection = null)
	{
		List<KeyValuePair<string, string>> availableProfiles = Entity.GetAllProfiles()
			.Select(c => new KeyValuePair<string, string>(c,
				string.IsNullOrWhiteSpace(c) ? Translator.GetString("TouchscreenSettingsPage_DefaultProfile") : c)).ToList();

		availableProfiles.Add(new KeyValuePair<string, string>("[New]",
			Translator.GetString("TouchscreenSettingsPage_NewLayoutStyle")));

		// Loading the combo can raise Changed. The guard is raised for the load and then set back
		// to its earlier value, not to false, because this method is also called from inside
		// OnLayoutSelectionChanged while the guard is already up.
		bool oldState = _initialized;
		_initialized = true;
		cboLayoutStyle.Load(availableProfiles, "Key", "Value", selection);
		_initialized = oldState;

		// Records the selection as the one to fall back to if a later "[New]" prompt is cancelled.
		_originalSelectedLayoutStyle = selection;

		// The Remove button is disabled for the default profile, whose key is null or whitespace.
		btnRemoveLayoutStyle.Sensitive = !string.IsNullOrWhiteSpace(selection);
	}

	/// <summary>
	/// Exports the profile selected in the combo to a zip file. The archive holds one
	/// "touchscreen_layout.json" entry with all of the profile's entities. It also holds one
	/// "touchscreen_layout_images/&lt;name&gt;.&lt;format&gt;" entry for each entity icon backed by
	/// a stored attachment.
	/// </summary>
	private void OnExportLayout(object sender, EventArgs e)
	{
		string folder = Directory.Exists(_layoutExportFolder) ? _layoutExportFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		FileChooserFilter zipFilter = new FileChooserFilter()
		{
			Name = Translator.GetString("TouchscreenSettingsPage_ZipFilesFilterName"), FileMasks = new[] { "*.zip"}
		};

		string profile = cboLayoutStyle.GetSelectedValue<string>();
		// Builds the suggested file name. A blank profile becomes "Default", and spaces turn into
		// underscores, so "Bar Main" suggests "Bar_Main_exported.zip".
		string exportFileName = string.IsNullOrWhiteSpace(profile) ? "Default" : profile.Replace(' ', '_');

		// Returns quietly when the user cancels the save dialog. The export folder is only
		// remembered once a file has been chosen.
		if (!PresentationDomain.OSIntegration.ChooseFileForSave(Translator.GetString("TouchscreenSettingsPage_ExportTouchscreenConfiguration_Title"),
			folder, $"{exportFileName}_exported.zip", out string exportFileFullName, zipFilter))
		{
			return;
		}

		_layoutExportFolder = System.IO.Path.GetDirectoryName(exportFileFullName);

		// Entity.Get reads from whatever profile StaticEntity.DatabaseProfile names. The current
		// value is switched to the exported profile here and restored in finally, even when the
		// export fails.
		string oldProfile = Entity.StaticEntity.DatabaseProfile;
		try
		{
			Entity.StaticEntity.DatabaseProfile = profile;

			Entity[] entities = Entity.Get(false).ToArray();

			// Serialises the whole entity array at once. Import expects exactly this shape: an
			// Entity[] in UTF-8 JSON.
			string json = JsonConvert.SerializeObject(entities);

			byte[] data = System.Text.Encoding.UTF8.GetBytes(json);

			using (FileStream outputStream = File.Create(exportFileFullName))
			using (ZipOutputStream zipStream = new ZipOutputStream(outputStream))
			{
				// Sets the strongest compression level that SharpZipLib accepts (0–9).
				zipStream.SetLevel(9);
				zipStream.PutNextEntry(new ZipEntry("touchscreen_layout.json")
				{
					IsUnicodeText = true, Size = data.Length
				});

				// A single 4 KB buffer is reused for the JSON entry and for every image entry.
				byte[] buffer = new byte[4096];
				using (MemoryStream inputStream = new MemoryStream(data))
				{
					StreamUtils.Copy(inputStream, zipStream, buffer);
				}

				foreach (Entity entity in entities)
				{
					// Only icons with the "SP__" prefix are treated as stored attachments.
					// Entities with no icon or another icon value are skipped.
					if (entity.Icon?.StartsWith("SP__") != true)
					{
						continue;
					}

					CustomConfig attachment = Entity.GetAttachment(entity.Icon);
					if (attachment == null)
					{
						continue;
					}

					// Drops the four-character "SP__" prefix for the entry name. For example, icon
					// "SP__12" with format "png" becomes "touchscreen_layout_images/12.png".
					// Import only accepts entries whose name before the dot is all digits.
					string fileName = entity.Icon.Substring(4);

					zipStream.PutNextEntry(new ZipEntry($"touchscreen_layout_images/{fileName}.{attachment.Format}")
					{
						IsUnicodeText = true, Size = attachment.Data.Length
					});

					using (MemoryStream inputStream = new MemoryStream(attachment.Data))
					{
						StreamUtils.Copy(inputStream, zipStream, buffer);
					}
				}

				// Closing the last entry here lets disposing the zip stream finish the archive.
				// IsStreamOwner = true makes that dispose also close the underlying file stream.
				zipStream.CloseEntry();
				zipStream.IsStreamOwner = true;
			}
		}
		catch (Exception exception)
		{
			// Any failure is shown as a warning and the method returns normally. A partly written
			// zip file may remain on disk.
			MessageError.ShowDialog(Translator.GetString("TouchscreenSettingsPage_ExportTouchscreenConfigurationFailed_Message"), ErrorSeverity.Warning, exception);
		}
		finally
		{
			Entity.StaticEntity.DatabaseProfile = oldProfile;
		}
	}

	/// <summary>
	/// Imports a zip made by OnExportLayout into a profile whose name the user chooses. The whole
	/// archive is read into memory before anything in the database changes. The entities and images
	/// are then written while StaticEntity.DatabaseProfile points at the target profile.
	/// </summary>
	private void OnImportLayout(object sender, EventArgs e)
	{
		string folder = Directory.Exists(_layoutExportFolder) ? _layoutExportFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		FileChooserFilter zipFilter = new FileChooserFilter()
		{
			Name = Translator.GetString("TouchscreenSettingsPage_ZipFilesFilterName"), FileMasks = new[] { "*.zip" }
		};

		if (!PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("TouchscreenSettingsPage_ImportLayout_Title"),
			folder, out string importFileFullName, zipFilter))
		{
			return;
		}

		string profile;

		using (MessageEntry nameEntry = new MessageEntry(Translator.GetString("TouchscreenSettingsPage_ImportLayout_Title"),
			Translator.GetString("TouchscreenSettingsPage_ImportLayout_LayoutNameEntry_Message"),
			Translator.GetString("TouchscreenSettingsPage_ImportLayout_LayoutNameEntry_Label"), null))
		{
			// The name entry only accepts text matching the profile file name pattern from Entity.
			// It is prefilled with the zip file's name without its extension.
			nameEntry.ValidationRegex = Entity.ProfileFilenameRegularExpression;
			nameEntry.Text = System.IO.Path.GetFileNameWithoutExtension(importFileFullName);

			if (nameEntry.Run() != ResponseType.Ok)
			{
				return;
			}

			profile = nameEntry.Text;
		}

		bool overwrite = false;
		// Importing under an existing profile name needs an explicit confirmation. Declining ends
		// the import with nothing changed.
		if (Entity.GetAllProfiles().Any(p => p == profile))
		{
			if (Message.ShowQuestionDialog(Translator.GetString("TouchscreenSettingsPage_ImportLayout_Title"),
					Translator.GetString("TouchscreenSettingsPage_ImportLayout_OverrideConfirm"), Translator.GetString("TouchscreenSettingsPage_ImportLayout_OverrideConfirm_Button")) !=
			    ResponseType.Yes)
			{
				return;
			}

			// The old profile is deleted only once the archive has been read successfully.
			overwrite = true;
		}

		// The folder is remembered before the import runs, so it is kept even if the import then
		// fails.
		_layoutExportFolder = System.IO.Path.GetDirectoryName(importFileFullName);

		string oldProfile = Entity.StaticEntity.DatabaseProfile;
		try
		{
			Entity.StaticEntity.DatabaseProfile = profile;

			Entity[] entities = null;
			List<CustomConfig> attachments = new List<CustomConfig>();
			// Each tuple is (attachment id parsed from the entry name, image bytes, format text
			// after the dot).
			List<Tuple<long, byte[], string>> images = new List<Tuple<long, byte[], string>>();

			using (FileStream inputStream = File.OpenRead(importFileFullName))
			using (ZipFile zipFile = new ZipFile(inputStream))
			{
				foreach (ZipEntry entry in zipFile)
				{
					// Directory entries carry no data and are skipped.
					if (!entry.IsFile)
					{
						continue;
					}

					string zipEntryName = entry.Name;

					// If the archive holds several JSON entries with this name, the last one read
					// wins.
					if (zipEntryName == "touchscreen_layout.json")
					{
						byte[] rawJson = zipFile.GetInputStream(entry).ToArray();

						entities = JsonConvert.DeserializeObject<Entity[]>(System.Text.Encoding.UTF8.GetString(rawJson));
					}
					else if (Regex.Match(zipEntryName, @"touchscreen_layout_images/(?<id>\d+)\.(?<format>.+)") is Match match && match.Success)
					{
						images.Add(Tuple.Create(Convert.ToInt64(match.Groups["id"].Value),
							zipFile.GetInputStream(entry).ToArray(), match.Groups["format"].Value));
					}

					zipFile.IsStreamOwner = true;
				}
			}

			// An archive without the layout JSON is rejected by throwing, so it ends in the same
			// failure dialog as a damaged file, before the existing profile is touched.
			if (entities == null)
			{
				throw new Exception();
			}

			if (overwrite)
			{
				Entity.DeleteProfile(profile);
			}

			// Reuses the attachment with each id if one exists, otherwise creates a new one. It
			// then overwrites its data and format with the archive's contents.
			foreach (Tuple<long, byte[], string> image in images)
			{
				CustomConfig attachment = Entity.GetOrNewAttachment(image.Item1);

				attachment.Data = image.Item2;
				attachment.Format = image.Item3;

				attachments.Add(attachment);
			}

			// Entities are saved before the attachments. Both are written to the profile set in
			// DatabaseProfile above.
			Entity.StaticEntity.SaveToDatabase(entities);
			foreach (CustomConfig attachment in attachments)
			{
				Entity.SaveAttachment(attachment);
			}

			// Reloads the combo and selects the imported profile, so it appears in the list
			// straight away.
			LoadLayoutStylesComboBox(profile);
		}
		catch (Exception exception)
		{
			MessageError.ShowDialog(Translator.GetString("TouchscreenSettingsPage_ImportTouchscreenConfigurationFailed_Message"), ErrorSeverity.Warning, exception);
		}
		finally
		{
			// The previous profile is restored whether the import succeeded or not. The combo
			// keeps showing the imported profile until SaveSettings applies it.
			Entity.StaticEntity.DatabaseProfile = oldProfile;
		}
	}

	/// <summary>
	/// Fills every control from the TouchScreenConfig add-in in `config`. Combo boxes are loaded as
	/// key/value lists with the stored value preselected. The finished configuration object is kept
	/// for the loyalty dialog.
	/// </summary>
	public override void LoadSettings(ConfigurationHolder config, Workstation workstation)
	{
		TouchScreenConfig currentConfiguration = TouchScreenConfig.GetAddin(config);

		LoadLayoutStylesComboBox(currentConfiguration.TouchScreenLayoutProfile);
		_layoutExportFolder = currentConfiguration.LastLayoutExportFolder;

		// The keys are refresh intervals in seconds, 2 to 30, each shown through the translated
		// seconds format.
		cboStatusRefresh.Load(new Dictionary<int, string>
		{
			{2, string.Format(Translator.GetString("TouchscreenSettingsPage_Seconds_Format"), 2)}, {5, string.Format(Translator.GetString("TouchscreenSettingsPage_Seconds_Format"), 5)}, {10, string.Format(Translator.GetString("TouchscreenSettingsPage_Seconds_Format"), 10)}, {15, string.Format(Translator.GetString("TouchscreenSettingsPage_Seconds_Format"), 15)}, {20, string.Format(Translator.GetString("TouchscreenSettingsPage_Seconds_Format"), 20)}, {30, string.Format(Translator.GetString("TouchscreenSettingsPage_Seconds_Format"), 30)},
		}, "Key", "Value", currentConfiguration.StatusRefresh);

		chkAutoChooseSingleLocations.Active = currentConfiguration.AutoChooseSingleLocations;
		// The keys are the stored snap values, and each is shown with its own fixed label.
		cboLocationMoveSnap.Load(new Dictionary<int, string>
		{
			{1, "0.50''"}, {5, "1''"}, {10, "2''"}, {15, "3''"}, {20, "4''"}, {25, "5''"}, {30, "6''"},
		}, "Key", "Value", currentConfiguration.LocationsMovementSnap);
		chkShowOpenOrdersByDefault.Active = currentConfiguration.ShowOrdersListByDefault;

		// Converts the two stored booleans into one combo index: 0 is neither, 1 is single default
		// customer, 2 is first unused customer. If both are true, index 1 wins because it is
		// checked first.
		int selection = 0;
		if (currentConfiguration.AutoChooseSingleDefaultCustomer)
		{
			selection = 1;
		}
		else if (currentConfiguration.AutoChooseFirstUnusedCustomer)
		{
			selection = 2;
		}

		cboAutoChooseCustomer.Load(new Dictionary<int, string>
		{
			{0, Translator.GetString("TouchscreenSettingsPage_Customer_AutoChooseOptions_NoSelection")}, {1, Translator.GetString("TouchscreenSettingsPage_Customer_AutoChooseOptions_FirstSingleDefault")}, {2, Translator.GetString("TouchscreenSettingsPage_Customer_AutoChooseOptions_FirstEmpty")}
		}, "Key", "Value", selection);

		// The keys are the integer values of AskDialogState, so SaveSettings can read the
		// selection straight back as that enum.
		cboAskTransferCustomerOnCardScanned.Load(new List<KeyValuePair<int, string>>
		{
			new KeyValuePair<int, string>((int) AskDialogState.Ask, Translator.GetString("TouchscreenSettingsPage_AskTransferCustomerOnCardScanned_Ask")), new KeyValuePair<int, string>((int) AskDialogState.AlwaysYes, Translator.GetString("TouchscreenSettingsPage_AskTransferCustomerOnCardScanned_AutoAccept")), new KeyValuePair<int, string>((int) AskDialogState.AlwaysNo, Translator.GetString("TouchscreenSettingsPage_AskTransferCustomerOnCardScanned_AutoReject"))
		}, "Key", "Value", (int) currentConfiguration.AskTransferCustomerOnCardScanned);

		chkShowCustomerAddressAndPhone.Active = currentConfiguration.ShowCustomerAddressAndPhone;
		chkChooseLocationAfterCustomer.Active = currentConfiguration.ChooseLocationAfterCustomer;

		chkAskForNumberOfPeople.Active = currentConfiguration.AskForNumberOfPeople;
		// Setting Active to its current value raises no Toggled event in GTK, so the handler is
		// called directly to sync the spin button row.
		chkAskForNumberOfPeople_Toggled(null, null);
		spnDefaultNumberOfPeople.Value = currentConfiguration.DefaultNumberOfPeople;

		chkShowLabelWithItemIcon.Active = currentConfiguration.ShowLabelWithItemIcon;
		chkShowPricesInItemButtons.Active = currentConfiguration.ShowPricesInTouchScreenItems;
		chkDisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction.Active = currentConfiguration.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction;
		chkAllowDuplicateItems.Active = currentConfiguration.AllowDuplicateItems;
		_limitSearchItemsTag = currentConfiguration.LimitSearchItemsByTagId;
		UpdateLimitSearchItemsByTagLabel();

		chkAutoCheckForOrderRequests.Active = currentConfiguration.AutoCheckForOrderRequests;
		chkMergeOrderRequestsToExistingOrders.Active = currentConfiguration.MergeOrderRequestsToExistingOrders;
		chkAutoOrderRequests.Active = currentConfiguration.AutoOrderRequests;
		chkPlaySoundOnOrderRequest.Active = currentConfiguration.PlaySoundOnOrderRequest;

		chkAutoLogoutOnOperationSave.Active = currentConfiguration.AutoLogoutOnOperationSave;
		chkCombineDetailsOnOrder.Active = currentConfiguration.CombineDetailsOnOrder;
		chkCombineDetailsOnFinish.Active = currentConfiguration.CombineDetailsOnFinish;
		chkSplitQuantityIncrementsOnOrder.Active = currentConfiguration.SplitQuantityIncrementsOnOrder;
		chkCheckAvailability.Active = currentConfiguration.CheckAvailabilityOnOrder;
		chkUseWideScrollbars.Active = currentConfiguration.UseWideScrollbars;
		chkShowBigDialogs.Active = currentConfiguration.ShowBigDialogs;
		// Partial receipts are shown checked only when the workflow allows non-fiscal partial
		// receipts. When it does not, the box is unchecked and insensitive, so saving stores
		// false.
		chkPrintPartialCustomerReceipts.Active = currentConfiguration.PrintPartialCustomerReceipts &&
		                                         BusinessDomain.WorkflowManager.AllowNonFiscalPartialReceipts;
		chkPrintPartialCustomerReceipts.Sensitive = BusinessDomain.WorkflowManager.AllowNonFiscalPartialReceipts;
		chkAskForSavingOperation.Active = currentConfiguration.AskForSavingTouchScreenOperation;
		chkAskForPaymentNotePrinting.Active = currentConfiguration.AskForPaymentNotePrinting;
		chkAllowFinishSale.Active = currentConfiguration.AllowWorkstationToFinishSale;
		chkOpenCashDrawerOnFinish.Active = currentConfiguration.OpenCashDrawerOnFinish;
		chkOpenVirtualKeyboard.Active = currentConfiguration.OpenVirtualKeyboard;
		chkPreserveKitchenStatusOnSaleFinish.Active = currentConfiguration.PreserveKitchenStatusOnFinish;

		// The keys are stay lengths in minutes. Values up to 50 use the plain count format, 60 has
		// its own "one hour" text, and longer stays show hours, so 90 is displayed as 1.5.
		cboDefaultReservationStay.Load(new Dictionary<int, string>(){
			{10, string.Format(Translator.GetString("Dialogs_HourCountFormat"), 10)},
			{20, string.Format(Translator.GetString("Dialogs_HourCountFormat"), 20)},
			{30, string.Format(Translator.GetString("Dialogs_HourCountFormat"), 30)},
			{40, string.Format(Translator.GetString("Dialogs_HourCountFormat"), 40)},
			{50, string.Format(Translator.GetString("Dialogs_HourCountFormat"), 50)},
			{60, Translator.GetString("Dialogs_StayOneHour")},
			{90, string.Format(Translator.GetString("Dialogs_HourCountFormat_Number"), 1.5)},
			{120, string.Format(Translator.GetString("Dialogs_HourCountFormat_Number"), 2)},
			{150, string.Format(Translator.GetString("Dialogs_HourCountFormat_Number"), 2.5)},
			{180, string.Format(Translator.GetString("Dialogs_HourCountFormat_Number"), 3)}
		}, "Key", "Value", config.DefaultReservationStay);

		// The loyalty program counts as enabled whenever a provider code is stored. Setting the
		// check before calling the toggled handler keeps the combo and button sensitivity in step.
		chkEnableExternalLoyaltyProgram.Active = !string.IsNullOrWhiteSpace(currentConfiguration.LoyaltyProviderCode);
		chkEnableExternalLoyaltyProgram_Toggled(null, null);

		// Lists every known loyalty provider by code, sorted by display name, and preselects the
		// stored code.
		cboExternalLoyaltyProgram.Load(
			LoyaltyProvider.GetProviders()
				.Select(c => new KeyValuePair<string, string>(c.GetCode(), c.GetDisplayName()))
				.OrderBy(c => c.Value), "Key", "Value", currentConfiguration.LoyaltyProviderCode);

		cboPriceCheckerPriceGroup.Load(Currency.GetAllSalePriceGroups(), "Key", "Value", currentConfiguration.PriceCheckerPriceGroup);
		_selectedPriceCheckerLocationId = currentConfiguration.PriceCheckerLocationId;
		UpdatePriceCheckerLocationLabel();
		// Runs after the price group combo has its value, so the location button's sensitivity
		// matches the loaded group.
		OverridePriceCheckerLocationSensitivity();

		_originalConfiguration = currentConfiguration;
	}

	/// <summary>
	/// Opens the item tag chooser. An OK with a selection stores the first selected tag's id.
	/// Cancel or an empty selection stores -1, which means no tag limit.
	/// </summary>
	private void OnLimitSearchItemsTag_Clicked(object sender, EventArgs e)
	{
		using (var edit = new ChooseEditItemsTag(true, null))
		{
			_limitSearchItemsTag = edit.Run() == ResponseType.Ok && edit.SelectedItems.Length > 0 ? edit.SelectedItems[0].Id : -1;
		}

		UpdateLimitSearchItemsByTagLabel();
	}

	/// <summary>
	/// Shows either the translated "all tags" text or the chosen tag's name, passed through
	/// Trim(20, true) and styled bold. Ids of zero or less, or ids missing from ItemsTag.Cache,
	/// fall back to the "all tags" text.
	/// </summary>
	private void UpdateLimitSearchItemsByTagLabel()
	{
		ItemsTag tag = null;
		if (_limitSearchItemsTag > 0)
		{
			tag = ItemsTag.Cache.GetById(_limitSearchItemsTag);
		}

		btnLimitSearchItemsByTag.SetChildLabelText(tag == null
			? Translator.GetString("Dialogs_AllItemsTags")
			: (string) new PangoStyle(tag.Name.Trim(20, true), true) { Bold = true }, true);
	}

	/// <summary>
	/// Opens the loyalty provider settings for the provider chosen in the combo, even if it is not
	/// yet saved. After OK, the active provider is reset so the new settings are picked up.
	/// </summary>
	private void OnConfigureLoyaltyProgram(object sender, EventArgs e)
	{
		using (LoyaltyProviderDialog configuration =
			new LoyaltyProviderDialog(_originalConfiguration, cboExternalLoyaltyProgram.GetSelectedValue<string>()))
		{
			if (configuration.Run() == ResponseType.Ok)
			{
				LoyaltyProvider.ResetActive();
			}
		}
	}

	/// <summary>
	/// The location button and its label are enabled only when the selected price group value is
	/// 15, and disabled for every other value.
	/// </summary>
	private void OverridePriceCheckerLocationSensitivity()
	{
		bool sensitive = cboPriceCheckerPriceGroup.GetSelectedValue<int>() == 15;
		lblPriceCheckerLocation.Sensitive = sensitive;
		btnPriceCheckerLocation.Sensitive = sensitive;
	}

	/// <summary>
	/// Same pattern as the tag label: an id of zero or less, or one missing from Location.Cache,
	/// shows the "all locations" text, and otherwise the location name is shown bold.
	/// </summary>
	private void UpdatePriceCheckerLocationLabel()
	{
		Location priceCheckerLocation = null;
		if (_selectedPriceCheckerLocationId > 0)
		{
			priceCheckerLocation = Location.Cache.GetById(_selectedPriceCheckerLocationId);
		}

		btnPriceCheckerLocation.SetChildLabelText(priceCheckerLocation == null
			? Translator.GetString("TouchscreenSettingsPage_PriceCheckerLocation_All")
			: (string) new PangoStyle(priceCheckerLocation.Name.Trim(20, true), true) { Bold = true }, true);
	}

	/// <summary>
	/// Copies every control back into the TouchScreenConfig add-in held by `config`. The
	/// reservation stay is stored on `config` itself. It always returns true, so this page never
	/// blocks the dialog from saving.
	/// </summary>
	public override bool SaveSettings(ConfigurationHolder config)
	{
		TouchScreenConfig requestedConfiguration = TouchScreenConfig.GetAddin(config);
		requestedConfiguration.TouchScreenLayoutProfile = cboLayoutStyle.GetSelectedValue<string>();
		requestedConfiguration.LastLayoutExportFolder = _layoutExportFolder;

		requestedConfiguration.StatusRefresh = cboStatusRefresh.GetSelectedValue<int>();
		requestedConfiguration.AutoChooseSingleLocations = chkAutoChooseSingleLocations.Active;
		requestedConfiguration.LocationsMovementSnap = cboLocationMoveSnap.GetSelectedValue<int>();
		requestedConfiguration.ShowOrdersListByDefault = chkShowOpenOrdersByDefault.Active;

		// Reverses the index mapping used in LoadSettings. A value outside 0–2 leaves both flags
		// as they were.
		switch (cboAutoChooseCustomer.GetSelectedValue<int>())
		{
			case 0:
				requestedConfiguration.AutoChooseSingleDefaultCustomer = false;
				requestedConfiguration.AutoChooseFirstUnusedCustomer = false;
				break;
			case 1:
				requestedConfiguration.AutoChooseSingleDefaultCustomer = true;
				requestedConfiguration.AutoChooseFirstUnusedCustomer = false;
				break;
			case 2:
				requestedConfiguration.AutoChooseSingleDefaultCustomer = false;
				requestedConfiguration.AutoChooseFirstUnusedCustomer = true;
				break;
		}

		requestedConfiguration.AskTransferCustomerOnCardScanned =
			cboAskTransferCustomerOnCardScanned.GetSelectedValue<AskDialogState>();
		requestedConfiguration.ShowCustomerAddressAndPhone = chkShowCustomerAddressAndPhone.Active;
		requestedConfiguration.ChooseLocationAfterCustomer = chkChooseLocationAfterCustomer.Active;

		requestedConfiguration.AskForNumberOfPeople = chkAskForNumberOfPeople.Active;
		requestedConfiguration.DefaultNumberOfPeople = spnDefaultNumberOfPeople.ValueAsInt;

		requestedConfiguration.ShowLabelWithItemIcon = chkShowLabelWithItemIcon.Active;
		requestedConfiguration.ShowPricesInTouchScreenItems = chkShowPricesInItemButtons.Active;
		requestedConfiguration.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction = chkDisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction.Active;
		requestedConfiguration.AllowDuplicateItems = chkAllowDuplicateItems.Active;
		requestedConfiguration.LimitSearchItemsByTagId = _limitSearchItemsTag;

		requestedConfiguration.AutoCheckForOrderRequests = chkAutoCheckForOrderRequests.Active;
		requestedConfiguration.MergeOrderRequestsToExistingOrders = chkMergeOrderRequestsToExistingOrders.Active;
		requestedConfiguration.AutoOrderRequests = chkAutoOrderRequests.Active;
		requestedConfiguration.PlaySoundOnOrderRequest = chkPlaySoundOnOrderRequest.Active;

		requestedConfiguration.AutoLogoutOnOperationSave = chkAutoLogoutOnOperationSave.Active;
		requestedConfiguration.CombineDetailsOnOrder = chkCombineDetailsOnOrder.Active;
		requestedConfiguration.CombineDetailsOnFinish = chkCombineDetailsOnFinish.Active;
		requestedConfiguration.SplitQuantityIncrementsOnOrder = chkSplitQuantityIncrementsOnOrder.Active;
		requestedConfiguration.CheckAvailabilityOnOrder = chkCheckAvailability.Active;
		requestedConfiguration.UseWideScrollbars = chkUseWideScrollbars.Active;
		requestedConfiguration.ShowBigDialogs = chkShowBigDialogs.Active;
		requestedConfiguration.PrintPartialCustomerReceipts = chkPrintPartialCustomerReceipts.Active;
		requestedConfiguration.AskForSavingTouchScreenOperation = chkAskForSavingOperation.Active;
		requestedConfiguration.AskForPaymentNotePrinting = chkAskForPaymentNotePrinting.Active;
		requestedConfiguration.AllowWorkstationToFinishSale = chkAllowFinishSale.Active;
		requestedConfiguration.OpenCashDrawerOnFinish = chkOpenCashDrawerOnFinish.Active;
		requestedConfiguration.OpenVirtualKeyboard = chkOpenVirtualKeyboard.Active;
		requestedConfiguration.PreserveKitchenStatusOnFinish = chkPreserveKitchenStatusOnSaleFinish.Active;

		config.DefaultReservationStay = cboDefaultReservationStay.GetSelectedValue<int>();

		// Captures the previous provider code before overwriting it. A disabled program is stored
		// as an empty code.
		string oldLoyaltyProgramCode = requestedConfiguration.LoyaltyProviderCode;
		requestedConfiguration.LoyaltyProviderCode = chkEnableExternalLoyaltyProgram.Active
			? cboExternalLoyaltyProgram.GetSelectedValue<string>()
			: string.Empty;
		// The active loyalty provider is reset only when the code actually changed.
		if (oldLoyaltyProgramCode != requestedConfiguration.LoyaltyProviderCode)
		{
			LoyaltyProvider.ResetActive();
		}

		requestedConfiguration.PriceCheckerPriceGroup = cboPriceCheckerPriceGroup.GetSelectedValue<int>();
		requestedConfiguration.PriceCheckerLocationId = _selectedPriceCheckerLocationId;

		// Unlike export and import, this switch to the saved layout profile is permanent: later
		// Entity reads use the profile chosen on this page.
		Entity.StaticEntity.DatabaseProfile = requestedConfiguration.TouchScreenLayoutProfile;

		return true;
	}
}
