/*
 * Holds one kiosk configuration profile: how the screens look, the required default partner,
 * location, user and administrator tag, the card prompts, how an operation is finished, and the
 * weight checks. Every property setter stores a value only when it differs and then calls
 * OnPropertyChanged with the property's name. The generic XML entity base class reaches the shared
 * static cache, locks and debouncer through the overridden members. A static singleton serves the
 * static lookups, and GetCurrentProfile picks the profile whose id the callback returns.
 * GetValidationErrors decides whether a profile is usable, and the theme and image getters map
 * Mode to visuals.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.TouchScreen.Kiosk;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw.Images;
using Warehouse.Widgets.CustomDraw.Themes;

/// <summary>
/// The field initializers below are the defaults a fresh profile starts with. That includes the
/// unsaved object GetCurrentProfile returns when no stored profile matches. ICloneable is met by
/// Clone, which copies the languages array so the clone can be edited apart from the original.
/// </summary>
sealed class KioskSettings : XmlEntityBase<KioskSettings>, ICloneable
{
	/// <summary>
	/// Supplies the id of the active profile. It yields 0 when no kiosk add-in is present or the
	/// add-in has no layout profile id. It can be replaced through GetCurrentProfileIdCallback, and
	/// because it is static, a replacement affects every lookup in the process.
	/// </summary>
	static Func<long> currentProfileIdCallback = () => KioskConfiguration.Addin?.LayoutProfileId ?? 0L;
	string name;
	ScreenMode mode;
	int orderWidth = 500;
	int fontSize = 5;
	string language = string.Empty;
	bool showLanguageSelection;
	/// <summary>
	/// Starts as an empty array rather than null, so callers can enumerate it on a new profile.
	/// Clone still checks for null because the setter accepts null.
	/// </summary>
	string[] availableLanguages = Array.Empty<string>();
	bool showWelcomeScreen;
	CustomizableImageState upperImage;
	CustomizableImageState centralImage = CustomizableImageState.Default;
	int centralSlideShowSpeed = 5000;
	SlideShowEffect centralSlideShowEffect = SlideShowEffect.CrossFade;
	CustomizableImageState lowerImage = CustomizableImageState.Default;
	CustomizableImageState backgroundImage = CustomizableImageState.Default;
	CustomizableImageState backgroundColor = CustomizableImageState.Default;
	string customWelcomeMessage;
	string customWelcomeMessageLocalizationString;
	long? defaultPartnerId;
	long? locationId;
	long? userId;
	long? administratorUsersTagId;
	int autoCancelAfterInactivity = 300000;
	ClientCardRequestType clientCardRequest;
	bool allowManualCardEntry;
	string customClientCardMainMessage;
	string customClientCardSubMessage;
	string customClientCardEnterManuallyMessage;
	string customClientCardContinueWithoutCardMessage;
	string customClientCardLocalizationString;
	bool askForCardInSaleScreen;
	string customSaleScreenCardMessage;
	string customSaleScreenCardLocalizationString;
	KioskFinishing finishOperationAs;
	long? finishPaymentTypeId;
	bool enableWeightValidation;
	long? validationScaleId;
	bool acceptItemsWithoutWeight = true;
	double minimalAcceptedItemWeight = 0.01;
	bool autoLearnWeight;
	int autoLearnWeightSamples = 3;
	int autoLearnWeightTolerance = 1;
	bool enableAdvancesUse;
	bool askForPaymentConfirmation = true;

	public static Func<long> GetCurrentProfileIdCallback
	{
		get{ return currentProfileIdCallback; }
		set{ currentProfileIdCallback = value; }
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			// Returning early on an equal value keeps OnPropertyChanged from firing when nothing
			// changed. Every setter in the class follows this pattern with its own name string,
			// and that string must match the property for any listener that reacts by name.
			if (name == value)
				return;

			name = value;
			OnPropertyChanged("Name");
		}
	}

	public ScreenMode Mode
	{
		get
		{
			return mode;
		}
		set
		{
			if (mode == value)
				return;

			mode = value;
			OnPropertyChanged("Mode");
		}
	}

	public int OrderWidth
	{
		get
		{
			return orderWidth;
		}
		set
		{
			if (orderWidth == value)
				return;

			orderWidth = value;
			OnPropertyChanged("OrderWidth");
		}
	}

	public int FontSize
	{
		get
		{
			return fontSize;
		}
		set
		{
			if (fontSize == value)
				return;

			fontSize = value;
			OnPropertyChanged("FontSize");
		}
	}

	public string Language
	{
		get
		{
			return language;
		}
		set
		{
			if (language == value)
				return;

			language = value;
			OnPropertyChanged("Language");
		}
	}

	public bool ShowLanguageSelection
	{
		get
		{
			return showLanguageSelection;
		}
		set
		{
			if (showLanguageSelection == value)
				return;

			showLanguageSelection = value;
			OnPropertyChanged("ShowLanguageSelection");
		}
	}

	public string[] AvailableLanguages
	{
		get
		{
			return availableLanguages;
		}
		set
		{
			// Arrays compare by reference here. Assigning a new array holding the same languages
			// still raises the notification, while changing an element inside the current array
			// raises none.
			if (availableLanguages == value)
				return;

			availableLanguages = value;
			OnPropertyChanged("AvailableLanguages");
		}
	}

	public bool ShowWelcomeScreen
	{
		get
		{
			return showWelcomeScreen;
		}
		set
		{
			if (showWelcomeScreen == value)
				return;

			showWelcomeScreen = value;
			OnPropertyChanged("ShowWelcomeScreen");
		}
	}

	public CustomizableImageState UpperImage
	{
		get
		{
			return upperImage;
		}
		set
		{
			if (upperImage == value)
				return;

			upperImage = value;
			OnPropertyChanged("UpperImage");
		}
	}

	public CustomizableImageState CentralImage
	{
		get
		{
			return centralImage;
		}
		set
		{
			if (centralImage == value)
				return;

			centralImage = value;
			OnPropertyChanged("CentralImage");
		}
	}

	public int CentralSlideShowSpeed
	{
		get
		{
			return centralSlideShowSpeed;
		}
		set
		{
			if (centralSlideShowSpeed == value)
				return;

			centralSlideShowSpeed = value;
			OnPropertyChanged("CentralSlideShowSpeed");
		}
	}

	public SlideShowEffect CentralSlideShowEffect
	{
		get
		{
			return centralSlideShowEffect;
		}
		set
		{
			if (centralSlideShowEffect == value)
				return;

			centralSlideShowEffect = value;
			OnPropertyChanged("CentralSlideShowEffect");
		}
	}

	public CustomizableImageState LowerImage
	{
		get
		{
			return lowerImage;
		}
		set
		{
			if (lowerImage == value)
				return;

			lowerImage = value;
			OnPropertyChanged("LowerImage");
		}
	}

	public CustomizableImageState BackgroundImage
	{
		get
		{
			return backgroundImage;
		}
		set
		{
			if (backgroundImage == value)
				return;

			backgroundImage = value;
			OnPropertyChanged("BackgroundImage");
		}
	}

	public CustomizableImageState BackgroundColor
	{
		get
		{
			return backgroundColor;
		}
		set
		{
			if (backgroundColor == value)
				return;

			backgroundColor = value;
			OnPropertyChanged("BackgroundColor");
		}
	}

	public string CustomWelcomeMessage
	{
		get
		{
			return customWelcomeMessage;
		}
		set
		{
			if (customWelcomeMessage == value)
				return;

			customWelcomeMessage = value;
			OnPropertyChanged("CustomWelcomeMessage");
		}
	}

	public string CustomWelcomeMessageLocalizationString
	{
		get
		{
			return customWelcomeMessageLocalizationString;
		}
		set
		{
			if (customWelcomeMessageLocalizationString == value)
				return;

			customWelcomeMessageLocalizationString = value;
			OnPropertyChanged("CustomWelcomeMessageLocalizationString");
		}
	}

	public long? DefaultPartnerId
	{
		get
		{
			return defaultPartnerId;
		}
		set
		{
			if (defaultPartnerId == value)
				return;

			defaultPartnerId = value;
			OnPropertyChanged("DefaultPartnerId");
		}
	}

	public long? LocationId
	{
		get
		{
			return locationId;
		}
		set
		{
			if (locationId == value)
				return;

			locationId = value;
			OnPropertyChanged("LocationId");
		}
	}

	public long? UserId
	{
		get
		{
			return userId;
		}
		set
		{
			if (userId == value)
				return;

			userId = value;
			OnPropertyChanged("UserId");
		}
	}

	public long? AdministratorUsersTagId
	{
		get
		{
			return administratorUsersTagId;
		}
		set
		{
			if (administratorUsersTagId == value)
				return;

			administratorUsersTagId = value;
			OnPropertyChanged("AdministratorUsersTagId");
		}
	}

	public int AutoCancelAfterInactivity
	{
		get
		{
			return autoCancelAfterInactivity;
		}
		set
		{
			if (autoCancelAfterInactivity == value)
				return;

			autoCancelAfterInactivity = value;
			OnPropertyChanged("AutoCancelAfterInactivity");
		}
	}

	public ClientCardRequestType ClientCardRequest
	{
		get
		{
			return clientCardRequest;
		}
		set
		{
			if (clientCardRequest == value)
				return;

			clientCardRequest = value;
			OnPropertyChanged("ClientCardRequest");
		}
	}

	public bool AllowManualCardEntry
	{
		get
		{
			return allowManualCardEntry;
		}
		set
		{
			if (allowManualCardEntry == value)
				return;

			allowManualCardEntry = value;
			OnPropertyChanged("AllowManualCardEntry");
		}
	}

	public string CustomClientCardMainMessage
	{
		get
		{
			return customClientCardMainMessage;
		}
		set
		{
			if (customClientCardMainMessage == value)
				return;

			customClientCardMainMessage = value;
			OnPropertyChanged("CustomClientCardMainMessage");
		}
	}

	public string CustomClientCardSubMessage 
	{
		get
		{
			return customClientCardSubMessage;
		}
		set
		{
			if (customClientCardSubMessage == value)
				return;

			customClientCardSubMessage = value;
			OnPropertyChanged("CustomClientCardSubMessage");
		}
	}

	public string CustomClientCardEnterManuallyMessage
	{
		get
		{
			return customClientCardEnterManuallyMessage;
		}
		set
		{
			if (customClientCardEnterManuallyMessage == value)
				return;

			customClientCardEnterManuallyMessage = value;
			OnPropertyChanged("CustomClientCardEnterManuallyMessage");
		}
	}

	public string CustomClientCardContinueWithoutCardMessage
	{
		get
		{
			return customClientCardContinueWithoutCardMessage;
		}
		set
		{
			if (customClientCardContinueWithoutCardMessage == value)
				return;

			customClientCardContinueWithoutCardMessage = value;
			OnPropertyChanged("CustomClientCardContinueWithoutCardMessage");
		}
	}

	public string CustomClientCardLocalizationString
	{
		get
		{
			return customClientCardLocalizationString;
		}
		set
		{
			if (customClientCardLocalizationString == value)
				return;

			customClientCardLocalizationString = value;
			OnPropertyChanged("CustomClientCardLocalizationString");
		}
	}

	public bool AskForCardInSaleScreen
	{
		get
		{
			return askForCardInSaleScreen;
		}
		set
		{
			if (askForCardInSaleScreen == value)
				return;

			askForCardInSaleScreen = value;
			OnPropertyChanged("AskForCardInSaleScreen");
		}
	}

	public string CustomSaleScreenCardMessage
	{
		get
		{
			return customSaleScreenCardMessage;
		}
		set
		{
			if (customSaleScreenCardMessage == value)
				return;

			customSaleScreenCardMessage = value;
			OnPropertyChanged("CustomSaleScreenCardMessage");
		}
	}

	public string CustomSaleScreenCardLocalizationString
	{
		get
		{
			return customSaleScreenCardLocalizationString;
		}
		set
		{
			if (customSaleScreenCardLocalizationString == value)
				return;

			customSaleScreenCardLocalizationString = value;
			OnPropertyChanged("CustomSaleScreenCardLocalizationString");
		}
	}

	public KioskFinishing FinishOperationAs
	{
		get
		{
			return finishOperationAs;
		}
		set
		{
			if (finishOperationAs == value)
				return;

			finishOperationAs = value;
			OnPropertyChanged("FinishOperationAs");
		}
	}

	public long? FinishPaymentTypeId
	{
		get
		{
			return finishPaymentTypeId;
		}
		set
		{
			if (finishPaymentTypeId == value)
				return;

			finishPaymentTypeId = value;
			OnPropertyChanged("FinishPaymentTypeId");
		}
	}

	public bool EnableWeightValidation
	{
		get
		{
			return enableWeightValidation;
		}
		set
		{
			if (enableWeightValidation == value)
				return;

			enableWeightValidation = value;
			OnPropertyChanged("EnableWeightValidation");
		}
	}

	public long? ValidationScaleId
	{
		get
		{
			return validationScaleId;
		}
		set
		{
			if (validationScaleId == value)
				return;

			validationScaleId = value;
			OnPropertyChanged("ValidationScaleId");
		}
	}

	public bool AcceptItemsWithoutWeight
	{
		get
		{
			return acceptItemsWithoutWeight;
		}
		set
		{
			if (acceptItemsWithoutWeight == value)
				return;

			acceptItemsWithoutWeight = value;
			OnPropertyChanged("AcceptItemsWithoutWeight");
		}
	}

	public double MinimalAcceptedItemWeight
	{
		get
		{
			return minimalAcceptedItemWeight;
		}
		set
		{
			// The value is a double, so it is compared through Number.IsEqualTo instead of ==.
			// Which values count as equal is decided there.
			if (Number.IsEqualTo(minimalAcceptedItemWeight, value))
				return;

			minimalAcceptedItemWeight = value;
			OnPropertyChanged("MinimalAcceptedItemWeight");
		}
	}

	public bool AutoLearnWeight
	{
		get
		{
			return autoLearnWeight;
		}
		set
		{
			if (autoLearnWeight == value)
				return;

			autoLearnWeight = value;
			OnPropertyChanged("AutoLearnWeight");
		}
	}

	public int AutoLearnWeightSamples
	{
		get
		{
			return autoLearnWeightSamples;
		}
		set
		{
			if (autoLearnWeightSamples == value)
				return;

			autoLearnWeightSamples = value;
			OnPropertyChanged("AutoLearnWeightSamples");
		}
	}

	public int AutoLearnWeightTolerance
	{
		get
		{
			return autoLearnWeightTolerance;
		}
		set
		{
			if (autoLearnWeightTolerance == value)
				return;

			autoLearnWeightTolerance = value;
			OnPropertyChanged("AutoLearnWeightTolerance");
		}
	}

	public bool EnableAdvancesUse
	{
		get
		{
			return enableAdvancesUse;
		}
		set
		{
			if (enableAdvancesUse == value)
				return;

			enableAdvancesUse = value;
			OnPropertyChanged("EnableAdvancesUse");
		}
	}

	public bool AskForPaymentConfirmation
	{
		get
		{
			return askForPaymentConfirmation;
		}
		set
		{
			if (askForPaymentConfirmation == value)
				return;

			askForPaymentConfirmation = value;
			OnPropertyChanged("AskForPaymentConfirmation");
		}
	}

	/// <summary>
	/// Reads and writes of the shared static cache go through writeLock, so a refresh and a
	/// replacement cannot interleave. Each assignment also resets the next refresh time, which
	/// GetNextCacheRefresh computes from 100000.
	/// </summary>
	protected override KioskSettings[] EntityCache
	{
		get
		{
			lock (writeLock)
				return GetEntityCache(entityCache, entityCacheNextRefresh);
		}
		set
		{
			lock (writeLock)
			{
				entityCache = value;
				entityCacheNextRefresh = GetNextCacheRefresh(100000);
			}
		}
	}

	/// <summary>
	/// Gives the base class commitWriteLock, an object kept separate from writeLock, which guards
	/// only the cache inside EntityCache.
	/// </summary>
	protected override object WriteLock
	{
		get
		{
			return commitWriteLock;
		}
	}

	/// <summary>
	/// LazyCommit is on. The debouncer the base class gets and sets is kept in the static
	/// commitDebouncer field, so all instances share one.
	/// </summary>
	protected override bool LazyCommit => true;
	protected override DebounceHelper CommitDebouncer
	{
		get
		{
			return commitDebouncer;
		}
		set
		{
			commitDebouncer = value;
		}
	}
	protected override string DatabaseCategory
	{
		get
		{
			return "tpv";
		}
	}

	/// <summary>
	/// Exposes the shared instance that also backs DeleteById, FlushEntityCache, ListAll, FindById
	/// and GetCurrentProfile.
	/// </summary>
	public static KioskSettings StaticEntity => instance;

	/// <summary>
	/// Builds the whole error list just to count it, so call GetValidationErrors when the messages
	/// themselves are needed.
	/// </summary>
	public bool IsValid()
	{
		return GetValidationErrors().Count == 0;
	}

	/// <summary>
	/// Collects one translated message per failed check, in a fixed order, and returns an empty
	/// list when the profile is complete. Each required id must be set and must also resolve in its
	/// entity cache. A set id that points at a record no longer in the cache fails the same way as
	/// an unset one.
	/// </summary>
	public List<string> GetValidationErrors()
	{
		var errors = new List<string>();
		if (!defaultPartnerId.HasValue || Partner.Cache.GetById(defaultPartnerId.Value) == null)
			errors.Add(Translator.GetString("[Kiosk DefaultPartner]"));
		if (!locationId.HasValue || Location.Cache.GetById(locationId.Value) == null)
			errors.Add(Translator.GetString("[Kiosk DefaultLocation]"));
		if (!userId.HasValue || User.Cache.GetById(userId.Value) == null)
			errors.Add(Translator.GetString("[Kiosk DefaultUser]"));
		// When the tag resolves, a second check requires at least one user with that tag to have a
		// non-blank card number. All returns true on an empty sequence, so a tag that no user
		// carries also produces the without-card message. Example: two tagged users with CardNo
		// null and "  " give the error, while adding one with "123" clears it.
		if (!administratorUsersTagId.HasValue || UsersTag.Cache.GetById(administratorUsersTagId.Value) == null)
			errors.Add(Translator.GetString("[Kiosk AdministratorUsersTag]"));
		else if (User.GetAll(null, new[] { administratorUsersTagId.Value }).All(user => string.IsNullOrWhiteSpace(user.CardNo)))
			errors.Add(Translator.GetString("[Kiosk AdministratorUsersTagAllWithoutCard]"));

		// A payment type is required only when finishing as SaleWithCard. For any other finishing
		// mode, finishPaymentTypeId is ignored even if it resolves to nothing.
		if (finishOperationAs == KioskFinishing.SaleWithCard)
		{
			if (!finishPaymentTypeId.HasValue || PaymentType.Cache.GetById(finishPaymentTypeId.Value) == null)
				errors.Add(Translator.GetString("[Kiosk FinishPaymentType]"));
		}

		// Scale settings are checked only when weight validation is on. An unset scale id gives
		// the first message. Otherwise the second message is added whenever
		// IsWeightMeasurementMissing returns false for the device fetched by that id.
		if (enableWeightValidation)
		{
			if (!validationScaleId.HasValue)
				errors.Add(Translator.GetString("[Kiosk ValidationScale]"));
			else if (!IsWeightMeasurementMissing(Device.GetById(validationScaleId.Value)))
				errors.Add(Translator.GetString("[Kiosk ValidationScaleNotWeightDriver]"));
		}

		return errors;
	}

	/// <summary>
	/// Returns true only when the device is non-null, enabled, has a driver reported as an
	/// electronic scale measuring driver, and has MeasureWeight off. A null device or null
	/// DriverInfo makes the null-conditional comparison with true come out false.
	/// </summary>
	public static bool IsWeightMeasurementMissing(Device device)
	{
		return device?.Enabled == true && device.DriverInfo?.IsElectronicScaleMeasuringDriver == true && !device.MeasureWeight;
	}

	public override object Clone()
	{
		// MemberwiseClone copies every field, so reference-typed members stay shared with the
		// original. The languages array is copied next so that edits to its elements in one object
		// do not show in the other.
		var clone = (KioskSettings)MemberwiseClone();
		if (availableLanguages != null)
			clone.availableLanguages = (string[])availableLanguages.Clone();

		return clone;
	}

	/// <summary>
	/// These fields are static, so every KioskSettings object, including the singleton, shares one
	/// cache, refresh time, pair of locks and debouncer.
	/// </summary>
	static KioskSettings[] entityCache;
	static DateTime? entityCacheNextRefresh;
	/// <summary>
	/// Static initializers run in textual order, so both lock objects already exist when instance
	/// is constructed further down.
	/// </summary>
	static readonly object writeLock = new object();
	static readonly object commitWriteLock = new object();
	static DebounceHelper commitDebouncer;

	/// <summary>
	/// Forwards to the singleton's base-class delete, so no profile has to be loaded first.
	/// </summary>
	public static void DeleteById(long id)
	{
		instance.DeleteEntity(id);
	}

	public static void FlushEntityCache()
	{
		instance.FlushCache();
	}

	/// <summary>
	/// Returns the same entity list that FindById and GetCurrentProfile search.
	/// </summary>
	public static IEnumerable<KioskSettings> ListAll()
	{
		return instance.GetAllEntities(true);
	}

	/// <summary>
	/// Scans every stored profile in turn for a matching id and returns null when none matches.
	/// </summary>
	public static KioskSettings FindById(long id)
	{
		return instance.GetAllEntities(true).FirstOrDefault(settings => settings.id == id);
	}

	/// <summary>
	/// Never returns null. When no stored profile matches the callback's id, a new KioskSettings
	/// with the field defaults comes back, so callers must not assume the result is saved.
	/// </summary>
	public static KioskSettings GetCurrentProfile()
	{
		// The callback runs on every call, so a changed add-in profile id applies to the next
		// lookup. With no add-in the id is 0, and the defaults come back unless some stored
		// profile has id 0.
		long profileId = GetCurrentProfileIdCallback();
		return instance.GetAllEntities(true).FirstOrDefault(settings => settings.id == profileId)
			?? new KioskSettings();
	}

	/// <summary>
	/// The shared instance that the static methods above use as the receiver for base-class
	/// operations.
	/// </summary>
	static readonly KioskSettings instance = new KioskSettings();

	/// <summary>
	/// Any mode other than Light gets the dark item-button theme, and GetSubActionButtonTheme makes
	/// the same split.
	/// </summary>
	public ButtonTheme GetButtonTheme()
	{
		if (mode == ScreenMode.Light)
			return ButtonThemeLightItemButton.Instance;
		return ButtonThemeDarkItemButton.Instance;
	}

	public ButtonTheme GetSubActionButtonTheme()
	{
		if (mode == ScreenMode.Light)
			return ButtonThemeLightSubAction.Instance;
		return ButtonThemeDarkSubAction.Instance;
	}

	/// <summary>
	/// This test is on Dark, so any mode other than Dark gets the light message theme, and
	/// GetPanelBgColor follows it.
	/// </summary>
	public MessageTheme GetMessageTheme()
	{
		return mode == ScreenMode.Dark ? MessageDarkTheme.Instance : MessageLightTheme.Instance;
	}

	/// <summary>
	/// In Dark mode the unsuffixed picture is returned, and in any other mode the one named with
	/// Dark. GetBackImage and the file-loaded images below pair the same way.
	/// </summary>
	public Gdk.Pixbuf GetClearImage()
	{
		return mode == ScreenMode.Dark ? ImageResources.Clear : ImageResources.ClearDark;
	}

	public Gdk.Pixbuf GetBackImage()
	{
		return mode == ScreenMode.Dark ? ImageResources.Back : ImageResources.BackDark;
	}

	/// <summary>The background of the kiosk's screens behind their panel: the panel colour of the mode's message theme.</summary>
	public Cairo.Color GetPanelBgColor()
	{
		return GetMessageTheme().PanelBgColor;
	}

	/// <summary>The camera picture beside a screen's panel (the customer looks into it).</summary>
	public Gdk.Pixbuf GetCameraImage()
	{
		return Warehouse.Presentation.FormHelper.LoadImage(mode == ScreenMode.Dark ? "Camera.png" : "CameraDark.png").Pixbuf;
	}

	/// <summary>
	/// Loads the file on every call and wraps it in a new ResizeableImage tied to the given parent,
	/// so each caller gets its own image object. The info and select button images are built the
	/// same way.
	/// </summary>
	public Warehouse.Widgets.CustomDraw.ResizeableImage GetCancelImage(Gtk.Widget parent)
	{
		return new Warehouse.Widgets.CustomDraw.ResizeableImage(parent, Warehouse.Presentation.FormHelper.LoadImage(mode == ScreenMode.Dark ? "Cancel.png" : "CancelDark.png").Pixbuf);
	}

	public Warehouse.Widgets.CustomDraw.ResizeableImage GetInfoButtonImage(Gtk.Widget parent)
	{
		return new Warehouse.Widgets.CustomDraw.ResizeableImage(parent, Warehouse.Presentation.FormHelper.LoadImage(mode == ScreenMode.Dark ? "Info.png" : "InfoDark.png").Pixbuf);
	}

	public Warehouse.Widgets.CustomDraw.ResizeableImage GetSelectButtonImage(Gtk.Widget parent)
	{
		return new Warehouse.Widgets.CustomDraw.ResizeableImage(parent, Warehouse.Presentation.FormHelper.LoadImage(mode == ScreenMode.Dark ? "Select.png" : "SelectDark.png").Pixbuf);
	}

	/// <summary>
	/// Uses the same Dark-versus-other split as GetMessageTheme, here for the order list.
	/// </summary>
	public OrderListTheme GetOrderListTheme()
	{
		return mode == ScreenMode.Dark ? OrderListDarkTheme.Instance : OrderListLightTheme.Instance;
	}
}
