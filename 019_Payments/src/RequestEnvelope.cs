/*
 * JSON envelope that sends a command header under "header" and named arguments under "params".
 * Each value is serialised by its runtime type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Warehouse.Business.Entities;

#pragma warning disable 1591

internal sealed class RequestEnvelope
{
	private CommandRequest header;
	private Dictionary<string, object> parameters;
	public RequestEnvelope()
	{
	}
	[JsonProperty("header")]
	public CommandRequest Header
	{
		get
		{
			return header;
		}
		set
		{
			header = value;
		}
	}
	[JsonProperty("params")]
	public Dictionary<string, object> Params
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}
}
