/*
 * Touch-screen row for editing a date-time and an order number. Tapping the date button opens a
 * date dialog, and repeater buttons step the day, hour and minute; hour and minute appear in
 * textMonth and textMinute around a colon. Other repeater buttons step the order number, which
 * SetQuantity keeps between 1 and 100. Every change goes through SetSelectedDate or SetQuantity,
 * which store the value and rewrite the markup. Changes from the date button and the repeater
 * buttons raise dateChanged, managed through AddChangedHandler and RemoveChangedHandler, and
 * SetTheme applies one theme to the buttons and texts.
 */
using Warehouse.Business.Geometry;
using System;
using System.Threading;
using Cairo;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw.Themes;

sealed class TouchScreenDateTimeEditor : CustomDrawableContainer
{
	private readonly CustomDrawButton buttonDate;
	private readonly CustomDrawRepeaterButton buttonDayUp;
	private readonly CustomDrawRepeaterButton buttonDayDown;
	private readonly TextMessage textMonth;
	private readonly CustomDrawRepeaterButton buttonHourUp;
	private readonly CustomDrawRepeaterButton buttonHourDown;
	private readonly TextMessage textHour;
	private readonly TextMessage textMinute;
	private readonly CustomDrawRepeaterButton buttonMinuteUp;
	private readonly CustomDrawRepeaterButton buttonMinuteDown;
	private readonly CustomDrawButton buttonOrderNumber;
	private readonly CustomDrawRepeaterButton buttonOrderNumberUp;
	private readonly CustomDrawRepeaterButton buttonOrderNumberDown;
	private readonly RoundedMessage textStatus;

	private readonly PangoStyle formatDate = new PangoStyle {Size = PangoStyle.TextSize.Large};
	private readonly PangoStyle formatDigit = new PangoStyle {Bold = true, Size = PangoStyle.TextSize.Large};

	/// <summary>
	/// date starts as DateTime.MinValue and orderNumber as 0 until the setters are called, so the
	/// order button shows 0 until then.
	/// </summary>
	private DateTime date; private Int32 orderNumber;
	
	private ButtonTheme theme = ButtonTheme.Default;

	/// <summary>Raised when the value from the choose date control changes.</summary>
	private EventHandler dateChanged;

