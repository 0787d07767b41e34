/*
 * Carries an item's id, active flag, type and number as JSON, with field names matching the
 * property names.
 */
using Newtonsoft.Json;
using System;

internal sealed class ItemInfo
{
	[JsonProperty("Id")]
	public Guid Id { get; set; }

	[JsonProperty("IsActive")]
	public bool IsActive { get; set; }

	[JsonProperty("Type")]
	public string Type { get; set; }

	[JsonProperty("Number")]
	public string Number { get; set; }
}
