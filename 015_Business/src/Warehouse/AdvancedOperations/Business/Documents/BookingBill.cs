/*
 * Defines the booking bill: a BookingReceipt whose own behaviour is only the translated title and
 * name it reports and the form name it is printed with.
 */
using System;
using System.Text;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	public class BookingBill : BookingReceipt
	{
		public BookingBill()
			: base()
		{
		}

		/// <summary>
		/// The base constructor reads the booking's dates, totals, parties and detail rows, so the
		/// object is ready to print on return.
		/// </summary>
		public BookingBill(bool combineDetails, Booking booking, string locationSingleName)
			: base(combineDetails, booking, locationSingleName)
		{
		}

		[FormMemberMapping("receiptTitle", FormMemberType.String)]
		public override string ReceiptTitle
		{
			get { return Translator.GetString(TranslationConstants.BookingBill); }
		}

		public override string Name
		{
			get { return Translator.GetString(TranslationConstants.BookingBill); }
		}

		public override string FormName
		{
			get { return BusinessDomain.FormNames.BookingBill; }
		}

		public override bool IsLocalizeable
		{
			get { return true; }
		}
	}
}