	public TouchScreenDateTimeEditor(object parent) : base(parent)
	{
		Options.IsHorizontal = true;
		Options.Spacing = 2;

		Pixbuf imageUp = FormHelper.LoadImage("chooseDate_up").Pixbuf;
		Pixbuf imageDown = FormHelper.LoadImage("chooseDate_down").Pixbuf;

		buttonDate = new CustomDrawButton(this, null, null, -1, true)
		{
			MarkupVisible = true,
			TextFitType = PangoTextSizeMeasurementCache.TextFitType.Exact,
		};
		buttonDate.Pressed += (o, e) =>
		{
			// The dialog opens on the current date; cancelling returns before anything changes or
			// the event fires.
			using (var dialog = new ChooseDate(this.date))
			{
				if (dialog.Run() != ResponseType.Ok)
					return;
				// The current TimeOfDay is added to Selection, so the hour and minute set with the
				// repeater buttons are reapplied to the picked date.
				SetSelectedDate(dialog.Selection.Add(date.TimeOfDay));
				this.dateChanged?.Invoke(this, EventArgs.Empty);
			}
		};

		CustomDrawableContainer columnDay = new CustomDrawableContainer(this){ Options = { IsVertical = true, Spacing = 2  }};

		buttonDayUp = new CustomDrawRepeaterButton(columnDay, null, resource: imageUp) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing =  {ExpandHeight = true}};
		buttonDayUp.Pressed += (object o, ButtonPressEventArgs e) =>
		{
			SetSelectedDate(GetSelectedDate().AddDays(1));
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		buttonDayDown = new CustomDrawRepeaterButton(columnDay, null, resource: imageDown) {ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonDayDown.Pressed += (object o, ButtonPressEventArgs e) =>
		{
			SetSelectedDate(GetSelectedDate().AddDays(-1));
			dateChanged?.Invoke(this, EventArgs.Empty);
		}; 

		// columnDay is reused for each new column; reassigning the local does not affect the
		// container created before, which was built with this as its parent.
		columnDay = new CustomDrawableContainer(this) {Options = {IsVertical = true, Spacing = 2}, Packing = { PaddingLeft = 13 }};

		buttonHourUp = new CustomDrawRepeaterButton(columnDay, null, resource: imageUp) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonHourUp.Pressed += (o, e) =>
		{
			// Hours and minutes roll into the date: 23:30 plus one hour gives 00:30 of the next
			// day, and UpdateDate refreshes the date button too.
			SetSelectedDate(GetSelectedDate().AddHours(1));
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		buttonHourDown = new CustomDrawRepeaterButton(columnDay, null, resource: imageDown) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonHourDown.Pressed += (o, e) =>
		{
			SetSelectedDate(GetSelectedDate().AddHours(-1));
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		textMonth = new TextMessage(this, null){ FitTextSize = false, Packing = { ExpandHeight = true } };

		textHour = new TextMessage(this, null) {Text = ":", FitTextSize = false};

		textMinute = new TextMessage(this, null){ FitTextSize = false, Packing = { ExpandHeight = true } };

		columnDay = new CustomDrawableContainer(this) { Options = { IsVertical = true, Spacing = 2 } };
		
		buttonMinuteUp = new CustomDrawRepeaterButton(columnDay, null, resource: imageUp) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonMinuteUp.Pressed += (o, e) =>
		{
			SetSelectedDate(GetSelectedDate().AddMinutes(1));
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		buttonMinuteDown = new CustomDrawRepeaterButton(columnDay, null, resource: imageDown) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonMinuteDown.Pressed += (o, e) =>
		{
			SetSelectedDate(GetSelectedDate().AddMinutes(-1));
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		// Must run after buttonDate, textMonth and textMinute exist; UpdateOrderNumber waits until
		// its own button is built below.
		UpdateDate();

		buttonOrderNumber = new CustomDrawButton(this, null, null, -1, true)
		{
			MarkupVisible = true,
			TextFitType = PangoTextSizeMeasurementCache.TextFitType.Exact,
			Packing = { PaddingLeft = 13 }
		};
		// A number typed in the dialog is clamped by SetQuantity, but this path does not raise
		// dateChanged, unlike the up/down buttons.
		buttonOrderNumber.Pressed += delegate {
			using(var dialog = new ChooseNumber(null,false,true,null,null))
				if(dialog.Run() == ResponseType.Ok)
					SetQuantity(dialog.GetInteger());
		};

		columnDay = new CustomDrawableContainer(this) { Options = { IsVertical = true, Spacing = 2 } };
		
		buttonOrderNumberUp = new CustomDrawRepeaterButton(columnDay, null, resource: imageUp) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonOrderNumberUp.Pressed += (o, e) =>
		{
			// At 100 the clamp keeps the value at 100, yet dateChanged is still raised.
			var orderNum = GetQuantity();
			SetQuantity(orderNum +1);
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		buttonOrderNumberDown = new CustomDrawRepeaterButton(columnDay, null, resource: imageDown) { ContentMargins = new MarginsD(5, 5, 0, 0), Packing = { ExpandHeight = true } };
		buttonOrderNumberDown.Pressed += (o, e) =>
		{
			var orderNum = GetQuantity();
			SetQuantity(orderNum - 1);
			dateChanged?.Invoke(this, EventArgs.Empty);
		};

		UpdateOrderNumber();
		
		textStatus = new RoundedMessage(this) { Type = RoundedMessage.MessageType.Hand, Packing = { ExpandWidth = true, PaddingLeft = 13 } };
	}

	public DateTime GetSelectedDate() { return date; }
	public void SetSelectedDate(DateTime value)
	{
		date = value;
		UpdateDate();
	}

	public int GetQuantity() => orderNumber;

	/// <summary>
	/// Clamps to 1..100: 0 becomes 1 and 150 becomes 100; the display is rewritten even when the
	/// value is unchanged.
	/// </summary>
	public void SetQuantity(int value)
	{
		value = Math.Min(value, 100);	// Upper-Bounded
		value = Math.Max(value, 1);		// Lower-Bounded
		orderNumber = value;
		UpdateOrderNumber();
	}

	public string GetCaption() => textStatus.Text;
	public void SetCaption(string value) => textStatus.Text = value;

	public ButtonTheme GetTheme() { return theme; }
	public void SetTheme(ButtonTheme value)
	{
		// Null is rejected before any child changes, so a failed call leaves the old theme
		// everywhere.
		if(value == null) throw new ArgumentNullException("value");
		theme = value;

		buttonDate.Theme = value;
		buttonDayUp.Theme = value;
		buttonDayDown.Theme = value;
		// Text widgets take only the theme's foreground color; textStatus is not themed.
		textMonth.Foreground = value.FgColor;
		buttonHourUp.Theme = value;
		buttonHourDown.Theme = value;
		textHour.Foreground = value.FgColor;
		textMinute.Foreground = value.FgColor;
		buttonMinuteUp.Theme = value;
		buttonMinuteDown.Theme = value;
		buttonOrderNumber.Theme = value;
		buttonOrderNumberUp.Theme = value;
		buttonOrderNumberDown.Theme = value;
		
	}

	/// <summary>
	/// Lock-free add: combines the handler with a snapshot, and CompareExchange installs the result
	/// only if dateChanged still equals that snapshot. Otherwise it returns the newer delegate,
	/// which becomes the snapshot for another try.
	/// </summary>
	public void AddChangedHandler(EventHandler handler)
	{
		EventHandler tmp = dateChanged;
		EventHandler del;
		while(tmp != (del = Interlocked.CompareExchange(ref dateChanged, tmp + handler, tmp))) tmp = del;
	}

	/// <summary>
	/// Same retry loop using delegate removal; removing a handler that is not subscribed leaves the
	/// delegate unchanged.
	/// </summary>
	public void RemoveChangedHandler(EventHandler handler)
	{
		EventHandler tmp = dateChanged;
		EventHandler del;
		while(tmp != (del = Interlocked.CompareExchange(ref dateChanged, tmp - handler, tmp))) tmp = del;
	}

	private void UpdateDate()
	{
		buttonDate.Markup = new PangoStyle(formatDate.GetMarkup(Translator.GetString("Date")) + ": " + formatDigit.GetMarkup(BusinessDomain.GetFormattedDate(date)), false);

		// textMonth shows the hour, zero-padded to two digits, so 7 becomes "07".
		textMonth.Markup = new PangoStyle(formatDigit.GetMarkup(date.Hour.ToString().PadLeft(2, '0')), true);
		textMinute.Markup = new PangoStyle(formatDigit.GetMarkup(date.Minute.ToString().PadLeft(2, '0')),true);
	}

	private void UpdateOrderNumber()
	{
		// Shows "Order #: n", with the label in large text and the number in large bold.
		buttonOrderNumber.Markup = new PangoStyle(formatDate.GetMarkup(Translator.GetString("Order #")) + ": " + formatDigit.GetMarkup(orderNumber.ToString()), false);
	}
}
