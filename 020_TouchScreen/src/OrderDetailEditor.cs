/*
 * Shows one restaurant order line on a touch kiosk: the item name, the quantity with decrease,
 * increase and remove buttons, and one grid of toggle buttons for each modifier class. Bind
 * attaches an order session and a detail, rebuilds the modifier buttons only when the item
 * changes, and restores their pressed state from the detail's Note. Quantity buttons go through
 * SetQuantity, which rounds the value, reapplies price rules, checks availability and carries the
 * change down to combo parts. Modifier toggles enforce each class's selection limit and write the
 * active button texts back to Note. Listeners learn of changes through five subscribable events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pango;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;
using Alignment = Pango.Alignment;
using Enum = System.Enum;
using Item = Warehouse.Business.Entities.Item;
using Task = System.Threading.Tasks.Task;
using Number = Warehouse.Data.Number;
using RestaurantOrder = Warehouse.Business.Operations.RestaurantOrder;

internal sealed class OrderDetailEditor : CustomDrawableContainer
{
	/// <summary>
	/// The three header buttons are created once here and reused for every detail later bound; only
	/// the modifier buttons are rebuilt.
	/// </summary>
	public OrderDetailEditor(object parent, KioskSettings kioskSettings) : base(parent, null, null)
	{
		settings = kioskSettings;
		decreaseButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = kioskSettings.GetButtonTheme(),
			Markup = new PangoStyle
			{
				Bold = true,
				Text = StringDecoder.Decode(-56720598)
			}
		}.OnPressed(OnDecreasePressed);
		increaseButton = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = kioskSettings.GetButtonTheme(),
			Markup = new PangoStyle
			{
				Bold = true,
				Text = StringDecoder.Decode(-56721162)
			}
		}.OnPressed(OnIncreasePressed);
		// The remove button gets a translated caption, while the decrease and increase buttons use
		// bold glyph markup.
		removeButton = new CustomDrawButton(this, Translator.GetString(StringDecoder.Decode(-56746951)), null, -1, true)
		{
			Theme = kioskSettings.GetButtonTheme()
		}.OnPressed(OnRemovePressed);
	}

	public RestaurantOrderDetail GetOrderDetail()
	{
		return orderDetail;
	}

	/// <summary>
	/// Adds a handler with a lock-free compare-and-swap loop: if another thread replaced the
	/// delegate between the read and the exchange, CompareExchange returns a different value and
	/// the combine is retried against it. Every Add/Remove pair below uses the same pattern.
	/// </summary>
	public void AddQuantityChanged(EventHandler value)
	{
		EventHandler eventHandler = quantityChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref quantityChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Delegate.Remove on a handler that was never added leaves the list unchanged, so the loop
	/// still ends after one pass.
	/// </summary>
	public void RemoveQuantityChanged(EventHandler value)
	{
		EventHandler eventHandler = quantityChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref quantityChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void AddModifiersChanged(EventHandler value)
	{
		EventHandler eventHandler = modifiersChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref modifiersChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveModifiersChanged(EventHandler value)
	{
		EventHandler eventHandler = modifiersChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref modifiersChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void AddItemCleared(EventHandler value)
	{
		EventHandler eventHandler = itemCleared;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref itemCleared, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveItemCleared(EventHandler value)
	{
		EventHandler eventHandler = itemCleared;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref itemCleared, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void AddSelectionRequired(EventHandler value)
	{
		EventHandler eventHandler = selectionRequired;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref selectionRequired, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveSelectionRequired(EventHandler value)
	{
		EventHandler eventHandler = selectionRequired;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref selectionRequired, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void AddMessageRaised(EventHandler<MessageEventArgs> value)
	{
		EventHandler<MessageEventArgs> eventHandler = messageRaised;
		EventHandler<MessageEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<MessageEventArgs> value2 = (EventHandler<MessageEventArgs>)Delegate.Combine(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref messageRaised, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveMessageRaised(EventHandler<MessageEventArgs> value)
	{
		EventHandler<MessageEventArgs> eventHandler = messageRaised;
		EventHandler<MessageEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<MessageEventArgs> value2 = (EventHandler<MessageEventArgs>)Delegate.Remove(eventHandler2, value);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref messageRaised, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Lays out the header row and the modifier grid by cutting strips off the allocation from the
	/// top and from the right.
	/// </summary>
	protected override void RecalculateWindowSizes(CustomDrawContext cr)
	{
		recalculateWindowSizesRequested = false;
		// Row height scales with the parent height, 50 units per 768: a parent of 1536 gives 100,
		// and with no parent layout the fallback of 768 gives 50.
		var rowHeight = ((parentLayoutBase?.Allocation.Height) ?? 768) * 50 / 768;
		RectangleD rectangleD = base.Allocation;
		// From the right the header row takes: remove button (two rows wide) and a 5 gap, increase
		// button (one row), 5 gap, quantity text (two rows), then optionally a 5 gap and the
		// decrease button; the rest is the item name.
		RectangleD headerRow = rectangleD.CutFromTop(rowHeight);
		if (removeButton.Visible)
		{
			removeButton.Allocation = headerRow.CutFromRight(rowHeight * 2);
			headerRow.CutFromRight(5.0);
		}
		increaseButton.Allocation = headerRow.CutFromRight(rowHeight);
		headerRow.CutFromRight(5.0);
		quantityArea = headerRow.CutFromRight(rowHeight * 2);
		if (decreaseButton.Visible)
		{
			headerRow.CutFromRight(5.0);
			decreaseButton.Allocation = headerRow.CutFromRight(rowHeight);
		}
		itemNameArea = headerRow;
		// Each modifier group gets a 40-high divider strip, then rows of four equal cells with 5
		// gaps between them and between rows.
		foreach (ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>> objectsContainer in modifierGroups)
		{
			objectsContainer.Value3.Allocation = rectangleD.CutFromTop(40.0);
			List<CustomDrawToggleButton> value = objectsContainer.Value4;
			// Example: 6 buttons fill a first row with 4 cells, then indices 4 and 5 go into a
			// second row and its last two cells stay empty.
			for (var i = 0; i < value.Count; i += 4)
			{
				if (i > 0)
				{
					rectangleD.CutFromTop(5.0);
				}
				RectangleD[] rowCells = rectangleD.CutFromTop(rowHeight).SplitHorizontally(4, 5.0, null, null);
				for (var j = 0; j < 4; j++)
				{
					var index = i + j;
					if (index >= value.Count)
					{
						break;
					}
					value[index].Allocation = rowCells[j];
				}
			}
		}
	}

	public override void OnDraw(CustomDrawContext cr)
	{
		if (!Visible)
		{
			return;
		}
		// Layout is computed lazily on the first draw after QueueRecalculateWindowSizes, so Bind
		// can change button visibility without laying out twice.
		if (recalculateWindowSizesRequested)
		{
			RecalculateWindowSizes(cr);
		}
		increaseButton.OnDraw(cr);
		decreaseButton.OnDraw(cr);
		removeButton.OnDraw(cr);
		var text = new PangoStyle
		{
			Text = orderDetail.Quantity + StringDecoder.Decode(-56719620) + orderDetail.MUnitName
		};
		textSizeCache.MaxExactSize = 21f;
		// The quantity text is sized to fit the quantity area, then drawn centered in both
		// directions using the measured size.
		SizeI sizeI = textSizeCache.FitExactSizeMarkup(cr.Layout, text, (int)quantityArea.Width, (int)quantityArea.Height,
			EllipsizeMode.None);
		cr.Layout.Ellipsize = EllipsizeMode.None;
		cr.Layout.Alignment = Alignment.Center;
		cr.Layout.Width = (int)(sizeI.Width * Scale.PangoScale);
		cr.Layout.SetMarkup(text);
		// The quantity text borrows the button theme's foreground color so it matches the buttons
		// beside it.
		cr.SetColor(removeButton.Theme.FgColor);
		cr.MoveTo(quantityArea.X + (quantityArea.Width - sizeI.Width) / 2.0, quantityArea.Y + (quantityArea.Height - sizeI.Height) / 2.0);
		cr.ShowLayout();
		text = new PangoStyle
		{
			Text = orderDetail.ItemName
		};
		// The item name is left-aligned and vertically centered; the layout ellipsizes at the end
		// if the text is still wider than its area.
		sizeI = textSizeCache.FitExactSizeMarkup(cr.Layout, text, ((int)itemNameArea.Width), ((int)itemNameArea.Height), EllipsizeMode.None);
		cr.Layout.Ellipsize = EllipsizeMode.End;
		cr.Layout.Alignment = Alignment.Left;
		cr.Layout.Width = (int)(sizeI.Width * Scale.PangoScale);
		cr.Layout.SetMarkup(text);
		cr.MoveTo(itemNameArea.X, itemNameArea.Y + (itemNameArea.Height - sizeI.Height) / 2.0);
		cr.ShowLayout();
		foreach (ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>
			objectsContainer in modifierGroups)
		{
			objectsContainer.Value3.OnDraw(cr);
			foreach (CustomDrawToggleButton customDrawToggleButton in objectsContainer.Value4)
			{
				customDrawToggleButton.OnDraw(cr);
			}
		}
	}

	private void OnDecreasePressed(CustomDrawButton cr)
	{
		if (orderDetail == null)
		{
			return;
		}
		// Quantity never goes below zero; pressing decrease at 0 calls SetQuantity(0) again.
		var quantity = Math.Max(orderDetail.Quantity - 1.0, 0.0);
		SetQuantity(quantity);
	}

	private void OnIncreasePressed(CustomDrawButton cr)
	{
		if (orderDetail == null)
		{
			return;
		}
		KioskFinishingLicense license = KioskFinishingLicense.GetInstance();
		// Without an active kiosk finishing license, increase is refused once the quantity is
		// already 2 or more: going from 1 to 2 is allowed, going from 2 to 3 shows a hardware
		// error instead.
		if ((license == null || license.Status != LicenseConsumerStatus.Active) && orderDetail.Quantity >= 2.0)
		{
			using (var translationContext = new TranslationContext(session.GetLanguage()))
			{
				BusinessDomain.DeviceManager.HandleHardwareError(
					new HardwareErrorException(
						new ErrorState("Quantity has to be 1 for the fiscal device", HardwareErrorSeverity.Error),
						null), MessageButtons.OK);
				return;
			}
		}
		double newQuantity = orderDetail.Quantity + 1.0;
		SetQuantity(newQuantity);
	}

	private void OnRemovePressed(CustomDrawButton cr)
	{
		// Users without access may only remove a line whose quantity is already zero.
		if (orderDetail.Quantity > 0.0 && !session.HasAccessOrDefault())
		{
			return;
		}
		SetQuantity(0.0);
		// A detail with a positive DetailId is treated as already stored and raises
		// selectionRequired; otherwise itemCleared is raised.
		if (orderDetail.DetailId > 0L)
		{
			selectionRequired?.Invoke(this, EventArgs.Empty);
			return;
		}
		itemCleared?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Sets the quantity on the given detail, or on the bound detail when none is passed; does
	/// nothing if both are null.
	/// </summary>
	private void SetQuantity(double quantity, RestaurantOrderDetail restaurantOrderDetail = null)
	{
		RestaurantOrderDetail targetDetail = restaurantOrderDetail;
		if (targetDetail == null)
		{
			targetDetail = orderDetail;
		}
		if (targetDetail == null)
		{
			return;
		}
		// The comparison uses the unrounded value, so price rules are reapplied only when the
		// requested quantity really changes, while the availability check and quantityChanged
		// happen on every call.
		var quantityDiffers = !Number.IsEqualTo(targetDetail.Quantity, quantity);
		targetDetail.Quantity = Quantity.Round(quantity);
		if (quantityDiffers)
			targetDetail.ApplyPriceRules(PriceRule.GetAll(session.GetOrder()), session.GetOrder(), session.GetPartner().PriceGroup,
			    session.GetLocation().PriceGroup);
		CheckAvailability(targetDetail);
		quantityChanged?.Invoke(this, EventArgs.Empty);
		// Only a combo head (ComboId set, ComboSetId not positive) pushes its quantity to its
		// parts; parts have ComboSetId above zero and stop here, which ends the recursion after
		// one level.
		if (targetDetail.ComboId == 0L)
		{
			return;
		}
		if (targetDetail.ComboSetId > 0L)
		{
			return;
		}
		// Parts whose quantity is already zero are skipped, so a part set to zero is not brought
		// back by a later change to the head.
		foreach (RestaurantOrderDetail comboPart in session.GetOrder().Details.Where(delegate(RestaurantOrderDetail item)
		         {
			         return item.ComboId == targetDetail.ComboId && item.ComboSetId > 0L &&
			                !Number.IsZero(item.Quantity);
		         }))
		{
			SetQuantity(quantity, comboPart);
		}
	}

	private void CheckAvailability(RestaurantOrderDetail restaurantOrderDetail)
	{
		RestaurantOrder restaurantOrder = session.GetOrder();
		// Disabling buttons for unavailable items applies only when the add-in setting asks for it
		// and auto production is not allowed for this item.
		restaurantOrderDetail.CheckForInsufficiency(restaurantOrder, Warehouse.TouchScreen.Entity.GetRootLocation(restaurantOrder.LocationId),
			TouchScreenConfig.Addin.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction &&
			!restaurantOrderDetail.CheckAutoProduceItemAllowed(), true, false);
	}

	/// <summary>
	/// Disposes the old dividers and buttons, unhooking Toggled first, then builds one group per
	/// modifier class of the bound detail.
	/// </summary>
	private void RebuildModifiers()
	{
		foreach (CustomDrawDivider customDrawDivider in from x in modifierGroups
			select x.Value3)
		{
			customDrawDivider.Dispose();
		}
		foreach (CustomDrawToggleButton customDrawToggleButton in from container in modifierGroups
			from x in container.Value4
			select x)
		{
			customDrawToggleButton.Toggled -= OnModifierToggled;
			customDrawToggleButton.Dispose();
		}
		modifierGroups.Clear();
		foreach (ItemsTag itemsTag in orderDetail.GetAllModifierClasses())
		{
			List<Item> modifiers = orderDetail.GetModifiers(itemsTag.Id);
			var groupDivider = new CustomDrawDivider(this)
			{
				Theme = settings.GetButtonTheme(),
				IsHorizontal = true
			};
			List<CustomDrawToggleButton> list = new List<CustomDrawToggleButton>();
			var buttonIndex = 0;
			foreach (Item item in modifiers)
			{
				var name = LocalizationSet.Cache.GetForEntity<Item>(item.Id)
					           ?.GetLocalizedPropertyValue(item, () => item.Name, session.GetLanguage()) ??
				           item.Name;
				// The button's column and row come from its position in the class: index 5 gives
				// column 1, row 1.
				CustomDrawToggleButton modifierButton = new CustomDrawToggleButton(this, name, buttonIndex % 4,
					buttonIndex / 4)
				{
					Theme = settings.GetButtonTheme()
				};
				modifierButton.Toggled += OnModifierToggled;
				list.Add(modifierButton);
				buttonIndex++;
			}
			modifierGroups.Add(new ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>(
				itemsTag, modifiers, groupDivider, list));
		}

		// Remembering the item id lets Bind skip this rebuild while the same item stays bound.
		modifiersItemId = orderDetail.ItemId;
	}

	private void OnModifierToggled(object cr, EventArgs e)
	{
		// Limits apply only when a button is switched on; switching one off just falls through to
		// the Note update.
		if (((CustomDrawToggleButton)cr).Active)
		{
			ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>
				objectsContainer = modifierGroups.FirstOrDefault(delegate(
					ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>> x)
				{
					return x.Value4.Contains(cr);
				});
			if (objectsContainer != null)
			{
				ItemsTag value = objectsContainer.Value1;
				if (value != null && value.MaxSelected != null)
				{
					int activeCount = objectsContainer.Value4.Count(delegate(CustomDrawToggleButton x) { return x.Active; });
					double maxSelected = objectsContainer.Value1.MaxSelected.Value;
					// Over the limit: a limit of 1 acts like radio buttons and clears the others,
					// while any larger limit shows a warning and undoes this toggle before Note is
					// touched.
					if (maxSelected < activeCount)
					{
						if (Number.IsEqualTo(maxSelected, 1.0))
						{
							foreach (CustomDrawToggleButton customDrawToggleButton in objectsContainer.Value4)
							{
								if (customDrawToggleButton != cr)
								{
									customDrawToggleButton.Active = false;
								}
							}
						}
						else
						{
							messageRaised?.Invoke(this, new MessageEventArgs(string.Format(
								Translator.GetString("Cannot select more than {0} items"), maxSelected), ErrorSeverity.Warning));
							((CustomDrawToggleButton)cr).Active = false;
							return;
						}
					}
					else if (Number.IsEqualTo(maxSelected, activeCount) && Number.IsEqualTo(maxSelected, 1.0) &&
					         modifierGroups.Count((ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>
						         x) => x.Value1 != null) == 1)
					{
						selectionRequired?.Invoke(this, EventArgs.Empty);
					}
				}
			}
		}

		// Note becomes the texts of all active buttons joined by commas, in group and button
		// order, e.g. "Cheese,Bacon".
		orderDetail.Note = string.Join(",", from button in modifierGroups.SelectMany(
			    (ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>
				    container) => container.Value4.Where(delegate(CustomDrawToggleButton x) { return x.Active; }))
			select button.Text);
		modifiersChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Rebuilds button states from Note: everything is cleared first, then each comma-separated,
	/// trimmed part activates the first button with the same text.
	/// </summary>
	private void RestoreModifierSelection()
	{
		// The note is read before the buttons are cleared, so any change to Note during the loops
		// does not alter the list being parsed.
		string note = orderDetail.Note;
		foreach (CustomDrawToggleButton customDrawToggleButton in from container in modifierGroups
			from x in container.Value4
			select x)
		{
			customDrawToggleButton.Active = false;
		}
		if (note == null)
		{
			return;
		}
		foreach (string part in note.Trim().Split(','))
		{
			// Blank parts such as the one between two adjacent commas are ignored; a text shared
			// by two buttons only activates the first one found.
			if (!string.IsNullOrWhiteSpace(part))
			{
				foreach (CustomDrawToggleButton modifierButton in modifierGroups
					.SelectMany(delegate(ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>> x) { return x.Value4; }))
				{
					if (modifierButton.Text == part.Trim())
					{
						modifierButton.Active = true;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Must be called before any button press or draw, since those use session and orderDetail.
	/// </summary>
	public void Bind(OrderSession orderSession, RestaurantOrderDetail restaurantOrderDetail)
	{
		session = orderSession;
		orderDetail = restaurantOrderDetail;
		// Decrease and remove are shown only to users with access; hiding them changes the header
		// layout, which is why sizes are recalculated at the end.
		decreaseButton.Visible = orderSession.HasAccessOrDefault();
		decreaseButton.Sensitive = restaurantOrderDetail != null;
		increaseButton.Sensitive = restaurantOrderDetail != null;
		removeButton.Visible = orderSession.HasAccessOrDefault();
		removeButton.Sensitive = restaurantOrderDetail != null;
		// modifiersItemId is null before the first rebuild, so the first Bind always builds the
		// modifier buttons.
		if (modifiersItemId != orderDetail.ItemId)
		{
			RebuildModifiers();
		}
		RestoreModifierSelection();
		QueueRecalculateWindowSizes(false);
	}

	private readonly KioskSettings settings;

	private readonly PangoTextSizeMeasurementCache textSizeCache = new PangoTextSizeMeasurementCache();

	private readonly CustomDrawButton decreaseButton;

	private readonly CustomDrawButton increaseButton;

	private readonly CustomDrawButton removeButton;

	private OrderSession session;

	private RectangleD itemNameArea;

	private RectangleD quantityArea;

	private RestaurantOrderDetail orderDetail;

	private EventHandler quantityChanged;

	private EventHandler modifiersChanged;

	private EventHandler itemCleared;

	private EventHandler selectionRequired;

	private EventHandler<MessageEventArgs> messageRaised;

	/// <summary>
	/// One entry per modifier class: Value1 is the class tag, Value2 its modifier items, Value3 the
	/// divider above the group, Value4 the toggle buttons in the same order as the items.
	/// </summary>
	private readonly List<
			ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>>
		modifierGroups = new List<ObjectsContainer<ItemsTag, List<Item>, CustomDrawDivider, List<CustomDrawToggleButton>>>();

	private long? modifiersItemId;
}
