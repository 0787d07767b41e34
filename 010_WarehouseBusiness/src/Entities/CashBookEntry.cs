using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Money that came into or left the cash of a location, with what it was for.
	/// </summary>
	public class CashBookEntry : IIdentifiableEntity
	{
		private static readonly EntityTable<CashBookEntry> table = new EntityTable<CashBookEntry> ("cashbook",
			"Date", "Description", "Amount", "Sign", "TurnoverType", "ObjectID=LocationId", "SrcDocID=OperationNumber",
			"UserID=UserId", "UserRealTime=TimeStamp");

		public long Id { get; set; } = -1;
		public DateTime Date { get; set; } = BusinessDomain.Today;
		public string Description { get; set; } = string.Empty;
		public double Amount { get; set; }
		/// <summary>1 for money that came in, -1 for money that left.</summary>
		public int Sign { get; set; } = 1;
		public TurnoverType TurnoverType { get; set; }
		public long LocationId { get; set; }
		/// <summary>The number of the operation the money was for.</summary>
		public long OperationNumber { get; set; }
		/// <summary>Who paid or was paid, for the description.</summary>
		public string PartnerName { get; set; }
		/// <summary>Where set, the description: {0} the operation's number, {1} the partner's name.</summary>
		public string DescriptionTemplate { get; set; }
		public long UserId { get; set; } = User.DefaultId;
		public DateTime TimeStamp { get; set; } = BusinessDomain.Now;

		public CashBookEntry CommitChanges ()
		{
			if (DescriptionTemplate != null)
				Description = string.Format (DescriptionTemplate, Operations.Operation.GetFormattedOperationNumber (OperationNumber), PartnerName);
			table.Save (this);
			return this;
		}
	}
}
