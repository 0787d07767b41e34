/*
 * Edits one booking profile in a GTK page. The constructor loads a Glade layout, fills the widgets
 * from the profile and wires their handlers. Save validates the name, then writes the widget
 * values back and commits them. The billing-interval combo and the arrival/departure check are
 * chained: the combo handler may disable the check and force it on, and the check handler enables
 * or disables the two time entries. A separate VBox, returned by GetContentWidget, shows a note
 * and the profile name. Removal is left to DeleteRequested subscribers.
 */
using Glade;
using System;
using Gtk;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;

internal sealed class BookingProfilePage : EventBox
{
	[WidgetAttribute] private Gtk.Table tblBookingProfilePageRoot;
	[WidgetAttribute] private Gtk.Label lblProfileName;
	[WidgetAttribute] private Gtk.Entry txtProfileName;
	[WidgetAttribute] private Gtk.Button btnRemoveProfile;
	[WidgetAttribute] private Gtk.Label lblGeneral;
	[WidgetAttribute] private Gtk.Label lblSingleLocationName;
	[WidgetAttribute] private Gtk.Alignment algSingleLocationName;
	[WidgetAttribute] private Gtk.Label lblPluralLocationName;
	[WidgetAttribute] private Gtk.Alignment algPluralLocationName;
	[WidgetAttribute] private Gtk.Label lblBillingInterval;
	[WidgetAttribute] private Gtk.ComboBox cboBillingInterval;
	[WidgetAttribute] private Gtk.CheckButton chkEnableArrivalAndDepartureTimes;
	[WidgetAttribute] private Gtk.Label lblDefaultArrivalTime;
	[WidgetAttribute] private Gtk.Entry txtDefaultArrivalTime;
	[WidgetAttribute] private Gtk.Label lblDefaultDepartureTime;
	[WidgetAttribute] private Gtk.Entry txtDefaultDepartureTime;
	[WidgetAttribute] private Gtk.CheckButton chkEnableNumberOfAdults;
	[WidgetAttribute] private Gtk.CheckButton chkEnableNumberOfChildren;
	[WidgetAttribute] private Gtk.Button btnLocationTypes;
	[WidgetAttribute] private Gtk.Button btnRateTypes;
	[WidgetAttribute] private Gtk.Button btnRateAdjustments;
	[WidgetAttribute] private Gtk.Button btnPackages;
	[WidgetAttribute] private Gtk.Button btnDeposits;
	[WidgetAttribute] private Gtk.Button btnMeals;

	/// <summary>
	/// These labels live in bookingProfilePageXamarinGroup, not in the Glade table, so they only
	/// appear where a caller places GetContentWidget().
	/// </summary>
	private readonly Label lblBookingProfilePageHelpText, lblBookingProfilePageXamarinToggleInfo;
	private readonly VBox bookingProfilePageXamarinGroup;
	private readonly BookingProfile bookingProfile;
	/// <summary>
	/// Opaque integer stored for callers through GetTag/SetTag; the page never reads it.
	/// </summary>
	private int tag;

