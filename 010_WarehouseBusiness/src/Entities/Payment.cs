using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>Which payments a list of payments shows: all, or those still owed.</summary>
	public enum PaymentBalanceState
	{
		Any,
		NotPaid
	}

	public enum PaymentMode
	{
		/// <summary>Money that is owed for the operation.</summary>
		Due,
		/// <summary>Money that was paid for it.</summary>
		Paid,

		// Other names of money paid, under which the payment processors look for the payments
		// they charge.
		Input = Paid,
		External = Paid,
		Fiscal = Paid,
		Enter = Paid,
		/// <summary>A booking's names of the money paid and the money owed.</summary>
		Income = Paid,
		Expense = Due,
		/// <summary>A booking bill's name of the payments it lists: the money paid.</summary>
		BookkeppingEntry = Paid,
		Normal = Paid,
		Sale = Paid,
		Bank = Paid,
		Card = Paid,
		CreditCard = Paid,
		Cashless = Paid,
		Electronic = Paid,
		Deposit = Paid,
		ChannelPayment = Paid,
		Out = Paid,
		Cash = Paid,
		/// <summary>Money moved from one payment account to another (the cash book's transfers).</summary>
		TransferCashBook = Paid,
		/// <summary>The difference a count of an account's money found (the cash book's money audits).</summary>
		MoneyAudit = Paid,
		/// <summary>Money paid in or out of the cash book by hand (the cash book's payments).</summary>
		AdHoc = Paid,
		/// <summary>Money paid before there is an operation for it (Payment.CommitAdvance).</summary>
		Advance = Paid,
		/// <summary>Money owed and money paid under the names the database copy's opening stock gives them.</summary>
		CreditAmount = Due,
		CashReceived = Paid,
		Regular = Paid,
		/// <summary>Money paid, of any payment type, as an online fiscal device reports it.</summary>
		NonCashless = Paid
	}

	/// <summary>
	/// Money owed or paid for an operation, of one payment type (cash, card, bank ...).
	/// </summary>
	public partial class Payment : IIdentifiableEntity
	{
		private static readonly EntityTable<Payment> table = new EntityTable<Payment> ("payments",
			"Acct=OperationId", "OperType=OperationType", "PartnerID=PartnerId", "ObjectID=LocationId", "Qtty=Quantity",
			"Mode", "Sign", "Date", "EndDate", "UserID=UserId", "Type=TypeId", "TransactionNumber",
			"CurrencyID=CurrencyId", "CurrencyRate", "UserRealTime=TimeStamp", "Description",
			"PaymentAccountID=PaymentAccountId", "TurnoverTypeID=TurnoverTypeId", "WorkstationID=WorkstationId");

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
		/// <summary>The amount as it was entered, before a payment processor changed it; not kept with the payment.</summary>
		public double OriginalQuantity { get; set; }
		public PaymentMode Mode { get; set; } = PaymentMode.Paid;
		public int Sign { get; set; } = 1;
		public DateTime Date { get; set; } = BusinessDomain.Today;
		/// <summary>The day a due payment is to be paid by.</summary>
		public DateTime EndDate { get; set; } = BusinessDomain.Today;
		public long UserId { get; set; } = User.DefaultId;
		/// <summary>The payment type: 1 is cash.</summary>
		public int TypeId { get; set; } = 1;
		private PaymentType type;
		/// <summary>The payment type of <see cref="TypeId"/>, read once; one that is not kept is a new type of that id, which a caller may give its base type.</summary>
		public PaymentType Type => type != null && type.Id == TypeId ? type : type = PaymentType.GetById (TypeId) ?? new PaymentType { Id = TypeId };
		public string TransactionNumber { get; set; }
		/// <summary>What the money is for, as a cash book entry names it.</summary>
		public string Description { get; set; }
		/// <summary>The payment account (paymentaccounts) the money is kept in; 0 for none.</summary>
		public long PaymentAccountId { get; set; }
		/// <summary>The turnover type (cashbooktypes) the money is booked under; 0 for none.</summary>
		public long TurnoverTypeId { get; set; }
		/// <summary>The turnover type of <see cref="TurnoverTypeId"/>; null for none.</summary>
		public CashbookType TurnoverType => CashbookType.Cache.GetById (TurnoverTypeId);
		/// <summary>The workstation the payment was entered at; null for none.</summary>
		public long? WorkstationId { get; set; }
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
			ParentOperation = operation;
			OperationId = operation.Id;
			OperationType = operation.OperationType;
			PartnerId = operation.PartnerId;
			LocationId = operation.LocationId;
			UserId = operation.UserId;
			Mode = mode;
		}

		/// <summary>A payment of the payment type for the operation.</summary>
		public Payment (Operation operation, int typeId, PaymentMode mode) : this (operation, mode)
		{
			TypeId = typeId;
		}

		/// <summary>
		/// Saves the payment. A new paid one first goes through the payment processors set for its
		/// type: when one refuses it, it is saved as still due. The processors are told once a new
		/// one is saved. Without <paramref name="commitRelations"/> (a payment the sync brings from
		/// another site) neither the processors nor its handlers hear of it.
		/// </summary>
		public Payment CommitChanges (bool commitRelations = true)
		{
			bool isNew = Id < 0 && commitRelations;
			if (isNew && Mode == PaymentMode.Paid) {
				OriginalQuantity = Quantity;
				if (!BusinessDomain.OnPaymentProcessed (this))
					Mode = PaymentMode.Due;
			}
			table.Save (this);
			if (isNew)
				BusinessDomain.OnPaymentCommitted (this);
			return this;
		}

		/// <summary>The modes of a payment (owed or paid), for a report's filter, after the entry (-2) that lets every mode through.</summary>
		public static KeyValuePair<int, string> [] GetAllModeTypes ()
		{
			return new [] {
				new KeyValuePair<int, string> (-2, Translator.GetString ("All")),
				new KeyValuePair<int, string> ((int) PaymentMode.Due, Translator.GetString ("Due")),
				new KeyValuePair<int, string> ((int) PaymentMode.Paid, Translator.GetString ("Paid"))
			};
		}

		/// <summary>The signs of a payment (money in or out), for a report's filter, after the entry (-2) that lets every sign through.</summary>
		public static KeyValuePair<int, string> [] GetAllSignTypes ()
		{
			return new [] {
				new KeyValuePair<int, string> (-2, Translator.GetString ("All")),
				new KeyValuePair<int, string> (1, Translator.GetString ("Income")),
				new KeyValuePair<int, string> (-1, Translator.GetString ("Expense"))
			};
		}

		/// <summary>The descriptions given to payments, the last used first.</summary>
		public static string [] GetRecentDescriptions ()
		{
			return BusinessDomain.DataAccessProvider.GetRecentPaymentDescriptions ();
		}

		/// <summary>The cash book's payments (money paid) under the query (DataProvider.GetAllPayments).</summary>
		public static Warehouse.Data.Model.LazyListModel<Payment> GetAll (DataQuery query)
		{
			return BusinessDomain.DataAccessProvider.GetAllPayments<Payment> (query);
		}

		/// <summary>The amount as money paid in (a sign of 0 or more), else 0.</summary>
		public double Income => Sign >= 0 ? Quantity : 0;

		/// <summary>The amount as money paid out (a negative sign), else 0.</summary>
		public double Expense => Sign < 0 ? Quantity : 0;

		public void Delete ()
		{
			table.Delete (Id);
		}

		public static Payment GetById (long id)
		{
			return table.GetById (id);
		}

		public static Payment [] GetForOperation (Operation operation, PaymentMode mode)
		{
			return table.GetAll ("OperType = @type AND Acct = @id AND Mode = @mode",
				new DbParam ("type", operation.OperationType), new DbParam ("id", operation.Id), new DbParam ("mode", mode)).ToArray ();
		}

		/// <summary>The payments of the operation, owed and paid.</summary>
		public static Payment [] GetForOperation (Operation operation)
		{
			return table.GetAll ("OperType = @type AND Acct = @id", new DbParam ("type", operation.OperationType), new DbParam ("id", operation.Id)).ToArray ();
		}

		/// <summary>The advances the partner paid (CommitAdvance).</summary>
		public static Payment [] GetAdvancesInfo (long partnerId)
		{
			return table.GetAll ("OperType = @type AND PartnerID = @partner AND Mode = @mode",
				new DbParam ("type", OperationType.IncomingPayment), new DbParam ("partner", partnerId), new DbParam ("mode", PaymentMode.Paid)).ToArray ();
		}

		/// <summary>The payments saved with the transaction number a payment processor gave them.</summary>
		public static Payment [] GetByTransactionNumber (string number)
		{
			return table.GetAll ("TransactionNumber = @number", new DbParam ("number", number)).ToArray ();
		}

		/// <summary>When the payment was entered.</summary>
		public DateTime TimeStamp { get; set; } = BusinessDomain.Now;

		/// <summary>
		/// Saves money paid before there is an operation for it: a paid incoming payment under a
		/// number of its own.
		/// </summary>
		public Payment CommitAdvance () => CommitAdvance (OperationType.IncomingPayment);

		/// <summary>Saves money paid in (IncomingPayment) or out (OutgoingPayment) before there is an operation for it, under a number of its own.</summary>
		public Payment CommitAdvance (OperationType operationType)
		{
			Mode = PaymentMode.Paid;
			OperationType = operationType;
			OperationId = BusinessDomain.DataAccessProvider.CreateNewOperationId (OperationType, LocationId, OperationState.Default);
			return CommitChanges ();
		}
	}
}
