/*
 * Adds a Telemetry settings page with an explanatory message and one checkbox bound to
 * SyncConfiguration.SendTelemetry. LoadSettings copies the stored value into the checkbox, and
 * SaveSettings writes the checkbox state back. The page is found through its add-in extension
 * path, and its content is added to the settings dialog's search index.
 */
using System;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/Settings")]
internal sealed class TelemetrySettingsPage : SettingsPage
{
	private readonly Gtk.Alignment contentAlign;
	
	private readonly Gtk.CheckButton enableTelemtries;
	
	public TelemetrySettingsPage()
	{
		var lblImportantInfo = new WrapLabel()
			{
				Markup = (string) new PangoStyle
				{
					Size = PangoStyle.TextSize.Large,
					Text = String.Format(
						Translator.GetString(
							"The following settings are particularly important as they are essential for the {0} functioning and its further development. Please review the settings."),
						Warehouse.Data.DataHelper.ProductName)
				}
			};
		// The message gets 4-pixel padding on the left, right and top, and no padding at the
		// bottom.
		var messageAlign = new Gtk.Alignment(0, 0, 1, 1)
			{LeftPadding = 4, RightPadding = 4, TopPadding = 4};
		messageAlign.Add(lblImportantInfo);
		
		var contentVbox = new VBox {Spacing = 2};
		contentVbox.PackStart(messageAlign, true, true, 0);
		this.enableTelemtries = new CheckButton(Translator.GetString("Send telemetry information"));
		contentVbox.PackStart(this.enableTelemtries, false, true, 0);
		
		this.contentAlign = new Gtk.Alignment(0, 0, 1, 1);
		this.contentAlign.Add(contentVbox);
		this.contentAlign.ShowAll();
		
		this.Add(this.contentAlign);
	}
	
	public override string PageTitle
	{
		get { return Translator.GetString("Telemetry"); }
	}
	
	public override int Priority
	{
		get { return 70; }
	}
	
	public override void InitializeStrings(Warehouse.Presentation.Dialogs.Settings settings)
	{
		// The whole content alignment is passed in, so the message and the checkbox label are both
		// indexed.
		settings.AddToSearchIndex(this.contentAlign);
	}
	
	public override void LoadSettings(ConfigurationHolder configurationHolder, Workstation workstation)
	{
		this.enableTelemtries.Active = SyncConfiguration.GetInstance(configurationHolder).SendTelemetry;
	}
	
	public override bool SaveSettings(ConfigurationHolder configurationHolder)
	{
		// Saving always returns true, because a boolean from a checkbox has no value that needs
		// checking.
		SyncConfiguration.GetInstance(configurationHolder).SendTelemetry = this.enableTelemtries.Active;
		return true;
	}
}