	public BookingProfilePage(BookingProfile bookingProfile)
	{
		this.bookingProfile = bookingProfile;

		// Must run before any [WidgetAttribute] field is used, since every line below reads those
		// fields.
		ComponentHelper.LoadLocalGlade(this, "BookingProfilePageXamarin", "tblBookingProfilePageRoot");

		Add(tblBookingProfilePageRoot);

		bookingProfilePageXamarinGroup = new VBox();
		lblBookingProfilePageHelpText = new Label();
		bookingProfilePageXamarinGroup.PackStart(lblBookingProfilePageHelpText);
		// A 100×1 empty label that acts as a fixed-width spacer between the note and the name
		// label.
		bookingProfilePageXamarinGroup.PackStart(new Label { WidthRequest = 100, HeightRequest = 1 }, false, false, 0);
		lblBookingProfilePageXamarinToggleInfo = new Label();
		bookingProfilePageXamarinGroup.PackStart(lblBookingProfilePageXamarinToggleInfo);
		bookingProfilePageXamarinGroup.ShowAll();
		// ShowAll just made the help label visible, so this call has to come after it to hide and
		// clear the note again.
		SetHintVisible(false);

		lblProfileName.SetText(Translator.GetString("Profile name:"));
		btnRemoveProfile.SetChildLabelText(Translator.GetString("Remove profile"));

		lblGeneral.SetText(Translator.GetString("General"));
		txtProfileName.Text = bookingProfile.Name ?? string.Empty;
		txtProfileName.Changed += OnValueChanged;
		// Called once by hand so the name label shows the loaded name, or the placeholder, before
		// any edit.
		OnValueChanged(null, null);

		lblSingleLocationName.SetText(Translator.GetString("Location name (single)"));
		lblPluralLocationName.SetText(Translator.GetString("Location name (plural)"));
		algSingleLocationName.Add(new RenameableField(new PangoStyle { Text = bookingProfile.LocationSingleName, Bold = true }).SetData("Plural", false).SetOnClick(RenameableField_OnClick));
		algPluralLocationName.Add(new RenameableField(new PangoStyle { Text = bookingProfile.LocationPluralName, Bold = true }).SetData("Plural", true).SetOnClick(RenameableField_OnClick));

		lblBillingInterval.SetText(Translator.GetString("Billing interval:"));
		cboBillingInterval.Load(BookingProfile.GetAllBillingIntervals(), "Key", "Value", bookingProfile.BillingInterval);
		cboBillingInterval.Changed += OnCboBillingIntervalChanged;
		// Run once so the check's sensitivity matches the loaded interval; Toggled is not wired
		// yet, so this cannot reach the time entries.
		OnCboBillingIntervalChanged(null, null);
		chkEnableArrivalAndDepartureTimes.Label = Translator.GetString("Arrival and departure times");
		// For a non-daily interval the check is now insensitive, so it stays on whatever the
		// stored flag says; only Daily honours the stored value.
		chkEnableArrivalAndDepartureTimes.Active = bookingProfile.EnableArrivalAndDepartureTimes || !chkEnableArrivalAndDepartureTimes.Sensitive;
		chkEnableArrivalAndDepartureTimes.Toggled += OnCheckArrivalAndDepartureToggled;
		// Toggled was attached after Active was set, so this explicit call is what sets the time
		// entries' initial sensitivity.
		OnCheckArrivalAndDepartureToggled(null, null);
		lblDefaultArrivalTime.SetText(Translator.GetString("Default arrival time:"));
		txtDefaultArrivalTime.Text = bookingProfile.DefaultArrivalTime;
		lblDefaultDepartureTime.SetText(Translator.GetString("Default departure time:"));
		txtDefaultDepartureTime.Text = bookingProfile.DefaultDepartureTime;
		chkEnableNumberOfAdults.Label = Translator.GetString("Ask for number of adult guests");
		chkEnableNumberOfAdults.Active = bookingProfile.EnableNumberOfAdults;
		chkEnableNumberOfChildren.Label = Translator.GetString("Ask for number of child guests");
		chkEnableNumberOfChildren.Active = bookingProfile.EnableNumberOfChildren;

		// The location-types button label depends on the profile's singular location name, so it
		// is set here rather than with the other buttons.
		LoadLocalizations();

		btnLocationTypes.Clicked += LocationTypesButton_Clicked;
		btnRateTypes.SetChildLabelText(Translator.GetString("Rate Types"));
		btnRateTypes.Clicked += RateTypesButton_Clicked;
		btnRateAdjustments.SetChildLabelText(Translator.GetString("Rate Adjustments"));
		btnRateAdjustments.Clicked += RateAdjustmentsButton_Clicked;
		btnPackages.SetChildLabelText(Translator.GetString("Packages"));
		btnPackages.Clicked += PackagesButton_Clicked;
		btnDeposits.SetChildLabelText(Translator.GetString("Deposits"));
		btnDeposits.Clicked += DepositsButton_Clicked;
		btnMeals.SetChildLabelText(Translator.GetString("Meals"));
		btnMeals.Clicked += delegate
		{
			using MealSettingsDialog dialog = new(bookingProfile);
			dialog.Run();
		};
		btnRemoveProfile.Clicked += BtnRemoveProfile_Clicked;
	}

	/// <summary>
	/// Kept private; outside code subscribes only through AddDeleteRequested/RemoveDeleteRequested.
	/// </summary>
	private event EventHandler DeleteRequested;

