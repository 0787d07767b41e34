using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class Partner
	{
		/// <summary>The name as documents print it.</summary>
		public string Name2 { get; set; } = string.Empty;
		/// <summary>The address as documents print it, such as a delivery address.</summary>
		public string Address2 { get; set; } = string.Empty;
		public string Note { get; set; } = string.Empty;
		public DateTime? Birthday { get; set; }

		/// <summary>The partner whose customer card has the number, in any letter case.</summary>
		public static Partner GetByCard (string cardNumber)
		{
			return table.GetFirst ("LOWER(CardNumber) = LOWER(@card) AND Deleted = 0", new DbParam ("card", cardNumber));
		}
	}
}
