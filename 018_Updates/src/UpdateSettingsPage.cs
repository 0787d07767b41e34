/*
 * Provides the updates page of the settings dialog. The constructor loads the page's widgets from
 * a Glade file and adds a wrapping label for the stability explanation. LoadSettings fills the
 * radio buttons and the stability combo from the update configuration, and SaveSettings writes the
 * choices back. The explanation text follows the combo through its Changed handler, which
 * LoadSettings also calls directly, so the label is filled for the initial value.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Settings = Warehouse.Presentation.Dialogs.Settings;
using Warehouse.Updates;
using Mono.Addins;

/// <summary>
/// Page desplegada en al sección de configuraciones
/// </summary>
[Extension("/Warehouse/Presentation/Settings")]
internal sealed class UpdateSettingsPage : Warehouse.Presentation.SettingsPage
{
	#region Components
	[Widget]
	private Table tblUpdaterSetupRoot;
	[Widget]
	private Alignment algMinimumStability;
	[Widget]
	private Label lblMinimumStability;
	[Widget]
	private ComboBox cboMinimumStability;
	[Widget]
	private Alignment algStabilityExplanation;
	/// <summary>
	/// Not marked as a widget, because the constructor creates it in code instead of loading it
	/// from the Glade file.
	/// </summary>
	private WrapLabel lblStabilityExplanation;
	[Widget]
	private Alignment algUpdatesCheck;
	[Widget]
	private RadioButton rbnManually;
	[Widget]
	private RadioButton rbnOnStartup;
	[Widget]
	private RadioButton rbnDownloadOnStartup;
	#endregion

	public UpdateSettingsPage()
	{
		// The [Widget] fields are used right after this call, so it must come first.
		ComponentHelper.LoadLocalGlade(this, "settings-update.glade", "tblUpdaterSetupRoot");
		//
		base.Add(tblUpdaterSetupRoot);
		//
		lblStabilityExplanation = new WrapLabel();
		// Gtk widgets start hidden, so the new label must be shown to appear.
		lblStabilityExplanation.Show();
		algStabilityExplanation.Add(lblStabilityExplanation);
		//
		cboMinimumStability.Changed += OnMinimumStabilityChanged;
	}

	public override string PageTitle
	{
		get { return Translator.GetString("Updates"); }
	}

	public override int Priority
	{
		get { return 60; }
	}

	public override void InitializeStrings(Settings parent)
	{
		lblMinimumStability.SetText(Translator.GetString("Minimum stability:"));
		parent.AddToSearchIndex(algMinimumStability);
		rbnManually.Label = Translator.GetString("Check for _updates manually");
		rbnOnStartup.Label = Translator.GetString("_Notify when there is an update");
		rbnDownloadOnStartup.Label = Translator.GetString("_Automatically download and install the latest update in segundo plano");
		parent.AddToSearchIndex(algUpdatesCheck);
	}

	private void OnMinimumStabilityChanged(object o, EventArgs e)
	{
		string text;
		// The selected value is the integer key loaded in LoadSettings, cast back to ReleaseTypes.
		// Any value outside the three listed levels clears the explanation.
		switch ((ReleaseTypes)(int)cboMinimumStability.GetSelectedValue())
		{
			case ReleaseTypes.Alpha:
				text = Translator.GetString("You will receive any update publised to the repository. Since this updates are considered unstable, you could experiment certain problems, but it’s a good way to test coming features.");
				break;
			case ReleaseTypes.Beta:
				text = Translator.GetString("You will receive beta and production updates. This means more stability while keeping updated with coming features.");
				break;
			case ReleaseTypes.Production:
				text = Translator.GetString("You will only receive production-stage updates, which are the fully tested releases, and you will expect any error at all.");
				break;
			default:
				text = string.Empty;
				break;
		}
		lblStabilityExplanation.Markup = new PangoStyle { Text = text, Italic = true };
	}

	public override void LoadSettings(ConfigurationHolder settings, Workstation workstation)
	{
		var updatesSettings = UpdateConfigAddin.GetAddin(settings);
		// Any behaviour other than Manually or OnStartup selects the download option, and that
		// includes NotSet.
		switch (updatesSettings.CheckForUpdates)
		{
			case UpdateBehavior.Manually:
				rbnManually.Active = true;
				break;
			case UpdateBehavior.OnStartup:
				rbnOnStartup.Active = true;
				break;
			default:
				rbnDownloadOnStartup.Active = true;
				break;
		}

		var stabilityLevels = new[] {
			new KeyValuePair<int, string>((int)ReleaseTypes.Alpha, Translator.GetString("Alpha")), 
			new KeyValuePair<int, string>((int)ReleaseTypes.Beta, Translator.GetString("Beta")), 
			new KeyValuePair<int, string>((int)ReleaseTypes.Production, Translator.GetString("Production "))
		};
		// The pairs' Key and Value serve as the stored value and the displayed text, and the saved
		// stability is preselected.
		cboMinimumStability.Load(stabilityLevels, "Key", "Value", (int)updatesSettings.MinReleaseStability);
		// Called directly, so the explanation reflects the preselected stability without relying
		// on a Changed event.
		OnMinimumStabilityChanged(this, EventArgs.Empty);
	}

	public override bool SaveSettings(ConfigurationHolder settings)
	{
		UpdateConfigAddin updatesSettings = UpdateConfigAddin.GetAddin(settings);
		// The radio buttons are tested in order. When neither of the first two is active,
		// DownloadOnStartup is saved, which matches the default branch in LoadSettings.
		if (rbnManually.Active)
			updatesSettings.CheckForUpdates = UpdateBehavior.Manually;
		else if (rbnOnStartup.Active)
			updatesSettings.CheckForUpdates = UpdateBehavior.OnStartup;
		else
			updatesSettings.CheckForUpdates = UpdateBehavior.DownloadOnStartup;
		updatesSettings.MinReleaseStability = (ReleaseTypes)(int)cboMinimumStability.GetSelectedValue();
		// No value is validated here, so saving always reports success.
		return true;
	}

}
