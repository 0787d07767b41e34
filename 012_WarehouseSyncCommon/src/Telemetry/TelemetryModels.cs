/*
 * Defines the JSON shapes of a telemetry exchange. A report request carries client, device,
 * product and license details plus a list of events, a report response returns two flags, and a
 * commands response lists command items. The JsonProperty attributes fix the camelCase wire names,
 * so renaming a C# property leaves the JSON unchanged while editing an attribute string changes
 * it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Telemetry
{
    /// <summary>
    /// Request payload for POST /telemetry/report.
    /// </summary>
    public class TelemetryReportRequest
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("replicaId")]
        public Guid? ReplicaId { get; set; }

        [JsonProperty("workstationName")]
        public string WorkstationName { get; set; }

        [JsonProperty("os")]
        public string Os { get; set; }

        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// Nullable like ScreenHeight, so either screen dimension can be left unset.
        /// </summary>
        [JsonProperty("screenWidth")]
        public int? ScreenWidth { get; set; }

        [JsonProperty("screenHeight")]
        public int? ScreenHeight { get; set; }

        [JsonProperty("licenseType")]
        public string LicenseType { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("deviceMake")]
        public string DeviceMake { get; set; }

        [JsonProperty("deviceModel")]
        public string DeviceModel { get; set; }

        [JsonProperty("events")]
        public List<TelemetryEventItem> Events { get; set; }
    }

    /// <summary>
    /// Individual event within a telemetry report request.
    /// </summary>
    public class TelemetryEventItem
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Nullable, unlike CreatedAt and ExpiresAt on command items, so an event may carry no
        /// timestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }
    }

    /// <summary>
    /// Response from POST /telemetry/report.
    /// </summary>
    public class TelemetryReportResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// A plain bool, so a response without this field deserializes as false.
        /// </summary>
        [JsonProperty("commandsPending")]
        public bool CommandsPending { get; set; }
    }

    /// <summary>
    /// Response from GET /telemetry/commands.
    /// </summary>
    public class TelemetryCommandsResponse
    {
        [JsonProperty("commands")]
        public List<TelemetryCommandItem> Commands { get; set; }
    }

    /// <summary>
    /// Individual command item from the commands response.
    /// </summary>
    public class TelemetryCommandItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }

        /// <summary>
        /// Values are strings, so every command parameter is held as text and typed values must be
        /// parsed by whoever reads them.
        /// </summary>
        [JsonProperty("parameters")]
        public Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Non-nullable like ExpiresAt, so a command that omits either field deserializes with
        /// DateTime.MinValue in it.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("expiresAt")]
        public DateTime ExpiresAt { get; set; }
    }
}