	public void AddDeleteRequested(EventHandler handler)
	{
		DeleteRequested += handler;
	}

	public void RemoveDeleteRequested(EventHandler handler)
	{
		DeleteRequested -= handler;
	}

	public int GetTag()
	{
		return tag;
	}

	public void SetTag(int value)
	{
		tag = value;
	}

	public Widget GetContentWidget()
	{
		return bookingProfilePageXamarinGroup;
	}

	public BookingProfile GetBookingProfile()
	{
		return bookingProfile;
	}

	/// <summary>
	/// When shown, the note is rendered as small markup; when hidden, its text is also cleared.
	/// </summary>
	public void SetHintVisible(bool visible)
	{
		lblBookingProfilePageHelpText.Visible = visible;
		if (visible)
		{
			lblBookingProfilePageHelpText.Markup = new PangoStyle
			{
				Text = Translator.GetString("Note:", "Xamarin"),
				Size = PangoStyle.TextSize.Small
			};
		}
		else
			lblBookingProfilePageHelpText.Text = string.Empty;
	}

	/// <summary>
	/// Must be re-run whenever LocationSingleName changes, which the rename handler does for the
	/// singular field.
	/// </summary>
	private void LoadLocalizations()
	{
		btnLocationTypes.SetChildLabelText(string.Format(Translator.GetString("Edit {0} types", "BookingProfileSettingsPage"), bookingProfile.LocationSingleName).ToFirstUpper(), false);
	}

	/// <summary>
	/// Also called with null arguments from the constructor, so it reads the entry directly rather
	/// than the sender. Blank or whitespace-only text shows an italic placeholder instead of the
	/// name.
	/// </summary>
	[GLib.ConnectBefore]
	private void OnValueChanged(object sender, EventArgs e)
	{
		lblBookingProfilePageXamarinToggleInfo.SetMarkup(!string.IsNullOrWhiteSpace(txtProfileName.Text) ?
			new PangoStyle() { Text = txtProfileName.Text, Size = PangoStyle.TextSize.XLarge, Bold = true }
			: new PangoStyle() { Text = Translator.GetString("<profile name>", null), Size = PangoStyle.TextSize.XLarge, Italic = true });
	}

	private void RenameableField_OnClick(object sender, EventArgs e)
	{
		RenameableField rf = (RenameableField)sender;
		// The "Plural" flag was attached to each field in the constructor and decides which of the
		// two names this click edits.
		bool isPlural = (bool)rf.Data["Plural"];
		using MessageEntry dialog = new(string.Format(Translator.GetString("Custom name to be used in place of {0}:"), isPlural ? bookingProfile.LocationPluralDefaultName : bookingProfile.LocationSingleDefaultName), "SpecifyLocationName", Translator.GetString("Enter a name."));
		// The prompt names the default, while the entry is prefilled with the current custom name;
		// any response other than OK leaves the profile untouched.
		dialog.Text = isPlural ? bookingProfile.LocationPluralCustomName : bookingProfile.LocationSingleCustomName;
		if (dialog.Run() != ResponseType.Ok)
			return;

		if (isPlural)
		{
			bookingProfile.LocationPluralName = dialog.Text;
			rf.Markup = new PangoStyle() { Text = bookingProfile.LocationPluralName, Bold = true };
		}
		else
		{
			bookingProfile.LocationSingleName = dialog.Text;
			rf.Markup = new PangoStyle() { Text = bookingProfile.LocationSingleName, Bold = true };
			// Only the singular branch refreshes the button label, because LoadLocalizations uses
			// only the singular name.
			LoadLocalizations();
		}
	}

	/// <summary>
	/// Only Daily leaves the check user-editable. Any other interval disables it and sets it
	/// active; once Toggled is wired, that change re-enables the time entries.
	/// </summary>
	private void OnCboBillingIntervalChanged(object sender, EventArgs e)
	{
		if ((BillingInterval)cboBillingInterval.GetSelectedValue() == BillingInterval.Daily)
			chkEnableArrivalAndDepartureTimes.Sensitive = true;
		else
		{
			chkEnableArrivalAndDepartureTimes.Sensitive = false;
			chkEnableArrivalAndDepartureTimes.Active = true;
		}
	}

