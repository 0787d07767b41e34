/*
 * Defines the booking confirmation, which gets all its content from BookingReceipt, as the bill
 * does, and differs only in the translated title, name and form name it reports.
 */
using System;
using System.Text;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	public class BookingConfirmation : BookingReceipt
	{
		public BookingConfirmation()
			: base()
		{
		}

		public BookingConfirmation(bool combineDetails, Booking booking, string locationSingleName) : base(combineDetails, booking, locationSingleName)
		{
		}

		/// <summary>
		/// Title and Name use the same translation key, so the printed heading and the document's
		/// listed name always match.
		/// </summary>
		[FormMemberMapping("receiptTitle", FormMemberType.String)]
		public override string ReceiptTitle
		{
			get { return Translator.GetString(TranslationConstants.BookingConfirmation); }
		}

		public override string Name
		{
			get { return Translator.GetString(TranslationConstants.BookingConfirmation); }
		}

		public override string FormName
		{
			get { return BusinessDomain.FormNames.BookingConfirmation; }
		}

		public override bool IsLocalizeable
		{
			get { return true; }
		}
	}
}
