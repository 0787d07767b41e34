/*
 * A Json.NET model of the active-transaction payload. It holds the operation, the requested,
 * inserted, dispensed and not-dispensed amounts, the queue position and progress, and the
 * denominations involved. Names map through JsonProperty, so the attribute strings must match the
 * payload's keys. The constructor sets nothing, so keys missing from the JSON leave 0 or null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
	public class ActiveTransactionData
	{
		private int _id;
		private string _operation;
		private string _operationInfo;
		/// <summary>
		/// Amounts are held as whole numbers in whatever unit the payload uses.
		/// </summary>
		private int _requested;
		private int _inserted;
		private int _dispensed;
		private int _notDispensed;
		private string _currency;
		private int _queuePosition;
		private int _operationPercentage;
		/// <summary>
		/// Typed as object so any JSON shape is accepted. Json.NET then stores a JToken or a
		/// primitive that callers must inspect themselves.
		/// </summary>
		private object _status;
		/// <summary>
		/// Inserted denominations are read as typed DenominationInfo entries, while dispensed and
		/// transferred ones stay untyped, like Status.
		/// </summary>
		private List<DenominationInfo> _denominationsInserted;
		private List<object> _denominationsDispensed;
		private List<object> _denominationsTransfered;

		public ActiveTransactionData()
		{
		}

		[JsonProperty("id")]
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		[JsonProperty("operation")]
		public string Operation
		{
			get
			{
				return _operation;
			}
			set
			{
				_operation = value;
			}
		}

		[JsonProperty("operationInfo")]
		public string OperationInfo
		{
			get
			{
				return _operationInfo;
			}
			set
			{
				_operationInfo = value;
			}
		}

		[JsonProperty("requested")]
		public int Requested
		{
			get
			{
				return _requested;
			}
			set
			{
				_requested = value;
			}
		}

		[JsonProperty("inserted")]
		public int Inserted
		{
			get
			{
				return _inserted;
			}
			set
			{
				_inserted = value;
			}
		}

		[JsonProperty("dispensed")]
		public int Dispensed
		{
			get
			{
				return _dispensed;
			}
			set
			{
				_dispensed = value;
			}
		}

		[JsonProperty("notDispensed")]
		public int NotDispensed
		{
			get
			{
				return _notDispensed;
			}
			set
			{
				_notDispensed = value;
			}
		}

		[JsonProperty("currency")]
		public string Currency
		{
			get
			{
				return _currency;
			}
			set
			{
				_currency = value;
			}
		}

		[JsonProperty("queuePosition")]
		public int QueuePosition
		{
			get
			{
				return _queuePosition;
			}
			set
			{
				_queuePosition = value;
			}
		}

		[JsonProperty("operationPercentage")]
		public int OperationPercentage
		{
			get
			{
				return _operationPercentage;
			}
			set
			{
				_operationPercentage = value;
			}
		}

		[JsonProperty("status")]
		public object Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}

		[JsonProperty("denominationsInserted")]
		public List<DenominationInfo> DenominationsInserted
		{
			get
			{
				return _denominationsInserted;
			}
			set
			{
				_denominationsInserted = value;
			}
		}

		[JsonProperty("denominationsDispensed")]
		public List<object> DenominationsDispensed
		{
			get
			{
				return _denominationsDispensed;
			}
			set
			{
				_denominationsDispensed = value;
			}
		}

		[JsonProperty("denominationsTransfered")]
		public List<object> DenominationsTransfered
		{
			get
			{
				return _denominationsTransfered;
			}
			set
			{
				_denominationsTransfered = value;
			}
		}
	}
}
