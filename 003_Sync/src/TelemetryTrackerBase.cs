using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Telemetry;

/// <summary>
/// A telemetry tracker at /Warehouse/Business/Feedback: each page, event, error and exception it
/// tracks is reported to the cloud's telemetry service (TelemetryClient) on a pool thread, with
/// what the subclass says of this installation. Before the first report a first use of the
/// installation is announced (RunFirstTimeUse). After each report the commands waiting for this
/// installation are fetched, each is run by the sync command handler of its name at /Warehouse/Sync/Common,
/// and acknowledged with the handler's result ("done"), its error ("failed") or "unknown" when no
/// handler has the name.
/// </summary>
internal abstract class TelemetryTrackerBase
{
	private readonly List<TelemetryEventItem> pending = new List<TelemetryEventItem> ();
	private bool firstUseChecked;

	protected abstract string GetLicenseType ();

	protected abstract string GetClientId ();

	/// <summary>The screen's size as "WIDTHxHEIGHT", or null when unknown.</summary>
	protected abstract string GetScreenResolution ();

	protected abstract string GetWorkstationName ();

	protected abstract void RunFirstTimeUse ();

	protected abstract bool IsFirstTimeUse ();

	public virtual void TrackPageOpened (string page)
	{
		Track ("page", null, page, null);
	}

	public virtual void TrackEvent (string categoryName, string eventName, string label = null)
	{
		Track ("event", categoryName, eventName, label);
	}

	public virtual void TrackError (string description, ErrorSeverity errorSeverity)
	{
		Track ("error", errorSeverity.ToString (), description, null);
	}

	public virtual void TrackException (string description, ErrorSeverity errorSeverity)
	{
		Track ("exception", errorSeverity.ToString (), description, null);
	}

	private void Track (string type, string category, string name, string value)
	{
		lock (pending)
			pending.Add (new TelemetryEventItem { Type = type, Category = category, Name = name, Value = value, Timestamp = DateTime.UtcNow });

		DataHelper.FireAndForget (() => {
			try {
				Report ();
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
			}
		});
	}

	/// <summary>Sends what is tracked and not sent yet; kept for the next report when the service does not take it.</summary>
	internal void Report ()
	{
		lock (pending) {
			if (pending.Count == 0)
				return;

			if (!firstUseChecked) {
				firstUseChecked = true;
				if (IsFirstTimeUse ())
					RunFirstTimeUse ();
			}

			string clientId = GetClientId ();
			int [] size = (GetScreenResolution () ?? string.Empty).Split ('x').Select (n => int.TryParse (n, out int v) ? v : 0).ToArray ();
			var request = new TelemetryReportRequest {
				ClientId = clientId,
				WorkstationName = GetWorkstationName (),
				Os = Environment.OSVersion.Platform.ToString (),
				OsVersion = Environment.OSVersion.VersionString,
				ProductName = DataHelper.ProductName,
				ProductVersion = BusinessDomain.ApplicationVersion?.ToString (),
				ScreenWidth = size.Length == 2 ? size [0] : (int?) null,
				ScreenHeight = size.Length == 2 ? size [1] : (int?) null,
				LicenseType = GetLicenseType (),
				Locale = CultureInfo.CurrentUICulture.Name,
				Events = pending.ToList ()
			};
			if (!TelemetryClient.SendTelemetryReport (request))
				return;

			pending.Clear ();
			RunCommands (clientId);
		}
	}

	private static void RunCommands (string clientId)
	{
		TelemetryCommandsResponse response = TelemetryClient.FetchCommands (clientId, null);
		if (response?.Commands == null)
			return;

		// a handler whose name cannot be read (a hidden string) is logged and left out
		var handlers = new Dictionary<string, ISyncCommandHandler> ();
		foreach (ISyncCommandHandler handler in AddinManager.GetExtensionObjects<ISyncCommandHandler> ("/Warehouse/Sync/Common")) {
			try {
				handlers [handler.CommandName] = handler;
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
			}
		}

		foreach (TelemetryCommandItem command in response.Commands) {
			if (!handlers.TryGetValue (command.Command ?? string.Empty, out ISyncCommandHandler handler)) {
				TelemetryClient.AcknowledgeCommand (clientId, command.Id, "unknown", null);
				continue;
			}

			try {
				var parameters = (command.Parameters ?? new Dictionary<string, string> ()).ToDictionary (p => p.Key, p => (object) p.Value);
				TelemetryClient.AcknowledgeCommand (clientId, command.Id, "done", handler.Execute (parameters, _ => { }));
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
				TelemetryClient.AcknowledgeCommand (clientId, command.Id, "failed", ex.Message);
			}
		}
	}
}