	private void OnCheckArrivalAndDepartureToggled(object sender, EventArgs e)
	{
		if (chkEnableArrivalAndDepartureTimes.Active)
		{
			txtDefaultArrivalTime.Sensitive = true;
			txtDefaultDepartureTime.Sensitive = true;
		}
		else
		{
			txtDefaultArrivalTime.Sensitive = false;
			txtDefaultDepartureTime.Sensitive = false;
		}
	}

	/// <summary>
	/// A blank name shows an error, focuses the entry and returns false without changing the
	/// profile. Otherwise every widget value is copied first and CommitChanges runs last.
	/// </summary>
	public bool Save()
	{
		if (string.IsNullOrWhiteSpace(txtProfileName.Text))
		{
			MessageError.ShowDialog("Invalid data", ErrorSeverity.Normal, null, MessageButtons.Ok);
			txtProfileName.GrabFocus();
			return false;
		}

		bookingProfile.Name = txtProfileName.Text;
		bookingProfile.BillingInterval = (BillingInterval)cboBillingInterval.GetSelectedValue();
		bookingProfile.EnableArrivalAndDepartureTimes = chkEnableArrivalAndDepartureTimes.Active;
		TimeSpan timeValue;
		// Each time entry is parsed with GetTimeValue and re-formatted with GetFormattedTime, so
		// the profile stores the formatted value rather than the raw typed text.
		timeValue = BusinessDomain.GetTimeValue(txtDefaultArrivalTime.Text);
		bookingProfile.DefaultArrivalTime = BusinessDomain.GetFormattedTime(timeValue);
		timeValue = BusinessDomain.GetTimeValue(txtDefaultDepartureTime.Text);
		bookingProfile.DefaultDepartureTime = BusinessDomain.GetFormattedTime(timeValue);
		bookingProfile.EnableNumberOfAdults = chkEnableNumberOfAdults.Active;
		bookingProfile.EnableNumberOfChildren = chkEnableNumberOfChildren.Active;
		bookingProfile.CommitChanges();
		return true;
	}

	/// <summary>
	/// Opens the requested section by simulating a click on its button, so the same handler and
	/// dialog run as for a user click; unlisted modes do nothing.
	/// </summary>
	public void ActivateSection(BookingProfilesDialog.DialogStartMode menu)
	{
		switch (menu)
		{
			case BookingProfilesDialog.DialogStartMode.LocationTypes:
				btnLocationTypes.Click();
				break;
			case BookingProfilesDialog.DialogStartMode.RateTypes:
				btnRateTypes.Click();
				break;
			case BookingProfilesDialog.DialogStartMode.RateAdjustments:
				btnRateAdjustments.Click();
				break;
			case BookingProfilesDialog.DialogStartMode.Packages:
				btnPackages.Click();
				break;
			case BookingProfilesDialog.DialogStartMode.Deposits:
				btnDeposits.Click();
				break;
			case BookingProfilesDialog.DialogStartMode.Meals:
				btnMeals.Click();
				break;
			default:
				break;
		}
	}

	private void LocationTypesButton_Clicked(object sender, EventArgs e)
	{
		using LocationTypesDialog f = new(bookingProfile);
		f.Run();
	}

	private void RateTypesButton_Clicked(object sender, EventArgs e)
	{
		using RateTypeEditor f = new(bookingProfile);
		f.Run();
	}

	private void RateAdjustmentsButton_Clicked(object sender, EventArgs e)
	{
		using PriceRuleFilterDialog f = new(null);
		f.Run();
	}

	private void PackagesButton_Clicked(object sender, EventArgs e)
	{
		using PackageSettingsChooser f = new(bookingProfile);
		f.Run();
	}

	private void DepositsButton_Clicked(object sender, EventArgs e)
	{
		using DepositSettingsDialog f = new(bookingProfile);
		f.Run();
	}

	/// <summary>
	/// The page deletes nothing itself; it only raises DeleteRequested with itself as sender.
	/// </summary>
	private void BtnRemoveProfile_Clicked(object sender, EventArgs e)
	{
		DeleteRequested?.Invoke(this, EventArgs.Empty);
	}
}
