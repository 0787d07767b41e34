using Warehouse.Data;
using System.Globalization;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A movement of money in a location's cash register: money in for an income, out for
	/// anything else; the source document it came from is named by SrcDocId.
	/// </summary>
	public partial class CashBookEntry : IIdentifiableEntity
	{
		private static readonly EntityTable<CashBookEntry> table = new EntityTable<CashBookEntry> ("cashbook",
			"Date", "Description", "Amount", "Sign", "TurnoverType", "TypeID=TurnoverSubType", "ObjectID=LocationId", "PartnerID=PartnerId",
			"SrcDoc=SrcDocId", "CurrencyRate", "UserID=UserId", "UserRealTime=TimeStamp");

		/// <summary>The ways money of an entry goes, for a report's filter.</summary>
		public static KeyValuePair<int, string> [] GetAllTurnoverDirectionFilters ()
		{
			return new [] {
				new KeyValuePair<int, string> ((int) TurnoverDirection.Income, Translator.GetString ("Income")),
				new KeyValuePair<int, string> ((int) TurnoverDirection.Outgo, Translator.GetString ("Expense"))
			};
		}

		public long Id { get; set; } = -1;
		/// <summary>The entry's number in the cash book.</summary>
		public long Number => Id;
		public DateTime Date { get; set; } = BusinessDomain.Today;
		public DateTime TimeStamp { get; set; }
		public string Description { get; set; } = string.Empty;
		/// <summary>The amount in the base currency; Sign says which way it moved.</summary>
		public double Amount { get; set; }
		public TurnoverType TurnoverType { get; set; }
		/// <summary>The cash book type (cashbooktypes) under the turnover type; 0 for none.</summary>
		public long TurnoverSubType { get; set; }
		public long LocationId { get; set; }
		public long PartnerId { get; set; }
		public long UserId { get; set; }
		public string SrcDocId { get; set; } = string.Empty;
		/// <summary>The rate the register's currency was turned into the base currency at.</summary>
		public double CurrencyRate { get; set; } = 1;

		/// <summary>+1 when money came in, -1 when it went out, as the turnover type says.</summary>
		public int Sign { get; set; } = 1;

		public CashBookEntry ()
		{
		}

		/// <summary>The entry of a payment: its amount, date, partner, user and operation.</summary>
		public CashBookEntry (Payment payment)
		{
			Amount = payment.Quantity;
			Date = payment.Date;
			PartnerId = payment.PartnerId;
			UserId = payment.UserId;
			LocationId = payment.LocationId;
			CurrencyRate = payment.CurrencyRate;
			OperationNumber = payment.OperationId;
		}

		/// <summary>Whether the money comes in (Income, Credit) or goes out (Outgo, Debit) of the cash register.</summary>
		public TurnoverDirection PaymentDirection
		{
			get { return Sign > 0 ? TurnoverDirection.Income : TurnoverDirection.Outgo; }
			set { Sign = value == TurnoverDirection.Income || value == TurnoverDirection.Credit ? 1 : -1; }
		}

		/// <summary>+1 for money of an income kind, -1 for any other; null for the documents' kinds, which keep their direction.</summary>
		public static int? GetSign (TurnoverType type)
		{
			switch (type) {
			// the turnovers of the documents that may take money in or out keep their direction
			case TurnoverType.RetailTrade:
			case TurnoverType.CreditNote:
			case TurnoverType.DebitNote:
			case TurnoverType.PurchaseReturn:
				return null;
			case TurnoverType.Income:
			case TurnoverType.IncomeSale:
			case TurnoverType.IncomeDeposit:
			case TurnoverType.Sale:
			case TurnoverType.ReservationAdvance:
			case TurnoverType.SaleTip:
				return 1;
			default:
				return -1;
			}
		}

		public CashBookEntry CommitChanges ()
		{
			Sign = GetSign (TurnoverType) ?? Sign;
			table.Save (this);
			return this;
		}

		private string partnerName;

		/// <summary>The number of the operation the money was for, kept as the source document.</summary>
		public long OperationNumber
		{
			get { return long.TryParse (SrcDocId, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number : 0; }
			set { SrcDocId = value.ToString (CultureInfo.InvariantCulture); }
		}

		/// <summary>Who paid or was paid: the partner of that name.</summary>
		public string PartnerName
		{
			get { return partnerName ?? Partner.Cache.GetById (PartnerId)?.Name; }
			set
			{
				partnerName = value;
				PartnerId = value == null ? 0 : Partner.GetByName (value)?.Id ?? 0;
			}
		}

		/// <summary>Makes the description: {0} is the operation's number, {1} the partner's name.</summary>
		public string DescriptionTemplate
		{
			set { Description = string.Format (value, Operation.GetFormattedOperationNumber (OperationNumber), PartnerName); }
		}
	}
}
