/*
 * Builds a GTK panel that shows the dashboard's configured automatic refresh interval, a check box
 * for controlling refresh from this view, and a combo of fixed interval choices in milliseconds.
 * The check box, interval label and combo are enabled only when DashboardConfig.Consumer reports a
 * valid license status; otherwise a wrap label explaining license activation is visible. Toggling
 * the check box enables or disables the interval label and combo. The constructor runs that
 * handler once and fills the current-interval label from DashboardConfig.Addin. Callers push state
 * in with SetAutoRefreshState and SelectInterval and read it back with IsAutoRefreshEnabled and
 * GetSelectedInterval.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;

/// <summary>
/// Automatic refresh settings panel.
/// </summary>
internal sealed class AutoRefreshPanel : Alignment
{
	private readonly Label _currentIntervalLabel;
	private readonly Gtk.CheckButton _addinAutoRefreshCheck;
	private readonly Label _autoRefreshIntervalLabel;
	private readonly ComboBox _autoRefreshIntervalCombo;
	/// <summary>
	/// Shared by every instance and read by the constructor, SelectInterval and
	/// AutoRefreshSelected. The entries are in ascending key order, which the FindIndex lookup in
	/// AutoRefreshSelected depends on to pick the nearest option at or above a configured value.
	/// </summary>
	private static List<KeyValuePair<int, string>> autoRefreshValues = GetTimeValues();

	/// <summary>
	/// Reloads the automatic refresh interval options.
	/// </summary>
	/// <returns>
	/// The interval options.
	/// </returns>
	public static List<KeyValuePair<int, string>> ReloadIntervalOptions()
	{
		// Builds a fresh list so every caption passes through Translator again, stores it in the
		// shared field and returns it. Only code that reads the field afterwards sees the new
		// captions.
		return autoRefreshValues = GetTimeValues();
	}

	private static List<KeyValuePair<int, string>> GetTimeValues()
	{
		// Keys are milliseconds and values are translated captions. For example, 2 * 60000 =
		// 120000 pairs with "2 minutes".
		return new List<KeyValuePair<int, string>>(new KeyValuePair<int, string>[] {
			new KeyValuePair<int, string>(10000, Translator.GetString("10 seconds")),
			new KeyValuePair<int, string>(15000, Translator.GetString("15 seconds")),
			new KeyValuePair<int, string>(30000, Translator.GetString("30 seconds")),
			new KeyValuePair<int, string>(60000, Translator.GetString("1 minute")),

			new KeyValuePair<int, string>(2 * 60000, Translator.GetString("2 minutes")),
			new KeyValuePair<int, string>(3 * 60000, Translator.GetString("3 minutes")),
			new KeyValuePair<int, string>(4 * 60000, Translator.GetString("4 minutes")),
			new KeyValuePair<int, string>(5 * 60000, Translator.GetString("5 minutes")),

			new KeyValuePair<int, string>(10 * 60000, Translator.GetString("10 minutes")),
			new KeyValuePair<int, string>(20 * 60000, Translator.GetString("20 minutes")),
			new KeyValuePair<int, string>(30 * 60000, Translator.GetString("30 minutes")),
			new KeyValuePair<int, string>(40 * 60000, Translator.GetString("40 minutes")),
			new KeyValuePair<int, string>(50 * 60000, Translator.GetString("50 minutes")),
			new KeyValuePair<int, string>(60 * 60000, Translator.GetString("1 hour"))
		});
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="AutoRefreshPanel"/> class.
	/// </summary>
	public AutoRefreshPanel() : base(0.0f, 0.0f, 1.0f, 1.0f)
	{
		var table = new Table(1, 1, false)
		{
			ColumnSpacing = 4,
			RowSpacing = 2
		};

		table.Show();

		Label refreshIntLabel = new Label(Translator.GetString("Automatic refresh interval:"))
		{
			Xalign = 0.0f
		};

		refreshIntLabel.Show();
		table.Attach(refreshIntLabel, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		_currentIntervalLabel = new Label
		{
			Xalign = 0.0f,
			WidthRequest = 120
		};

		_currentIntervalLabel.Show();
		table.Attach(_currentIntervalLabel, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		VBox vbox = new VBox
		{
			HeightRequest = 20
		};
		vbox.Show();
		table.Attach(vbox, 0, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		_addinAutoRefreshCheck = new Gtk.CheckButton()
		{
			Label = Translator.GetString("Control manual refresh from this view "),
		};

		// The null-conditional makes the comparison false when there is no consumer, so the check
		// box starts insensitive in that case.
		_addinAutoRefreshCheck.Sensitive = DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid;
		_addinAutoRefreshCheck.Xalign = 0.0f;
		_addinAutoRefreshCheck.Toggled += new EventHandler(AddinAutoRefreshCheck_Toggled);
		_addinAutoRefreshCheck.Show();
		table.Attach(_addinAutoRefreshCheck, 0, 2, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		_autoRefreshIntervalLabel = new Label(Translator.GetString("Refresh interval:"))
		{
			Sensitive = DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid,
			Xalign = 0.0f
		};

		_autoRefreshIntervalLabel.Show();
		table.Attach(_autoRefreshIntervalLabel, 0, 1, 3, 4, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		_autoRefreshIntervalCombo = new Gtk.ComboBox()
		{
			Sensitive = DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid
		};

		_autoRefreshIntervalCombo.Load(autoRefreshValues, "Key", "Value", addEmpty: true);
		_autoRefreshIntervalCombo.Show();
		table.Attach(_autoRefreshIntervalCombo, 1, 2, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		vbox = new VBox
		{
			HeightRequest = 20
		};
		vbox.Show();
		table.Attach(vbox, 0, 2, 4, 5, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Shown only when the license status is not valid. It is never passed to Show, so the
		// Visible initializer alone decides whether it appears.
		WrapLabel explainLabel = new WrapLabel
		{
			Text = Translator.GetString("To see all available dashboard visualizers, activate your license QuadaLix from the desktop application of Warehouse."
									  + "\r\nEach dashboard visualizer can be used and added to all Kiosks you want configured.")
									  + LicenseManager.GetExpirationNotice(BusinessLicenseConsumer.GetCutoffDate()),

			LimitHeight = true,
			Visible = DashboardConfig.Consumer?.Status != LicenseConsumerStatus.Valid
		};

		table.Attach(explainLabel, 0, 2, 5, 6, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);

		TopPadding = 4;
		LeftPadding = 4;
		RightPadding = 4;
		BottomPadding = 4;
		Add(table);

		// A new check box is inactive, so this call makes the interval label and combo insensitive
		// even with a valid license until the user ticks the check box or SetAutoRefreshState
		// activates it.
		AddinAutoRefreshCheck_Toggled(null, EventArgs.Empty);
		AutoRefreshSelected();
	}

	/// <summary>
	/// Sets whether the automatic refresh is controlled from this view.
	/// </summary>
	/// <param name="enabled">
	/// True to enable it; it stays off without an activated license.
	/// </param>
	public void SetAutoRefreshState(bool enabled)
	{
		// Without a valid license the check box stays inactive whatever enabled is. When Active
		// actually changes, Toggled fires and updates the interval controls' sensitivity.
		_addinAutoRefreshCheck.Active = enabled && DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid;
	}

	/// <summary>
	/// Gets whether the automatic refresh is controlled from this view.
	/// </summary>
	public bool IsAutoRefreshEnabled()
	{
		return _addinAutoRefreshCheck.Active;
	}

	/// <summary>
	/// Gets the selected automatic refresh interval in milliseconds.
	/// </summary>
	public int GetSelectedInterval()
	{
		// The selected combo value is cast to int, giving the interval in milliseconds from the
		// list keys.
		return (int)_autoRefreshIntervalCombo.GetSelectedValue();
	}

	/// <summary>
	/// Selects the automatic refresh interval in milliseconds.
	/// </summary>
	public void SelectInterval(int interval)
	{
		// Reloads the combo from the shared list and passes interval so that the matching key is
		// selected.
		_autoRefreshIntervalCombo.Load(autoRefreshValues, "Key", "Value", interval);
	}

	/// <summary>
	/// When refresh is on, the label shows the caption of the first option whose key is at least
	/// the configured milliseconds. For example, 45000 finds 60000 and shows "1 minute". A value
	/// above 3600000 finds nothing (-1), and AutoRefresh being false also leaves -1; both show the
	/// translated "Off".
	/// </summary>
	private void AutoRefreshSelected()
	{
		int _autoRefreshInterval = -1;

		if(DashboardConfig.Addin.AutoRefresh)
			_autoRefreshInterval = autoRefreshValues.FindIndex(item => item.Key >= DashboardConfig.Addin.AutoRefreshInterval);

		_currentIntervalLabel.Text = _autoRefreshInterval < 0 ? Translator.GetString("Off", "Automatic refresh") : autoRefreshValues[_autoRefreshInterval].Value;
	}

	/// <summary>
	/// Neither parameter is read, which is why the constructor can call this directly with null.
	/// </summary>
	private void AddinAutoRefreshCheck_Toggled(object sender, EventArgs e)
	{
		_autoRefreshIntervalLabel.Sensitive = _addinAutoRefreshCheck.Active;
		_autoRefreshIntervalCombo.Sensitive = _addinAutoRefreshCheck.Active;
	}
}
