using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A way of paying (cash, a card, a bank transfer ...) with the kind of payment it is.
	/// </summary>
	public partial class PaymentType : ICacheableEntity<PaymentType>
	{
		private static readonly EntityTable<PaymentType> table = new EntityTable<PaymentType> ("paymenttypes",
			"Name", "PaymentMethod=BaseType", "PrintCashReceiptByDefault");

		public long Id { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public BasePaymentType BaseType { get; set; }
		/// <summary>Whether a payment of this type has its cash receipt printed with the operation already.</summary>
		public bool PrintCashReceiptByDefault { get; set; }

		public static CacheEntityCollection<PaymentType> Cache { get; } = new CacheEntityCollection<PaymentType> ();

		public PaymentType CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		public static List<PaymentType> GetAll ()
		{
			return table.GetAll ();
		}

		/// <summary>The payment types by their ids, with their names.</summary>
		public static KeyValuePair<long, string> [] GetAllPairs ()
		{
			return GetAll ().Select (type => new KeyValuePair<long, string> (type.Id, type.Name)).ToArray ();
		}

		public static PaymentType GetById (long id)
		{
			return table.GetById (id);
		}

		public static PaymentType GetByName (string name)
		{
			return table.GetFirst ("Name = @name", new DbParam ("name", name));
		}

		/// <summary>The payment types by their ids for a report's filter, after the entry (-1) that lets every type through.</summary>
		public static KeyValuePair<long, string> [] GetAllFilters ()
		{
			return new [] { new KeyValuePair<long, string> (-1, Translator.GetString ("All")) }
				.Concat (GetAll ().Select (type => new KeyValuePair<long, string> (type.Id, type.Name))).ToArray ();
		}

		/// <summary>The base kinds of payment with their names, in the order they are offered.</summary>
		public static KeyValuePair<int, string> [] GetAllBaseTypePairs ()
		{
			return new [] {
				new KeyValuePair<int, string> ((int) BasePaymentType.Cash, Translator.GetString ("Cash")),
				new KeyValuePair<int, string> ((int) BasePaymentType.Bank, Translator.GetString ("Bank")),
				new KeyValuePair<int, string> ((int) BasePaymentType.Card, Translator.GetString ("Card")),
				new KeyValuePair<int, string> ((int) BasePaymentType.Coupon, Translator.GetString ("Coupon"))
			};
		}

		/// <summary>The name of the base kind of payment, as GetAllBaseTypePairs gives it.</summary>
		public static string GetBasePaymentTypeName (BasePaymentType type)
		{
			return GetAllBaseTypePairs ().FirstOrDefault (pair => pair.Key == (int) type).Value;
		}

		/// <summary>The base kinds of payment with their names, and the advance paid before.</summary>
		public static KeyValuePair<int, string> [] GetAllBaseTypePairsWithAdvance ()
		{
			return GetAllBaseTypePairs ().Append (new KeyValuePair<int, string> ((int) BasePaymentType.Advance, Translator.GetString ("Advance"))).ToArray ();
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>The revision the payment type was last changed in; the POS terminals load the types newer than theirs.</summary>
		public int Nomrev { get; set; }
	}
}
