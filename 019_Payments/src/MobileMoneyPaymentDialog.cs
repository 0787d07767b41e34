/*
 * Polls internal log entries every second for mobile money payment messages tagged with the
 * configured token, parses them into PaymentRecord2 entries and shows up to nine of them as
 * buttons in a three-column grid. Entries whose ids are in processedLogs are skipped, and entries
 * at least ten minutes old are deleted from the log. Clicking a payment button stores that record
 * and responds Ok. The manual button becomes sensitive once a per-tick countdown runs out, and it
 * builds a record for the payment's full quantity from text the user enters. Callers read the
 * choice through GetSelectedEntry after the dialog returns.
 */
using Warehouse.Business.EventLog;
using Glade;
using Gtk;
using Table = Gtk.Table;
using VBox = Gtk.VBox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Timer = System.Timers.Timer;

internal sealed class MobileMoneyPaymentDialog : DialogBase
{
	[Widget] private Dialog dlgChooseMobileMoneyPayment;
	#pragma warning disable 649
	[Widget] private Label lblTotalAmount;
	[Widget] private Alignment algMessage;
	[Widget] private Table tblPayments;
	[Widget] private Button btnManual;
	[Widget] private Button btnCancel;
	#pragma warning restore 649

	private readonly PaymentProcessorParametersCollection parameters;
	private readonly Payment payment;
	/// <summary>
	/// Ids of log entries the caller treats as already used; they are filtered out of every search
	/// and never changed here.
	/// </summary>
	private readonly HashSet<long> processedLogs;
	private WrapLabel wlMessage;
	private Timer searchTimer;

	private PaymentRecord2 paymentMessage;
	/// <summary>
	/// The set currently rendered, compared by sequence on each tick to avoid rebuilding the grid;
	/// null until the first render.
	/// </summary>
	private PaymentRecord2[] lastPayments;
	/// <summary>
	/// Decremented once per tick: the first tick shows 10 and the tenth shows 1, so the manual
	/// button turns sensitive on the eleventh tick, about ten seconds after opening.
	/// </summary>
	private int manualButtonCountdown = 10;
	/// <summary>
	/// Each record paired with its time label, so UpdateRemainingTimes can refresh the text without
	/// recreating the buttons.
	/// </summary>
	private readonly List<Tuple<PaymentRecord2, Label>> labels = new List<Tuple<PaymentRecord2, Label>>();

	public MobileMoneyPaymentDialog(PaymentProcessorParametersCollection parameters, Payment payment, HashSet<long> processedLogs)
	{
		this.parameters = parameters;
		this.payment = payment;
		this.processedLogs = processedLogs;
		Initialize();
	}

	public override Dialog DialogControl => dlgChooseMobileMoneyPayment;

	protected override bool SaveDialogSettings => false;

