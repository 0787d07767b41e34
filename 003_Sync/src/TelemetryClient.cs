/*
 * Talks to the telemetry API under the endpoint base plus "/api": it posts reports, fetches
 * pending commands for a device and acknowledges them. All calls share one lazily created
 * HttpClient with a 30-second timeout and block until the response arrives. Every exception is
 * swallowed into false or null, so callers cannot tell a network error from a rejected request.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Telemetry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

internal static class TelemetryClient
{
	private static HttpClient _httpClient;
	private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds (30);

	/// <summary>
	/// Read on every call, so a change to the configured endpoint takes effect on the next request.
	/// </summary>
	private static string BaseUrl => ClientConfiguration.GetEndpointBase () + "/api";

	private static HttpClient GetHttpClient ()
	{
		if (_httpClient != null)
		{
			return _httpClient;
		}

		HttpClient client = new HttpClient (new HttpClientHandler ());
		client.Timeout = RequestTimeout;
		_httpClient = client;
		return _httpClient;
	}

	public static bool SendTelemetryReport (TelemetryReportRequest request)
	{
		try
		{
			StringContent content = new StringContent (JsonConvert.SerializeObject (request), Encoding.UTF8, "application/json");
			HttpResponseMessage response = GetHttpClient ().PostAsync (BaseUrl + "/telemetry/report", content).GetAwaiter ().GetResult ();
			if (!response.IsSuccessStatusCode)
			{
				return false;
			}
			string body = response.Content.ReadAsStringAsync ().GetAwaiter ().GetResult ();
			TelemetryReportResponse result = JsonConvert.DeserializeObject<TelemetryReportResponse> (body);
			// True only for a success status whose body deserializes with Success set; a null body
			// yields false.
			return result?.Success ?? false;
		}
		catch
		{
			return false;
		}
	}

	public static TelemetryCommandsResponse FetchCommands (string deviceId, Guid? replicaId)
	{
		// An empty or null device id returns null without any request.
		if (string.IsNullOrEmpty (deviceId))
		{
			return null;
		}

		try
		{
			string url = BaseUrl + "/telemetry/commands/" + Uri.EscapeDataString (deviceId);
			// sep lets either query parameter come first. With a replica id and a device name the
			// URL ends "?replica_id=…&device_name=…"; with a device name only, it ends
			// "?device_name=…".
			char sep = '?';
			if (replicaId.HasValue)
			{
				url += $"{sep}replica_id={replicaId.Value}";
				sep = '&';
			}
			string deviceName = HostInfo.DeviceName;
			if (!string.IsNullOrEmpty (deviceName))
			{
				url += $"{sep}device_name={Uri.EscapeDataString (deviceName)}";
			}

			HttpResponseMessage response = GetHttpClient ().GetAsync (url).GetAwaiter ().GetResult ();
			if (!response.IsSuccessStatusCode)
			{
				return null;
			}
			string body = response.Content.ReadAsStringAsync ().GetAwaiter ().GetResult ();
			return JsonConvert.DeserializeObject<TelemetryCommandsResponse> (body);
		}
		catch
		{
			return null;
		}
	}

	public static bool AcknowledgeCommand (string deviceId, string commandId, string status, string result)
	{
		try
		{
			string url = BaseUrl + "/telemetry/commands/" + Uri.EscapeDataString (deviceId) + "/ack";
			TelemetryCommandAckRequest request = new TelemetryCommandAckRequest
			{
				CommandId = commandId,
				Status = status,
				Result = result
			};
			StringContent content = new StringContent (JsonConvert.SerializeObject (request), Encoding.UTF8, "application/json");
			HttpResponseMessage response = GetHttpClient ().PostAsync (url, content).GetAwaiter ().GetResult ();
			// Only the status code counts; the response body is not read.
			return response.IsSuccessStatusCode;
		}
		catch
		{
			return false;
		}
	}
}
