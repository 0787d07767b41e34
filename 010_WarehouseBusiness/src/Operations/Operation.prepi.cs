using System.ComponentModel;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	public abstract partial class Operation
	{
		/// <summary>The payments saved with the operation by CommitChanges.</summary>
		public BindList<Payment> Payments { get; } = new BindList<Payment> ();

		/// <summary>Saves the operation, then its payments under its number, partner and location.</summary>
		public void CommitChanges ()
		{
			Commit ();
			foreach (Payment payment in Payments) {
				payment.OperationId = id;
				payment.OperationType = operationType;
				payment.PartnerId = partnerId;
				payment.LocationId = locationId;
				payment.UserId = userId;
				payment.CommitChanges ();
			}
		}
	}

	public abstract partial class Operation<T>
	{
		/// <summary>Puts the VAT of each line on top of its prices.</summary>
		public void AddVAT ()
		{
			foreach (T detail in details) {
				detail.PriceIn = Currency.Round (detail.PriceIn + detail.VATIn, PriceType.Purchase);
				detail.PriceOut = Currency.Round (detail.PriceOut + detail.VATOut, PriceType.Sale);
			}
		}

		/// <summary>A copy of the operation with copies of its lines.</summary>
		public object Clone ()
		{
			var copy = (Operation<T>) MemberwiseClone ();
			copy.details = new BindingList<T> (details.Select (d => (T) d.Clone ()).ToList ());
			return copy;
		}
	}
}
