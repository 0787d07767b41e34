/*
 * Builds a GTK horizontal strip for a booking: a date button with day arrows, optional hour and
 * minute combos, an optional adult count with arrows, and a message panel. Which optional parts
 * exist is decided once in the constructor from the current BookingProfile; the fields for the
 * parts that are left out stay null. SetSelectedDate and SetAdultCount are the only paths that
 * update both the labels and the stored values, and the handlers route their changes through them.
 * The arrow and combo handlers then raise valueChanged for listeners added through
 * AddValueChanged.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Object = System.Object;

sealed class BookingDateTimePicker: HBox
{
	private readonly Label dateLabel;

	/// <summary>
	/// Pairs of hour value and display text, filled with 0 to 23 only in hourly mode; the combo's
	/// Active index maps straight into this list.
	/// </summary>
	private readonly List<KeyValuePair<Int32, string>> hours;

	/// <summary>
	/// Ten-minute steps 0, 10, 20, 30, 40, 50, added in ascending order; SetSelectedDate relies on
	/// that order to round a minute up.
	/// </summary>
	private readonly List<KeyValuePair<Int32, string>> minutes;

	/// <summary>
	/// Both combos are created only when billing is hourly and arrival and departure times are on;
	/// otherwise they stay null and SetSelectedDate skips time rounding.
	/// </summary>
	private readonly ComboBox hourCombo, minuteCombo;

	/// <summary>
	/// Null unless the profile enables the number of adults, which is why SetAdultCount writes to
	/// it with the null-conditional operator.
	/// </summary>
	private readonly Label adultsLabel;

	private readonly PanelMessage messagePanel = new PanelMessage();

	/// <summary>
	/// Holds default(DateTime), which is DateTime.MinValue, until SetSelectedDate is first called.
	/// </summary>
	private DateTime selectedDate;

	/// <summary>
	/// Starts at 0; every later value passes through SetAdultCount and so lies between 1 and 100.
	/// </summary>
	private Int32 adultCount;

	private EventHandler valueChanged;

	public BookingDateTimePicker()
	{
		hours = new List<KeyValuePair<Int32, string>>();
		minutes = new List<KeyValuePair<Int32, string>>();

		HBox mainHorizontalContainer;
		Int32 i;
		Int32 j;
		PangoStyle secondTextFormat = new PangoStyle
		                {
			                Size = PangoStyle.TextSize.Tiny
		                };
		PangoStyle mainTextFormat = new PangoStyle
		                {
			                Bold = true,
			                Size = PangoStyle.TextSize.Tiny
		                };

		// date

		VBox dateContainer = new VBox();
		dateContainer.PackStart(new Label
		                        {
			                        Markup = secondTextFormat.GetMarkup(Translator.GetString(StringResolver.ResolveString(-1290933161)))
		                        }, true, true, 2);
		dateLabel = new Label
		            {
			            Markup = mainTextFormat.GetMarkup(StringResolver.ResolveString(-1290933214))
		            };
		dateContainer.PackStart(dateLabel, true, true, 2);

		Button dateChooser = new Button(dateContainer);
		dateChooser.Clicked += OnDateButtonClicked;

		VBox moveDayContainer = new VBox(false, 2);
		moveDayContainer.PackStart(CreateArrowButton(StringResolver.ResolveString(-1290932822), OnNextDayPressed), true, true, 0);
		moveDayContainer.PackStart(CreateArrowButton(StringResolver.ResolveString(-1290932809), OnPreviousDayPressed), true, true, 0);

		mainHorizontalContainer = new HBox(false, 2);
		mainHorizontalContainer.PackStart(dateChooser, false, true, 0);
		mainHorizontalContainer.PackStart(moveDayContainer, false, true, 0);

		PackStart(mainHorizontalContainer, false, true, 10);

		// The profile is read once here, so a later profile change does not add or remove the time
		// or adult controls of an existing picker.
		BookingProfile bookingProfile = BookingProfile.GetCurrent();

		// hours and minutes

		if (bookingProfile.BillingInterval == BillingInterval.Hourly &&
		    bookingProfile.EnableArrivalAndDepartureTimes)
		{
			VBox hourContainer = new VBox();
			hourContainer.PackStart(new Label
			                        {
				                        Markup = secondTextFormat.GetMarkup(Translator.GetString(StringResolver.ResolveString(-1290944393)))
			                        }, true, true, 2);

			mainHorizontalContainer = new HBox(false, 2);

			for (i = 0; i < 24; i++)
			{
				hours.Add(new KeyValuePair<Int32, string>(i, i.ToString()));
			}

			hourCombo = new ComboBox();
			hourCombo.Load(hours, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), true);
			hourCombo.Changed += OnTimeChanged;

			mainHorizontalContainer.PackStart(hourCombo, true, true, 0);

			mainHorizontalContainer.PackStart(new Label
			                                  {
				                                  Markup = mainTextFormat.GetMarkup(StringResolver.ResolveString(-1290933153))
			                                  }, true, true, 4);

			// A step of 10 yields exactly six entries, so a time can only be selected to the
			// nearest ten minutes.
			for (j = 0; j < 60; j += 10)
			{
				minutes.Add(new KeyValuePair<Int32, string>(j, j.ToString()));
			}

			minuteCombo = new ComboBox();
			minuteCombo.Load(minutes, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), true);
			minuteCombo.Changed += OnTimeChanged;

			mainHorizontalContainer.PackStart(minuteCombo, true, true, 0);

			hourContainer.PackStart(mainHorizontalContainer, true, true, 2);

			PackStart(hourContainer, false, true, 10);
		}

		if (bookingProfile.EnableNumberOfAdults)
		{
			// adult plusminus

			VBox adultContainer = new VBox();
			adultContainer.PackStart(new Label
			                         {
				                         Markup = secondTextFormat.GetMarkup(Translator.GetString(StringResolver.ResolveString(-1290932834)))
			                         }, true, true, 2);
			adultsLabel = new Label
			              {
				              Markup = mainTextFormat.GetMarkup(StringResolver.ResolveString(-1290933214))
			              };
			adultContainer.PackStart(adultsLabel, true, true, 2);

			Button adultChooser = new Button(adultContainer);
			adultChooser.Clicked += OnAdultsButtonClicked;

			VBox adultChangeContainer = new VBox(false, 2);
			adultChangeContainer.PackStart(CreateArrowButton(StringResolver.ResolveString(-1290932822), OnAdultsIncreased), true, true, 0);
			adultChangeContainer.PackStart(CreateArrowButton(StringResolver.ResolveString(-1290932809), OnAdultsDecreased), true, true, 0);

			HBox adultContainerContainer = new HBox(false, 2);
			adultContainerContainer.PackStart(adultChooser, false, true, 0);
			adultContainerContainer.PackStart(adultChangeContainer, false, true, 0);

			PackStart(adultContainerContainer, false, true, 10);
		}

		// Only the message panel is packed with expand and fill, so it takes up whatever width the
		// fixed-size controls leave.
		PackStart(new Alignment(0, 0, 1, 1)
		          {
			          Child = messagePanel,
			          BottomPadding = 10,
			          TopPadding = 10
		          }, true, true, 2);

		ShowAll();
	}

	/// <summary>
	/// Wraps a padded image in a RepeaterButton and attaches the handler to RepeatPressed rather
	/// than Clicked.
	/// </summary>
	private static Warehouse.Widgets.RepeaterButton CreateArrowButton(String imageName, EventHandler handler)
	{
		Alignment alignment = new Alignment(0, 0, 1, 1);
		alignment.Child = FormHelper.LoadImage(imageName);
		alignment.LeftPadding = 5;
		alignment.RightPadding = 5;

		Warehouse.Widgets.RepeaterButton button = new Warehouse.Widgets.RepeaterButton();
		button.Add(alignment);
		button.RepeatPressed += handler;

		return button;
	}

	public DateTime GetSelectedDate()
	{
		return selectedDate;
	}

	/// <summary>
	/// Rounds the time up to the next ten-minute step when the time combos exist. For 14:23 the
	/// first step at or above 23 is 30, so the combos show 14 and 30 and the stored date becomes
	/// 14:30. For 14:55 no step qualifies, so the minute becomes 0 and an hour is added first,
	/// giving 15:00. Seconds are left untouched here.
	/// </summary>
	public void SetSelectedDate(DateTime date)
	{
		dateLabel.SetText(BusinessDomain.GetFormattedDate(date));

		if (hourCombo != null && minuteCombo != null)
		{
			Int32 minute = date.Minute;
			Int32 minuteIndex = minutes.IndexOf(delegate(KeyValuePair<Int32, string> item) { return item.Key >= minute; });

			if (minuteIndex < 0)
			{
				minuteIndex = 0;
				minuteCombo.SetSelection(0);
				// The hour is added before date.Hour is read below, so the hour combo shows the
				// rolled-over hour, for example 15 for 14:55.
				date = date.AddHours(1);
			}
			else
			{
				minuteCombo.SetSelection(minuteIndex);
			}

			Int32 hour = date.Hour;
			hourCombo.SetSelection(hours.IndexOf(delegate(KeyValuePair<Int32, string> item) { return item.Key == hour; }));
			// Shifts by the gap between the chosen step and the original minute: +7 for 14:23, or
			// 0 - 55 = -55 for 15:55, which gives 15:00.
			date = date.AddMinutes(minutes[minuteIndex].Key - minute);
		}

		selectedDate = date;
	}

	public Int32 GetAdultCount()
	{
		return adultCount;
	}

	/// <summary>
	/// Clamps before storing: 0 or a negative value becomes 1, and 150 becomes 100.
	/// </summary>
	public void SetAdultCount(Int32 count)
	{
		count = Math.Min(count, 100);
		count = Math.Max(count, 1);
		adultsLabel?.SetText(count.ToString());
		adultCount = count;
	}

	public String GetMessage()
	{
		return messagePanel.Text;
	}

	public void SetMessage(String message)
	{
		messagePanel.Text = message;
	}

	public void AddValueChanged(EventHandler handler)
	{
		// Serializes changes to the multicast delegate so that concurrent add and remove calls do
		// not lose handlers.
		lock (this)
		{
			valueChanged += handler;
		}
	}

	public void RemoveValueChanged(EventHandler handler)
	{
		lock (this)
		{
			valueChanged -= handler;
		}
	}

	private void OnDateButtonClicked(Object sender, EventArgs e)
	{
		using (ChooseDate chooseDate = new ChooseDate(selectedDate))
		{
			if (chooseDate.Run() == ResponseType.Ok)
			{
				// The chosen day is combined with the current time of day, and SetSelectedDate
				// then rounds it to a ten-minute step again.
				SetSelectedDate(chooseDate.Selection.Add(selectedDate.TimeOfDay)); //Keep current time
			}
		}
	}

	private void OnNextDayPressed(Object sender, EventArgs e)
	{
		SetSelectedDate(GetSelectedDate().AddDays(1));
		valueChanged?.Invoke(this, EventArgs.Empty);
	}

	private void OnPreviousDayPressed(Object sender, EventArgs e)
	{
		SetSelectedDate(GetSelectedDate().AddDays(-1));
		valueChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Rebuilds the date from its day part plus the two combo keys, which drops any seconds. If
	/// either combo has no selection (Active is -1), the date is kept but listeners are still
	/// notified.
	/// </summary>
	private void OnTimeChanged(Object sender, EventArgs e)
	{
		if (hourCombo.Active >= 0 && minuteCombo.Active >= 0)
			selectedDate = selectedDate.Date.AddHours(hours[hourCombo.Active].Key).AddMinutes(minutes[minuteCombo.Active].Key);
		valueChanged?.Invoke(this, EventArgs.Empty);
	}

	private void OnAdultsButtonClicked(Object sender, EventArgs e)
	{
		// The number entered in the dialog is clamped to 1 through 100 by SetAdultCount.
		using (ChooseNumber chn = new ChooseNumber(null, false))
		{
			if (chn.Run() == ResponseType.Ok)
			{
				this.SetAdultCount(chn.GetInteger());
			}
		}
	}

	private void OnAdultsIncreased(Object sender, EventArgs e)
	{
		var numberOfAdults = this.GetAdultCount();
		this.SetAdultCount(numberOfAdults + 1);
		valueChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// At a count of 1 the clamp keeps the value at 1, but valueChanged is still raised.
	/// </summary>
	private void OnAdultsDecreased(Object sender, EventArgs e)
	{
		var numberOfAdults = this.GetAdultCount();
		this.SetAdultCount(numberOfAdults - 1);
		valueChanged?.Invoke(this, EventArgs.Empty);
	}
}
