/*
 * One entry of a transaction's inserted-denomination list: its value, level, currency and type,
 * each read from the key in its attribute. Missing keys leave 0 or null.
 */
using Newtonsoft.Json;

namespace Warehouse.Payments.Processors.Cashmatic.Models
{
	public class DenominationInfo
	{
		private int _value;
		private int _level;
		private string _currency;
		private string _type;

		public DenominationInfo()
		{
		}

		[JsonProperty("value")]
		public int Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		[JsonProperty("level")]
		public int Level
		{
			get
			{
				return _level;
			}
			set
			{
				_level = value;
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

		[JsonProperty("type")]
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
	}
}
