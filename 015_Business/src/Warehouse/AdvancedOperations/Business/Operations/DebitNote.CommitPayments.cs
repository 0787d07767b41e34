using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.Operations
{
	/// <summary>The saving of a debit note with its payments (CommitChanges' other half).</summary>
	public partial class DebitNote
	{
		/// <summary>The payments given to the note that are paid, and those still owed.</summary>
		private void CreatePayments (ref Payment [] paidPayments, ref Payment [] debtPayments)
		{
			paidPayments = PreparePaymentsData (false, out debtPayments);
		}

		/// <summary>Saves the note with its lines, values and payments (CommitWithPayments); the lines keep the prices they were given, whatever the price group.</summary>
		private void CommitCommon (Payment [] paidPayments, Payment [] debtPayments, PriceGroup priceGroup)
		{
			CommitWithPayments (debtPayments, paidPayments);
		}
	}
}
