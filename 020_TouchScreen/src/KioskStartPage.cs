/*
 * Provides the kiosk start page of the work book. It loads its layout, shows whether the current
 * kiosk settings profile is valid, and lets the user start the kiosk or open the settings dialog.
 * RefreshStatus stores that validity in settingsValid, which both enables the start button and
 * decides whether construction starts the kiosk at once. LicenseLimitationWarning runs on
 * construction and after settings are saved, and it shows its error dialog only until a flag in
 * KioskConfiguration is set. Escape requests closing the page, and a close request flushes the
 * kiosk entity cache and stops the kiosk.
 */
using System;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;

internal sealed class KioskStartPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	[Glade.Widget]
	private Gtk.HBox hboKioskRoot;
	[Glade.Widget]
	private Gtk.Alignment algMessage;
	[Glade.Widget]
	private Gtk.Button btnStart;
	[Glade.Widget]
	private Gtk.Button btnSettings;

	/// <summary>
	/// Result of the last RefreshStatus call; LocalInitialize reads it to decide whether to start
	/// the kiosk automatically.
	/// </summary>
	private bool settingsValid;
	private WrapLabel labelLowMessage;
	private string pageTitle;

	public KioskStartPage()
	{
		LocalInitialize();
	}

	public override string PageDescription 
	{
		get { return StringDecoder.Decode(-56695916); }
	}

	public bool AlwaysAllowAdd
	{
		get { return false; }
	}

	private void LocalInitialize()
	{
		// Fill main glade objects.
		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-56746320), StringDecoder.Decode(-56746265));
		Add(hboKioskRoot);

		// InitializeLabels must run before RefreshStatus, because RefreshStatus writes markup into
		// the labelLowMessage created there.
		InitializeLabels();
		RefreshStatus();

		// The settings button is hidden unless the logged-in user holds the access right checked
		// here; the start button stays visible either way.
		btnSettings.Visible = BusinessDomain.LoggedInUser.HasAccess(StringDecoder.Decode(-56746252));
		btnSettings.Clicked += btnSettings_Clicked;
		btnStart.Clicked += btnStart_Clicked;

		// The same Escape handler is attached both to the page's outer key event and to the root
		// box's key event, so Escape is handled from either source.
		OuterKeyPressed += KioskStartPage_OuterKeyPressed;
		hboKioskRoot.KeyPressEvent += KioskStartPage_OuterKeyPressed;

		// When the license warning is shown now, the automatic start is skipped; otherwise valid
		// settings start the kiosk immediately, as if the start button had been pressed.
		if (LicenseLimitationWarning())
			return;

		if (settingsValid)
			btnStart_Clicked(null, EventArgs.Empty);
	}

	/// <summary>
	/// Shows the license limitation warning once if the kiosk license is not valid.
	/// </summary>
	/// <returns>True if the warning was shown.</returns>
	private bool LicenseLimitationWarning()
	{
		KioskFinishingLicense license = KioskFinishingLicense.GetInstance();
		if (license != null && license.Status == LicenseConsumerStatus.Valid)
			return false;

		// Once the flag is set, later calls return false without showing anything, even while the
		// license stays invalid.
		if (KioskConfiguration.LicenseLimitationWarningDisplayed)
			return false;

		LicenseManager.ShowErrorDialog(Translator.GetString(StringDecoder.Decode(-56746287)));
		KioskConfiguration.LicenseLimitationWarningDisplayed = true;
		return true;
	}

	private void InitializeLabels()
	{
		pageTitle = Translator.GetString(StringDecoder.Decode(-56695916));

		// Initialize Label of low message label.

		labelLowMessage = new WrapLabel
			                  {
				                  HorizontalAlignment = HorizontalAlignment.Center,
				                  VerticalAlignment = VerticalAlignment.Center
			                  };
		labelLowMessage.Show();
		algMessage.Add(labelLowMessage);

		btnStart.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56746137)), false);
		btnSettings.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56691282)), false);
	}

	private void RefreshStatus()
	{
		settingsValid = KioskSettings.GetCurrentProfile().IsValid();
		btnStart.Sensitive = settingsValid;

		PangoStyle style;
		if (!settingsValid)
			style = new PangoStyle
				{
					Bold = true,
					Color = Colors.Red,
					ExactSize = 26f,
					Text = Translator.GetString(StringDecoder.Decode(-56746114))
				};
		else
			style = new PangoStyle
				{
					Bold = true,
					Color = Colors.Green,
					ExactSize = 26f,
					Text = Translator.GetString(StringDecoder.Decode(-56746064))
				};

		// The string cast turns the style into Pango markup: bold red text at size 26 for invalid
		// settings, bold green text at size 26 for valid ones.
		labelLowMessage.Markup = (string) style;
	}

	private void btnSettings_Clicked(object sender, EventArgs e)
	{
		// The kiosk is stopped before the dialog opens and is not restarted here; a dialog closed
		// without Ok returns without refreshing the status.
		KioskController.Stop2();
		using (SettingsDialog2 dialog = new SettingsDialog2())
		{
			if (dialog.Run() != Gtk.ResponseType.Ok)
				return;
		}

		RefreshStatus();
		LicenseLimitationWarning();
	}

	private void btnStart_Clicked(object sender, EventArgs e)
	{
		KioskController.Start();
	}

	[GLib.ConnectBefore]
	private void KioskStartPage_OuterKeyPressed(object o, Gtk.KeyPressEventArgs args)
	{
		if (args.Event.Key == Gdk.Key.Escape)
			RequestClose();
	}

	public override void OnPageAdding()
	{
		// Opening the page is refused with WorkPageAddException when the user lacks the required
		// access; otherwise adding proceeds through OnPageAddingFinish.
		if (!BusinessDomain.LoggedInUser.HasAccess(StringDecoder.Decode(-56746095)))
			throw new WorkPageAddException(Translator.GetString(StringDecoder.Decode(-56746010)));

		OnPageAddingFinish();
	}

	protected override void OnPageCloseRequested(object sender, Warehouse.Component.WorkBook.WorkBookPageCloseArgs args)
	{
		KioskSettings.FlushEntityCache();
		KioskController.Stop2();
	}

	public override ViewProfile ViewProfile
	{
		get
		{
            var profile = ViewProfile.GetByName(StringDecoder.Decode(-56695916));
            // When no profile with this name is found, a new one with tabs hidden is returned
            // instead.
            if(profile == null)
            {
                profile = new ViewProfile { Name = StringDecoder.Decode(-56695916) };
                profile.ShowTabs = false;
            }
            return profile;
		}
	}

	public override string PageTitle
	{
		get { return pageTitle; }
	}

	#region IOperationSingletonPage Members
	public AutoSavePageState GetCurrentState()
	{
        return new AutoSavePageState { ClassName = "KioskWbpPage" };
	}

	public void SetCurrentState(AutoSavePageState state)
	{
	}
	#endregion
}
