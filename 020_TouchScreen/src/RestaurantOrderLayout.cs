/*
 * Runs the kiosk's restaurant order screen. It lays out the order list, the totals, the action
 * buttons and a book of item-grid pages, and it turns button presses, scanned codes and card reads
 * into order details, which it finishes as a stored order, a paid sale or a return. UI handlers
 * feed AddItem and RefreshOrderView; these reload the list and signal a 100 ms debounced refresh
 * of the totals and the button states. Finishing runs on a background task, which blocks on the
 * session's ready signal while the confirmation overlays run on screen. Two worker threads share
 * the order with the UI: one checks the scale's weight against the expected item weights, and one
 * reads weights for auto-weighed items. Both block on ManualResetEvents and are stopped by
 * ReleaseDevices when the layout is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen.Kiosk;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;

internal sealed class RestaurantOrderLayout : LayoutBase
{
	/// <summary>
	/// Debounced refresher for the totals, the finish button state and the header. It is set to
	/// null in Dispose, so the worker threads' null-conditional calls become no-ops afterwards.
	/// </summary>
	private DebounceHelper refreshDebounce;

	private readonly Cairo.Color backgroundColor;

	private readonly Gdk.Pixbuf backgroundImage;

	private readonly RoundedBackground panelBackground;

	private readonly KioskSettings settings;

	private readonly OrderSession session;

	private readonly RoundedBackground orderBackground;

	private readonly OrderListView orderList;

	private readonly WatermarkMessage watermark;

	private readonly TextMessage headerMessage;

	private readonly TextMessage totalMessage;

	private readonly CustomDrawButton finishButton;

	private readonly CustomDrawButton adminButton;

	private readonly CustomDrawButton reloadButton;

	private readonly CustomDrawButton logoutButton;

	private readonly CustomDrawButton actionsButton;

	private readonly CustomDrawButton removeItemButton;

	/// <summary>
	/// Set by ArrangeLayout whenever width is less than height. It selects which parts are drawn
	/// and whether the finish button opens the order details dialog or finishes right away.
	/// </summary>
	private bool isPortrait;

	/// <summary>
	/// Strip at the bottom of the screen that the arrange methods cut out and that
	/// ArrangeBottomButtons splits between the visible buttons.
	/// </summary>
	private RectangleD buttonsArea;

	private int buttonsSpacing;

	private Cairo.PointD backgroundImagePosition;

	private bool drawBackgroundImage;

	/// <summary>
	/// Written by OnImpersonationIdentified while OnImpersonationRequested blocks on the pinpad,
	/// then read back as the selected user.
	/// </summary>
	private User impersonatedUser;

	/// <summary>
	/// Return context set by LoadReturnSale and cleared by ResetReturnState. The sale and invoice
	/// are the sources, and isCreditNote is true only when an invoice was found.
	/// </summary>
	private Sale returnSourceSale;

	private Invoice returnSourceInvoice;

	private bool isCreditNote;

	/// <summary>
	/// Id of the user who permitted a return when returns are not allowed by configuration; it is
	/// stamped on the return operation as the impersonated user.
	/// </summary>
	private long? returnApprovedByUserId;

	/// <summary>
	/// GLib timeout source id for the header blink, or 0 when no timer is active.
	/// </summary>
	private uint blinkTimerId;

	private bool isBlinking;

	private bool blinkHighlight;

	private readonly ColorD headerColor;

	private readonly ColorD headerHighlightColor;

	/// <summary>
	/// Last arranged size, used to skip relayout on repeated allocations of the same size;
	/// OnLayoutHidden resets both to 0 so the next show lays out again.
	/// </summary>
	private int lastWidth;

	private int lastHeight;

	private MessageOverlay adminLoginMessage;

	private PinpadIdentificationDialog adminPinpad;

	private PinpadIdentificationDialog impersonationPinpad;

	private MessageOverlay reloadMessage;

	private MessageOverlay logoutMessage;

	private MessageOverlay removeItemMessage;

	private ActionPanel actionPanel;

	private PopupDialog layoutSettingsDialog;

	private MessageOverlay advanceMessage;

	private MessageOverlay paymentConfirmMessage;

	private MessageOverlay2 statusMessage;

	private OrderDetailsDialog orderDetailsDialog;

	/// <summary>
	/// Raised before finishing; a handler that sets the flag on the args takes over and stops the
	/// local finish flow.
	/// </summary>
	private EventHandler<TouchScreenFlagEventArgs> paymentRequested;

	/// <summary>
	/// Raised when the screen should close, either after a completed message is hidden or when
	/// remove is confirmed on an empty order.
	/// </summary>
	private EventHandler orderClosed;

	/// <summary>
	/// Guards against a second finish while one is running; it is cleared in FinishOrder's finally
	/// block and when the order details dialog closes.
	/// </summary>
	private bool isFinishing;

	private readonly FrozenPageBook pageBook;

	private readonly CustomDrawButton backButton;

	private readonly OrderDetailEditor detailEditor;

	private EditMode editMode;

	/// <summary>
	/// Lazily computed by HasRequiredModifiers; null means it is not yet known.
	/// </summary>
	private bool? hasRequiredModifiers;

	/// <summary>
	/// Re-entrancy guard, so that a page change raised while edit mode is being applied does not
	/// recurse into SetEditMode.
	/// </summary>
	private bool isChangingEditMode;

	private readonly AutoLearnWeightWorker weightLearner;

	/// <summary>
	/// Scale used for weight validation. It stays null when validation is off or the connection
	/// fails, and then both weight checks accept at once.
	/// </summary>
	private IElectronicScaleController validationScale;

	/// <summary>
	/// Long-lived worker started on first use by EnsureWeightValidationThread and joined in
	/// ReleaseDevices.
	/// </summary>
	private Thread weightValidationThread;

	/// <summary>
	/// Detail being validated, or null to validate the whole order's weight. It is written by the
	/// UI and read by the validation thread.
	/// </summary>
	private RestaurantOrderDetail validatedDetail;

	private bool stopWeightValidation;

	/// <summary>
	/// True while a check is pending; CanAddItems refuses new items and the refresh disables the
	/// finish button until EndWeightValidation clears it.
	/// </summary>
	private bool isValidatingWeight;

	/// <summary>
	/// Worker that polls the scale for an auto-weighed detail whose quantity is still zero.
	/// </summary>
	private Thread autoWeighThread;

	private RestaurantOrderDetail autoWeighDetail;

	private bool stopAutoWeigh;

	private bool isAutoWeighing;

	/// <summary>
	/// Switched to Return or CreditNote by LoadReturnSale; FinishOrder uses it to route to
	/// FinishReturn.
	/// </summary>
	private OperationType operationType = OperationType.RestaurantOrder;

	/// <summary>
	/// Digits typed on the grid's keypad buttons. It feeds a placeholder detail's quantity, or a
	/// code or barcode lookup.
	/// </summary>
	private readonly StringBuilder numberInput = new StringBuilder();

	/// <summary>
	/// Set once the validation scale connection attempt has ended, whether or not it succeeded, or
	/// at once when no connection is needed. Weight checks and ReleaseDevices wait on it.
	/// </summary>
	private readonly ManualResetEvent scaleReady = new ManualResetEvent(false);

	/// <summary>
	/// Wakes the validation thread. It stays set while a check keeps failing, so the thread keeps
	/// retrying, and EndWeightValidation resets it.
	/// </summary>
	private readonly ManualResetEvent validationSignal = new ManualResetEvent(false);

	/// <summary>
	/// Passed to every validation scale read so that concurrent reads of the same device are
	/// serialized.
	/// </summary>
	private readonly object scaleLock = new object();

	/// <summary>
	/// Wakes the auto-weigh thread; it is reset after each weighing attempt ends.
	/// </summary>
	private readonly ManualResetEvent autoWeighSignal = new ManualResetEvent(false);

	/// <summary>
	/// Builds every child control once and wires its handlers. Overlays and dialogs are created
	/// lazily on first use, and pages are built in OnLayoutShown.
	/// </summary>
	public RestaurantOrderLayout(KioskSettings kioskSettings, OrderSession orderSession)
		: base(true)
	{
		settings = kioskSettings;
		session = orderSession;
		backgroundColor = kioskSettings.GetPanelBgColor();
		backgroundImage = kioskSettings.GetCameraImage();
		MessageTheme messageTheme = kioskSettings.GetMessageTheme();
		panelBackground = new RoundedBackground(this)
		{
			Color = messageTheme.PanelBgColor
		};
		// The order panel background is a clone of the item panel background, so both share the
		// same theme and corner style.
		orderBackground = (RoundedBackground)panelBackground.Clone();
		ButtonTheme buttonTheme = kioskSettings.GetSubActionButtonTheme();
		orderList = new OrderListView(this, kioskSettings.FontSize)
		{
			Theme = kioskSettings.GetOrderListTheme()
		};
		// Tapping an order row toggles between the item pages and the detail editor for that row.
		orderList.RowActivated += OnOrderRowActivated;
		watermark = new WatermarkMessage(this)
		{
			Foreground = messageTheme.PanelFgColor,
			Text = StringDecoder.Decode(-56748351)
		};
		headerMessage = new TextMessage(this, null)
		{
			Foreground = messageTheme.PanelFgColor,
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left,
			Markup =
			{
				Bold = true
			}
		};
		totalMessage = new TextMessage(this, null)
		{
			Foreground = messageTheme.PanelFgColor,
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Right,
			Markup =
			{
				Bold = true
			}
		};
		finishButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = ButtonThemeMainAction.Instance
		}.OnPressed(OnFinishPressed);
		adminButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = buttonTheme
		}.OnPressed(OnAdminPressed);
		reloadButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = buttonTheme
		}.OnPressed(OnReloadPressed);
		logoutButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = buttonTheme
		}.OnPressed(delegate
		{
			KioskController.NotifyActivity();
			if (logoutMessage == null)
			{
				logoutMessage = new MessageOverlay(this, settings, backgroundColor, -1, 30);
				logoutMessage.AddConfirmed(OnLogoutConfirmed);
			}
			using (new TranslationContext(session.GetLanguage()))
			{
				logoutMessage.SetMessageText(Translator.GetString(StringDecoder.Decode(-56748198)));
				logoutMessage.SetPrimaryButtonText(Translator.GetString(StringDecoder.Decode(-56689678)));
				logoutMessage.SetSecondaryButtonText(Translator.GetString(StringDecoder.Decode(-56712948)));
			}
			logoutMessage.Visible = true;
		});
		actionsButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = buttonTheme
		}.OnPressed(delegate
		{
			// The actions panel is created on first press. Its second entry switches the grid into
			// icon edit mode; the others open layout settings, color mode and visibility mode.
			if (actionPanel == null)
			{
				actionPanel = new ActionPanel(this, settings, backgroundColor);
				actionPanel.AddFirstSelectedHandler(OnLayoutSettingsSelected);
				actionPanel.AddSecondSelectedHandler(delegate
				{
					SetEditMode(EditMode.Icon);
				});
				actionPanel.AddThirdSelectedHandler(OnColorModeSelected);
				actionPanel.AddFourthSelectedHandler(OnVisibilityModeSelected);
			}
			using (new TranslationContext(session.GetLanguage()))
			{
				actionPanel.SetFirstText(Translator.GetString(StringDecoder.Decode(-56692418)));
				actionPanel.SetSecondText(Translator.GetString(StringDecoder.Decode(-56748896)));
				actionPanel.SetThirdText(Translator.GetString(StringDecoder.Decode(-56748884)));
				actionPanel.SetFourthText(Translator.GetString(StringDecoder.Decode(-56748872)));
				actionPanel.SetMainActionText(Translator.GetString(StringDecoder.Decode(-56712948)));
			}
			actionPanel.Visible = true;
		});
		removeItemButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = buttonTheme
		}.OnPressed(OnRemovePressed);
		pageBook = new FrozenPageBook(this, true)
		{
			AutoRemovePages = true,
			ShowTabs = false
		};
		pageBook.CurrentPageChanged += OnCurrentPageChanged;
		detailEditor = new OrderDetailEditor(this, kioskSettings)
		{
			Visible = false
		};
		// Messages raised by the detail editor are shown as 10-second stop messages, which
		// ShowMessage also logs as errors.
		detailEditor.AddMessageRaised(delegate(object sender, MessageEventArgs args)
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				ShowMessage(args.Message, RoundedMessage.MessageType.Stop, null, 10);
			}
		});
		detailEditor.AddQuantityChanged(OnDetailQuantityChanged);
		detailEditor.AddModifiersChanged(delegate
		{
			KioskController.NotifyActivity();
			RefreshOrderView(session.GetOrder(), detailEditor.GetOrderDetail());
		});
		detailEditor.AddItemCleared(OnDetailCleared);
		// When the editor needs a selection from the grid, it hides itself and brings the page
		// book back.
		detailEditor.AddSelectionRequired(delegate
		{
			KioskController.NotifyActivity();
			pageBook.Visible = true;
			detailEditor.Visible = false;
			UpdateBackButton();
		});
		backButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = kioskSettings.GetButtonTheme()
		}.OnPressed(OnBackPressed);
		// Runs at most once per 100 ms after Signal, or at once with ExecuteNow. It rebuilds the
		// total text, recomputes whether finishing is allowed and refreshes the header.
		refreshDebounce = new GtkDebounceHelper(delegate
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				string text = Translator.GetString(StringDecoder.Decode(-56711082)) + StringDecoder.Decode(-56719620) + Currency.ToString(session.GetOrder().TotalPlusVAT, PriceType.Sale);
				// Optionally appends the total in the secondary currency, found by dividing by its
				// exchange rate; for example, 100.00 at a rate of 2 shows 50.00 as well.
				if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo && Currency.Secondary.Id != 1)
				{
					double value = session.GetOrder().TotalPlusVAT / Currency.Secondary.ExchangeRate;
					text = text + StringDecoder.Decode(-56749039) + Currency.ToString(value, Currency.GetPrecision(PriceType.Purchase), Currency.Secondary);
				}
				totalMessage.Text = text;
			}
			// A null Items collection makes the comparison false, so an unloaded list counts as
			// empty.
			bool hasItems = orderList.Items?.Count > 0;
			// A finish still marked as running while the list has items is logged and cleared, so
			// the finish button becomes usable again.
			if (hasItems && isFinishing)
			{
				ErrorHandling.LogError(string.Format(StringDecoder.Decode(-56749027), orderList.Items.Count), ErrorSeverity.Error);
				isFinishing = false;
			}
			// Finishing needs at least one item, no pending weight check and no finish already
			// running. The page book gets the same flag through SetPagesFlag.
			finishButton.Sensitive = hasItems && !isValidatingWeight && !isFinishing;
			removeItemButton.Visible = session.HasAccessOrDefault();
			pageBook.SetPagesFlag(finishButton.Sensitive);
			UpdateHeader();
			GtkExtensions.QueueDrawIdle(this);
		}, 100.0);
		weightLearner = new AutoLearnWeightWorker(kioskSettings);
		headerColor = messageTheme.PanelFgColor;
		headerHighlightColor = messageTheme.PanelHighlightFgColor;
	}

	/// <summary>
	/// Prepares the screen each time it is shown: it takes over the device and message handlers,
	/// builds the pages and loads the order, sets the translated texts, starts the scale connection
	/// and a whole-order weight check, and then refreshes at once.
	/// </summary>
	public override void OnLayoutShown()
	{
		base.OnLayoutShown();
		AttachHandlers();
		using (new TranslationContext(session.GetLanguage()))
		{
			// The watermark is shown over the order only when the kiosk finishing license is
			// invalid.
			watermark.Visible = KioskFinishingLicense.GetInstance().Status == LicenseConsumerStatus.Invalid;
			LoadPages();
			orderList.LoadSale(session.GetOrder().Details, null, session.GetLanguage());
			UpdateHeader();
			// The finish button text depends on whether finishing takes a card payment or not.
			finishButton.Text = ((settings.FinishOperationAs == KioskFinishing.SaleWithCard) ? Translator.GetString(StringDecoder.Decode(-56698125)) : Translator.GetString(StringDecoder.Decode(-56712852)));
			adminButton.Text = Translator.GetString(StringDecoder.Decode(-56748335));
			reloadButton.Text = Translator.GetString(StringDecoder.Decode(-56748322));
			logoutButton.Text = Translator.GetString(StringDecoder.Decode(-56689678));
			actionsButton.Text = Translator.GetString(StringDecoder.Decode(-56721403));
			removeItemButton.Text = Translator.GetString(StringDecoder.Decode(-56712948));
			backButton.Text = StringDecoder.Decode(-56749576) + Translator.GetString(StringDecoder.Decode(-56749626));
		}
		// The connection is started before the weight check, and the check waits on scaleReady
		// until the connection attempt ends.
		ConnectValidationScale();
		ValidateTotalWeight();
		refreshDebounce?.ExecuteNow();
	}

	/// <summary>
	/// Clears pending keypad input and removes the pages from the last index down, so that indices
	/// stay valid while pages are removed, then rebuilds the root page.
	/// </summary>
	private void ResetPages()
	{
		numberInput.Clear();
		for (int i = pageBook.PagesCount - 1; i >= 0; i--)
		{
			pageBook.RemovePage(i);
		}
		LoadPages();
	}

	/// <summary>
	/// When pages already exist, they only get the current order and the finish flag. Otherwise the
	/// root grid page is built, along with an optional frozen page from the first frozen-panel
	/// entity, looked up by the root grid's settings id and, failing that, among entities with no
	/// parent.
	/// </summary>
	private void LoadPages()
	{
		RestaurantOrder order = session.GetOrder();
		if (pageBook.PagesCount != 0)
		{
			pageBook.SetOrderOnPages(order, finishButton.Sensitive);
			return;
		}
		OrderItemsPage firstPage = new OrderItemsPage(pageBook, Translator.GetString(StringDecoder.Decode(-56748245)), null, true);
		firstPage.SetItemGrid(CreateItemGrid(firstPage, null));
		CustomDrawFrozenPageDescription<OrderItemsPage> frozenLayout = null;
		Warehouse.TouchScreen.Entity entity = Warehouse.TouchScreen.Entity.Get(false).FirstOrDefault((Warehouse.TouchScreen.Entity e) => e.Type == StringDecoder.Decode(-56703260) && e.ParentEntityId == firstPage.GetItemGrid().PanelSettings.Id);
		if (entity == null)
		{
			entity = Warehouse.TouchScreen.Entity.Get(false).FirstOrDefault((Warehouse.TouchScreen.Entity e) => e.Type == StringDecoder.Decode(-56703260) && !e.ParentEntityId.HasValue);
		}
		if (entity != null)
		{
			OrderItemsPage frozenPage = new OrderItemsPage(pageBook, Translator.GetString(StringDecoder.Decode(-56748245)), entity.Id, true);
			frozenPage.SetItemGrid(CreateItemGrid(frozenPage, entity.Id, entity));
			frozenLayout = new PanelFrozenPageDescription(frozenPage, firstPage);
		}
		pageBook.AddPage(firstPage, true, frozenLayout);
	}

	/// <summary>
	/// Adds the panel background's size request to the base request.
	/// </summary>
	protected override void OnSizeRequested(ref Gtk.Requisition requisition)
	{
		base.OnSizeRequested(ref requisition);
		panelBackground.OnSizeRequested(ref requisition);
	}

	/// <summary>
	/// Ignores allocations under 100 pixels in either direction and repeats of the last size, then
	/// places the camera image and re-arranges everything.
	/// </summary>
	protected override void OnSizeAllocated(Gdk.Rectangle allocation)
	{
		base.OnSizeAllocated(allocation);
		Gdk.Rectangle rectangle = allocation;
		if (rectangle.Width < 100 || rectangle.Height < 100)
		{
			return;
		}
		if (rectangle.Width == lastWidth && rectangle.Height == lastHeight)
		{
			return;
		}
		lastWidth = rectangle.Width;
		lastHeight = rectangle.Height;
		if (backgroundImage != null)
		{
			// An image larger than the screen in both directions is centred, with negative
			// offsets; for example, 1280x960 on 1024x768 gives (-128, -96). Otherwise it is
			// anchored to the bottom-left corner.
			if (rectangle.Width < backgroundImage.Width && rectangle.Height < backgroundImage.Height)
			{
				backgroundImagePosition.X = (rectangle.Width - backgroundImage.Width) / 2;
				backgroundImagePosition.Y = (rectangle.Height - backgroundImage.Height) / 2;
			}
			else
			{
				backgroundImagePosition.X = 0.0;
				backgroundImagePosition.Y = rectangle.Height - backgroundImage.Height;
			}
			drawBackgroundImage = true;
		}
		ArrangeLayout(rectangle);
		// An open dialog gets the full allocation so that it can cover the whole screen.
		CurrentDialog?.SetAllocation(allocation);
	}

	private void ArrangeLayout(Gdk.Rectangle rectangle)
	{
		isPortrait = rectangle.Width < rectangle.Height;
		if (isPortrait)
		{
			ArrangePortrait(rectangle);
			return;
		}
		ArrangeLandscape(rectangle);
	}

	/// <summary>
	/// Landscape puts the order panel in the left half and the items panel on the right. Sizes
	/// scale against a 1024x768 reference, so at exactly that size the margins are 45 and 20, the
	/// finish button is 70 high, the header 40 and the total 80.
	/// </summary>
	private void ArrangeLandscape(Gdk.Rectangle rectangle)
	{
		int halfWidth = rectangle.Width / 2;
		int horizontalMargin = Math.Min(45, rectangle.Width * 45 / 1024);
		int verticalMargin = rectangle.Height * 20 / 768;
		RectangleD orderArea = new RectangleD(rectangle.X + horizontalMargin, rectangle.Y + verticalMargin, halfWidth - 2 * horizontalMargin, rectangle.Height - 2 * verticalMargin);
		// OrderWidth from the layout settings slider caps the order panel; the items panel then
		// starts after it and takes the remaining width.
		if (orderArea.Width > settings.OrderWidth)
		{
			orderArea.Width = settings.OrderWidth;
		}
		// The finish button is cut off the bottom of the order area first, and a vertical margin
		// separates it from the order background.
		finishButton.Allocation = orderArea.CutFromBottom(rectangle.Height * 70 / 768);
		orderArea.CutFromBottom(verticalMargin);
		orderBackground.Allocation = orderArea;
		int innerMargin = Math.Min(20, rectangle.Width * 20 / 1024);
		int innerSpacing = rectangle.Height * 10 / 768;
		double top = orderArea.Y + innerSpacing;
		int headerHeight = rectangle.Height * 40 / 768;
		headerMessage.Allocation = new RectangleD(orderArea.X + innerMargin, top, orderArea.Width - 2 * innerMargin, headerHeight);
		top += headerHeight + innerSpacing;
		int totalHeight = rectangle.Height * 80 / 768;
		double totalTop = orderArea.Y + orderArea.Height - totalHeight - innerSpacing;
		totalMessage.Allocation = new RectangleD(orderArea.X + innerMargin, totalTop, orderArea.Width - 2 * innerMargin, totalHeight);
		// The list fills what is left between the header and the total, less four inner spacings:
		// one above the header, one below it, one above the total and one below it.
		orderList.Allocation = new RectangleD(orderArea.X + innerMargin, top, orderArea.Width - 2 * innerMargin, orderArea.Height - headerHeight - totalHeight - 4 * innerSpacing);
		if (watermark != null)
		{
			watermark.Allocation = orderList.Allocation;
		}
		RectangleD itemsArea = new RectangleD(orderArea.Right + horizontalMargin, rectangle.Y + verticalMargin, rectangle.Width - orderArea.Right - 2 * horizontalMargin, rectangle.Height - 2 * verticalMargin);
		int itemsMarginX = Math.Min(8, rectangle.Width * 8 / 1024);
		int itemsMarginY = rectangle.Height * 8 / 768;
		buttonsSpacing = itemsMarginX;
		// Bottom buttons take a 70/768 high strip under the items panel, spaced by the inner
		// horizontal margin.
		buttonsArea = itemsArea.CutFromBottom(rectangle.Height * 70 / 768);
		ArrangeBottomButtons();
		itemsArea.CutFromBottom(verticalMargin);
		panelBackground.Allocation = itemsArea;
		itemsArea.Inflate(-itemsMarginX, -itemsMarginY);
		// The back button takes a row only while it is visible; UpdateBackButton calls
		// ArrangeLayout again when that changes.
		if (backButton.Visible)
		{
			backButton.Allocation = itemsArea.CutFromBottom(buttonsArea.Height);
			itemsArea.CutFromBottom(itemsMarginY);
		}
		// The editor and the page book share one area; only one of them is visible at a time.
		detailEditor.Allocation = itemsArea;
		pageBook.Allocation = itemsArea;
	}

	/// <summary>
	/// Portrait stacks everything in one column, scaled against a 768x1024 reference: the header on
	/// top, then from the bottom up the action buttons, the finish button, the total and the
	/// optional back button, with pages or the editor in between.
	/// </summary>
	private void ArrangePortrait(Gdk.Rectangle rectangle)
	{
		int horizontalMargin = Math.Min(28, rectangle.Width * 28 / 768);
		int verticalMargin = rectangle.Height * 20 / 1024;
		int buttonHeight = rectangle.Height * 70 / 1024;
		RectangleD area = new RectangleD(rectangle.X + horizontalMargin, rectangle.Y + verticalMargin, rectangle.Width - 2 * horizontalMargin, rectangle.Height - 2 * verticalMargin);
		headerMessage.Allocation = area.CutFromTop(rectangle.Height * 50 / 1024);
		area.CutFromTop(verticalMargin / 2);
		buttonsSpacing = horizontalMargin;
		buttonsArea = area.CutFromBottom(buttonHeight);
		ArrangeBottomButtons();
		area.CutFromBottom(verticalMargin / 2);
		finishButton.Allocation = area.CutFromBottom(buttonHeight);
		area.CutFromBottom(verticalMargin / 2);
		totalMessage.Allocation = area.CutFromBottom(rectangle.Height * 80 / 768);
		area.CutFromBottom(verticalMargin / 2);
		if (backButton.Visible)
		{
			backButton.Allocation = area.CutFromBottom(buttonHeight);
			area.CutFromBottom(verticalMargin / 2);
		}
		panelBackground.Allocation = area;
		area.Inflate(-horizontalMargin / 2, -verticalMargin / 2);
		detailEditor.Allocation = area;
		pageBook.Allocation = area;
		if (watermark != null)
		{
			watermark.Allocation = area;
		}
		// The order list is not used in portrait; it gets an empty rectangle and OnDraw skips it.
		// Order details are shown in a dialog instead.
		orderBackground.Allocation = new RectangleD(0.0, 0.0, 0.0, 0.0);
		orderList.Allocation = new RectangleD(0.0, 0.0, 0.0, 0.0);
	}

	/// <summary>
	/// Without an impersonated admin, the strip holds the admin button plus an optional remove
	/// button. In admin mode it holds reload and logout, then optional actions and remove. For
	/// example, with impersonation allowed and access granted the strip splits into four, and
	/// remove takes slot 3.
	/// </summary>
	private void ArrangeBottomButtons()
	{
		RectangleD area = buttonsArea;
		if (session.GetImpersonatedUser() == null)
		{
			RectangleD[] buttons = area.SplitHorizontally(session.HasAccessOrDefault() ? 2 : 1, buttonsSpacing);
			adminButton.Visible = true;
			adminButton.Allocation = buttons[0];
			reloadButton.Visible = false;
			logoutButton.Visible = false;
			actionsButton.Visible = false;
			removeItemButton.Visible = session.HasAccessOrDefault();
			if (session.HasAccessOrDefault())
			{
				removeItemButton.Allocation = buttons[1];
			}
			return;
		}
		int count = 2;
		if (session.GetCanImpersonate())
		{
			count++;
		}
		if (session.HasAccessOrDefault())
		{
			count++;
		}
		RectangleD[] adminButtons = area.SplitHorizontally(count, buttonsSpacing);
		adminButton.Visible = false;
		reloadButton.Visible = true;
		reloadButton.Allocation = adminButtons[0];
		logoutButton.Visible = true;
		logoutButton.Allocation = adminButtons[1];
		actionsButton.Visible = session.GetCanImpersonate();
		if (session.GetCanImpersonate())
		{
			actionsButton.Allocation = adminButtons[2];
		}
		removeItemButton.Visible = session.HasAccessOrDefault();
		if (session.HasAccessOrDefault())
		{
			removeItemButton.Allocation = adminButtons[session.GetCanImpersonate() ? 3 : 2];
		}
	}

	/// <summary>
	/// Pushes the current order and the finish flag to every page so their buttons can reflect the
	/// order.
	/// </summary>
	private void RefreshPages()
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			pageBook.SetOrderOnPages(session.GetOrder(), finishButton.Sensitive);
		}
	}

	/// <summary>
	/// Paints in z-order: the background colour, the camera image, the landscape-only order panel,
	/// the header, the watermark, the total, the item panel and pages, the editor, the buttons, and
	/// last any open dialog so that it covers the rest.
	/// </summary>
	protected override void OnDraw(CustomDrawContext cr)
	{
		cr.SetColor(backgroundColor);
		Gdk.Rectangle allocation = Allocation;
		allocation.Inflate(allocation.X, allocation.Y);
		cr.Rectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height);
		cr.Fill();
		if (drawBackgroundImage)
		{
			cr.SetSourcePixbuf(backgroundImage, backgroundImagePosition.X, backgroundImagePosition.Y);
			cr.Paint();
		}
		if (!isPortrait)
		{
			orderBackground.OnDraw(cr);
			orderList.OnDraw(cr);
		}
		headerMessage.OnDraw(cr);
		// In landscape the watermark sits over the order list; in portrait it is drawn after the
		// page book, so it lies over the items instead.
		if (!isPortrait)
		{
			watermark?.OnDraw(cr);
		}
		totalMessage.OnDraw(cr);
		panelBackground.OnDraw(cr);
		pageBook.OnDraw(cr);
		if (isPortrait)
		{
			watermark?.OnDraw(cr);
		}
		detailEditor.OnDraw(cr);
		finishButton.OnDraw(cr);
		adminButton.OnDraw(cr);
		reloadButton.OnDraw(cr);
		logoutButton.OnDraw(cr);
		actionsButton.OnDraw(cr);
		removeItemButton.OnDraw(cr);
		backButton.OnDraw(cr);
		CurrentDialog?.SetAllocation(Allocation);
		CurrentDialog?.OnDraw(cr);
	}

	/// <summary>
	/// Opens a message whose cancel action leads to the admin pinpad. The pinpad is created once
	/// and cleared each time it is shown; a card accepted there is checked by OnAdminIdentified.
	/// </summary>
	private void OnAdminPressed(CustomDrawButton sender)
	{
		KioskController.NotifyActivity();
		if (adminLoginMessage == null)
		{
			adminLoginMessage = new MessageOverlay(this, settings, backgroundColor, 120, -1);
			adminLoginMessage.AddCancelled(delegate
			{
				KioskController.NotifyActivity();
				if (adminPinpad == null)
				{
					adminPinpad = new PinpadIdentificationDialog(this, settings, backgroundColor, true, null);
					adminPinpad.AddPositiveHandler(OnAdminIdentified);
				}
				using (new TranslationContext(session.GetLanguage()))
				{
					adminPinpad.SetPlaceholder(Translator.GetString(StringDecoder.Decode(-56748382)));
					adminPinpad.SetPositiveButtonText(Translator.GetString(StringDecoder.Decode(-56712955)));
					adminPinpad.SetNegativeButtonText(Translator.GetString(StringDecoder.Decode(-56712948)));
				}
				adminPinpad.SetIdentification(string.Empty);
				adminPinpad.Visible = true;
			});
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			adminLoginMessage.SetMessageText(Translator.GetString(StringDecoder.Decode(-56748240)) + StringDecoder.Decode(-56720689) + Translator.GetString(StringDecoder.Decode(-56748283)));
			adminLoginMessage.SetPrimaryButtonText(Translator.GetString(StringDecoder.Decode(-56712948)));
			adminLoginMessage.SetSecondaryButtonText(Translator.GetString(StringDecoder.Decode(-56748176)));
		}
		adminLoginMessage.Visible = true;
	}

	/// <summary>
	/// Asks for confirmation before calling KioskController.Stop2 to reload the kiosk.
	/// </summary>
	private void OnReloadPressed(CustomDrawButton sender)
	{
		KioskController.NotifyActivity();
		if (reloadMessage == null)
		{
			reloadMessage = new MessageOverlay(this, settings, backgroundColor, -1, 30);
			reloadMessage.AddConfirmed(delegate
			{
				KioskController.Stop2();
			});
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			reloadMessage.SetMessageText(Translator.GetString(StringDecoder.Decode(-56748220)));
			reloadMessage.SetPrimaryButtonText(Translator.GetString(StringDecoder.Decode(-56748322)));
			reloadMessage.SetSecondaryButtonText(Translator.GetString(StringDecoder.Decode(-56712948)));
		}
		reloadMessage.Visible = true;
	}

	/// <summary>
	/// Confirms removing the last order line, naming its item. An empty order shows a different
	/// text, and confirming it then closes the order through RemoveLastDetail. A last line without
	/// an item name, such as a keypad placeholder, is removed without asking.
	/// </summary>
	private void OnRemovePressed(CustomDrawButton sender)
	{
		KioskController.NotifyActivity();
		if (removeItemMessage == null)
		{
			removeItemMessage = new MessageOverlay(this, settings, backgroundColor, -1, 30);
			removeItemMessage.AddConfirmed(RemoveLastDetail);
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			var details = session.GetOrder().Details;
			if (details.Count == 0)
			{
				removeItemMessage.SetMessageText((settings.FinishOperationAs == KioskFinishing.SaleWithCard) ? Translator.GetString(StringDecoder.Decode(-56748142)) : Translator.GetString(StringDecoder.Decode(-56748102)));
			}
			else
			{
				RestaurantOrderDetail lastDetail = details[details.Count - 1];
				if (string.IsNullOrWhiteSpace(lastDetail.ItemName))
				{
					RemoveLastDetail(null, EventArgs.Empty);
					return;
				}
				removeItemMessage.SetMessageText(string.Format(Translator.GetString(StringDecoder.Decode(-56748053)), lastDetail.ItemName));
			}
			removeItemMessage.SetPrimaryButtonText(Translator.GetString(StringDecoder.Decode(-56697288)));
			removeItemMessage.SetSecondaryButtonText(Translator.GetString(StringDecoder.Decode(-56697338)));
		}
		removeItemMessage.Visible = true;
	}

	/// <summary>
	/// Removes the last detail, clears keypad input, refreshes the list and re-checks the total
	/// weight. On an empty order it raises orderClosed instead.
	/// </summary>
	private void RemoveLastDetail(object sender, EventArgs e)
	{
		numberInput.Clear();
		RestaurantOrder order = session.GetOrder();
		if (order.Details.Count > 0)
		{
			order.RemoveDetail(order.Details.Count - 1, true);
			RefreshOrderView(order, null);
			ValidateTotalWeight();
			return;
		}
		orderClosed?.Invoke(sender, e);
	}

	/// <summary>
	/// Accepts only a user found by card who also carries the configured administrator tag.
	/// Handlers are detached before the impersonated user is set, because DetachHandlers does
	/// nothing once a user is impersonated; the pages are then rebuilt with the admin grid types.
	/// </summary>
	private void OnAdminIdentified(object sender, DialogPositiveEventArgs e)
	{
		User byCard = User.GetByCard(e.Identification);
		if (byCard == null || !settings.AdministratorUsersTagId.HasValue || !UsersTag.ConnectionCache.CheckIfAssigned(byCard.Id, settings.AdministratorUsersTagId.Value))
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				e.ErrorMessage = Translator.GetString(StringDecoder.Decode(-56748358));
			}
			e.Success = false;
			return;
		}
		e.Success = true;
		DetachHandlers();
		session.ChangeImpersonatedUser(byCard);
		ResetPages();
		ArrangeBottomButtons();
	}

	/// <summary>
	/// Tries the code as a loyalty card first, which switches the partner and the header. Otherwise
	/// it tries it as an item or loyalty code through HandleScannedCode, and reports an error only
	/// if both fail.
	/// </summary>
	private void ProcessIdentification(DialogPositiveEventArgs e)
	{
		KioskController.NotifyActivity();
		Partner partner = LoyaltyProvider.GetActive().FindPartnerByCard(e.Identification);
		if (partner != null)
		{
			session.ChangePartner(partner);
			RefreshOrderView(session.GetOrder(), null);
			UpdateHeader();
			e.Success = true;
			return;
		}
		if (HandleScannedCode(e.Identification))
		{
			e.Success = true;
			return;
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			e.ErrorMessage = Translator.GetString(StringDecoder.Decode(-56748039));
		}
		e.Success = false;
	}

	/// <summary>
	/// Card and barcode reads from devices take the same path as the pinpad, with failures shown as
	/// 5-second stop messages, and then the pages are refreshed for the changed order.
	/// </summary>
	public override void OnIdentificationRecognized(object sender, IdentificationReadArgs e)
	{
		DialogPositiveEventArgs dialogPositiveEventArgs = new DialogPositiveEventArgs
		{
			Identification = e.Identification
		};
		ProcessIdentification(dialogPositiveEventArgs);
		if (!dialogPositiveEventArgs.Success)
		{
			ShowMessage(dialogPositiveEventArgs.ErrorMessage, RoundedMessage.MessageType.Stop, null, 5);
		}
		RefreshPages();
	}

	/// <summary>
	/// Undoes OnLayoutShown's state: it drops any return context, gives handlers back, stops
	/// blinking, removes all pages, forces a relayout on the next show and empties the list.
	/// </summary>
	public override void OnLayoutHidden()
	{
		base.OnLayoutHidden();
		ResetReturnState();
		DetachHandlers();
		StopBlinking();
		for (int i = pageBook.PagesCount - 1; i >= 0; i--)
		{
			pageBook.RemovePage(i);
		}
		lastWidth = 0;
		lastHeight = 0;
		orderList.LoadSale(new List<OperationDetail>(), null, string.Empty);
	}

	/// <summary>
	/// When the profile asks for a card and the partner is still the default one, the header shows
	/// the localized custom prompt, or a translated fallback when it is blank, and blinks. Any
	/// other case shows the normal header and stops blinking.
	/// </summary>
	private void UpdateHeader()
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			if (settings.AskForCardInSaleScreen)
			{
				long partnerId = session.GetPartner().Id;
				long? defaultPartnerId = settings.DefaultPartnerId;
				if (partnerId == defaultPartnerId)
				{
					string text = LocalizationSet.FromJson(settings.CustomSaleScreenCardLocalizationString).GetLocalizedPropertyValue(settings, () => settings.CustomSaleScreenCardMessage, session.GetLanguage());
					if (string.IsNullOrWhiteSpace(text))
					{
						text = Translator.GetString(StringDecoder.Decode(-56748078));
					}
					headerMessage.Text = text;
					StartBlinking();
					return;
				}
			}
			headerMessage.Text = Translator.GetString(StringDecoder.Decode(-56749002));
			StopBlinking();
		}
	}

	/// <summary>
	/// Starts a 1500 ms GLib timer only if one is not already running, so repeated UpdateHeader
	/// calls do not stack timers.
	/// </summary>
	private void StartBlinking()
	{
		if (!isBlinking)
		{
			isBlinking = true;
			blinkHighlight = false;
			blinkTimerId = GLib.Timeout.Add(1500u, OnBlinkTick);
		}
	}

	/// <summary>
	/// Removes the timer and restores the normal header colour, so the blink never ends on the
	/// highlight colour.
	/// </summary>
	private void StopBlinking()
	{
		if (isBlinking)
		{
			isBlinking = false;
			if (blinkTimerId > 0)
			{
				GLib.Source.Remove(blinkTimerId);
				blinkTimerId = 0u;
			}
			headerMessage.Foreground = headerColor;
			GtkExtensions.QueueDrawIdle(this);
		}
	}

	/// <summary>
	/// Returning false after StopBlinking removes the GLib source, and returning true keeps it
	/// ticking.
	/// </summary>
	private bool OnBlinkTick()
	{
		if (!isBlinking)
		{
			return false;
		}
		blinkHighlight = !blinkHighlight;
		headerMessage.Foreground = (blinkHighlight ? headerHighlightColor : headerColor);
		GtkExtensions.QueueDrawIdle(this);
		return true;
	}

	/// <summary>
	/// Replaces the application's default device, price rule and error handlers with this screen's
	/// own, and installs the payment prompt callbacks. It does nothing while an admin is
	/// impersonated, so admin mode keeps the defaults.
	/// </summary>
	private void AttachHandlers()
	{
		if (session.GetImpersonatedUser() != null)
		{
			return;
		}
		PresentationDomain.DetachDeviceManagerHandlers();
		BusinessDomain.DeviceManager.MeasuringWeightStart += OnMeasuringWeightStart;
		BusinessDomain.DeviceManager.MeasuringWeightEnd += OnMeasuringWeightEnd;
		BusinessDomain.DeviceManager.ReceiptPrintStart += OnReceiptPrintStart;
		BusinessDomain.DeviceManager.DialogShown += OnDialogShown;
		BusinessDomain.DeviceManager.ReceiptPrintEnd += OnReceiptPrintEnd;
		BusinessDomain.DeviceManager.HardwareErrorMessage += OnHardwareError;
		PresentationDomain.DetachPriceRuleHandlers();
		BusinessDomain.PriceRuleMessageReceived += OnMessageReceived;
		BusinessDomain.PriceRuleRequestForImpersonation += OnImpersonationRequested;
		PresentationDomain.DetachErrorMessageHandlers();
		BusinessDomain.ErrorMessageReceived += OnMessageReceived;
		// The prompt controller gets three callbacks: show a message, show a button that releases
		// a wait handle, and hide the status message.
		Warehouse.TouchScreen.PromptPaymentController.Install(delegate(Func<string> message, RoundedMessage.MessageType messageType)
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				ShowMessage(message?.Invoke(), messageType, null, -1);
			}
		}, ShowPromptButton, delegate
		{
			statusMessage.Visible = false;
		});
	}

	/// <summary>
	/// Mirror of AttachHandlers: it removes this screen's handlers and reattaches the defaults, in
	/// reverse order. It also returns early in admin mode, so callers must run it before setting an
	/// impersonated user.
	/// </summary>
	private void DetachHandlers()
	{
		if (session.GetImpersonatedUser() != null)
		{
			return;
		}
		Warehouse.TouchScreen.PromptPaymentController.Uninstall();
		BusinessDomain.ErrorMessageReceived -= OnMessageReceived;
		PresentationDomain.AttachErrorMessageHandlers();
		BusinessDomain.PriceRuleRequestForImpersonation -= OnImpersonationRequested;
		BusinessDomain.PriceRuleMessageReceived -= OnMessageReceived;
		PresentationDomain.AttachPriceRuleHandlers();
		BusinessDomain.DeviceManager.MeasuringWeightStart -= OnMeasuringWeightStart;
		BusinessDomain.DeviceManager.MeasuringWeightEnd -= OnMeasuringWeightEnd;
		BusinessDomain.DeviceManager.ReceiptPrintStart -= OnReceiptPrintStart;
		BusinessDomain.DeviceManager.DialogShown -= OnDialogShown;
		BusinessDomain.DeviceManager.ReceiptPrintEnd -= OnReceiptPrintEnd;
		BusinessDomain.DeviceManager.HardwareErrorMessage -= OnHardwareError;
		PresentationDomain.AttachDeviceManagerHandlers();
	}

	/// <summary>
	/// Shows the hardware error for 10 seconds, blocks until it is hidden and then answers with no
	/// retry. The response is a struct, so it is copied, changed and written back.
	/// </summary>
	private void OnHardwareError(object sender, HandleHardwareErrorArgs args)
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			ShowMessage(args.Message?.Invoke(), RoundedMessage.MessageType.Stop, args.Exception, 10);
		}
		statusMessage.WaitForHide();
		HardwareErrorResponse response = args.Response;
		response.Retry = false;
		args.Response = response;
	}

	private void OnMeasuringWeightStart(object sender, ProgressStartEventArgs args)
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			ShowMessage(args.Message, RoundedMessage.MessageType.Information, null, -1);
		}
	}

	private void OnMeasuringWeightEnd(object sender, EventArgs args)
	{
		if (statusMessage != null)
		{
			statusMessage.Visible = false;
		}
	}

	private void OnReceiptPrintStart(object sender, ProgressStartEventArgs args)
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			ShowMessage(args.Message, RoundedMessage.MessageType.Printing, null, -1);
		}
	}

	private void OnDialogShown(object sender, EventArgs args)
	{
		if (statusMessage != null)
		{
			statusMessage.Visible = false;
		}
	}

	private void OnReceiptPrintEnd(object sender, EventArgs args)
	{
		if (statusMessage != null)
		{
			statusMessage.Visible = false;
		}
	}

	/// <summary>
	/// Information maps to an information message. Warning, Error and Critical map to a stop
	/// message, which ShowMessage also logs. Any other severity is ignored. The handler blocks
	/// until the message is hidden.
	/// </summary>
	private void OnMessageReceived(object sender, MessageEventArgs args)
	{
		RoundedMessage.MessageType messageType;
		switch (args.ErrorSeverity)
		{
		case ErrorSeverity.Information:
			messageType = RoundedMessage.MessageType.Information;
			break;
		case ErrorSeverity.Warning:
		case ErrorSeverity.Error:
		case ErrorSeverity.Critical:
			messageType = RoundedMessage.MessageType.Stop;
			break;
		default:
			return;
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			ShowMessage(args.Message, messageType, null, 10);
		}
		statusMessage.WaitForHide();
	}

	/// <summary>
	/// Shows the pinpad and blocks on WaitForHide until it closes. impersonatedUser is cleared
	/// first so that a cancelled pinpad reports failure to the price rule.
	/// </summary>
	private void OnImpersonationRequested(object sender, RequestForImpersonationEventArgs args)
	{
		if (impersonationPinpad == null)
		{
			impersonationPinpad = new PinpadIdentificationDialog(this, settings, backgroundColor, true, null);
			impersonationPinpad.AddPositiveHandler(OnImpersonationIdentified);
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			impersonationPinpad.SetPlaceholder(Translator.GetString(StringDecoder.Decode(-56748382)));
			impersonationPinpad.SetPositiveButtonText(Translator.GetString(StringDecoder.Decode(-56712955)));
			impersonationPinpad.SetNegativeButtonText(Translator.GetString(StringDecoder.Decode(-56712948)));
		}
		impersonationPinpad.SetIdentification(string.Empty);
		impersonationPinpad.Visible = true;
		impersonatedUser = null;
		impersonationPinpad.WaitForHide();
		args.SelectedUser = impersonatedUser;
		args.Success = impersonatedUser != null;
	}

	/// <summary>
	/// A blank entry or an unknown card keeps the pinpad open with an error.
	/// </summary>
	private void OnImpersonationIdentified(object sender, DialogPositiveEventArgs e)
	{
		impersonatedUser = (string.IsNullOrWhiteSpace(e.Identification) ? null : User.GetByCard(e.Identification));
		if (impersonatedUser != null)
		{
			e.Success = true;
			return;
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			e.ErrorMessage = Translator.GetString(StringDecoder.Decode(-56748358));
		}
		e.Success = false;
	}

	/// <summary>
	/// Builds the layout settings dialog once. Its main slider sets the order panel width from 300
	/// to 999 and the sub slider sets the font size from 1 to 5. Each change is saved to the
	/// settings, and width changes re-arrange the screen at once.
	/// </summary>
	private void OnLayoutSettingsSelected(object sender, EventArgs e)
	{
		if (layoutSettingsDialog == null)
		{
			PopupDialog dialog = new PopupDialog(this, settings, backgroundColor, 0.5);
			dialog.GetValueSlider().MinValue = 300;
			dialog.GetValueSlider().MaxValue = 999;
			dialog.GetSubSlider().MinValue = 1;
			dialog.GetSubSlider().MaxValue = 5;
			layoutSettingsDialog = dialog;
			layoutSettingsDialog.GetValueSlider().CurrentValueChanged += delegate(object slider, EventArgs args)
			{
				settings.OrderWidth = ((Slider)slider).CurrentValue;
				settings.CommitChanges();
				ArrangeLayout(Allocation);
				GtkExtensions.QueueDrawIdle(this);
			};
			layoutSettingsDialog.GetSubSlider().CurrentValueChanged += OnFontSizeChanged;
		}
		// The width slider is meaningful only in landscape, where the order panel is shown.
		layoutSettingsDialog.SetMessagesVisible(!isPortrait);
		using (new TranslationContext(session.GetLanguage()))
		{
			layoutSettingsDialog.SetTitleText(Translator.GetString(StringDecoder.Decode(-56748911)));
			layoutSettingsDialog.SetSubtitleText(Translator.GetString(StringDecoder.Decode(-56748825)));
			layoutSettingsDialog.SetButtonText(Translator.GetString(StringDecoder.Decode(-56720622)));
		}
		layoutSettingsDialog.GetValueSlider().CurrentValue = settings.OrderWidth;
		layoutSettingsDialog.GetSubSlider().CurrentValue = settings.FontSize;
		layoutSettingsDialog.Visible = true;
	}

	private void OnColorModeSelected(object sender, EventArgs e)
	{
		SetEditMode(EditMode.Color);
	}

	private void OnVisibilityModeSelected(object sender, EventArgs e)
	{
		SetEditMode(EditMode.Visibility);
	}

	/// <summary>
	/// Lock-free add for the event: it retries the compare-exchange until no other thread has
	/// replaced the delegate between the read and the write.
	/// </summary>
	public void AddPaymentRequested(EventHandler<TouchScreenFlagEventArgs> handler)
	{
		EventHandler<TouchScreenFlagEventArgs> current = paymentRequested;
		EventHandler<TouchScreenFlagEventArgs> previous;
		do
		{
			previous = current;
			EventHandler<TouchScreenFlagEventArgs> combined = (EventHandler<TouchScreenFlagEventArgs>)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref paymentRequested, combined, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Lock-free removal with the same compare-exchange retry as the add.
	/// </summary>
	public void RemovePaymentRequested(EventHandler<TouchScreenFlagEventArgs> handler)
	{
		EventHandler<TouchScreenFlagEventArgs> current = paymentRequested;
		EventHandler<TouchScreenFlagEventArgs> previous;
		do
		{
			previous = current;
			EventHandler<TouchScreenFlagEventArgs> remaining = (EventHandler<TouchScreenFlagEventArgs>)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref paymentRequested, remaining, previous);
		}
		while (current != previous);
	}

	public void AddOrderClosed(EventHandler handler)
	{
		EventHandler current = orderClosed;
		EventHandler previous;
		do
		{
			previous = current;
			EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref orderClosed, combined, previous);
		}
		while (current != previous);
	}

	public void RemoveOrderClosed(EventHandler handler)
	{
		EventHandler current = orderClosed;
		EventHandler previous;
		do
		{
			previous = current;
			EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref orderClosed, remaining, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// The flag and a disabled button block double presses. Payment handlers may claim the finish
	/// through the flag. Portrait first shows the order details for confirmation; landscape
	/// finishes straight away.
	/// </summary>
	private void OnFinishPressed(CustomDrawButton sender)
	{
		if (isFinishing)
		{
			return;
		}
		isFinishing = true;
		finishButton.Sensitive = false;
		TouchScreenFlagEventArgs args = new TouchScreenFlagEventArgs();
		paymentRequested?.Invoke(this, args);
		if (args.GetFlag())
		{
			return;
		}
		if (isPortrait)
		{
			ShowOrderDetails();
			return;
		}
		FinishOrderAsync();
	}

	/// <summary>
	/// The details dialog is created once with its handlers. Confirming finishes the order, and
	/// cancelling or hiding it clears isFinishing and refreshes the screen.
	/// </summary>
	private void ShowOrderDetails()
	{
		KioskController.NotifyActivity();
		if (orderDetailsDialog == null)
		{
			orderDetailsDialog = new OrderDetailsDialog(this, settings, backgroundColor);
			orderDetailsDialog.AddConfirmedHandler(OnOrderDetailsConfirmed);
			orderDetailsDialog.AddCancelledHandler(OnOrderDetailsCancelled);
			orderDetailsDialog.AddHiddenHandler(OnOrderDetailsHidden);
			orderDetailsDialog.AddItemsChangedHandler(OnOrderItemsChanged);
		}
		orderDetailsDialog.LoadOrder(session);
		UpdateOrderDetailsTotal();
		using (new TranslationContext(session.GetLanguage()))
		{
			orderDetailsDialog.SetMessageText(Translator.GetString(StringDecoder.Decode(-56748809)));
			orderDetailsDialog.SetConfirmText((settings.FinishOperationAs == KioskFinishing.SaleWithCard) ? Translator.GetString(StringDecoder.Decode(-56748843)) : Translator.GetString(StringDecoder.Decode(-56748858)));
			orderDetailsDialog.SetBackText(Translator.GetString(StringDecoder.Decode(-56749626)));
		}
		orderDetailsDialog.Visible = true;
	}

	/// <summary>
	/// Same total text as the debounced refresh, written to the details dialog header; it is called
	/// again when items change inside the dialog.
	/// </summary>
	private void UpdateOrderDetailsTotal()
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			string text = Translator.GetString(StringDecoder.Decode(-56711082)) + StringDecoder.Decode(-56719620) + Currency.ToString(session.GetOrder().TotalPlusVAT, PriceType.Sale);
			if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo && Currency.Secondary.Id != 1)
			{
				double value = session.GetOrder().TotalPlusVAT / Currency.Secondary.ExchangeRate;
				text = text + StringDecoder.Decode(-56749039) + Currency.ToString(value, Currency.GetPrecision(PriceType.Purchase), Currency.Secondary);
			}
			orderDetailsDialog.SetHeaderText(text);
		}
	}

	/// <summary>
	/// Runs FinishOrder off the UI thread, so that it can block while the confirmation overlays
	/// wait for the customer.
	/// </summary>
	public void FinishOrderAsync()
	{
		DataHelper.FireAndForget(FinishOrder);
	}

	/// <summary>
	/// Offers the partner's advance balance against a card sale. Anything else, or a partner with
	/// no positive advances, goes straight to payment confirmation. Accepting sets IsCompleted,
	/// declining leaves it false, and both continue to payment confirmation.
	/// </summary>
	private void AskForAdvances()
	{
		session.SetIsCompleted(false);
		RestaurantOrder order = session.GetOrder();
		if (settings.FinishOperationAs != KioskFinishing.SaleWithCard || session.GetPartner().Id == settings.DefaultPartnerId)
		{
			AskForPaymentConfirmation();
			return;
		}
		session.SetPayments(new Warehouse.Data.Model.BindingListModel<Payment>(Payment.GetAdvancesInfo(order.PartnerId)));
		double advances = session.GetPayments().Sum((Payment payment) => payment.Quantity);
		if (advances <= 0.0)
		{
			AskForPaymentConfirmation();
			return;
		}
		KioskController.NotifyActivity();
		if (advanceMessage == null)
		{
			advanceMessage = new MessageOverlay(this, settings, backgroundColor, -1, 30);
			advanceMessage.AddConfirmed(delegate
			{
				session.SetIsCompleted(true);
				AskForPaymentConfirmation();
			});
			advanceMessage.AddCancelled(OnAdvancesDeclined);
		}
		// The offered discount is the smaller of the order total and the advances; for example, a
		// total of 40 with 55 in advances offers 40.
		session.SetDiscount(Currency.Round(Math.Min(order.TotalPlusVAT, advances), PriceType.Sale));
		using (new TranslationContext(session.GetLanguage()))
		{
			advanceMessage.SetMessageText(Translator.GetString(StringDecoder.Decode(-56748759)) + StringDecoder.Decode(-56720689) + Currency.DefaultForPartnersBalance.ToStringFromBaseCurrency(advances, PriceType.Purchase) + StringDecoder.Decode(-56720689) + Translator.GetString(StringDecoder.Decode(-56748795)));
			advanceMessage.SetPrimaryButtonText(Translator.GetString(StringDecoder.Decode(-56748694)) + StringDecoder.Decode(-56719620) + Currency.DefaultForPartnersBalance.ToStringFromBaseCurrency(session.GetDiscount(), PriceType.Purchase));
			advanceMessage.SetSecondaryButtonText(Translator.GetString(StringDecoder.Decode(-56748688)));
		}
		advanceMessage.Visible = true;
	}

	/// <summary>
	/// When no confirmation is configured, the waiting finish task is released at once. Otherwise
	/// the overlay shows the amount due, which is the total less the accepted advance discount, and
	/// its buttons signal the session ready or not ready.
	/// </summary>
	private void AskForPaymentConfirmation()
	{
		KioskController.NotifyActivity();
		if (!settings.AskForPaymentConfirmation)
		{
			session.SignalReady(true);
			return;
		}
		if (paymentConfirmMessage == null)
		{
			paymentConfirmMessage = new MessageOverlay(this, settings, backgroundColor, -1, 30);
			paymentConfirmMessage.AddConfirmed(OnPaymentConfirmed);
			paymentConfirmMessage.AddCancelled(OnPaymentCancelled);
		}
		double total = session.GetOrder().TotalPlusVAT;
		if (session.GetIsCompleted())
		{
			total = Currency.Round(total - session.GetDiscount(), PriceType.Sale);
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			string text = Translator.GetString(StringDecoder.Decode(-56711082)) + StringDecoder.Decode(-56720689) + Currency.ToString(total, PriceType.Sale);
			if (BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo && Currency.Secondary.Id != 1)
			{
				double value = total / Currency.Secondary.ExchangeRate;
				text = text + StringDecoder.Decode(-56720689) + Currency.ToString(value, Currency.GetPrecision(PriceType.Purchase), Currency.Secondary);
			}
			paymentConfirmMessage.SetMessageText(text);
			paymentConfirmMessage.SetPrimaryButtonText((settings.FinishOperationAs == KioskFinishing.SaleWithCard) ? Translator.GetString(StringDecoder.Decode(-56748843)) : Translator.GetString(StringDecoder.Decode(-56748858)));
			paymentConfirmMessage.SetSecondaryButtonText(Translator.GetString(StringDecoder.Decode(-56712948)));
		}
		paymentConfirmMessage.Visible = true;
	}

	/// <summary>
	/// Shows or reuses the single status overlay. A negative duration leaves it until something
	/// hides it. Only stop messages are logged, with the exception when there is one.
	/// </summary>
	private void ShowMessage(string message, RoundedMessage.MessageType messageType, Exception exception, int duration)
	{
		KioskController.NotifyActivity();
		if (statusMessage == null)
		{
			statusMessage = new MessageOverlay2(this, settings, backgroundColor);
			statusMessage.Hidden += OnStatusMessageHidden;
		}
		statusMessage.SetMessageText(message);
		statusMessage.SetMessageType(messageType);
		statusMessage.SetAutoHideSeconds(duration);
		statusMessage.Visible = true;
		if (messageType != RoundedMessage.MessageType.Stop)
		{
			return;
		}
		if (exception != null)
		{
			ErrorHandling.LogException(exception, message, ErrorSeverity.Error);
		}
		else
		{
			ErrorHandling.LogError(message, ErrorSeverity.Error);
		}
	}

	/// <summary>
	/// Saves the order without payment. When non-final receipts are allowed, it also prints a
	/// customer order from a clone of the sale that carries the service charge; the order is kept
	/// only if that charge can be added.
	/// </summary>
	private void StoreOrder()
	{
		try
		{
			if (!PrepareOrder(false))
			{
				return;
			}
			RestaurantOrder order = session.GetOrder();
			FinalizeOperationOptions options;
			if (TouchScreenConfiguration.AllowNonFinalReceipts && BusinessDomain.WorkflowManager.AllowNonFiscalPartialReceipts)
			{
				options = new FinalizeOperationOptions
				{
					Action = FinalizeAction.StateCommitted | FinalizeAction.PrintCustomerOrder,
					Sale = order.CreateSale(true),
					CustomerOrderTitle = ReceiptTitleType.CustomerOrder,
					CustomerOrderDeltaSale = order.CreateDeltaSale(true)
				};
				Sale customerOrderSale = (Sale)options.Sale.Clone();
				customerOrderSale.Id = options.Sale.Id;
				if (!PriceRule.TryAddServiceCharge(customerOrderSale))
				{
					return;
				}
				options.CustomerOrderSale = customerOrderSale;
			}
			else
			{
				options = new FinalizeOperationOptions
				{
					Sale = order.CreateSale(true)
				};
			}
			if (!TryFinalize(options))
			{
				return;
			}
			BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56695916), StringDecoder.Decode(-56748727));
			using (new TranslationContext(session.GetLanguage()))
			{
				ShowMessage(Translator.GetString(StringDecoder.Decode(-56748636)) + StringDecoder.Decode(-56720689) + Translator.GetString(StringDecoder.Decode(-56748609)), RoundedMessage.MessageType.Completed, null, 10);
			}
		}
		catch (Exception exception)
		{
			// Only a lost database connection is handled here, by showing its message; any other
			// exception is rethrown to the caller.
			if (!PresentationDomain.ShowDatabaseConnectionLostMessage(exception))
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Sale flow: it refuses when a detail lacks availability, prepares the order, then asks for
	/// advances or payment confirmation, and blocks until the customer answers before the sale is
	/// built and finalized.
	/// </summary>
	private void FinishSale()
	{
		RestaurantOrder order = session.GetOrder();
		RestaurantOrderDetail unavailableDetail = order.Details.FirstOrDefault((RestaurantOrderDetail detail) => detail.InsufficientAvailability);
		if (unavailableDetail != null)
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				ShowMessage(string.Format(Translator.GetString(StringDecoder.Decode(-56748657)), unavailableDetail.ItemName), RoundedMessage.MessageType.Stop, null, 10);
			}
			return;
		}
		if (!PrepareOrder(true))
		{
			return;
		}
		// The kitchen copy is cloned from the order, so the kitchen order leaves out the service
		// charge the sale gets.
		RestaurantOrder kitchenOrder = (RestaurantOrder)order.Clone();
		// The ready signal is reset before any prompt is shown, so an answer from an earlier
		// finish cannot release this wait.
		session.ResetReady();
		if (settings.EnableAdvancesUse)
		{
			AskForAdvances();
		}
		else
		{
			AskForPaymentConfirmation();
		}
		// A cancelled or refused payment leaves the order as it is; the service charge goes on the
		// sale made after it.
		if (!session.WaitUntilReady())
		{
			return;
		}
		Sale sale = order.CreateSale(false);
		if (!PriceRule.TryAddServiceCharge(sale))
		{
			return;
		}
		// The sale's child location is set to its own location before it is finalized.
		sale.ChildLocationId = sale.LocationId;
		FinalizeOperationOptions options = new FinalizeOperationOptions
		{
			Action = FinalizeAction.CommitDocument,
			Sale = sale,
			KitchenSale = kitchenOrder.CreateSale(true)
		};
		if (!TryFinalize(options))
		{
			return;
		}
		BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56695916), StringDecoder.Decode(-56748584));
		// Price rules that act after saving run only once finalization has succeeded.
		PriceRule.ApplyAfterOperationSaved(options.Sale, null);
		using (new TranslationContext(session.GetLanguage()))
		{
			ShowMessage(Translator.GetString(StringDecoder.Decode(-56747473)) + StringDecoder.Decode(-56720689) + Translator.GetString(StringDecoder.Decode(-56748609)), RoundedMessage.MessageType.Completed, null, 10);
		}
	}

	/// <summary>
	/// Stops at the first detail missing required modifiers, which CheckModifiers opens in the
	/// editor, and returns false. Otherwise it resets the pages, shows the page book, applies price
	/// rules (only checking them when checkOnly is true), optionally splits quantity increments and
	/// lets the workflow adjust the order.
	/// </summary>
	private bool PrepareOrder(bool checkOnly)
	{
		RestaurantOrder order = session.GetOrder();
		if (HasRequiredModifiers() && order.Details.Any((RestaurantOrderDetail detail) => !CheckModifiers(detail, false)))
		{
			return false;
		}
		ResetPages();
		pageBook.Visible = true;
		detailEditor.Visible = false;
		UpdateBackButton();
		PriceRule.ApplyBeforeOperationSaved(order, null, checkOnly, null);
		if (TouchScreenConfig.Addin.SplitQuantityIncrementsOnOrder)
		{
			order.SplitQuantityIncrements();
		}
		BusinessDomain.WorkflowManager.OnPrepareOrderForSave(order);
		return true;
	}

	private bool TryFinalize(FinalizeOperationOptions options)
	{
		return FinalizeOrder(options);
	}

	/// <summary>
	/// Builds a credit note when the source sale has an invoice, and a plain return otherwise. Each
	/// has the order's partner, location and users and only the details with an item and a non-zero
	/// quantity. One bank payment covers a positive total. The workflow confirms the document on
	/// the UI thread before it is committed and sent to the device manager.
	/// </summary>
	private void FinishReturn()
	{
		RestaurantOrder order = session.GetOrder();
		if (order.Details.Count == 0)
		{
			return;
		}
		Operation operation;
		if (isCreditNote)
		{
			CreditNote creditNote = new CreditNote
			{
				PartnerId = order.PartnerId,
				PartnerName = order.PartnerName,
				PartnerName2 = order.PartnerName2,
				LocationId = order.LocationId,
				Location = order.Location,
				Location2 = order.Location2,
				UserId = order.UserId,
				UserName = order.UserName,
				UserName2 = order.UserName2,
				LoggedUserId = BusinessDomain.LoggedInUser.Id,
				WorkstationId = BusinessDomain.CurrentWorkstation.Id,
				Date = BusinessDomain.Today,
				SourceSale = returnSourceSale
			};
			foreach (RestaurantOrderDetail detail in order.Details)
			{
				if (detail.ItemId > 0 && !Number.IsZero(detail.Quantity))
				{
					creditNote.Details.Add(new CreditNoteDetail(detail, true));
				}
			}
			operation = creditNote;
		}
		else
		{
			Return @return = new Return
			{
				PartnerId = order.PartnerId,
				PartnerName = order.PartnerName,
				PartnerName2 = order.PartnerName2,
				LocationId = order.LocationId,
				Location = order.Location,
				Location2 = order.Location2,
				UserId = order.UserId,
				UserName = order.UserName,
				UserName2 = order.UserName2,
				LoggedUserId = BusinessDomain.LoggedInUser.Id,
				WorkstationId = BusinessDomain.CurrentWorkstation.Id,
				Date = BusinessDomain.Today,
				SourceSale = returnSourceSale
			};
			foreach (RestaurantOrderDetail detail in order.Details)
			{
				if (detail.ItemId > 0 && !Number.IsZero(detail.Quantity))
				{
					@return.Details.Add(new ReturnDetail(detail, true));
				}
			}
			operation = @return;
		}
		if (returnApprovedByUserId.HasValue)
		{
			operation.ImpersonatedUserId = returnApprovedByUserId;
		}
		// The configured finish payment type must be set here, since Value is read without a
		// check.
		long paymentTypeId = settings.FinishPaymentTypeId.Value;
		double total = operation.TotalPlusVAT;
		BindList<Payment> payments = new BindList<Payment>();
		if (total > 0.0)
		{
			Payment payment = new Payment(operation, PaymentMode.Bank)
			{
				TypeId = (int)paymentTypeId,
				Quantity = total
			};
			operation.Payments.Add(payment);
			payments.Add(payment);
		}
		PaymentType paymentType = PaymentType.Cache.GetById(paymentTypeId);
		bool printCashReceipt = BusinessDomain.AppConfiguration.CashReceiptPrinterEnabled && paymentType.PrintCashReceiptByDefault;
		IReceiptOperation receiptOperation = (IReceiptOperation)operation;
		bool receiptConfirmed = false;
		ComponentHelper.Invoke(delegate
		{
			// ComponentHelper.Invoke runs the confirmation on the UI thread, because FinishReturn
			// runs on the background finish task.
			receiptConfirmed = PresentationDomain.WorkflowManager.BeforeReturnSave(receiptOperation, returnSourceSale, printCashReceipt);
		}, true, true);
		if (!receiptConfirmed)
		{
			return;
		}
		// When a cash receipt is required, the workflow must have attached one to the return;
		// otherwise nothing is saved.
		if (printCashReceipt && receiptOperation.Receipt == null)
		{
			return;
		}
		FinalizeOperationOptions options = new FinalizeOperationOptions
		{
			Operation = operation,
			FinalPayments = payments,
			PrimaryPaymentTypeId = paymentTypeId
		};
		CreditNoteDocument creditNoteDocument = null;
		// Credit notes reference the source invoice's number and date, and are saved as an invoice
		// document whose commit is the operation's own Commit.
		if (isCreditNote)
		{
			CreditNote creditNote = (CreditNote)operation;
			if (returnSourceInvoice != null)
			{
				creditNote.SetPropertyValue(StringDecoder.Decode(-56747514), new long?(returnSourceInvoice.Number));
				creditNote.SetPropertyValue(StringDecoder.Decode(-56747494), new DateTime?(returnSourceInvoice.Date));
			}
			creditNoteDocument = new CreditNoteDocument(creditNote)
			{
				PaymentMethod = paymentTypeId,
				PrintOriginal = true
			};
			options.Action = FinalizeAction.SaveInvoice;
			options.Document = creditNoteDocument;
			options.CommitOperation = operation.Commit;
		}
		else
		{
			options.Action = FinalizeAction.None;
			options.CommitOperation = delegate
			{
				operation.Commit();
			};
		}
		// Cash refunds add a cash expense for the bank payments of cash base type. The receipt
		// variant depends on whether a credit note, a source sale or a receipt is present.
		if (printCashReceipt)
		{
			options.CashExpenseAmount = payments.Where((Payment payment) => payment.Mode == PaymentMode.Bank && payment.Type.BaseType == BasePaymentType.Cash).Sum((Payment payment) => payment.Quantity);
			options.CashReceiptSale = returnSourceSale;
			if (isCreditNote)
			{
				options.Action |= FinalizeAction.CashExpenseWithReceiptForCreditNote;
				options.CashReceiptCreditNote = creditNoteDocument;
			}
			else
			{
				options.Action |= ((returnSourceSale != null || receiptOperation.Receipt != null) ? FinalizeAction.CashExpenseWithReceiptWithSessionCheck : FinalizeAction.CashExpenseWithoutReceiptWithSessionCheck);
			}
			options.CashExpenseNote = (isCreditNote ? Translator.GetString(StringDecoder.Decode(-56747416)) : Translator.GetString(StringDecoder.Decode(-56698044)));
		}
		// Retry point for hardware errors. Device handlers are swapped in for each attempt and
		// restored in finally, so a retry starts from the same state.
		finalizeAttempt:
		PresentationDomain.DetachDeviceManagerHandlers();
		BusinessDomain.DeviceManager.ReceiptPrintStart += OnReceiptPrintStart;
		BusinessDomain.DeviceManager.ReceiptPrintEnd += OnReceiptPrintEnd;
		BusinessDomain.DeviceManager.DialogShown += OnDialogShown;
		try
		{
			OnReceiptPrintStart(this, new ProgressStartEventArgs(Translator.GetString(StringDecoder.Decode(-56748402))));
			using (new TranslationContext(session.GetLanguage()))
			{
				// The device manager saves sales only; the return document saves itself.
				options.CommitOperation();
				BusinessDomain.DeviceManager.FinalizeOperation(options);
			}
		}
		catch (HardwareErrorException hardwareException)
		{
			// A hardware error shows the device manager's prompt; only a retry answer jumps back
			// to try again, and any other answer abandons the return.
			if (!BusinessDomain.DeviceManager.HandleHardwareError(hardwareException, MessageButtons.Any).Retry)
			{
				return;
			}
			goto finalizeAttempt;
		}
		catch (Exception exception)
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				ShowMessage(Translator.GetString(StringDecoder.Decode(-56747394)), RoundedMessage.MessageType.Stop, exception, 10);
			}
			return;
		}
		finally
		{
			OnReceiptPrintEnd(this, EventArgs.Empty);
			BusinessDomain.DeviceManager.ReceiptPrintStart -= OnReceiptPrintStart;
			BusinessDomain.DeviceManager.ReceiptPrintEnd -= OnReceiptPrintEnd;
			BusinessDomain.DeviceManager.DialogShown -= OnDialogShown;
			PresentationDomain.AttachDeviceManagerHandlers();
		}
		BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56695916), isCreditNote ? StringDecoder.Decode(-56747385) : StringDecoder.Decode(-56747342));
		using (new TranslationContext(session.GetLanguage()))
		{
			ShowMessage(isCreditNote ? Translator.GetString(StringDecoder.Decode(-56747284)) : Translator.GetString(StringDecoder.Decode(-56747361)), RoundedMessage.MessageType.Completed, null, 10);
		}
		// A completed return clears the return context and leaves admin mode.
		ResetReturnState();
		session.ChangeImpersonatedUser(null);
	}

	/// <summary>
	/// Puts the screen back into plain order mode.
	/// </summary>
	private void ResetReturnState()
	{
		operationType = OperationType.RestaurantOrder;
		returnSourceSale = null;
		returnSourceInvoice = null;
		isCreditNote = false;
		returnApprovedByUserId = null;
	}

	/// <summary>
	/// Adds restaurant order creation and kitchen printing to every finalize call. For sales that
	/// commit a document, it builds the payments: accepted advances first, then one card payment
	/// for the rest, which BusinessDomain.OnPaymentProcessed must approve for at least the amount
	/// due.
	/// </summary>
	private bool FinalizeOrder(FinalizeOperationOptions options)
	{
		RestaurantOrder order = session.GetOrder();
		options.Action |= FinalizeAction.ForceCreateRestaurantOrder | FinalizeAction.PrintKitchen;
		options.RestaurantOrder = order.GetRestaurantOrder();
		options.RestaurantOrderMainLocation = Warehouse.TouchScreen.Entity.GetRootLocation(order.LocationId);
		options.RestaurantOrderCheckAvailability = TouchScreenConfig.Addin.CheckAvailabilityOnOrder;
		options.KitchenDeltaSale = order.CreateDeltaSale(false);
		options.KitchenOrderTitle = ReceiptTitleType.KitchenOrder;
		Sale sale = options.Sale;
		if ((options.Action & FinalizeAction.CommitDocument) != 0 && sale != null && sale.Details.Count > 0)
		{
			options.Action |= FinalizeAction.IncludePayments;
			options.FinalPayments = new BindList<Payment>();
			// With advances accepted, payments are drawn from them until the capped amount is used
			// up. For a total of 50 with advances of 30 and 40: the cap is 50, then 30 is paid,
			// then min(40, 20) = 20, leaving nothing for the card.
			double due = order.TotalPlusVAT;
			if (session.GetIsCompleted())
			{
				double advances = session.GetPayments().Sum((Payment payment) => payment.Quantity);
				due = Currency.Round(Math.Min(due, advances), PriceType.Sale);
				List<Payment> advancePayments = new List<Payment>();
				// The Where condition reads due as it changes in the loop, so later advances are
				// skipped once the cap is reached.
				foreach (Payment advance in session.GetPayments().Where((Payment paid) => paid.Quantity > 0.0 && due > 0.0))
				{
					advancePayments.Add(new Payment(sale, PaymentMode.Bank) { TypeId = advance.TypeId, Quantity = Math.Min(advance.Quantity, due) });
					due = Currency.Round(due - advancePayments[advancePayments.Count - 1].Quantity, PriceType.Sale);
				}
				// The remainder is measured from the full total again; for a total of 100 with one
				// advance of 30, 70 is left for the card payment.
				due = order.TotalPlusVAT;
				foreach (Payment advancePayment in advancePayments)
				{
					sale.Payments.Add(advancePayment);
					options.FinalPayments.Add(advancePayment);
					due = Currency.Round(due - advancePayment.Quantity, PriceType.Sale);
				}
			}
			long paymentTypeId = settings.FinishPaymentTypeId.Value;
			if (due > 0.0)
			{
				Payment payment = new Payment(sale, PaymentMode.Bank)
				{
					TypeId = (int)paymentTypeId,
					Quantity = due
				};
				// A declined or partial card payment aborts the whole finalize before anything is
				// committed.
				if (!BusinessDomain.OnPaymentProcessed(payment) || payment.Quantity < due)
				{
					return false;
				}
				sale.Payments.Add(payment);
				options.FinalPayments.Add(payment);
			}
			options.PrimaryPaymentTypeId = paymentTypeId;
			PaymentType paymentType = PaymentType.Cache.GetById(paymentTypeId);
			// Payment types that print a cash receipt by default also print the fiscal receipt and
			// open the drawer.
			if (BusinessDomain.AppConfiguration.CashReceiptPrinterEnabled && paymentType.PrintCashReceiptByDefault)
			{
				options.Action |= FinalizeAction.PrintFiscal;
				options.Action |= FinalizeAction.ForceOpenCashDrawer;
			}
		}
		HardwareErrorResponse response = default(HardwareErrorResponse);
		response.RetryWithoutPrint = false;
		// Loops only while a hardware error answer asks to retry, optionally without printing.
		// Availability errors and other exceptions show a message and return false.
		do
		{
			response.Retry = false;
			try
			{
				options.RetryWithoutPrint = response.RetryWithoutPrint;
				// The logged user, workstation and date are refreshed on every attempt; the
				// impersonated user is preferred as the logged user when there is one.
				if ((options.Action & FinalizeAction.CommitDocument) != 0 && sale != null && sale.Details.Count > 0)
				{
					sale.LoggedUserId = (sale.ImpersonatedUserId ?? BusinessDomain.LoggedInUser.Id);
					sale.WorkstationId = BusinessDomain.CurrentWorkstation.Id;
					sale.Date = BusinessDomain.Today;
				}
				try
				{
					OnReceiptPrintStart(this, new ProgressStartEventArgs(Translator.GetString(StringDecoder.Decode(-56748402))));
					using (new TranslationContext(session.GetLanguage()))
					{
						options.LocalizedCustomerOrderLocale = session.GetLanguage();
						BusinessDomain.DeviceManager.FinalizeOperation(options);
					}
				}
				finally
				{
					// The printing message is hidden even when finalization throws, before the
					// catch blocks show their own message.
					OnReceiptPrintEnd(this, EventArgs.Empty);
				}
			}
			catch (InsufficientItemAvailabilityException availabilityException)
			{
				using (new TranslationContext(session.GetLanguage()))
				{
					ShowMessage(string.Format(Translator.GetString(StringDecoder.Decode(-56748657)), availabilityException.ItemName), RoundedMessage.MessageType.Stop, availabilityException, 10);
				}
				return false;
			}
			catch (HardwareErrorException hardwareException)
			{
				using (new TranslationContext(session.GetLanguage()))
				{
					response = BusinessDomain.DeviceManager.HandleHardwareError(hardwareException, MessageButtons.Any);
				}
				if (!response.Retry)
				{
					return false;
				}
			}
			catch (Exception exception)
			{
				using (new TranslationContext(session.GetLanguage()))
				{
					ShowMessage(Translator.GetString(StringDecoder.Decode(-56747394)), RoundedMessage.MessageType.Stop, exception, 10);
				}
				return false;
			}
		}
		while (response.Retry);
		return true;
	}

	/// <summary>
	/// Grid of the page currently shown in the page book.
	/// </summary>
	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> GetCurrentGrid()
	{
		return pageBook.CurrentPage.GetItemGrid();
	}

	/// <summary>
	/// Computed once per layout, after forcing a full load of the items tags: true when any
	/// modifiers tag requires a positive minimum selection.
	/// </summary>
	private bool HasRequiredModifiers()
	{
		if (!hasRequiredModifiers.HasValue)
		{
			ItemsTag.Cache.EnsureCompleteLoad();
			hasRequiredModifiers = ItemsTag.GetAllFlat(GroupType.Modifiers).Any((ItemsTag tag) => tag != null && tag.Type == GroupType.Modifiers && tag.MinSelected > 0.0);
		}
		return hasRequiredModifiers.Value;
	}

	/// <summary>
	/// Looks the code up as any item identifier, using the read quantity or 1 when it is zero.
	/// Codes that are not items may still be loyalty codes, which re-apply price rules; anything
	/// else triggers the scanner's not-found handling.
	/// </summary>
	public bool HandleScannedCode(string readStr)
	{
		Item item = Item.GetByAny(readStr, out bool isOrReadUnitItem, out double readQuantity, out string _, out long _, OperationType.Sale);
		if (item != null && item.HasAddonUnitItems)
		{
			item = item.GetForOperationType(OperationType.Sale);
		}
		if (item == null)
		{
			if (LoyaltyProvider.GetActive().CanApplyCode(session.GetOrder(), readStr))
			{
				PriceRule.ApplyBeforeOperationSaved(session.GetOrder(), null, false, null);
				return true;
			}
			BusinessDomain.DeviceManager.BarcodeScannerItemNotFound();
			return false;
		}
		AddItem(item, Number.IsZero(readQuantity) ? 1.0 : readQuantity, false, null, isOrReadUnitItem);
		return true;
	}

	/// <summary>
	/// Dispatches a grid button by its type string: add an item, keypad digits and backspace, start
	/// a return, look up typed codes or barcodes, run a cash register command, open a sub-panel or
	/// group page, run end-of-day reports or reprint the last receipt. Any active edit mode is left
	/// first.
	/// </summary>
	private void OnEntityPressed(TouchScreenEntityButton entity)
	{
		KioskController.NotifyActivity();
		if (editMode != EditMode.None)
		{
			SetEditMode(EditMode.None);
		}
		RestaurantOrder order = session.GetOrder();
		string type = entity.Type;
		if (type == null)
		{
			return;
		}
		if (type == StringDecoder.Decode(-56720107))
		{
			AddItem(entity.Item, 1.0, false, null, false);
		}
		else if (type == StringDecoder.Decode(-56703125))
		{
			AppendDigit('1');
		}
		else if (type == StringDecoder.Decode(-56703120))
		{
			AppendDigit('2');
		}
		else if (type == StringDecoder.Decode(-56703107))
		{
			AppendDigit('3');
		}
		else if (type == StringDecoder.Decode(-56703158))
		{
			AppendDigit('4');
		}
		else if (type == StringDecoder.Decode(-56703145))
		{
			AppendDigit('5');
		}
		else if (type == StringDecoder.Decode(-56703140))
		{
			AppendDigit('6');
		}
		else if (type == StringDecoder.Decode(-56703063))
		{
			AppendDigit('7');
		}
		else if (type == StringDecoder.Decode(-56703050))
		{
			AppendDigit('8');
		}
		else if (type == StringDecoder.Decode(-56703101))
		{
			AppendDigit('9');
		}
		else if (type == StringDecoder.Decode(-56703096))
		{
			AppendDigit('0');
		}
		else if (type == StringDecoder.Decode(-56703083))
		{
			AppendDigit('.');
		}
		else if (type == StringDecoder.Decode(-56698044))
		{
			StartReturn();
		}
		else if (type == StringDecoder.Decode(-56703008))
		{
			// A NUL character acts as backspace in AppendDigit.
			AppendDigit('\0');
		}
		else if (type == StringDecoder.Decode(-56702987))
		{
			if (numberInput.Length == 0)
			{
				return;
			}
			// A keypad placeholder row is dropped before the lookup; a found item picks up the
			// typed digits as its quantity only through AddItem's placeholder path, and that row
			// is already gone here.
			int row = orderList.FocusedRow;
			if (row >= 0 && order.Details.Count > row && order.Details[row].ItemId <= 0)
			{
				order.RemoveDetail(row, false);
			}
			Item byCode = Item.Cache.GetByCode(numberInput.ToString(), OperationType.Any);
			numberInput.Clear();
			if (byCode != null)
			{
				AddItem(byCode, 1.0, false, null, false);
				return;
			}
			RefreshOrderView(order, null);
		}
		else if (type == StringDecoder.Decode(-56703030))
		{
			if (numberInput.Length == 0)
			{
				return;
			}
			int row = orderList.FocusedRow;
			if (row >= 0 && order.Details.Count > row && order.Details[row].ItemId <= 0)
			{
				order.RemoveDetail(row, false);
			}
			Item byBarCode = Item.GetByBarCode(numberInput.ToString());
			numberInput.Clear();
			if (byBarCode != null)
			{
				// Barcode matches use the barcode's own quantity, or 1 when it is zero, and add
				// the exact unit item that was read.
				AddItem(byBarCode, Number.IsZero(byBarCode.Quantity) ? 1.0 : byBarCode.Quantity, false, null, true);
				return;
			}
			RefreshOrderView(order, null);
		}
		else if (type == StringDecoder.Decode(-56703012))
		{
			BusinessDomain.DeviceManager.TryReceiptPrinterCommand(delegate
			{
				// The button's entity id is used as the cash register direction.
				using (FiscalRegisterCash fiscalRegisterCash = new FiscalRegisterCash((RegisterCashDirection)(int)entity.ButtonSettings.EntityId, true, true))
				{
					fiscalRegisterCash.Run();
				}
			}, false, false, MessageButtons.Any);
		}
		else if (type == StringDecoder.Decode(-56720030))
		{
			// Opens a sub-panel as a new page, with its own frozen page when a frozen-panel entity
			// has this panel as parent. Pages opened beyond the parent of the pressed button are
			// removed first, so that navigation replaces the branch.
			Warehouse.TouchScreen.Entity panelEntity = entity.ButtonSettings;
			OrderItemsPage page = new OrderItemsPage(pageBook, panelEntity.Name, panelEntity.Id, pageBook.PagesCount == 0);
			page.SetItemGrid(CreateItemGrid(page, panelEntity.Id));
			CustomDrawFrozenPageDescription<OrderItemsPage> frozenLayout = null;
			Warehouse.TouchScreen.Entity frozenEntity = Warehouse.TouchScreen.Entity.Get(true).FirstOrDefault((Warehouse.TouchScreen.Entity e) => e.Type == StringDecoder.Decode(-56703260) && e.ParentEntityId == panelEntity.Id);
			if (frozenEntity != null)
			{
				OrderItemsPage frozenPage = new OrderItemsPage(pageBook, panelEntity.Name, panelEntity.Id, pageBook.PagesCount == 0);
				frozenPage.SetItemGrid(CreateItemGrid(frozenPage, frozenEntity.Id, frozenEntity));
				frozenLayout = new PanelFrozenPageDescription(frozenPage, page);
			}
			CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> parentLayout = (CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity>)entity.ParentLayout;
			if (GetCurrentGrid() != parentLayout)
			{
				pageBook.RemoveAllAfterFrozenPage((OrderItemsPage)parentLayout.ParentContainer);
			}
			pageBook.AddPage(page, true, frozenLayout);
			page.PageClose += OnPageClose;
		}
		else if (type == StringDecoder.Decode(-56703234))
		{
			Warehouse.TouchScreen.Entity groupButton = entity.ButtonSettings;
			ItemsGroup group = ItemsGroup.GetById(groupButton.EntityId);
			if (group == null)
			{
				return;
			}
			// Group pages are built on the fly from the group's child groups and items and locked,
			// so that their layout is not edited or saved.
			List<Item> items = Item.GetAll(group.Id, false, false, true, false).ToList();
			List<GroupBase> children = group.Children.Cast<GroupBase>().ToList();
			int count = items.Count + children.Count;
			int columns = 4;
			int rows = 3;
			// The grid grows from 4x3, one column when columns do not exceed rows and one row
			// otherwise, until everything fits or the 20-column and 15-row limits are both
			// reached. For 20 entries: 4x3 becomes 4x4 and then 5x4.
			while (count > columns * rows && (columns < 20 || rows < 15))
			{
				if (columns <= rows)
				{
					columns++;
				}
				else
				{
					rows++;
				}
			}
			Warehouse.TouchScreen.Entity gridSettings = new Warehouse.TouchScreen.Entity
			{
				Type = StringDecoder.Decode(-56720123),
				Width = columns,
				Height = rows
			};
			OrderItemsPage page = new OrderItemsPage(pageBook, groupButton.Name, null, pageBook.PagesCount == 0);
			page.SetLocked(true);
			page.SetItemGrid(CreateGroupGrid(page, gridSettings, children, items, groupButton.Color));
			CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> parentLayout = (CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity>)entity.ParentLayout;
			if (GetCurrentGrid() != parentLayout)
			{
				pageBook.RemoveAllAfterFrozenPage((OrderItemsPage)parentLayout.ParentContainer);
			}
			pageBook.AddPage(page, true, null);
			page.PageClose += OnPageClose;
		}
		else if (type == StringDecoder.Decode(-56703199) || type == StringDecoder.Decode(-56703176))
		{
			// One of the two report button types selects the first constructor flag; the reports
			// run for the root of the session location.
			EndOfDayReports reports = new EndOfDayReports(entity.Type == StringDecoder.Decode(-56703176), entity.ButtonSettings.Name, entity.ButtonSettings.ReportIds);
			reports.RunReport(Warehouse.TouchScreen.Entity.GetRootLocation(session.GetLocation().Id));
		}
		else if (type == StringDecoder.Decode(-56703216))
		{
			ICashReceiptPrinterController cashReceiptPrinterDriver = BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
			// Reprinting needs a cash receipt printer that supports the duplicate command;
			// otherwise the press does nothing.
			if (cashReceiptPrinterDriver == null || !cashReceiptPrinterDriver.SupportedCommands.Contains(DeviceCommands.PrintDuplicate))
			{
				return;
			}
			using (new TranslationContext(session.GetLanguage()))
			{
				BusinessDomain.DeviceManager.TryReceiptPrinterCommand(delegate
				{
					cashReceiptPrinterDriver.PrintDuplicate();
				}, false, true, MessageButtons.Any);
			}
		}
	}

	/// <summary>
	/// When returns are not allowed, a permitted user must log in and hold the required right. That
	/// user is recorded as the approver and logged. A sale is then chosen and loaded into the order
	/// with the invoice issued for it, if any.
	/// </summary>
	private void StartReturn()
	{
		if (!TouchScreenConfiguration.AllowReturns)
		{
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747324)), ErrorSeverity.Warning, null, MessageButtons.OK);
			User selectedUser;
			using (UserLoginBase userLoginBase = UserLoginBase.Create(UserLoginBase.LoginAction.PermitOperation))
			{
				if (userLoginBase.Run() != Gtk.ResponseType.Ok)
				{
					return;
				}
				selectedUser = userLoginBase.SelectedUser;
			}
			if (!selectedUser.HasAccess(StringDecoder.Decode(-56747205)))
			{
				MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747324)), ErrorSeverity.Warning, null, MessageButtons.OK);
				return;
			}
			returnApprovedByUserId = selectedUser.Id;
			ApplicationLogEntry.AddNew(Translator.GetString(StringDecoder.Decode(-56747244)), selectedUser.Id);
		}
		Sale selectedSale;
		using (ChooseSale choose = new ChooseSale(DocumentChoiceType.Choose, OperationType.Any))
		{
			if (choose.Run() != Gtk.ResponseType.Ok)
			{
				return;
			}
			selectedSale = choose.SelectedItem;
		}
		selectedSale.LoadDetails(false, null);
		LoadReturnSale(selectedSale, Invoice.GetIssuedForOperation(selectedSale.Id, selectedSale.OperationType));
	}

	/// <summary>
	/// Replaces the order's lines with clones of the sale's details and takes the sale's partner. A
	/// DetailId of -1 marks each line as new, so it is not treated as saved.
	/// </summary>
	private void LoadReturnSale(Sale sale, Invoice invoice)
	{
		isCreditNote = (invoice != null);
		operationType = (isCreditNote ? OperationType.CreditNote : OperationType.Return);
		returnSourceSale = sale;
		returnSourceInvoice = invoice;
		RestaurantOrder order = session.GetOrder();
		order.Details.Clear();
		foreach (RestaurantOrderDetail detail in sale.Clone<RestaurantOrder, RestaurantOrderDetail>().Details)
		{
			detail.DetailId = -1L;
			order.Details.Add(detail);
		}
		order.PartnerId = sale.PartnerId;
		order.PartnerName = sale.PartnerName;
		order.PartnerName2 = sale.PartnerName2;
		RefreshOrderView(order, null);
	}

	/// <summary>
	/// Edits the keypad buffer and writes it as the quantity of a placeholder detail, which has no
	/// item. The focused placeholder is reused, or a new one is added and focused. When the buffer
	/// no longer parses, for example after backspacing it empty, the placeholder is removed.
	/// </summary>
	private void AppendDigit(char newC)
	{
		if (newC == '.')
		{
			// A point typed on an empty buffer first gets a leading zero, so the buffer reads 0.
			// and later 0.5.
			if (numberInput.Length == 0)
			{
				numberInput.Append('0');
			}
			if (!numberInput.ToString().Contains(StringDecoder.Decode(-56747156)))
			{
				numberInput.Append(newC);
			}
		}
		else if (newC != 0)
		{
			numberInput.Append(newC);
		}
		else if (numberInput.Length > 0)
		{
			numberInput.Remove(numberInput.Length - 1, 1);
		}
		int row = orderList.FocusedRow;
		RestaurantOrder order = session.GetOrder();
		RestaurantOrderDetail detail;
		if (row >= 0 && order.Details.Count > row && order.Details[row].ItemId <= 0)
		{
			detail = order.Details[row];
		}
		else
		{
			detail = order.AddNewDetail();
			orderList.FocusRow(order.Details.Count - 1);
			row = order.Details.Count - 1;
		}
		if (double.TryParse(numberInput.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
		{
			detail.Quantity = result;
		}
		else
		{
			order.RemoveDetail(row, false);
		}
		RefreshOrderView(order, null);
	}

	/// <summary>
	/// Adds an item to the order or merges it into a combinable line, after the license,
	/// availability and workflow checks. It then refreshes unless silent, starts weight checks,
	/// starts auto-weighing for new zero-quantity items and checks modifiers. It returns the
	/// detail, or null when the item is refused, and also null when silent with modifiers missing.
	/// </summary>
	private RestaurantOrderDetail AddItem(Item item, double quantity, bool silent, Lot lot, bool exactItem)
	{
		if (item == null)
		{
			return null;
		}
		if (!CanAddItems())
		{
			return null;
		}
		RestaurantOrder order = session.GetOrder();
		Partner partner = session.GetPartner();
		Location location = session.GetLocation();
		// A default quantity of 1 gives way to a focused keypad placeholder: typing 3 and then
		// pressing an item adds three of it and removes the placeholder.
		if (quantity.Equals(1.0))
		{
			int row = orderList.FocusedRow;
			if (row >= 0 && order.Details.Count > row && order.Details[row].ItemId <= 0)
			{
				quantity = order.Details[row].Quantity;
				order.RemoveDetail(row, false);
				numberInput.Clear();
			}
		}
		// Auto-weighed items always get their own line, so each weighing stays separate.
		RestaurantOrderDetail detail = (item.IsAutoWeighing ? null : FindCombinableDetail(item, null, lot));
		Item saleItem = (exactItem ? item : item.GetForOperationType(OperationType.Sale));
		KioskFinishingLicense license = KioskFinishingLicense.GetInstance();
		// Without a valid finishing license, adding fails for a new line once the order has 4
		// lines, for a price of 10 or more, or when the line would reach a quantity of 3. The last
		// failing check decides the error shown.
		if (license == null || license.Status != LicenseConsumerStatus.Valid)
		{
			HardwareErrorException error = null;
			if (detail == null && order.Details.Count >= 4)
			{
				error = new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56747148), HardwareErrorSeverity.Error), null);
			}
			if (saleItem.GetPriceGroupPrice(Operation.GetPriceGroup(partner.PriceGroup, location.PriceGroup), true, partner.Id, location.Id) >= 10.0)
			{
				error = new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56747182), HardwareErrorSeverity.Error), null);
			}
			if ((detail?.Quantity ?? 0.0) + quantity >= 3.0)
			{
				error = new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56747096), HardwareErrorSeverity.Error), null);
			}
			if (error != null)
			{
				using (new TranslationContext(session.GetLanguage()))
				{
					BusinessDomain.DeviceManager.HandleHardwareError(error, MessageButtons.Any);
				}
				return null;
			}
		}
		// Manual-production items may be added only while stock at the root location, less what
		// this order has added beyond the lines' original quantities, stays positive.
		if (TouchScreenConfig.Addin.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction && item.IsManualProductionOnly && location != null)
		{
			long rootLocation = Warehouse.TouchScreen.Entity.GetRootLocation(location.Id);
			double availability = Item.GetAvailability(item.Id, rootLocation);
			if (order != null && order.Details.Count > 0)
			{
				availability -= order.Details.Where((RestaurantOrderDetail d) => d.ItemId == item.Id).Sum((RestaurantOrderDetail d) => d.Quantity - d.OriginalQuantity);
			}
			if (availability <= 0.0)
			{
				MessageError.ShowDialog(StringDecoder.Decode(-56747129), ErrorSeverity.Warning, null, MessageButtons.OK);
				return null;
			}
		}
		if (!BusinessDomain.WorkflowManager.OnSaleItemEvaluating(order))
		{
			return null;
		}
		// The quantity is in increments; for example, 2 presses of an item with an increment of
		// 0.5 add 1.0.
		quantity *= saleItem.QuantityIncrement;
		bool isNew = false;
		if (detail == null)
		{
			detail = order.AddNewDetail();
			ItemEvaluateArgs itemEvaluateArgs = new ItemEvaluateArgs
			{
				Item = saleItem,
				PriceGroup = Operation.GetPriceGroup(partner.PriceGroup, location.PriceGroup),
				LocationId = location.Id,
				PartnerId = partner.Id,
				CanEvaluateQuantity = Number.IsEqualTo(quantity, 1.0)
			};
			if (!detail.ItemEvaluate(itemEvaluateArgs))
			{
				// A failed evaluation removes the line that was just appended.
				order.RemoveDetail(order.Details.Count - 1, false);
				return null;
			}
			if (itemEvaluateArgs.EvaluatedQuantity.HasValue)
			{
				quantity = itemEvaluateArgs.EvaluatedQuantity.Value * saleItem.QuantityIncrement;
			}
			detail.MaxQuantity = quantity;
			detail.Quantity = quantity;
			if (item.IsComboItem)
			{
				// Combo items get the next free combo id, one above the highest in the order.
				detail.ComboId = order.Details.Max((RestaurantOrderDetail d) => d.ComboId) + 1;
			}
			detail.ApplyPriceRules(PriceRule.GetAll(order), order, partner.PriceGroup, location.PriceGroup);
			isNew = true;
		}
		else
		{
			detail.Quantity += quantity;
			detail.ApplyPriceRules(PriceRule.GetAll(order), order, partner.PriceGroup, location.PriceGroup);
		}
		if (!silent)
		{
			RefreshOrderView(order, detail);
		}
		ValidateWeight(detail);
		// A new auto-weighed line with zero quantity starts polling the scale for its weight.
		if (isNew && Number.IsZero(quantity) && saleItem.IsAutoWeighing)
		{
			StartAutoWeighing(detail);
		}
		if (CheckModifiers(detail, silent))
		{
			return detail;
		}
		if (!silent)
		{
			return detail;
		}
		return null;
	}

	/// <summary>
	/// Returns true when no check applies: no detail, no item, an already saved detail or no
	/// required modifiers anywhere. Selected modifiers are counted by matching their names against
	/// the comma-separated note. Below a tag's minimum it returns false, and unless
	/// allowDelayedOpen is true it first focuses the line and opens it in the editor.
	/// </summary>
	private bool CheckModifiers(RestaurantOrderDetail detail, bool allowDelayedOpen)
	{
		if (detail == null || detail.ItemId < 0 || detail.DetailId > 0 || !HasRequiredModifiers())
		{
			return true;
		}
		ItemsTag[] allModifierClasses = detail.GetAllModifierClasses();
		string[] noteValues = detail.Note.Split(',').Select((string value) => value.Trim()).ToArray();
		foreach (ItemsTag itemsTag in allModifierClasses)
		{
			if (!itemsTag.MinSelected.HasValue)
			{
				continue;
			}
			double selected = detail.GetModifiers(itemsTag.Id).Count((Item modifier) => noteValues.Contains(modifier.Name));
			if (selected >= itemsTag.MinSelected.Value)
			{
				continue;
			}
			if (allowDelayedOpen)
			{
				return false;
			}
			ResetPages();
			int index = session.GetOrder().Details.IndexOf(detail);
			if (index >= 0)
			{
				orderList.FocusRow(index);
			}
			pageBook.Visible = false;
			detailEditor.Bind(session, detail);
			detailEditor.Visible = true;
			UpdateBackButton();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reloads the list with an optional focused detail and schedules the debounced refresh rather
	/// than refreshing at once.
	/// </summary>
	public void RefreshOrderView(RestaurantOrder restaurantOrder, OperationDetail focusDetail)
	{
		orderList.LoadSale(restaurantOrder.Details, focusDetail, session.GetLanguage());
		refreshDebounce?.Signal();
	}

	/// <summary>
	/// Finds an unsaved line for the same item or unit item to merge into. It must have no note,
	/// the same measure unit, no non-combinable flag, no combo with a quantity, matching lot data
	/// and the same discounts: none for a new add, or those of originalDetail excluding that detail
	/// itself.
	/// </summary>
	private RestaurantOrderDetail FindCombinableDetail(Item item, RestaurantOrderDetail originalDetail, Lot lot)
	{
		if (!TouchScreenConfig.Addin.CombineDetailsOnOrder || item.IsComboItem)
		{
			return null;
		}
		RestaurantOrder order = session.GetOrder();
		foreach (RestaurantOrderDetail detail in order.Details)
		{
			if (detail.DetailId >= 0 || !string.IsNullOrEmpty(detail.Note))
			{
				continue;
			}
			if (detail.ItemId != item.Id && detail.UnitItemId != item.Id)
			{
				continue;
			}
			if (detail.MUnitName != item.MUnit || (detail.ItemType & ItemType.NonCombinable) != 0)
			{
				continue;
			}
			if (detail.ComboId > 0 && !Number.IsZero(detail.Quantity))
			{
				continue;
			}
			if (detail.GetStringPropertyValue(StringDecoder.Decode(-56747024)) != lot?.Name || detail.GetStringPropertyValue(StringDecoder.Decode(-56747010)) != lot?.SerialNumber)
			{
				continue;
			}
			if (lot != null)
			{
				if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
				{
					if (detail.Lot != lot.Name || detail.SerialNumber != lot.SerialNumber || detail.ProductionDate != lot.ProductionDate || detail.ExpirationDate != lot.ExpirationDate)
					{
						continue;
					}
				}
				else if (detail.GetStringPropertyValue(StringDecoder.Decode(-56747024)) != lot.Name || detail.GetStringPropertyValue(StringDecoder.Decode(-56747010)) != lot.SerialNumber || detail.GetDateTimePropertyValue(StringDecoder.Decode(-56747053)) != lot.ProductionDate || detail.GetDateTimePropertyValue(StringDecoder.Decode(-56747994)) != lot.ExpirationDate)
				{
					continue;
				}
			}
			if (originalDetail == null)
			{
				if (!Number.IsZero(detail.Discount) || !Number.IsZero(detail.DiscountValue))
				{
					continue;
				}
			}
			else if (ReferenceEquals(detail, originalDetail) || !Number.IsEqualTo(detail.Discount, originalDetail.Discount) || !Number.IsEqualTo(detail.DiscountValue, originalDetail.DiscountValue))
			{
				continue;
			}
			return detail;
		}
		return null;
	}

	/// <summary>
	/// Changing pages leaves any edit mode, refreshes the order on the pages and updates the back
	/// button.
	/// </summary>
	private void OnCurrentPageChanged(object sender, EventArgs e)
	{
		SetEditMode(EditMode.None);
		using (new TranslationContext(session.GetLanguage()))
		{
			pageBook.SetOrderOnPages(session.GetOrder(), finishButton.Sensitive);
		}
		UpdateBackButton();
	}

	/// <summary>
	/// Shown while there is more than one page or the editor is open. The layout is re-arranged
	/// only when visibility changes, because the button takes a row of space.
	/// </summary>
	private void UpdateBackButton()
	{
		bool visible = pageBook.PagesCount > 1 || detailEditor.Visible;
		if (visible != backButton.Visible)
		{
			backButton.Visible = visible;
			ArrangeLayout(Allocation);
		}
	}

	/// <summary>
	/// Uses the saved grid settings for the panel, or creates and saves default ones.
	/// </summary>
	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> CreateItemGrid(CustomDrawableContainer container, long? panelId)
	{
		Warehouse.TouchScreen.Entity panelSettings = GetOrCreatePanelSettings(panelId);
		return CreateItemGrid(container, panelId, panelSettings);
	}

	/// <summary>
	/// Builds a panel grid from the stored entities allowed for the mode; disabled ones show only
	/// to admins. Non-item buttons are added first. Item data, images, properties and promotions
	/// are then loaded in bulk before the item buttons are made. An entity whose button cannot be
	/// built is deleted and logged.
	/// </summary>
	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> CreateItemGrid(CustomDrawableContainer container, long? panelId, Warehouse.TouchScreen.Entity panelSettings)
	{
		CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> layout = new CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity>(container, settings.GetButtonTheme(), panelSettings, panelSettings.Height.Value, panelSettings.Width.Value)
		{
			IsDirty = false
		};
		layout.EntityButtonPressed += OnEntityButtonPressed;
		layout.IsDirtyChanged += OnGridDirtyChanged;
		PriceGroup priceGroup = session.GetOrder().GetPriceGroup();
		using (new TranslationContext(session.GetLanguage()))
		{
			List<Warehouse.TouchScreen.Entity> itemEntities = new List<Warehouse.TouchScreen.Entity>();
			bool isAdmin = session.GetImpersonatedUser() != null;
			HashSet<string> allowedTypes = (isAdmin ? Warehouse.TouchScreen.Entity.Types.AllKioskAdminItemGridTypes : Warehouse.TouchScreen.Entity.Types.AllKioskItemGridTypes);
			foreach (Warehouse.TouchScreen.Entity entity in Warehouse.TouchScreen.Entity.GetAllItemGridEntities(panelId, false))
			{
				if (!allowedTypes.Contains(entity.Type) || (entity.IsDisabled && !isAdmin))
				{
					continue;
				}
				if (entity.Type == StringDecoder.Decode(-56720107))
				{
					itemEntities.Add(entity);
					continue;
				}
				try
				{
					TouchScreenEntityButton button = new TouchScreenEntityButton(layout, settings, entity, priceGroup, session.GetOrder(), null, session.GetLanguage());
					layout.AddEntity(button, entity.X.Value, entity.Y.Value);
				}
				catch (ArgumentException ex)
				{
					Warehouse.TouchScreen.Entity.Delete(entity.Id);
					ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
				}
			}
			Item.Cache.EnsureByIds(itemEntities.Select((Warehouse.TouchScreen.Entity entity) => entity.EntityId).ToArray());
			ItemImage.Cache.EnsureByIds(itemEntities.SelectMany(delegate(Warehouse.TouchScreen.Entity entity)
			{
				// Only numeric icons are treated as item image indexes to preload; other icons are
				// not preloaded.
				if (entity.Icon != null && int.TryParse(entity.Icon, NumberStyles.Any, CultureInfo.InvariantCulture, out var imageIndex))
				{
					return new ObjectsContainer<long, int, bool>[1]
					{
						new ObjectsContainer<long, int, bool>(entity.EntityId, imageIndex, true)
					};
				}
				return Array.Empty<ObjectsContainer<long, int, bool>>();
			}).ToArray());
			ItemProperty.Cache.EnsureCompleteLoad();
			PromotionDescription.Cache.EnsureCompleteLoad();
			foreach (Warehouse.TouchScreen.Entity itemEntity in itemEntities)
			{
				try
				{
					TouchScreenEntityButton button = new TouchScreenEntityButton(layout, settings, itemEntity, priceGroup, session.GetOrder(), session.GetLocation().Id, session.GetLanguage());
					layout.AddEntity(button, itemEntity.X.Value, itemEntity.Y.Value);
				}
				catch (ArgumentException ex)
				{
					if (itemEntity != null)
					{
						Warehouse.TouchScreen.Entity.Delete(itemEntity.Id);
					}
					ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
				}
			}
		}
		return layout;
	}

	/// <summary>
	/// Fills a fixed grid row by row, child groups first and then items, stopping at the last row.
	/// With a width of 5, entry 7 goes to column 2, row 1. Buttons that fail to build are only
	/// logged, since these entities are not stored.
	/// </summary>
	private CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> CreateGroupGrid(CustomDrawableContainer container, Warehouse.TouchScreen.Entity gridSettings, List<GroupBase> groups, List<Item> items, ColorSetting? color)
	{
		CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> layout = new CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity>(container, settings.GetButtonTheme(), gridSettings, gridSettings.Height.Value, gridSettings.Width.Value)
		{
			IsDirty = false
		};
		layout.EntityButtonPressed += OnEntityButtonPressed;
		PriceGroup priceGroup = session.GetOrder().GetPriceGroup();
		using (new TranslationContext(session.GetLanguage()))
		{
			int placed = 0;
			foreach (GroupBase group in groups)
			{
				int column = placed % gridSettings.Width.Value;
				int row = placed / gridSettings.Width.Value;
				if (row >= gridSettings.Height.Value)
				{
					break;
				}
				Warehouse.TouchScreen.Entity groupEntity = new Warehouse.TouchScreen.Entity
				{
					Type = StringDecoder.Decode(-56703234),
					EntityId = group.Id,
					Name = group.Name,
					Color = color
				};
				try
				{
					TouchScreenEntityButton button = new TouchScreenEntityButton(layout, settings, groupEntity, priceGroup, session.GetOrder(), null, session.GetLanguage());
					layout.AddEntity(button, column, row);
				}
				catch (ArgumentException ex)
				{
					ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
				}
				placed++;
			}
			// Items are put in the cache before their buttons are made, so the buttons find them
			// there.
			foreach (Item item in items)
			{
				Item.Cache.Set(item);
			}
			ItemProperty.Cache.EnsureCompleteLoad();
			PromotionDescription.Cache.EnsureCompleteLoad();
			foreach (Item item in items)
			{
				int column = placed % gridSettings.Width.Value;
				int row = placed / gridSettings.Width.Value;
				if (row >= gridSettings.Height.Value)
				{
					break;
				}
				Warehouse.TouchScreen.Entity itemEntity = new Warehouse.TouchScreen.Entity
				{
					Type = StringDecoder.Decode(-56720107),
					EntityId = item.Id,
					Color = color
				};
				// Items that have a stored image get the icon value that marks an item image.
				if (ItemImage.Cache.Get(item.Id, 0, true) != null)
				{
					itemEntity.Icon = StringDecoder.Decode(-56713158);
				}
				try
				{
					TouchScreenEntityButton button = new TouchScreenEntityButton(layout, settings, itemEntity, priceGroup, session.GetOrder(), session.GetLocation().Id, session.GetLanguage());
					layout.AddEntity(button, column, row);
				}
				catch (ArgumentException ex)
				{
					ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
				}
				placed++;
			}
		}
		return layout;
	}

	/// <summary>
	/// Panels with no saved grid get a 5-wide, 6-high default, which is saved at once so that later
	/// lookups find it.
	/// </summary>
	private static Warehouse.TouchScreen.Entity GetOrCreatePanelSettings(long? parentEntityId)
	{
		Warehouse.TouchScreen.Entity entity = Warehouse.TouchScreen.Entity.Get(true).FirstOrDefault((Warehouse.TouchScreen.Entity e) => e.Type == StringDecoder.Decode(-56720123) && e.ParentEntityId == parentEntityId);
		if (entity == null)
		{
			entity = new Warehouse.TouchScreen.Entity
			{
				Type = StringDecoder.Decode(-56720123),
				ParentEntityId = parentEntityId,
				Width = 5,
				Height = 6
			};
			entity.CommitChanges();
		}
		return entity;
	}

	/// <summary>
	/// Sub-pages remove themselves from the book when closed.
	/// </summary>
	private void OnPageClose(object sender, EventArgs e)
	{
		pageBook.RemovePage(sender);
	}

	/// <summary>
	/// In icon or color mode one press edits that button and leaves the mode. Visibility mode
	/// toggles the disabled flag and its marker and stays on. With no mode the press is handled
	/// normally.
	/// </summary>
	private void OnEntityButtonPressed(object sender, Gtk.ButtonPressEventArgs e)
	{
		TouchScreenEntityButton button = sender as TouchScreenEntityButton;
		switch (editMode)
		{
		case EditMode.Icon:
			SelectIcon(button);
			SetEditMode(EditMode.None);
			break;
		case EditMode.Color:
			SelectColor(button);
			SetEditMode(EditMode.None);
			break;
		case EditMode.Visibility:
			if (button != null)
			{
				button.ButtonSettings.IsDisabled = !button.ButtonSettings.IsDisabled;
				button.SetActionImage(FormHelper.LoadImage(button.ButtonSettings.IsDisabled ? StringDecoder.Decode(-56748009) : StringDecoder.Decode(-56747975)));
			}
			break;
		case EditMode.None:
			if (button != null)
			{
				OnEntityPressed(button);
			}
			break;
		}
	}

	/// <summary>
	/// Grid changes such as moved buttons are saved as soon as the layout reports itself dirty.
	/// </summary>
	private void OnGridDirtyChanged(object sender, EventArgs e)
	{
		CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> layout = (CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity>)sender;
		if (layout.IsDirty)
		{
			layout.SaveSettings();
		}
	}

	/// <summary>
	/// The mode is stored only after it has been applied without error; the flag blocks nested
	/// calls coming from events raised while it is applied.
	/// </summary>
	private void SetEditMode(EditMode mode)
	{
		if (isChangingEditMode)
		{
			return;
		}
		try
		{
			isChangingEditMode = true;
			ApplyEditMode(GetCurrentGrid(), mode);
			editMode = mode;
		}
		finally
		{
			isChangingEditMode = false;
		}
	}

	/// <summary>
	/// Turns dragging off in every mode and sets the action marker used for icon and color mode.
	/// Visibility mode marks each item button as enabled or disabled, and no mode clears the
	/// markers.
	/// </summary>
	private void ApplyEditMode(CustomDrawGridLayout<TouchScreenEntityButton, Warehouse.TouchScreen.Entity> layout, EditMode mode)
	{
		if (layout == null)
		{
			return;
		}
		switch (mode)
		{
		case EditMode.Icon:
			layout.SetEntityDragMode(DragMode.None);
			layout.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56747924)));
			layout.SetBlankActionImage(null, null);
			break;
		case EditMode.Color:
			layout.SetEntityDragMode(DragMode.None);
			layout.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringDecoder.Decode(-56747959)));
			layout.SetBlankActionImage(null, null);
			break;
		case EditMode.Visibility:
		{
			layout.SetEntityDragMode(DragMode.None);
			Gtk.Image disabledImage = FormHelper.LoadImage(StringDecoder.Decode(-56748009));
			Gtk.Image enabledImage = FormHelper.LoadImage(StringDecoder.Decode(-56747975));
			foreach (TouchScreenEntityButton button in layout.Entities.OfType<TouchScreenEntityButton>().Where((TouchScreenEntityButton b) => b.Type == StringDecoder.Decode(-56720107)))
			{
				button.SetActionImage(button.ButtonSettings.IsDisabled ? disabledImage : enabledImage);
			}
			layout.SetBlankActionImage(null, null);
			break;
		}
		case EditMode.None:
			layout.SetEntityDragMode(DragMode.None);
			layout.SetActionImage(null, null);
			layout.SetBlankActionImage(null, null);
			break;
		}
	}

	/// <summary>
	/// Item buttons use the item image selector. If that throws InvalidEnumArgumentException, or
	/// the button is not an item, a file chooser opens at the current icon's folder or the last
	/// folder used. Reject clears the icon and its attachment. Panel icons are stored as an
	/// attachment whose key becomes the icon.
	/// </summary>
	private static void SelectIcon(TouchScreenEntityButton entity)
	{
		if (entity == null)
		{
			return;
		}
		if (entity.Type == StringDecoder.Decode(-56720107))
		{
			try
			{
				entity.Icon = FormHelper.SelectImage(DbTable.Item, entity.ButtonSettings.EntityId, entity.Icon);
				return;
			}
			catch (InvalidEnumArgumentException)
			{
			}
		}
		using (Gtk.FileChooserDialog fileChooserDialog = new Gtk.FileChooserDialog(Translator.GetString(StringDecoder.Decode(-56747871)), null, Gtk.FileChooserAction.Open, Translator.GetString(StringDecoder.Decode(-56747850)), Gtk.ResponseType.Reject, Translator.GetString(StringDecoder.Decode(-56747897)), Gtk.ResponseType.Accept, Translator.GetString(StringDecoder.Decode(-56712948)), Gtk.ResponseType.Cancel))
		{
			fileChooserDialog.Filter = new Gtk.FileFilter();
			fileChooserDialog.Filter.AddPixbufFormats();
			string lastFolder = TouchScreenConfig.Addin.LastFileChooserFolder;
			if (!string.IsNullOrEmpty(entity.Icon) && File.Exists(entity.Icon))
			{
				fileChooserDialog.SetCurrentFolder(System.IO.Path.GetDirectoryName(entity.Icon));
				fileChooserDialog.UnselectAll();
				fileChooserDialog.SelectFilename(System.IO.Path.GetFileName(entity.Icon));
			}
			else if (!string.IsNullOrEmpty(lastFolder) && Directory.Exists(lastFolder))
			{
				fileChooserDialog.SetCurrentFolder(lastFolder);
			}
			DialogBase.PushModalDialog(fileChooserDialog, StringDecoder.Decode(-56747892));
			DialogBase.OnShown(fileChooserDialog);
			Gtk.ResponseType response = (Gtk.ResponseType)fileChooserDialog.Run();
			if (response == Gtk.ResponseType.Accept)
			{
				entity.Icon = fileChooserDialog.Filename;
				TouchScreenConfig.Addin.LastFileChooserFolder = fileChooserDialog.CurrentFolder;
				if (entity.Type == StringDecoder.Decode(-56720030))
				{
					try
					{
						Gtk.Image image = CairoExtensions.LoadGtkImage(fileChooserDialog.Filename);
						ItemImage itemImage = new ItemImage();
						CairoExtensions.LoadFromImage(itemImage, image, true, fileChooserDialog.Filename);
						CustomConfig attachment = Warehouse.TouchScreen.Entity.GetOrNewAttachment(entity.ButtonSettings.Id);
						attachment.Data = itemImage.Data;
						attachment.Format = itemImage.Format;
						Warehouse.TouchScreen.Entity.SaveAttachment(attachment);
						entity.Icon = attachment.Key;
					}
					catch (Exception exception)
					{
						ErrorHandling.LogException(exception, null, ErrorSeverity.Error);
					}
				}
			}
			else if (response == Gtk.ResponseType.Reject)
			{
				entity.Icon = string.Empty;
				Warehouse.TouchScreen.Entity.DeleteAttachment(entity.ButtonSettings.Id);
			}
			fileChooserDialog.Destroy();
			DialogBase.PopModalDialog(fileChooserDialog, StringDecoder.Decode(-56747892), true);
		}
	}

	/// <summary>
	/// OK stores the picked color, Reject clears it, and any other answer leaves it unchanged.
	/// </summary>
	private static void SelectColor(TouchScreenEntityButton entity)
	{
		if (entity == null)
		{
			return;
		}
		using (ChooseColor chooseColor = new ChooseColor())
		{
			if (entity.Color.HasValue)
			{
				chooseColor.Selection.CurrentColor = entity.Color.Value;
			}
			Gtk.ResponseType response = chooseColor.Run();
			if (response == Gtk.ResponseType.Ok)
			{
				entity.Color = chooseColor.Color;
			}
			else if (response == Gtk.ResponseType.Reject)
			{
				entity.Color = null;
			}
		}
	}

	/// <summary>
	/// Closes the editor when it is open; otherwise it drops the last page, keeping the root page.
	/// </summary>
	private void OnBackPressed(CustomDrawButton sender)
	{
		if (detailEditor.Visible)
		{
			detailEditor.Visible = false;
			pageBook.Visible = true;
			UpdateBackButton();
		}
		else if (pageBook.PagesCount > 1)
		{
			pageBook.RemovePage(pageBook.PagesCount - 1);
		}
	}

	/// <summary>
	/// Rebuilds the pages, then toggles between the grid and the editor bound to the tapped row.
	/// </summary>
	private void OnOrderRowActivated(object sender, Gtk.ButtonPressEventArgs args)
	{
		OrderListViewItem focusedItem = orderList.FocusedItem;
		if (focusedItem == null)
		{
			return;
		}
		ResetPages();
		if (pageBook.Visible)
		{
			pageBook.Visible = false;
			detailEditor.Bind(session, (RestaurantOrderDetail)focusedItem.Detail);
			detailEditor.Visible = true;
		}
		else
		{
			pageBook.Visible = true;
			detailEditor.Visible = false;
		}
		UpdateBackButton();
	}

	/// <summary>
	/// Quantity edits refresh the list with the detail kept in focus and re-check that detail's
	/// weight.
	/// </summary>
	private void OnDetailQuantityChanged(object sender, EventArgs e)
	{
		KioskController.NotifyActivity();
		RefreshOrderView(session.GetOrder(), detailEditor.GetOrderDetail());
		ValidateWeight(detailEditor.GetOrderDetail());
	}

	/// <summary>
	/// Removes the focused row, returns to the grid and re-checks the whole order's weight.
	/// </summary>
	private void OnDetailCleared(object sender, EventArgs e)
	{
		KioskController.NotifyActivity();
		RestaurantOrder order = session.GetOrder();
		order.RemoveDetail(orderList.FocusedRow, true);
		RefreshOrderView(order, null);
		pageBook.Visible = true;
		detailEditor.Visible = false;
		UpdateBackButton();
		ValidateTotalWeight();
	}

	/// <summary>
	/// The debouncer is set to null after disposal so the worker threads' null-conditional calls
	/// skip it. Devices and threads are released after base disposal.
	/// </summary>
	public override void Dispose()
	{
		refreshDebounce.Dispose();
		refreshDebounce = null;
		base.Dispose();
		ReleaseDevices();
	}

	/// <summary>
	/// Connects the validation scale in the background when validation is enabled with a positive
	/// scale id and no scale is connected yet. The device must be found by that id and pass
	/// IsWeightMeasurementMissing. scaleReady is set on every path out, so waiting checks go on.
	/// </summary>
	private void ConnectValidationScale()
	{
		long? scaleId = settings.ValidationScaleId;
		if (!settings.EnableWeightValidation || !scaleId.HasValue || scaleId <= 0 || validationScale != null)
		{
			scaleReady.Set();
			return;
		}
		Warehouse.Business.Entities.Device device = Warehouse.Business.Entities.Device.GetAll().FirstOrDefault((Warehouse.Business.Entities.Device d) => d.Id == settings.ValidationScaleId && KioskSettings.IsWeightMeasurementMissing(d));
		if (device == null)
		{
			scaleReady.Set();
			return;
		}
		DataHelper.FireAndForget(delegate
		{
			bool retry;
			do
			{
				retry = false;
				try
				{
					try
					{
						validationScale = (IElectronicScaleController)BusinessDomain.DeviceManager.ConnectDevice(device);
					}
					catch (SocketException innerException)
					{
						// Socket failures are wrapped as hardware errors, so the device manager's
						// retry prompt handles them too.
						throw new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56748317), HardwareErrorSeverity.Error), innerException);
					}
				}
				catch (HardwareErrorException ex)
				{
					if (BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.Any).Retry)
					{
						retry = true;
					}
				}
			}
			while (retry);
			scaleReady.Set();
		});
	}

	/// <summary>
	/// Refuses while an auto-weigh is pending or a weight check is running, naming the line under
	/// check when there is one.
	/// </summary>
	private bool CanAddItems()
	{
		if (isAutoWeighing)
		{
			using (new TranslationContext(session.GetLanguage()))
			{
				ShowMessage(Translator.GetString(StringDecoder.Decode(-56747800)), RoundedMessage.MessageType.Stop, null, 10);
			}
			return false;
		}
		if (!isValidatingWeight)
		{
			return true;
		}
		using (new TranslationContext(session.GetLanguage()))
		{
			if (validatedDetail != null)
			{
				ShowMessage(string.Format(Translator.GetString(StringDecoder.Decode(-56747823)), validatedDetail.ItemName), RoundedMessage.MessageType.Stop, null, 10);
			}
			else
			{
				ShowMessage(Translator.GetString(StringDecoder.Decode(-56747765)), RoundedMessage.MessageType.Stop, null, 10);
			}
		}
		return false;
	}

	/// <summary>
	/// Points the validation thread at one detail and wakes it.
	/// </summary>
	private void ValidateWeight(RestaurantOrderDetail detail)
	{
		EnsureWeightValidationThread();
		validatedDetail = detail;
		validationSignal.Set();
	}

	/// <summary>
	/// Asks the validation thread to check the whole order.
	/// </summary>
	private void ValidateTotalWeight()
	{
		EnsureWeightValidationThread();
		validatedDetail = null;
		validationSignal.Set();
	}

	/// <summary>
	/// Starts the validation loop once. Each wake-up marks validation as running, warns on the
	/// detail if there is one, and re-checks every 100 ms until the weight matches;
	/// EndWeightValidation then resets the signal so the thread sleeps again. A stop request breaks
	/// the loop.
	/// </summary>
	private void EnsureWeightValidationThread()
	{
		if (weightValidationThread != null)
		{
			return;
		}
		stopWeightValidation = false;
		weightValidationThread = new Thread((ThreadStart)delegate
		{
			while (true)
			{
				validationSignal.WaitOne();
				if (stopWeightValidation)
				{
					break;
				}
				if (!isValidatingWeight)
				{
					isValidatingWeight = true;
					if (validatedDetail != null)
					{
						using (new TranslationContext(session.GetLanguage()))
						{
							orderList.WarnDetailStart(validatedDetail, Translator.GetString(StringDecoder.Decode(-56747696)), 1000);
						}
					}
					refreshDebounce?.Signal();
				}
				bool isValid = (validatedDetail != null) ? CheckDetailWeight(validatedDetail) : CheckTotalWeight();
				if (isValid)
				{
					EndWeightValidation();
					continue;
				}
				Thread.Sleep(100);
			}
		});
		weightValidationThread.Start();
	}

	/// <summary>
	/// Clears the running state and the line warning, refreshes the buttons, resets the signal and
	/// hides any status message.
	/// </summary>
	private void EndWeightValidation()
	{
		KioskController.NotifyActivity();
		isValidatingWeight = false;
		orderList.WarnDetailStop();
		refreshDebounce?.Signal();
		validationSignal.Reset();
		if (statusMessage?.Visible ?? false)
		{
			statusMessage.Visible = false;
		}
	}

	/// <summary>
	/// The stored weight is per unit for normal items and the total for auto-weighed ones. For
	/// example, 3 units at 0.2 weigh 0.6, while an auto-weighed line counts its stored value once.
	/// </summary>
	private static double GetDetailWeight(RestaurantOrderDetail detail)
	{
		double weight = detail.GetDoublePropertyValue(StringDecoder.Decode(-56694580)).GetValueOrDefault();
		if (!(detail.Item?.IsAutoWeighing ?? false))
		{
			return detail.Quantity * weight;
		}
		return weight;
	}

	/// <summary>
	/// Compares the sum of the stored line weights with the scale reading, retrying reads while the
	/// hardware error answer says so. With no scale it accepts at once.
	/// </summary>
	private bool CheckTotalWeight()
	{
		scaleReady.WaitOne();
		if (validationScale == null)
		{
			return true;
		}
		double expectedWeight = session.GetOrder().Details.Sum((RestaurantOrderDetail detail) => GetDetailWeight(detail));
		HardwareErrorResponse response = default(HardwareErrorResponse);
		double measuredWeight = 0.0;
		do
		{
			response.Retry = false;
			try
			{
				measuredWeight = BusinessDomain.DeviceManager.GetWeightFromElectronicScale(validationScale, scaleLock, 0.0, null);
			}
			catch (HardwareErrorException ex)
			{
				response = BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.Any);
				if (!response.Retry)
				{
					return false;
				}
			}
		}
		while (response.Retry);
		return Number.IsEqualTo(expectedWeight, measuredWeight);
	}

	/// <summary>
	/// Gets the line's weight as the reading minus the other lines' stored weights and compares it
	/// with the expected weight, within the property's tolerance, or within 1 for auto-weighed
	/// items. For example, others 0.5, reading 0.8 and 2 units at 0.15 give 0.3 against 0.3; the
	/// match stores 0.15 per unit.
	/// </summary>
	private bool CheckDetailWeight(RestaurantOrderDetail detail)
	{
		scaleReady.WaitOne();
		if (validationScale == null)
		{
			return true;
		}
		// A line whose item has no variant for its measure unit never passes, so validation keeps
		// waiting.
		Item item = detail.Item?.GetForMeasurementUnit(detail.MUnitName);
		if (item == null)
		{
			return false;
		}
		ItemWeightProperty weightProperty = item.Properties.OfType<ItemWeightProperty>().FirstOrDefault();
		double otherWeight = session.GetOrder().Details.Where((RestaurantOrderDetail d) => !ReferenceEquals(d, detail)).Sum((RestaurantOrderDetail d) => GetDetailWeight(d));
		double measuredWeight = 0.0;
		HardwareErrorResponse response = default(HardwareErrorResponse);
		do
		{
			response.Retry = false;
			try
			{
				measuredWeight = BusinessDomain.DeviceManager.GetWeightFromElectronicScale(validationScale, scaleLock, 0.0, null);
			}
			catch (HardwareErrorException ex)
			{
				response = BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.Any);
				if (!response.Retry)
				{
					return false;
				}
			}
		}
		while (response.Retry);
		if (weightProperty != null)
		{
			double expectedWeight = item.IsAutoWeighing ? detail.Quantity : detail.Quantity * weightProperty.Weight;
			double difference = measuredWeight - otherWeight;
			if (Number.IsSimilarTo(expectedWeight, difference, item.IsAutoWeighing ? 1 : weightProperty.Tolerance))
			{
				detail.SetPropertyValue(StringDecoder.Decode(-56694580), new double?(item.IsAutoWeighing ? difference : (difference / detail.Quantity)));
				return true;
			}
		}
		else
		{
			double difference = measuredWeight - otherWeight;
			// With no known item weight, the profile either refuses the sale or accepts any increase
			// above its minimal weight as this detail's weight. The per-unit value is then recorded.
			if (settings.AcceptItemsWithoutWeight && difference > settings.MinimalAcceptedItemWeight)
			{
				detail.SetPropertyValue(StringDecoder.Decode(-56694580), new double?(item.IsAutoWeighing ? difference : (difference / detail.Quantity)));
				if (!item.IsAutoWeighing)
				{
					detail.SetPropertyValue(StringDecoder.Decode(-56694580), new long?(item.Id));
					weightLearner.EnqueueItem(item.Id);
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hands the detail to the auto-weigh thread, starting it if needed, and blocks new items until
	/// a weight is read.
	/// </summary>
	private void StartAutoWeighing(RestaurantOrderDetail detail)
	{
		EnsureAutoWeighThread();
		autoWeighDetail = detail;
		isAutoWeighing = true;
		autoWeighSignal.Set();
	}

	/// <summary>
	/// Called from the worker when the line disappears from the order; it clears the pending state
	/// and the warning.
	/// </summary>
	private void CancelAutoWeighing()
	{
		autoWeighDetail = null;
		isAutoWeighing = false;
		autoWeighSignal.Reset();
		orderList.WarnDetailStop();
	}

	private void EnsureAutoWeighThread()
	{
		if (autoWeighThread == null)
		{
			stopAutoWeigh = false;
			autoWeighThread = new Thread(AutoWeighLoop);
			autoWeighThread.Start();
		}
	}

	/// <summary>
	/// Waits for a signal, warns on the line, then polls the scale every 200 ms with the line's
	/// price until it reads a positive weight, which becomes both the quantity and the maximum.
	/// Read errors are ignored and polling goes on. Polling stops on a stop request or when the
	/// line is removed.
	/// </summary>
	private void AutoWeighLoop()
	{
		while (true)
		{
			autoWeighSignal.WaitOne();
			if (stopAutoWeigh)
			{
				break;
			}
			RestaurantOrderDetail detail = autoWeighDetail;
			if (detail != null)
			{
				using (new TranslationContext(session.GetLanguage()))
				{
					orderList.WarnDetailStart(detail, Translator.GetString(StringDecoder.Decode(-56747800)), 1000);
				}
			}
			while (detail != null && Number.IsZero(detail.Quantity))
			{
				if (stopAutoWeigh)
				{
					break;
				}
				if (!session.GetOrder().Details.Contains(detail))
				{
					CancelAutoWeighing();
					break;
				}
				double weight = 0.0;
				try
				{
					weight = BusinessDomain.DeviceManager.GetWeightFromElectronicScale(detail.PriceOut, null);
				}
				catch (HardwareErrorException)
				{
				}
				if (weight > 0.0)
				{
					detail.Quantity = weight;
					detail.MaxQuantity = weight;
					isAutoWeighing = false;
					autoWeighDetail = null;
					orderList.WarnDetailStop();
					refreshDebounce?.Signal();
					KioskController.NotifyActivity();
					if (statusMessage?.Visible ?? false)
					{
						statusMessage.Visible = false;
					}
					break;
				}
				Thread.Sleep(200);
			}
			autoWeighSignal.Reset();
		}
	}

	/// <summary>
	/// Waits for the connection attempt while still pumping UI events, disconnects the scale and
	/// stops both worker threads by setting their stop flag before waking them, so each loop sees
	/// the flag and exits before Join returns.
	/// </summary>
	private void ReleaseDevices()
	{
		while (!scaleReady.WaitOne(100))
		{
			ComponentHelper.ProcessUIEvents();
		}
		if (validationScale != null)
		{
			BusinessDomain.DeviceManager.DisconnectDevice(validationScale);
		}
		validationScale = null;
		if (weightValidationThread != null)
		{
			stopWeightValidation = true;
			validationSignal.Set();
			weightValidationThread.Join();
			weightValidationThread = null;
		}
		if (autoWeighThread != null)
		{
			stopAutoWeigh = true;
			autoWeighSignal.Set();
			autoWeighThread.Join();
			autoWeighThread = null;
		}
		weightLearner.Dispose();
	}

	/// <summary>
	/// The impersonated user is cleared before AttachHandlers, which does nothing while an admin is
	/// impersonated; then the customer pages and buttons are rebuilt.
	/// </summary>
	private void OnLogoutConfirmed(object sender, EventArgs e)
	{
		session.ChangeImpersonatedUser(null);
		AttachHandlers();
		ResetPages();
		ArrangeBottomButtons();
	}

	/// <summary>
	/// Adds a button to the current status message; hiding the message releases the waiting payment
	/// prompt.
	/// </summary>
	private void ShowPromptButton(Func<string> buttonText, ManualResetEvent waitHandle)
	{
		using (new TranslationContext(session.GetLanguage()))
		{
			statusMessage.SetButtonText(buttonText?.Invoke());
		}
		statusMessage.AddHiddenHandler(delegate
		{
			waitHandle.Set();
		});
		statusMessage.SetButtonVisible(true);
	}

	/// <summary>
	/// Saves the new font size and applies it to the order list and, if it exists, the details
	/// dialog.
	/// </summary>
	private void OnFontSizeChanged(object sender, EventArgs e)
	{
		settings.FontSize = ((Slider)sender).CurrentValue;
		settings.CommitChanges();
		orderList.FontSize = settings.FontSize;
		if (orderDetailsDialog != null)
		{
			orderDetailsDialog.SetFontSize(settings.FontSize);
		}
	}

	private void OnOrderDetailsConfirmed(object sender, EventArgs e)
	{
		FinishOrderAsync();
	}

	private void OnOrderDetailsCancelled(object sender, EventArgs e)
	{
		isFinishing = false;
		refreshDebounce?.ExecuteNow();
	}

	private void OnOrderDetailsHidden(object sender, EventArgs e)
	{
		isFinishing = false;
		refreshDebounce?.ExecuteNow();
	}

	private void OnOrderItemsChanged(object sender, EventArgs e)
	{
		UpdateOrderDetailsTotal();
	}

	/// <summary>
	/// Entry point of the background finish: returns go to FinishReturn, order-only profiles store
	/// the order, and everything else becomes a sale. The finally block always re-enables finishing
	/// and refreshes at once.
	/// </summary>
	private void FinishOrder()
	{
		try
		{
			if (operationType == OperationType.Return || operationType == OperationType.CreditNote)
			{
				FinishReturn();
				return;
			}
			if (settings.FinishOperationAs == KioskFinishing.Order)
			{
				StoreOrder();
				return;
			}
			FinishSale();
		}
		finally
		{
			isFinishing = false;
			refreshDebounce?.ExecuteNow();
		}
	}

	/// <summary>
	/// Declining advances leaves IsCompleted false, so the full total is charged.
	/// </summary>
	private void OnAdvancesDeclined(object sender, EventArgs e)
	{
		AskForPaymentConfirmation();
	}

	/// <summary>
	/// Releases the finish task blocked in WaitUntilReady, either to continue with the sale or, on
	/// cancel, to abandon it.
	/// </summary>
	private void OnPaymentConfirmed(object sender, EventArgs e)
	{
		session.SignalReady(true);
	}

	private void OnPaymentCancelled(object sender, EventArgs e)
	{
		session.SignalReady(false);
	}

	/// <summary>
	/// Only a hidden completed message ends the order: it wakes the weight learner and raises
	/// orderClosed.
	/// </summary>
	private void OnStatusMessageHidden(object sender, EventArgs e)
	{
		if (statusMessage.GetMessageType() == RoundedMessage.MessageType.Completed)
		{
			weightLearner.NotifyWorker();
			orderClosed?.Invoke(sender, e);
		}
	}
}
