/*
 * Draws a kiosk touch-screen button for one configured entity and keeps its captions current. The
 * constructors pick caption text, text size and a corner icon by entity type. For item buttons,
 * the price group, locale, location and operation setters, plus the operation's PropertyChanged
 * events, ask debounceHelper to rerun UpdateButtonContent. That method rebuilds the item name and
 * a secondary price/stock caption in the markup field. OnDraw reserves a strip along the bottom
 * edge, paints the entity and action images in its corners and fits the markup text between them.
 * RefreshBalance fills that caption for deferred payment transfer buttons from a partner balance
 * computed in the background.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Entity = Warehouse.TouchScreen.Entity;

internal sealed class TouchScreenEntityButton : CustomDrawButtonEntity<Entity>
{
	/// <summary>
	/// Icon drawn in the bottom-left corner; the Type setter chooses it by entity type.
	/// </summary>
	private Gdk.Pixbuf entityImage;

	/// <summary>
	/// Secondary caption drawn in the bottom strip by OnDraw, such as a price, a stock count or a
	/// balance. It is separate from base.Markup, which holds the main label.
	/// </summary>
	private string markup;

	/// <summary>
	/// Icon drawn in the bottom-right corner. While it is set, the button stays sensitive even when
	/// its settings mark it as disabled.
	/// </summary>
	private Gdk.Pixbuf actionImage;

	/// <summary>
	/// Built around UpdateButtonContent in both constructors before anything can call Signal on it.
	/// Dispose nulls it.
	/// </summary>
	private DebounceHelper debounceHelper;

	/// <summary>
	/// Cached item for item buttons. UpdateButtonContent replaces it with the variant for the
	/// current operation type.
	/// </summary>
	private Item item;

	private PriceGroup priceGroup;

	/// <summary>
	/// Localized item names. Loaded once per item when a locale is set, and cleared by the Item
	/// setter so the next update reloads them.
	/// </summary>
	private LocalizationSet localization;

	private string locale;

	private long? locationId;

	private RestaurantOrder operation;

	public Warehouse.Business.Entities.Item Item
	{
		get
		{
			// On a cache miss, looks the item up by the configured entity id and stores it through
			// the setter, so localization is reset and a refresh is requested. If the lookup
			// returns null, the next access tries again.
			return this.item ?? (this.Item = EntityLookup.FindItem(base.buttonSettings.EntityId));
		}
		private set
		{
			this.item = value;
			this.localization = null;
			this.debounceHelper.Signal();
		}
	}

	public PriceGroup PriceGroup
	{
		set
		{
			// An unchanged price group returns here, so no refresh is queued.
			if (this.priceGroup == value)
			{
				return;
			}
			this.priceGroup = value;
			if (base.Type == Entity.Types.Item)
			{
				this.debounceHelper.Signal();
			}
		}
	}

	public string Localization
	{
		set
		{
			if (this.locale == value)
			{
				return;
			}
			this.locale = value;
			if (base.Type == Entity.Types.Item)
			{
				this.debounceHelper.Signal();
			}
		}
	}

	public long? LocationId
	{
		set
		{
			long? oldLocationId = this.locationId;
			long? newLocationId = value;
			// Nullable comparison: the location counts as changed when the values differ or only
			// one of them has a value. For example, going from null to 0 is a change even though
			// GetValueOrDefault gives 0 for both.
			if (!(oldLocationId.GetValueOrDefault() == newLocationId.GetValueOrDefault() & oldLocationId.HasValue == newLocationId.HasValue))
			{
				this.locationId = value;
				if (base.Type == Entity.Types.Item)
				{
					this.debounceHelper.Signal();
					return;
				}
			}
			else if (base.buttonSettings.Type == Entity.Types.Item && this.item != null && this.item.IsManualProductionOnly)
			{
				this.debounceHelper.Signal();
			}
		}
	}

	public RestaurantOrder Operation
	{
		set
		{
			// Only item buttons ever subscribe, so only they unsubscribe from the previous
			// operation here.
			if (this.operation != null && base.buttonSettings.Type == Entity.Types.Item)
			{
				this.operation.PropertyChanged -= new PropertyChangedEventHandler(this.OnOperationPropertyChanged);
			}
			this.operation = value;
			// Reading this.Item can trigger the lookup and a refresh. Only manually produced items
			// follow the operation's changes, because only their stock caption depends on the
			// order lines.
			if (this.operation != null && base.buttonSettings.Type == Entity.Types.Item && ((this.Item != null) ? this.Item.IsManualProductionOnly : false))
			{
				this.operation.PropertyChanged += new PropertyChangedEventHandler(this.OnOperationPropertyChanged);
			}
		}
	}

	public override string Type
	{
		get
		{
			return base.Type;
		}
		// Besides storing the type, sets the corner icon. Item buttons clear it, and types not
		// listed below keep whatever icon they already had.
		set
		{
			base.Type = value;
			if (value == Entity.Types.Item)
			{
				this.SetEntityImage(null);
				return;
			}
			if (value.IsIn<string>(new string[]
			{
				Entity.Types.Category,
				Entity.Types.Filter
			}))
			{
				this.SetEntityImage(FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.directory.ico"));
				return;
			}
			if (value.IsIn<string>(new string[]
			{
				Entity.Types.Kitchens,
				Entity.Types.PaymentWrite,
				Entity.Types.PrintPayment
			}))
			{
				this.SetEntityImage(FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.cashes.ico"));
				return;
			}
			if (value.IsIn<string>(new string[]
			{
				Entity.Types.KitchenPrint,
				Entity.Types.KitchenPreprint,
				Entity.Types.PrintCheck,
				Entity.Types.OperationInformationButton,
				Entity.Types.LocalKitchenPrint
			}))
			{
				this.SetEntityImage(FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.printer_2.ico"));
				return;
			}
			if (value.IsIn<string>(new string[]
			{
				Entity.Types.PaymentType,
				Entity.Types.DeferrdPaymentTransfer,
				Entity.Types.PaymentTypes
			}))
			{
				this.SetEntityImage(FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.payment.ico"));
				return;
			}
			if (value == Entity.Types.CustomTable)
			{
				this.SetEntityImage(FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.payment_choice.ico"));
				return;
			}
			if (value == Entity.Types.Waiters)
			{
				this.SetEntityImage(FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.close_order.ico"));
			}
		}
	}

	/// <summary>
	/// Takes the theme and screen mode from the kiosk settings and passes them to the main
	/// constructor.
	/// </summary>
	public TouchScreenEntityButton(CustomDrawableContainer container, KioskSettings settings, Entity button, PriceGroup priceGroup, RestaurantOrder operation, long? locationId = null, string locale = null) : this(container, settings.GetButtonTheme(), settings.Mode, button, priceGroup, operation, locationId, locale)
	{
	}

	public TouchScreenEntityButton(CustomDrawableContainer container, ButtonTheme theme, Warehouse.TouchScreen.Kiosk.ScreenMode mode, Entity button, PriceGroup priceGroup, RestaurantOrder operation, long? locationId = null, string locale = null) : base(container, button)
	{
		if (button == null)
		{
			throw new ArgumentException("button == null");
		}
		this.priceGroup = priceGroup;
		this.locationId = locationId;
		this.locale = locale;
		// Must exist before the Operation setter below runs, because that setter can reach the
		// Item setter, which calls Signal.
		this.debounceHelper = new DebounceHelper(new Action(this.UpdateButtonContent), 50.0);
		this.Operation = operation;
		this.Theme = theme;
		if (button.Type == Entity.Types.Item)
		{
			// Item buttons need a non-negative entity id. Their text is filled by SetMarkup, which
			// loads the item, and then by UpdateButtonContent.
			if (button.EntityId < 0L)
			{
				throw new ArgumentException("button == null");
			}
			this.SetMarkup(null, PangoStyle.TextSize.Default, null);
			return;
		}
		else
		{
			if (button.Type.IsIn<string>(new string[]
			{
				Entity.Types.Category,
				Entity.Types.Filter
			}))
			{
				string text = button.Name;
				// Uses the name localization whose key equals the locale exactly. Otherwise it
				// falls back to the plain name.
				if (!string.IsNullOrWhiteSpace(locale) && button.NameLocalizations != null && button.NameLocalizations.Length != 0)
				{
					int localizationIndex = button.NameLocalizations.IndexOf((KeyValuePair<string, string> add) => add.Key == locale);
					if (localizationIndex >= 0)
					{
						text = button.NameLocalizations[localizationIndex].Value;
					}
				}
				this.SetMarkup(text, PangoStyle.TextSize.Default, null);
				return;
			}
			if (button.Type.IsIn<string>(new string[]
			{
				Entity.Types.KitchenPrint,
				Entity.Types.KitchenPreprint,
				Entity.Types.DeferrdPaymentTransfer,
				Entity.Types.LocalKitchenPrint
			}))
			{
				this.SetMarkup(button.Name, PangoStyle.TextSize.Default, null);
				return;
			}
			if (button.Type == Entity.Types.Kitchens)
			{
				this.SetMarkup(Translator.GetString("Kitchens"), PangoStyle.TextSize.Large, null);
				return;
			}
			if (button.Type == Entity.Types.PaymentWrite)
			{
				this.SetMarkup(Translator.GetString("Payment"), PangoStyle.TextSize.Large, null);
				return;
			}
			if (button.Type == Entity.Types.PrintPayment)
			{
				this.SetMarkup(Translator.GetString("Print Bill"), PangoStyle.TextSize.Large, null);
				return;
			}
			if (button.Type == Entity.Types.PrintCheck)
			{
				this.SetMarkup(Translator.GetString("Check"), PangoStyle.TextSize.Small, null);
				ICashReceiptPrinterController cashReceiptPrinterDriver = BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
				// A print-check button is enabled only when a cash receipt printer driver exists
				// and supports PrintCheckSimple.
				base.Sensitive = (cashReceiptPrinterDriver != null && cashReceiptPrinterDriver.SupportedCommands.Contains(DeviceCommands.PrintCheckSimple));
				return;
			}
			if (button.Type == Entity.Types.ChoosePaymentType)
			{
				// These types use a fixed, untranslated caption with an exact text size of 36.
				this.SetMarkup("Payment Type", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.CloseOrder)
			{
				this.SetMarkup("Bill Closing", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.Discount)
			{
				this.SetMarkup("Discount", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.AdditionalDiscount)
			{
				this.SetMarkup("AdditionalDiscount", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.KitchenFilter)
			{
				this.SetMarkup("Kitchens", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.GroupOrder)
			{
				this.SetMarkup("Group Orders", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.Note)
			{
				this.SetMarkup("Note", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.Shelve)
			{
				this.SetMarkup("Shelve", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.Out)
			{
				this.SetMarkup("Cancellation", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.Payment)
			{
				this.SetMarkup("Payment", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.LocalKitchen)
			{
				this.SetMarkup("Kitchen", PangoStyle.TextSize.Default, 36f);
				return;
			}
			if (button.Type == Entity.Types.CustomImageButton)
			{
				this.SetMarkup("CustomImageButton", PangoStyle.TextSize.Default, 36f);
				// With no icon configured, shows a built-in picture chosen by the Dark screen mode
				// and removes both the label and any custom image.
				if (string.IsNullOrWhiteSpace(base.Icon))
				{
					base.Resource = ((mode == Warehouse.TouchScreen.Kiosk.ScreenMode.Dark) ? FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.pif.ico").Pixbuf : FormHelper.LoadImage("Warehouse.TouchScreen.img.entity.pif_white.ico").Pixbuf);
					base.CustomDrawResource = null;
					base.Markup = null;
					return;
				}
			}
			else
			{
				if (button.Type == Entity.Types.OperationInformationButton)
				{
					// Called with empty text only to apply the size and layout settings. The
					// markup is then replaced by a header line plus the order note. This branch
					// reads operation.Note, so the operation must be non-null for this type.
					this.SetMarkup(string.Empty, PangoStyle.TextSize.Default, null);
					string header = (string)new PangoStyle
					{
						Size = PangoStyle.TextSize.Default,
						Text = Translator.GetString(Entity.Types.OperationInformationButton)
					} + ":\n";
					PangoStyle noteStyle;
					if (!string.IsNullOrWhiteSpace(operation.Note))
					{
						noteStyle = new PangoStyle
						{
							Bold = true,
							Size = PangoStyle.TextSize.Default,
							Text = operation.Note.Wrap(100, 100, true, null)
						};
					}
					else
					{
						noteStyle = new PangoStyle
						{
							Italic = true,
							Size = PangoStyle.TextSize.Default,
							Text = Translator.GetString("Absent", Entity.Types.OperationInformationButton)
						};
					}
					header = header + (string)noteStyle;
					base.Markup = new PangoStyle(header, false);
					return;
				}
				if (button.Type == Entity.Types.PaymentType)
				{
					PaymentType byId = PaymentType.Cache.GetById(button.EntityId);
					// An unknown payment type id gives an empty caption. SetMarkup then leaves
					// base.Markup unset.
					this.SetMarkup((byId != null) ? byId.Name : string.Empty, PangoStyle.TextSize.Large, null);
					return;
				}
				if (button.Type == Entity.Types.PaymentTypes)
				{
					this.SetMarkup(Translator.GetString(Entity.Types.PaymentTypes), PangoStyle.TextSize.Large, null);
					return;
				}
				if (button.Type == Entity.Types.CustomTable)
				{
					this.SetMarkup(string.IsNullOrWhiteSpace(button.Name) ? Translator.GetString("Custom Table") : button.Name, PangoStyle.TextSize.Large, null);
					return;
				}
				if (button.Type == Entity.Types.Waiters)
				{
					this.SetMarkup(Translator.GetString(Entity.Types.Waiters), PangoStyle.TextSize.Large, null);
				}
			}
		}
	}

	/// <summary>
	/// Builds a button straight from a business item, using a fresh Entity of item type. No locale
	/// is passed, so localized names are not used unless the Localization setter is called later.
	/// </summary>
	public TouchScreenEntityButton(CustomDrawableContainer container, ButtonTheme theme, Warehouse.Business.Entities.Item item, PriceGroup priceGroup, RestaurantOrder operation, long? locationId = null) : base(container, new Entity())
	{
		if (item == null)
		{
			throw new ArgumentNullException("item");
		}
		this.priceGroup = priceGroup;
		this.locationId = locationId;
		base.buttonSettings.EntityId = item.Id;
		base.buttonSettings.Type = Entity.Types.Item;
		this.debounceHelper = new DebounceHelper(new Action(this.UpdateButtonContent), 50.0);
		this.Operation = operation;
		this.Theme = theme;
		// SetMarkup loads the item from Item.Cache and throws if it is missing or deleted.
		this.SetMarkup(item.Name, PangoStyle.TextSize.Default, null);
	}

	private void SetMarkup(string text, PangoStyle.TextSize size, float? exactSize)
	{
		// Empty text keeps the current base.Markup, but the size and layout settings below still
		// apply.
		if (!string.IsNullOrEmpty(text))
		{
			base.Markup = new PangoStyle
			{
				Bold = true,
				Size = size,
				ExactSize = exactSize,
				Text = text.Wrap(100, 100, true, null)
			};
		}
		base.TextFitType = PangoTextSizeMeasurementCache.TextFitType.Exact;
		// Min and max text size are both set to the requested size. UpdateButtonContent reuses
		// MinTextSize for the item name.
		base.MinTextSize = size;
		base.MaxTextSize = size;
		base.XContentFill = 100.0;
		base.YContentFill = 100.0;
		base.Resource = null;
		if (!string.IsNullOrEmpty(base.buttonSettings.Type))
		{
			// Reassigning the type runs the Type setter again, so the corner icon matches the
			// entity type.
			this.Type = base.buttonSettings.Type;
		}
		if (this.item == null && base.buttonSettings.Type == Entity.Types.Item)
		{
			this.Item = Warehouse.Business.Entities.Item.Cache.GetById(base.buttonSettings.EntityId);
			if (this.item == null || this.item.Deleted)
			{
				// Item buttons cannot be built for an item that is missing from the cache or
				// marked deleted.
				throw new ArgumentException(string.Format("Item {0} has been deleted", base.buttonSettings.EntityId), "queryResult");
			}
		}
		// Gives debounceHelper the chance to run at once any refresh just signalled, such as the
		// one from the Item setter above.
		this.debounceHelper.ExecuteIfDebouncing();
	}

	private void OnOperationPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Operation changes matter only for manually produced items, whose stock caption subtracts
		// the order's own lines.
		if (this.item != null && this.item.IsManualProductionOnly)
		{
			this.debounceHelper.Signal();
		}
	}

	private void UpdateButtonContent()
	{
		if (base.buttonSettings.Type != Entity.Types.Item)
		{
			return;
		}
		try
		{
			// Without an operation, -1 cast to OperationType is passed. The result goes to the
			// field and not the Item setter, so this update does not queue another one.
			this.item = ((this.item != null) ? this.item.GetForOperationType((this.operation != null) ? this.operation.OperationType : ((OperationType)(-1))) : null);
			if (this.item != null && !string.IsNullOrWhiteSpace(this.locale) && this.localization == null)
			{
				this.localization = LocalizationSet.Cache.GetForEntity<Warehouse.Business.Entities.Item>(this.item.Id);
			}
			string value = null;
			if (this.item != null)
			{
				// Uses the localized Name for the current locale when a localization set exists,
				// otherwise the plain item name.
				value = ((this.localization != null) ? this.localization.GetLocalizedPropertyValue(this.item, () => this.item.Name, this.locale) : this.item.Name);
			}
			base.Markup = new PangoStyle
			{
				Bold = true,
				Size = base.MinTextSize,
				Text = ((value != null) ? value.Wrap(100, 100, true, null) : string.Empty)
			};
			if (this.item == null)
			{
				// With no item, the label has just been cleared, and price, stock and sensitivity
				// stay as they were.
				return;
			}
			string text = null;
			if (TouchScreenConfig.Addin.ShowPricesInTouchScreenItems)
			{
				// Partner and location come from the operation, or 0 when there is none. The price
				// group price is then converted to a sale price with VAT and formatted as
				// currency.
				double priceGroupPrice = this.item.GetPriceGroupPrice(this.priceGroup, true, (this.operation != null) ? this.operation.PartnerId : 0L, (this.operation != null) ? this.operation.LocationId : 0L);
				double priceWithVAT = this.item.GetPriceWithVAT(priceGroupPrice, PriceType.Sale);
				text = Warehouse.Business.Entities.Currency.ToString(priceWithVAT, PriceType.Sale);
			}
			string stockText = null;
			// Stock is shown only when the add-in option is on, the item is manual-production-only
			// and a positive location is set.
			if (TouchScreenConfig.Addin.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction && this.item.IsManualProductionOnly && this.locationId != null && this.locationId > 0L)
			{
				long? locationId = this.locationId;
				long value2 = 0L;
				if (locationId.GetValueOrDefault() > value2 & locationId != null)
				{
					double available = Warehouse.Business.Entities.Item.GetAvailability(this.item.Id, this.locationId.Value);
					if (this.operation != null && this.operation.Details.Count > 0)
					{
						RestaurantOrderDetail restaurantOrderDetail = this.operation.Details[0];
						if (((OperationDetail)restaurantOrderDetail).Sign < 0 || this.operation.OperationType == OperationType.SupervisorRetailPurchase)
						{
							// When the first order line has a negative sign, or the order is a
							// supervisor retail purchase, subtracts what the order already adds
							// for this item. For example, 10 available with one line of Quantity 3
							// and OriginalQuantity 1 shows 8.
							available -= this.operation.Details.Where((RestaurantOrderDetail x) => x.ItemId == this.item.Id).Sum((RestaurantOrderDetail x) => ((OperationDetail)x).Quantity - x.OriginalQuantity);
						}
					}
					stockText = Warehouse.Business.Quantity.Round(available).ToString();
					// With no stock left, the button is disabled.
					base.Sensitive = (available > 0.0);
				}
			}
			// A button disabled in its settings is forced insensitive, unless an action image is
			// set, which keeps it enabled.
			if (base.Sensitive && base.buttonSettings.IsDisabled && this.actionImage == null)
			{
				base.Sensitive = false;
			}
			// Builds the caption as stock, "x", unit, a space and then the price. For example,
			// stock 5 and price text P give "5x" + MUnit + " " + P. If neither part was computed,
			// markup keeps its earlier value.
			if (stockText != null && text != null)
			{
				this.markup = string.Concat(new string[]
				{
					stockText,
					"x",
					this.item.MUnit,
					" ",
					text
				});
			}
			else if (stockText != null)
			{
				this.markup = stockText + "x" + this.item.MUnit;
			}
			else if (text != null)
			{
				this.markup = text;
			}
		}
		catch (Exception ex)
		{
			// Failures are logged and not rethrown, so a bad item leaves the button showing its
			// previous content.
			ErrorHandling.LogException(ex, null, ErrorSeverity.Important);
		}
	}

	public void SetNameText(string text)
	{
		// For the operation information button, the text is shown as the note under the header and
		// is not saved to the settings.
		if (base.buttonSettings.Type == Entity.Types.OperationInformationButton)
		{
			string header = (string)new PangoStyle
			{
				Size = PangoStyle.TextSize.Default,
				Text = Translator.GetString(Entity.Types.OperationInformationButton)
			} + ":\n";
			PangoStyle noteStyle;
			if (!string.IsNullOrWhiteSpace(text))
			{
				noteStyle = new PangoStyle
				{
					Bold = true,
					Size = PangoStyle.TextSize.Default,
					Text = text.Wrap(100, 100, true, null)
				};
			}
			else
			{
				noteStyle = new PangoStyle
				{
					Italic = true,
					Size = PangoStyle.TextSize.Default,
					Text = Translator.GetString("Absent", Entity.Types.OperationInformationButton)
				};
			}
			header = header + (string)noteStyle;
			base.Markup = new PangoStyle(header, false);
			return;
		}
		// Other types show the text unwrapped in large bold type and store it as the entity's name
		// through CommitChanges.
		base.Markup = new PangoStyle
		{
			Bold = true,
			Size = PangoStyle.TextSize.Large,
			Text = text
		};
		base.buttonSettings.Name = text;
		base.buttonSettings.CommitChanges();
	}

	public override void SetImage(string fileName)
	{
		// Null is treated as empty, which matches none of the sources below, so the stored icon is
		// cleared.
		if (fileName == null)
		{
			fileName = string.Empty;
		}
		CustomConfig attachment = null;
		// Resolution order: an "attachment:" reference, then a number taken as an item image id
		// for this entity, then a file path.
		if (fileName.StartsWith("attachment:"))
		{
			attachment = Warehouse.TouchScreen.Entity.GetAttachment(fileName);
		}
		ItemImage itemImage = null;
		int itemImageId;
		if (attachment == null && int.TryParse(fileName, NumberStyles.Any, CultureInfo.InvariantCulture, out itemImageId))
		{
			itemImage = Warehouse.Business.Entities.ItemImage.Get(base.buttonSettings.EntityId, itemImageId, true);
		}
		ImageDrawResource customDrawResource = null;
		if (attachment != null)
		{
			customDrawResource = new ImageDrawResource(CairoExtensions.LoadGtkImage(attachment.Data));
		}
		else if (itemImage != null)
		{
			customDrawResource = new ImageDrawResource(itemImage);
		}
		else if (File.Exists(fileName))
		{
			customDrawResource = new ImageDrawResource(CairoExtensions.LoadGtkImage(fileName));
		}
		if (customDrawResource != null)
		{
			base.CustomDrawResource = customDrawResource;
			base.Resource = null;
			// When an image is found, the label shows only if ShowLabelWithItemIcon is set in the
			// add-in settings.
			base.MarkupVisible = TouchScreenConfig.Addin.ShowLabelWithItemIcon;
			return;
		}
		base.CustomDrawResource = null;
		base.Resource = null;
		base.MarkupVisible = true;
		// When nothing could be loaded, the icon reference is removed from the saved settings.
		base.buttonSettings.Icon = null;
		base.buttonSettings.CommitChanges();
	}

	public override void SetBackgroundColor(Gdk.Color? color)
	{
		// OnDraw uses the stored color to decide whether the caption needs a contrasting backdrop.
		this.bgColor = ((color == null) ? null : new ColorD?(color.Value.ToColorD()));
		base.QueueDrawIdle();
	}

	public override void SetEntityImage(Gtk.Image value)
	{
		this.entityImage = ((value != null) ? value.Pixbuf : null);
		base.QueueDrawIdle();
	}

	public override void SetActionImage(Gtk.Image value)
	{
		this.actionImage = ((value != null) ? value.Pixbuf : null);
		if (this.actionImage != null)
		{
			// Setting an action image always enables the button. Removing it from a print-check
			// button recomputes its enabled state from printer support, as the constructor does.
			base.Sensitive = true;
		}
		else if (base.buttonSettings.Type == Entity.Types.PrintCheck)
		{
			ICashReceiptPrinterController cashReceiptPrinterDriver = BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
			base.Sensitive = (cashReceiptPrinterDriver != null && cashReceiptPrinterDriver.SupportedCommands.Contains(DeviceCommands.PrintCheckSimple));
		}
		base.QueueDrawIdle();
	}
	/// <summary>
	/// Upper limit, in pixels, for the height of the bottom caption strip.
	/// </summary>
	private int markupFontHeight = 24;
	private int marginLeft = 16;
	private int marginRight = 16;
	private int marginBottom = 16;
	private int marginTop = 16;

	/// <summary>
	/// Sizes the secondary caption within the range Default to Small so it fits the strip.
	/// </summary>
	private readonly PangoTextSizeMeasurementCache markupFontSizeCache = new PangoTextSizeMeasurementCache
	{
		MinSize = PangoStyle.TextSize.Default,
		MaxSize = PangoStyle.TextSize.Small
	};

	public override void OnDraw(CustomDrawContext c)
	{
		RectangleD allocation = base.Allocation;
		// The strip takes about 6/31 of the height after a 10 px inset, capped at
		// markupFontHeight, using integer arithmetic. For example, height 100 gives 90*6/31 = 17,
		// and height 150 gives 27, which is capped to 24.
		int captionHeight = Math.Min((int)(allocation.Height - 10.0) * 6 / 31, this.markupFontHeight);
		MarginsD margins = base.ContentMargins;
		// The margin is set before base.OnDraw so the main content is laid out above the strip.
		// With no images and no caption, only 5 px is reserved.
		margins.Bottom = ((this.entityImage == null && this.actionImage == null && string.IsNullOrWhiteSpace(this.markup)) ? 5 : (5 + captionHeight));
		base.ContentMargins = margins;
		base.OnDraw(c);
		if (!base.Visible)
		{
			return;
		}
		if (this.entityImage != null)
		{
			// Both images are inset 5 px from the bottom edge: the entity image sits left and the
			// action image sits right.
			c.SetSourcePixbuf(this.entityImage, allocation.X + 5.0, allocation.Y + allocation.Height - (double)this.entityImage.Height - 5.0);
			c.Paint();
		}
		if (this.actionImage != null)
		{
			c.SetSourcePixbuf(this.actionImage, allocation.X + allocation.Width - (double)this.actionImage.Width - 5.0, allocation.Y + allocation.Height - (double)this.actionImage.Height - 5.0);
			c.Paint();
		}
		if (string.IsNullOrWhiteSpace(this.markup))
		{
			return;
		}
		PangoStyle pangoStyle = new PangoStyle
		{
			Text = this.markup,
			Bold = true
		};
		// With either image present, the width left for text drops by marginRight and marginTop as
		// well. For example, width 120 gives 120-10-16-16 = 78, and gives 110 without images.
		int? maxWidth = ((this.entityImage != null) || (this.actionImage != null)) ? new int?((int)(allocation.Width - 10.0 - (double)this.marginRight - (double)this.marginTop)) : new int?((int)(allocation.Width - 10.0));
		SizeI sizeI = this.markupFontSizeCache.FitSizeMarkup(c.Layout, pangoStyle, maxWidth.Value, captionHeight);
		// A non-null value means the measured text is wider than allowed, so it is clamped and
		// ellipsized below.
		int? clampedWidth = (!string.IsNullOrWhiteSpace(pangoStyle.Text) && sizeI.Width > maxWidth) ? maxWidth : null;
		double textX = allocation.X + (allocation.Width - ((clampedWidth != null) ? clampedWidth.Value : sizeI.Width)) / 2.0;
		// Centers the text vertically inside the strip above the 5 px bottom inset. The integer
		// division rounds the offset down.
		double textY = allocation.Y + allocation.Height - (double)captionHeight + (double)((captionHeight - sizeI.Height) / 2) - 5.0;
		ColorD color = base.GetFadedFgColor();
		if (this.bgColor != null)
		{
			// When the background and text colors are both dark or both light, draws a 30% opaque
			// rounded rectangle in the theme's normal or disabled background color behind the
			// text.
			if (this.bgColor.Value.IsDark() == color.IsDark())
			{
				ColorD rectColor = this.Sensitive ? this.Theme.BgColor : this.Theme.DisabledBgColor;
				rectColor.A = 0.3;
				RectangleD rect = new RectangleD(textX, textY, (double)((clampedWidth != null) ? clampedWidth.Value : sizeI.Width), (double)sizeI.Height);
				rect.Inflate(3.0, 1.0);
				c.SetColor(rectColor);
				c.RoundedRectangle(rect, 3.0, CairoCorners.All, false);
				c.Fill();
			}
		}
		if (clampedWidth != null)
		{
			c.Layout.Ellipsize = Pango.EllipsizeMode.End;
			// Pango widths are in Pango units, so the pixel width is multiplied by PangoScale. A
			// width of -1 in the else branch removes the width limit.
			c.Layout.Width = (int)(clampedWidth.Value * Pango.Scale.PangoScale);
		}
		else
		{
			c.Layout.Ellipsize = Pango.EllipsizeMode.None;
			c.Layout.Width = -1;
		}
		c.Layout.Alignment = Pango.Alignment.Center;
		c.Layout.SetMarkup((string)pangoStyle);
		c.SetColor(color);
		c.MoveTo(textX, textY);
		c.ShowLayout();
	}

	public void RequestRefresh()
	{
		// Lets callers re-run UpdateButtonContent, for example after stock changes.
		this.debounceHelper.Signal();
	}

	public override void Dispose()
	{
		this.debounceHelper.Dispose();
		this.debounceHelper = null;
		base.Dispose();
		if (this.operation != null)
		{
			// Removes this button's handler from the operation's PropertyChanged event.
			this.operation.PropertyChanged -= new PropertyChangedEventHandler(this.OnOperationPropertyChanged);
		}
	}
	/// <summary>
	/// Starts signalled. WaitOne(0) in RefreshBalance takes it without blocking, so only one
	/// balance lookup runs at a time and calls during a lookup return at once.
	/// </summary>
	private readonly AutoResetEvent isDeferredMarkupOperationUserDiscountLaunched = new AutoResetEvent(true);

	/// <summary>
	/// Partner whose advance sum is cached in deferredMarkupPartnerBalance. Advances are reloaded
	/// only when the operation's partner differs from it.
	/// </summary>
	private long? defferedMarkupPartnerId;

	private double? deferredMarkupPartnerBalance;

	public void RefreshBalance(bool isSensitive)
	{
		// Only deferred payment transfer buttons show a balance.
		if (base.buttonSettings.Type != Entity.Types.DeferrdPaymentTransfer)
		{
			return;
		}
		if (!this.isDeferredMarkupOperationUserDiscountLaunched.WaitOne(0))
		{
			return;
		}
		// While the lookup runs, the caption shows "..." and the button stays disabled.
		this.markup = "...";
		this.Sensitive = false;
		// The lookup runs in the background. The finally block calls Set() again, so the next
		// refresh can start; an exception goes to GLib's handler, which logs it without ending the
		// program.
		DataHelper.FireAndForget(delegate
		{
			try
			{
				if (this.operation != null)
				{
					long? cachedPartnerId = this.defferedMarkupPartnerId;
					long partnerId = this.operation.PartnerId;
					if (!(cachedPartnerId.GetValueOrDefault() == partnerId & cachedPartnerId != null))
					{
						this.defferedMarkupPartnerId = new long?(this.operation.PartnerId);
						// Sums the Quantity of the partner's advances. Later refreshes for the
						// same partner reuse this cached sum.
						this.deferredMarkupPartnerBalance = new double?(Enumerable.Sum<Payment>(Payment.GetAdvancesInfo(this.operation.PartnerId), (Payment x) => x.Quantity));
					}
				}
				// With no operation, or a balance that is missing, zero or negative, the caption
				// is cleared and the button stays disabled.
				if (this.operation == null || this.deferredMarkupPartnerBalance == null || this.deferredMarkupPartnerBalance.Value <= 0.0)
				{
					this.markup = null;
					base.Sensitive = false;
					return;
				}
				this.markup = Warehouse.Business.Entities.Currency.DefaultForPartnersBalance.ToStringFromBaseCurrency(this.deferredMarkupPartnerBalance.Value, this.operation.TotalsPriceType);
				// With a positive balance, the caption shows it formatted from the base currency
				// using the order's totals price type, and the caller's isSensitive decides
				// whether the button is enabled.
				base.Sensitive = isSensitive;
			}
			catch (Exception ex)
			{
				GLib.ExceptionManager.RaiseUnhandledException(ex, false);
			}
			finally
			{
				this.isDeferredMarkupOperationUserDiscountLaunched.Set();
			}
		});
	}
}
