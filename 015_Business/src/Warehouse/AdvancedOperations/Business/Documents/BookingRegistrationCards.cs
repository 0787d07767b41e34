using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	/// <summary>
	/// A printable document holding booking registration cards.
	/// </summary>
	public class BookingRegistrationCards : DocumentBase
	{
		public BookingRegistrationCards()
		{
			// The list is created empty here and the setter is private, so callers fill it through
			// this instance rather than replacing it.
			this.RegistrationCards = new BindList<BookingRegistrationCard>();
		}

		/// <summary>
		/// Gets a value indicating the document's name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Translator.GetString("Registration cards");
			}
		}

		/// <summary>
		/// Gets a value indicating the document's default file name.
		/// </summary>
		public override string DefaultFileFormat
		{
			get
			{
				// The file path is built from FormName, so renaming the form also changes which
				// page template is looked up.
				return string.Format("Documents\\{0}.aspx", this.FormName);
			}
		}
		/// <summary>
		/// Gets the document's form name.
		/// </summary>
		public override string FormName
		{
			get
			{
				return "BookingRegistrationCards";
			}
		}

		BindList<BookingRegistrationCard> registrationCards;
		/// <summary>
		/// The cards collection
		/// </summary>
		[FormMemberMapping("RegistrationCards")]
		public BindList<BookingRegistrationCard> RegistrationCards
		{
			get { return this.registrationCards; }
			private set { this.registrationCards = value; }
		}

		/// <summary>
		/// The document's current page.
		/// </summary>
		[FormMemberMapping("CurrentPageFormat", FormMemberType.Format)]
		new public static string CurrentPageFormat
		{
			get
			{
				return Warehouse.Business.Documents.Document.CurrentPageFormat;
			}
		}

		/// <summary>
		/// The document's total number of pages.
		/// </summary>
		[FormMemberMapping("TotalPagesFormat", FormMemberType.Format)]
		new public static string TotalPagesFormat
		{
			get
			{
				return Warehouse.Business.Documents.Document.TotalPagesFormat;
			}
		}

		/// <summary>
		/// Gets the product id.
		/// </summary>
		[FormMemberMapping("ProductId")]
		new public static string ProductId
		{
			get
			{
				return Warehouse.Business.Documents.Document.ProductId;
			}
		}

		/// <summary>
		/// Clones the object.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			// MemberwiseClone is shallow: the clone shares the same RegistrationCards list, so
			// adding a card to one shows in the other.
			return base.MemberwiseClone();
		}
	}
}
