/*
 * The body sent to start a payment, written by Json.NET.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
	public class StartPaymentRequest
	{
		private string _reason;
		private string _reference;
		private int _amount;
		private bool _queueAllowed;

		public StartPaymentRequest()
		{
		}

		/// <summary>
		/// When null, reason and reference are left out of the JSON entirely rather than sent as
		/// null.
		/// </summary>
		[JsonProperty("reason", NullValueHandling = NullValueHandling.Ignore)]
		public string Reason
		{
			get
			{
				return _reason;
			}
			set
			{
				_reason = value;
			}
		}

		[JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
		public string Reference
		{
			get
			{
				return _reference;
			}
			set
			{
				_reference = value;
			}
		}

		/// <summary>
		/// Amount and queueAllowed are value types, so they are always sent, even as 0 or false.
		/// </summary>
		[JsonProperty("amount")]
		public int Amount
		{
			get
			{
				return _amount;
			}
			set
			{
				_amount = value;
			}
		}

		[JsonProperty("queueAllowed")]
		public bool QueueAllowed
		{
			get
			{
				return _queueAllowed;
			}
			set
			{
				_queueAllowed = value;
			}
		}
	}
}