	/// <summary>
	/// Holds the record chosen by a button or by manual entry; stays null if the dialog is
	/// cancelled.
	/// </summary>
	public PaymentRecord2 GetSelectedEntry()
	{
		return paymentMessage;
	}

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "ChooseMobileMoneyPaymentDialog");

		dlgChooseMobileMoneyPayment.Icon = FormHelper.LoadImage("MobileMoney.ico").Pixbuf;
		dlgChooseMobileMoneyPayment.Title = Translator.GetString("Payment");

		wlMessage = new WrapLabel {
			Markup = new PangoStyle {
				Size = PangoStyle.TextSize.Large,
				Text = Translator.GetString("ChooseMobileMoneyPayment")
			},
			HorizontalAlignment = HorizontalAlignment.Center
		};
		wlMessage.Show();
		algMessage.Add(wlMessage);

		lblTotalAmount.SetText(string.Format(Translator.GetString("TotalAmount"), Currency.ToString(payment.Quantity)));

		btnManual.Clicked += BtnManualClicked;
		btnManual.SetChildImage(FormHelper.LoadImage("Manual.png"));
		btnManual.SetChildLabelText(string.Format(Translator.GetString("AddManuallyCountdown", "PresentCancel"), manualButtonCountdown), false);

		btnCancel.Clicked += (_, __) => dlgChooseMobileMoneyPayment.Respond(ResponseType.Cancel);
		btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);

		base.InitializeForm();
		InitializeFormStrings();

		// The timer is created disabled; the first search's UI callback enables it.
		searchTimer = new Timer {
			AutoReset = true,
			Interval = 1 * 1000
		};
		searchTimer.Elapsed += SearchTimer_Tick;
		// Runs the first search at once instead of waiting one interval.
		SearchTimer_Tick(null, null);
	}

	private void SearchTimer_Tick(object _, ElapsedEventArgs __)
	{
		// The timer is disabled while a search runs so ticks cannot overlap, and it is re-enabled
		// only at the end of the UI callback.
		searchTimer.Enabled = false;

		string token = (string) parameters[PaymentProcessorParameters.Token];
		// This local list shadows the lastPayments field, which holds what is already on screen.
		var lastPayments = InternalLogEntry.GetAll("ChooseMobileMoneyPayment" + token)
			.Where(x => !processedLogs.Contains(x.Id))
			.Select(x => new {
				x.Id,
				Match = Regex.Match(x.Message, @"Transakcja ru[ńn]ӣɟӥٿڃٿpencil:" + token + @"(.*)پāʒҥϯ(\d+\/\d+\/\d+ \d+:\d+:\d+)پذʒҥϯ(.*)پشʒҥϯ(.*)پشʒҥϯ(.*)٨")
			})
			.Where(x => x.Match.Success)
			.Select(x => {
				Match match = x.Match;
				double amount;
				// An unparseable amount or date turns the entry into null, and the Where below
				// drops it.
				if(!double.TryParse(match.Groups[1].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
					return null;
				DateTime time;
				// AssumeLocal keeps the parsed time comparable with DateTime.Now in the expiry
				// check and the elapsed-time colouring.
				if(!DateTime.TryParse(match.Groups[2].Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out time))
					return null;
				string number = match.Groups[3].Value;
				string id = match.Groups[4].Value;
				string tel = match.Groups[5].Value;
				return new PaymentRecord2(amount, time, number, id, tel, x.Id);
			})
			.Where(x => x != null)
			.OrderBy(x => x.GetDate())
			.ToList();

		// Iterates backwards so RemoveAt does not shift entries not yet visited. For example, a
		// payment dated 12:00 checked at 12:10:00 gives 12:10, which is not later than now, so it
		// is deleted from the log.
		for(int i = lastPayments.Count - 1; i >= 0; --i)
			if(!(lastPayments[i].GetDate().AddMinutes(10) > DateTime.Now)) {
				InternalLogEntry.Delete(new[] { lastPayments[i].GetSequence() });
				lastPayments.RemoveAt(i);
			}

		// System.Timers.Timer raises Elapsed on a thread-pool thread, so all widget work is
		// marshalled through ComponentHelper.Invoke.
		ComponentHelper.Invoke(() => {
			// The list is sorted oldest first, so Take(9) keeps the nine oldest unexpired payments
			// and fills the grid to at most three by three.
			TryShowPayments(lastPayments.Take(9).ToArray());
			if(manualButtonCountdown > 0) {
				btnManual.SetChildLabelText(string.Format(Translator.GetString("AddManuallyCountdown", "PresentCancel"), manualButtonCountdown), false);
				--manualButtonCountdown;
			} else if(!btnManual.Sensitive) {
				btnManual.Sensitive = true;
				btnManual.SetChildLabelText(Translator.GetString("AddManually", "PresentCancel"), false);
			}
			searchTimer.Enabled = true;
		}, false, false);
	}

	private void TryShowPayments(PaymentRecord2[] payments)
	{
		// The same sequences in the same order only refresh the elapsed-time labels, which leaves
		// the existing buttons and their handlers in place.
		if(lastPayments != null && lastPayments.Length == payments.Length)
			if(lastPayments.Zip(payments, (x, y) => x.GetSequence() == y.GetSequence()).All(x => x)) {
				UpdateRemainingTimes();
				return;
			}

		// The labels are cleared together with the destroyed children so that stale labels are
		// never updated.
		labels.Clear();
		tblPayments.DestroyChildren();
		tblPayments.NColumns = 1;
		tblPayments.NRows = 1;
		if(payments.Length == 0)
			tblPayments.Attach(CreateLoadingWidget(), 0, 1, 0, 1);
		else
			for(uint i = 0; i < payments.Length; i++) {
				// For example, index 4 goes to row 1, column 1, and index 8 to row 2, column 2.
				uint row = i / 3;
				uint col = i % 3;
				tblPayments.Attach(CreatePaymentButton(payments[i]), col, col + 1, row, row + 1);
			}
		tblPayments.ShowAll();

		// Requesting a tiny size lets GTK shrink the window back to what the new content requires.
		dlgChooseMobileMoneyPayment.Resize(10, 10);

		lastPayments = payments;
	}

	private void UpdateRemainingTimes()
	{
		foreach(var label in labels)
			label.Item2.Markup = CreateIntervalMarkup(label.Item1);
	}

	private Widget CreateLoadingWidget()
	{
		var widget = new Alignment(0.5f, 0.5f, 1, 1);
		widget.Add(FormHelper.LoadAnimation("Loading.gif"));
		widget.ShowAll();
		return widget;
	}

	private Button CreatePaymentButton(PaymentRecord2 item)
	{
		var styleAmount = new PangoStyle {
			Bold = true,
			Text = Currency.ToString(item.GetAmount())
		};
		// An exact match shows the amount in XXLarge green, an overpayment in XLarge dark green,
		// and an underpayment in Large with the default colour.
		var difference = item.GetAmount() - payment.Quantity;
		if(Number.IsZero(difference)) {
			styleAmount.Size = PangoStyle.TextSize.XXLarge;
			styleAmount.Color = Colors.Green;
		} else if(difference > 0) {
			styleAmount.Size = PangoStyle.TextSize.XLarge;
			styleAmount.Color = Colors.DarkGreen;
		} else {
			styleAmount.Size = PangoStyle.TextSize.Large;
		}

		var vbox = new VBox { Spacing = 5 };
		vbox.PackStart(new Label {Xalign = 0.5f, Markup = styleAmount});
		var label = new Label {Xalign = 0.5f, Markup = CreateIntervalMarkup(item)};
		vbox.PackStart(label);
		labels.Add(new Tuple<PaymentRecord2, Label>(item, label));

		// These casts expect each Display parameter to hold a bool.
		if((bool) parameters[PaymentProcessorParameters.DisplayNumber])
			vbox.PackStart(new Label {
				Xalign = 0.5f,
				Markup = new PangoStyle {
					Size = PangoStyle.TextSize.Large,
					Bold = true,
					Text = item.GetDescription()
				}
			});

		if((bool) parameters[PaymentProcessorParameters.DisplayId])
			vbox.PackStart(new Label {
				Xalign = 0.5f,
				Markup = new PangoStyle {
					Size = PangoStyle.TextSize.Large,
					Bold = true,
					Text = item.GetCode()
				}
			});

		if((bool) parameters[PaymentProcessorParameters.DisplayTel])
			vbox.PackStart(new WrapLabel {
				HorizontalAlignment = HorizontalAlignment.Center,
				Markup = new PangoStyle {
					Size = PangoStyle.TextSize.Large,
					Text = item.GetReference()
				}
			});

		var button = new Button(vbox) { WidthRequest = 150 };
		// The record travels with the button so that ButtonClicked can recover it.
		button.Data["RegistryEntry"] = item;
		button.Clicked += ButtonClicked;
		button.ShowAll();
		return button;
	}

	private static PangoStyle CreateIntervalMarkup(PaymentRecord2 item)
	{
		TimeSpan span = DateTime.Now - item.GetDate();
		// For example, a payment 45 seconds old is shown in dark orange; one under 20 seconds is
		// dark green, and one at 60 seconds or more is dark red.
		ColorD color = span.TotalSeconds < 20 ? Colors.DarkGreen : span.TotalSeconds < 60 ? Colors.DarkOrange : Colors.DarkRed;
		return new PangoStyle {
			Size = PangoStyle.TextSize.Large,
			Color = color,
			Text = Translator.ToFriendlyTimeAgoString(item.GetDate())
		};
	}

	private void ButtonClicked(object sender, EventArgs e)
	{
		var button = (Widget) sender;
		paymentMessage = (PaymentRecord2) button.Data["RegistryEntry"];
		dlgChooseMobileMoneyPayment.Respond(ResponseType.Ok);
	}

	private void BtnManualClicked(object sender, EventArgs e)
	{
		string text;
		using(var dialog = new MessageEntry(Translator.GetString("AddManually", "PresentCancel"), "MobileMoney.ico", Translator.GetString("Payment"))) {
			dialog.Text = "Manual";
			dialog.Buttons = MessageButtons.Ok | MessageButtons.Cancel;
			if(dialog.Run() != ResponseType.Ok)
				return;
			// Emojis and '|' characters are stripped from the entered text.
			text = Str.Filter(Str.FilterEmojis(dialog.Text), x => x != '|');
		}
		text = string.IsNullOrWhiteSpace(text) ? "Manual" : text;
		// Uses the payment's own quantity, the current time and a sequence of -1, which matches no
		// log entry.
		paymentMessage = new PaymentRecord2(payment.Quantity, DateTime.Now, text, string.Empty, string.Empty, -1);
		dlgChooseMobileMoneyPayment.Respond(ResponseType.Ok);
	}
}
