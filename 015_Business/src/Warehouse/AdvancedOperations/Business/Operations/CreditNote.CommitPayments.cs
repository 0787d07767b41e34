using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.Operations
{
	/// <summary>The saving of a credit note with its payments (Commit's other half).</summary>
	public partial class CreditNote
	{
		/// <summary>The payments given to the note that are paid, and those still owed.</summary>
		private void CreatePayments (out Payment [] paidPayments, out Payment [] unpaidPayments)
		{
			paidPayments = PreparePaymentsData (false, out unpaidPayments);
		}

		/// <summary>Saves the note with its lines, values and payments (CommitWithPayments).</summary>
		private void CommitInternal (Payment [] paidPayments, Payment [] unpaidPayments)
		{
			CommitWithPayments (unpaidPayments, paidPayments);
		}
	}
}
