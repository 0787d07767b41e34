/*
 * The JSON reply read from the internal log by WaitForResponse. The JSON names match the property
 * names exactly.
 */
using System;
using Newtonsoft.Json;

sealed class TransactionResponse
{
	private string token;
	private DateTime timestamp;
	private ResponseCode result;
	private string transactionNumber;
	private double quantity;
	private string errorMessage;

	public TransactionResponse()
	{
	}

	/// <summary>
	/// Compared with the request token. A reply with a different token is skipped.
	/// </summary>
	[JsonProperty("Token")]
	public string Token
	{
		get
		{
			return token;
		}
		set
		{
			token = value;
		}
	}

	[JsonProperty("Timestamp")]
	public DateTime Timestamp
	{
		get
		{
			return timestamp;
		}
		set
		{
			timestamp = value;
		}
	}

	/// <summary>
	/// Success updates the payment, MinorError only records the transaction number, and any other
	/// value shows a warning.
	/// </summary>
	[JsonProperty("Result")]
	public ResponseCode Result
	{
		get
		{
			return result;
		}
		set
		{
			result = value;
		}
	}

	[JsonProperty("TransactionNumber")]
	public string TransactionNumber
	{
		get
		{
			return transactionNumber;
		}
		set
		{
			transactionNumber = value;
		}
	}

	/// <summary>
	/// Replaces the payment quantity only when greater than 0.
	/// </summary>
	[JsonProperty("Quantity")]
	public double Quantity
	{
		get
		{
			return quantity;
		}
		set
		{
			quantity = value;
		}
	}

	/// <summary>
	/// When not empty, appended to the unsuccessful-payment warning after ": ".
	/// </summary>
	[JsonProperty("ErrorMessage")]
	public string ErrorMessage
	{
		get
		{
			return errorMessage;
		}
		set
		{
			errorMessage = value;
		}
	}
}
