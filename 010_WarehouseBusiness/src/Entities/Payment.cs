using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public enum PaymentMode
	{
		/// <summary>Money that is owed for the operation.</summary>
		Due,
		/// <summary>Money that was paid for it.</summary>
		Paid
	}

	/// <summary>
	/// Money owed or paid for an operation, of one payment type (cash, card, bank ...).
	/// </summary>
	public partial class Payment : IIdentifiableEntity
	{
		private static readonly EntityTable<Payment> table = new EntityTable<Payment> ("payments",
			"Acct=OperationId", "OperType=OperationType", "PartnerID=PartnerId", "ObjectID=LocationId", "Qtty=Quantity",
			"Mode", "Sign", "Date", "EndDate", "UserID=UserId", "Type=TypeId", "TransactionNumber",
			"CurrencyID=CurrencyId", "CurrencyRate", "UserRealTime=TimeStamp");

		public long Id { get; set; } = -1;
		public long OperationId { get; set; } = -1;
		/// <summary>The operation the payment is for while that one is not saved yet and has no number.</summary>
		[Newtonsoft.Json.JsonIgnore]
		public Operation ParentOperation { get; set; }
		public OperationType OperationType { get; set; }
		public long PartnerId { get; set; }
		public long LocationId { get; set; }
		/// <summary>The amount.</summary>
		public double Quantity { get; set; }
		public PaymentMode Mode { get; set; } = PaymentMode.Paid;
		public int Sign { get; set; } = 1;
		public DateTime Date { get; set; } = BusinessDomain.Today;
		/// <summary>The day a due payment is to be paid by.</summary>
		public DateTime EndDate { get; set; } = BusinessDomain.Today;
		public long UserId { get; set; } = User.DefaultId;
		/// <summary>The payment type: 1 is cash.</summary>
		public int TypeId { get; set; } = 1;
		public string TransactionNumber { get; set; }
		/// <summary>The currency the amount was paid in, and its rate to the base currency then.</summary>
		public long CurrencyId { get; set; } = 1;
		public double CurrencyRate { get; set; } = 1;
		/// <summary>The name of that currency, as the payment was made; not kept with the payment.</summary>
		public string CurrencyName { get; set; }

		public Payment ()
		{
		}

		/// <summary>A payment for the operation, from its partner at its location.</summary>
		public Payment (Operation operation, PaymentMode mode)
		{
			OperationId = operation.Id;
			OperationType = operation.OperationType;
			PartnerId = operation.PartnerId;
			LocationId = operation.LocationId;
			UserId = operation.UserId;
			Mode = mode;
		}

		public Payment CommitChanges ()
		{
			table.Save (this);
			return this;
		}

		public static Payment [] GetForOperation (Operation operation, PaymentMode mode)
		{
			return table.GetAll ("OperType = @type AND Acct = @id AND Mode = @mode",
				new DbParam ("type", operation.OperationType), new DbParam ("id", operation.Id), new DbParam ("mode", mode)).ToArray ();
		}

		/// <summary>When the payment was entered.</summary>
		public DateTime TimeStamp { get; set; } = BusinessDomain.Now;

		/// <summary>
		/// Saves money paid before there is an operation for it: a paid incoming payment under a
		/// number of its own.
		/// </summary>
		public Payment CommitAdvance ()
		{
			Mode = PaymentMode.Paid;
			OperationType = OperationType.IncomingPayment;
			OperationId = BusinessDomain.DataAccessProvider.CreateNewOperationId (OperationType, LocationId, OperationState.Default);
			return CommitChanges ();
		}
	}
}
