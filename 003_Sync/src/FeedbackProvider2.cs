/*
 * Supplies telemetry details (license tier, client id, screen size, workstation name) to the
 * tracker base, and passes each of the four overridden tracking calls on only when the sync
 * configuration exists and has SendTelemetry set. First-time use is detected and handled through
 * sync command handlers found at the "/Warehouse/Sync/Common" add-in path. "META_DATA_VERSION"
 * answers the check as a boolean string, and "CONNECT" with Mode 2 runs the first-use step.
 * Exceptions from either handler are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Licensing;
using Warehouse.Presentation;
using Warehouse.Business;
using Warehouse.Data;

[Extension("/Warehouse/Business/Feedback")]
sealed class FeedbackProvider2 : TelemetryTrackerBase, IFeedbackProviderAddin
{
	private string _singleWindowString;

	protected override string GetLicenseType()
	{
		// Tiers are checked from highest to lowest and the first non-null result wins, so a
		// machine with both Ultimate and Professional reports "Ultimate".
		var license = new LicenseChecker();
		if (license.GetISIS() != null)
			return "Ultimate";
		if (license.GetFreedom() != null)
			return "Freedom";
		if (license.GetProfessional(true) != null)
			return "Professional";
		return "Inactive";
	}

	protected override string GetClientId()
	{
		var settings = SyncConfiguration.GetInstance();
		if (settings == null)
			return null;

		// A blank id is replaced once by a new lowercase GUID kept on the settings object, so
		// later calls return the same id.
		if (string.IsNullOrWhiteSpace(settings.TelemetryClientId))
			settings.TelemetryClientId = Guid.NewGuid().ToString().ToLower();

		return settings.TelemetryClientId;
	}

	protected override string GetScreenResolution()
	{
		// The resolution string is cached only after a screen size is known. While ScreenSize is
		// null, nothing is cached and the next call tries again.
		if (_singleWindowString == null)
		{
			var size = PresentationDomain.ScreenSize;
			if (size != null)
				_singleWindowString = $"{size.Value.Width}x{size.Value.Height}";
		}

		return _singleWindowString;
	}

	protected override string GetWorkstationName()
	{
		// Falls back to the OS machine name until the current workstation record has been saved.
		return BusinessDomain.CurrentWorkstation.IsSaved ? BusinessDomain.CurrentWorkstation.Name : Environment.MachineName;
	}

	public override void TrackPageOpened(string page)
	{
		// A missing configuration counts as telemetry off through "?? false".
		if (SyncConfiguration.GetInstance()?.SendTelemetry ?? false)
			base.TrackPageOpened(page);
	}

	public override void TrackEvent(string categoryName, string eventName, string label = null)
	{
		if (SyncConfiguration.GetInstance()?.SendTelemetry ?? false)
			base.TrackEvent(categoryName, eventName, label);
	}

	public override void TrackError(string description, ErrorSeverity errorSeverity)
	{
		if (SyncConfiguration.GetInstance()?.SendTelemetry ?? false)
			base.TrackError(description, errorSeverity);
	}

	public override void TrackException(string description, ErrorSeverity errorSeverity)
	{
		if (SyncConfiguration.GetInstance()?.SendTelemetry ?? false)
			base.TrackException(description, errorSeverity);
	}

	protected override void RunFirstTimeUse()
	{
		try
		{
			var synchronizationHandler = AddinManager.GetExtensionObjects<Warehouse.Sync.Common.ISyncCommandHandler>("/Warehouse/Sync/Common");

			// When no "CONNECT" handler is registered, nothing runs.
			var connection = synchronizationHandler?.FirstOrDefault(s => s.CommandName == "CONNECT");

			connection?.Execute(
				new Dictionary<string, object> {{"Mode", 2}},
				_ => { });
		}
		catch (Exception)
		{
		}
	}

	protected override bool IsFirstTimeUse()
	{
		try
		{
			var synchronizationHandler = AddinManager.GetExtensionObjects<Warehouse.Sync.Common.ISyncCommandHandler>("/Warehouse/Sync/Common");

			var metaDataVersion = synchronizationHandler?.FirstOrDefault(s => s.CommandName == "META_DATA_VERSION");

			// True only when the handler exists and returns text that parses to true. For example
			// "True" gives true, while "yes" or null gives false.
			return metaDataVersion != null && bool.TryParse(metaDataVersion.Execute(new Dictionary<string, object>(), _ => { }), out var boolResult) && boolResult;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
