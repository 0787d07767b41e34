/*
 * JSON request body for one payment operation: an operation id, an amount, a currency code, a
 * document number, a provider and free text. Each property is serialised under the camel-case name
 * in its attribute.
 */
using Newtonsoft.Json;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;

#pragma warning disable 1591

internal sealed class PaymentOperationRequest
{
	private string operationId;
	private int amount;
	private string currencyCode;
	private string documentNumber;
	private string provider;
	private string text;
	public PaymentOperationRequest()
	{
	}
	[JsonProperty("operationId")]
	public string OperationId
	{
		get
		{
			return operationId;
		}
		set
		{
			operationId = value;
		}
	}
	/// <summary>
	/// Whole-number field, so an amount with a fractional part cannot be carried as is.
	/// </summary>
	[JsonProperty("amount")]
	public int Amount
	{
		get
		{
			return amount;
		}
		set
		{
			amount = value;
		}
	}
	[JsonProperty("currencyCode")]
	public string CurrencyCode
	{
		get
		{
			return currencyCode;
		}
		set
		{
			currencyCode = value;
		}
	}
	/// <summary>
	/// Serialised as "documentNr", not under the property name.
	/// </summary>
	[JsonProperty("documentNr")]
	public string DocumentNumber
	{
		get
		{
			return documentNumber;
		}
		set
		{
			documentNumber = value;
		}
	}
	[JsonProperty("provider")]
	public string Provider
	{
		get
		{
			return provider;
		}
		set
		{
			provider = value;
		}
	}
	[JsonProperty("text")]
	public string Text
	{
		get
		{
			return text;
		}
		set
		{
			text = value;
		}
	}
}
