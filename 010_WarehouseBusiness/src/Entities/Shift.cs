namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A cash shift: opened by a user at a location, counted and closed at its end. The count
	/// by denomination is kept in Details as the JSON ShiftMath reads.
	/// </summary>
	public class Shift
	{
		public long Id { get; set; } = -1;
		public long LocationId { get; set; }
		public string LocationName { get; set; }
		/// <summary>The location whose stock the shift's inventory and consumption are taken from.</summary>
		public long DiscountLocationId { get; set; }
		public long UserId { get; set; }
		public string UserName { get; set; }
		public DateTime DateTimeOpen { get; set; }
		public DateTime DateTimeClose { get; set; }
		public double TotalWithdrawal { get; set; }
		public double TotalFinal { get; set; }
		/// <summary>What the count at closing differs from what the shift should hold.</summary>
		public double DiffClose { get; set; }
		public string Details { get; set; }

		/// <summary>A shift is open until it has a closing time.</summary>
		public bool IsOpen => DateTimeClose == DateTime.MinValue;

		public bool IsClosed => !IsOpen;
	}
}
