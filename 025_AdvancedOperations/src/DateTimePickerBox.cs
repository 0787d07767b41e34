/*
 * A Gtk box for picking a date, with an optional time of day. Previous and next buttons move the
 * date by one day and repeat while held down. A date button opens a calendar dialog. Hour and
 * minute combos exist only for hourly-billing profiles that allow arrival and departure times.
 * When they are absent, both combo fields stay null, and the Get/Set methods fall back to the bare
 * selectedDate. Each user action raises the shared changed handler, which callers attach through
 * AddChangedHandler. Any date passed to SetSelectedDate is rounded up to a 10-minute slot.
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

internal sealed class DateTimePickerBox : HBox
{
	private readonly Label dateLabel;
	private readonly ComboBox hourCombo;
	private readonly ComboBox minuteCombo;
	private DateTime selectedDate;
	private EventHandler changed;
	/// <summary>
	/// Combo keys are the hour values 0 to 23, so a combo index equals its hour.
	/// </summary>
	private readonly List<KeyValuePair<int, string>> hours = new List<KeyValuePair<int, string>>();
	/// <summary>
	/// Six ten-minute slots: 0, 10, 20, 30, 40 and 50.
	/// </summary>
	private readonly List<KeyValuePair<int, string>> minutes = new List<KeyValuePair<int, string>>();

	public DateTimePickerBox()
	{
		PangoStyle normalStyle = new PangoStyle { Size = PangoStyle.TextSize.Large };
		PangoStyle boldStyle = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Large };

		Warehouse.Widgets.RepeaterButton previousButton = new Warehouse.Widgets.RepeaterButton();
		Alignment previousAlignment = new Alignment(0f, 0f, 1f, 1f);
		previousAlignment.Child = FormHelper.LoadImage(StringResolver.ResolveString(-1290933228));
		previousAlignment.LeftPadding = 5;
		previousAlignment.RightPadding = 5;
		previousButton.Add(previousAlignment);
		previousButton.RepeatPressed += PreviousButton_RepeatPressed;

		HBox dateBox = new HBox();
		dateBox.PackStart(new Label { Markup = normalStyle.GetMarkup(Translator.GetString(StringResolver.ResolveString(-1290933149), null)) }, true, true, 2);
		dateLabel = new Label { Markup = boldStyle.GetMarkup(StringResolver.ResolveString(-1290933214)) };
		dateBox.PackStart(dateLabel, true, true, 2);
		Button dateButton = new Button(dateBox);
		dateButton.Clicked += (sender, e) =>
		{
			using (ChooseDate dialog = new ChooseDate(selectedDate))
			{
				if (dialog.Run() == ResponseType.Ok)
				{
					// Adds the current time of day to the picked day, so choosing a new day keeps
					// the chosen time.
					SetSelectedDate(dialog.Selection.Add(selectedDate.TimeOfDay));
					changed?.Invoke(this, EventArgs.Empty);
				}
			}
		};

		Warehouse.Widgets.RepeaterButton nextButton = new Warehouse.Widgets.RepeaterButton();
		Alignment nextAlignment = new Alignment(0f, 0f, 1f, 1f);
		nextAlignment.Child = FormHelper.LoadImage(StringResolver.ResolveString(-1290933129));
		nextAlignment.LeftPadding = 5;
		nextAlignment.RightPadding = 5;
		nextButton.Add(nextAlignment);
		nextButton.RepeatPressed += NextButton_RepeatPressed;

		HBox navigationBox = new HBox(false, 2);
		navigationBox.PackStart(previousButton, false, true, 0);
		navigationBox.PackStart(dateButton, false, true, 0);
		navigationBox.PackStart(nextButton, false, true, 0);
		PackStart(navigationBox, false, true, 10);

		BookingProfile profile = BookingProfile.GetCurrent();
		// The combos are created only here. Other profiles get a date-only picker.
		if (profile.BillingInterval == BillingInterval.Hourly && profile.EnableArrivalAndDepartureTimes)
		{
			VBox timeBox = new VBox();
			timeBox.PackStart(new Label { Markup = normalStyle.GetMarkup(Translator.GetString(StringResolver.ResolveString(-1290944393), null)) }, true, true, 2);
			HBox timeCombos = new HBox(false, 2);

			for (int hour = 0; hour < 24; hour++)
			{
				hours.Add(new KeyValuePair<int, string>(hour, hour.ToString()));
			}

			hourCombo = new ComboBox();
			GtkExtensions.Load(hourCombo, hours, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), true);
			hourCombo.Changed += (sender, e) => changed?.Invoke(this, EventArgs.Empty);
			timeCombos.PackStart(hourCombo, true, true, 0);
			timeCombos.PackStart(new Label { Markup = boldStyle.GetMarkup(StringResolver.ResolveString(-1290933153)) }, true, true, 4);

			for (int minute = 0; minute < 60; minute += 10)
			{
				minutes.Add(new KeyValuePair<int, string>(minute, minute.ToString()));
			}

			minuteCombo = new ComboBox();
			GtkExtensions.Load(minuteCombo, minutes, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), true);
			minuteCombo.Changed += MinuteCombo_Changed;
			timeCombos.PackStart(minuteCombo, true, true, 0);

			timeBox.PackStart(timeCombos, true, true, 2);
			PackStart(timeBox, false, true, 10);
		}

		ShowAll();
	}

	public DateTime GetSelectedDate()
	{
		// Builds the result from the date part plus the combo keys. For example, hour index 14 and
		// minute index 3 give 14:30 on the selected day.
		if (hourCombo != null && minuteCombo != null && hourCombo.Active >= 0 && minuteCombo.Active >= 0)
			return selectedDate.Date.AddHours(hours[hourCombo.Active].Key).AddMinutes(minutes[minuteCombo.Active].Key);

		// Also used when a combo has no active item (index -1).
		return selectedDate;
	}

	public void SetSelectedDate(DateTime date)
	{
		GtkExtensions.SetText(dateLabel, BusinessDomain.GetFormattedDate(date));
		if (hourCombo != null && minuteCombo != null)
		{
			int minute = date.Minute;
			// Finds the first slot at or after the minute, which rounds up. For example, 09:23
			// gives index 3, the 30-minute slot.
			int minuteIndex = ArrayExtensions.IndexOf(minutes, m => m.Key >= minute);
			// Minutes 51 to 59 have no slot. They wrap to slot 0 of the next hour, which can also
			// move the date past midnight.
			if (minuteIndex < 0)
			{
				minuteIndex = 0;
				GtkExtensions.SetSelection(minuteCombo, 0);
				date = date.AddHours(1);
			}
			else
			{
				GtkExtensions.SetSelection(minuteCombo, minuteIndex);
			}

			int hour = date.Hour;
			GtkExtensions.SetSelection(hourCombo, ArrayExtensions.IndexOf(hours, h => h.Key == hour));
			// Moves the stored time onto the chosen slot. For 09:23 this adds 7 minutes to reach
			// 09:30. For 09:55 the hour has already become 10:55, and subtracting 55 minutes gives
			// 10:00.
			date = date.AddMinutes(minutes[minuteIndex].Key - minute);
		}

		selectedDate = date;
	}

	public void AddChangedHandler(EventHandler handler)
	{
		changed += handler;
	}

	public void RemoveChangedHandler(EventHandler handler)
	{
		changed -= handler;
	}

	private void PreviousButton_RepeatPressed(object sender, EventArgs e)
	{
		// Reads the combos first, so a time the user just picked carries over to the previous day.
		SetSelectedDate(GetSelectedDate().AddDays(-1));
		changed?.Invoke(this, EventArgs.Empty);
	}

	private void NextButton_RepeatPressed(object sender, EventArgs e)
	{
		SetSelectedDate(GetSelectedDate().AddDays(1));
		changed?.Invoke(this, EventArgs.Empty);
	}

	private void MinuteCombo_Changed(object sender, EventArgs e)
	{
		changed?.Invoke(this, EventArgs.Empty);
	}
}
