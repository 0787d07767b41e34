namespace Warehouse.Business.Entities
{
	/// <summary>How long the item keeps after it is packed, as a label scale prints its use-by date: the length in IntValue, its unit in StringValue.</summary>
	public class ItemExpirationPeriodProperty : ItemProperty
	{
		public static readonly Guid StaticTypeId = new Guid ("{3F7B9C21-8D4E-4A60-B5F2-1C9E7A3D5B84}");

		public enum PeriodTypes
		{
			notSet,
			days,
			weeks,
			months,
			years
		}

		public ItemExpirationPeriodProperty ()
		{
			TypeId = StaticTypeId;
		}

		public PeriodTypes PeriodType
		{
			get { return Enum.TryParse (StringValue, out PeriodTypes type) ? type : PeriodTypes.notSet; }
			set { StringValue = value.ToString (); }
		}

		public int PeriodLength
		{
			get { return (int) (IntValue ?? 0); }
			set { IntValue = value; }
		}

		/// <summary>The period in days, a month taken as 30 and a year as 365; 0 when it is not set.</summary>
		public int GetPeriodInDays ()
		{
			switch (PeriodType) {
			case PeriodTypes.days:
				return PeriodLength;
			case PeriodTypes.weeks:
				return PeriodLength * 7;
			case PeriodTypes.months:
				return PeriodLength * 30;
			case PeriodTypes.years:
				return PeriodLength * 365;
			default:
				return 0;
			}
		}
	}
}
