/*
 * Models a JSON error body with an integer code and a text message. Newtonsoft.Json maps the
 * "code" and "message" fields onto the two attributed properties, and the parameterless
 * constructor lets it create the object.
 */
using System.Net.Http;
using System.Net.Sockets;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;

internal class ApiErrorResponse
{
	private int _code;
	private string _message;
	public ApiErrorResponse()
	{
	}

	[JsonProperty("code")]
	public int Code
	{
		get
		{
			return this._code;
		}
		set
		{
			this._code = value;
		}
	}

	[JsonProperty("message")]
	public string Message
	{
		get
		{
			return this._message;
		}
		set
		{
			this._message = value;
		}
	}
}
