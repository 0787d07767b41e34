namespace Warehouse.Business.Entities
{
	/// <summary>The identity document a partner showed: its kind and its number.</summary>
	public class PartnerDocumentProperty : PartnerProperty
	{
		public const long StaticTypeId = 2;

		/// <summary>The kinds of documents; some have two spellings, which are one kind.</summary>
		public enum DocumentType
		{
			Act,
			Passport,
			IdentityCard,
			IdentificationCard = IdentityCard,
			DriverLicense,
			DriverLicence = DriverLicense,
			VoterCard,
			ResidentPermit,
			/// <summary>The identity card under the name the fiscal printers' customer data give it.</summary>
			ID = IdentityCard,
			/// <summary>A foreigner's identity document.</summary>
			AlienID,
			/// <summary>A foreign company's registration number.</summary>
			BulstatForeign,
			Other
		}

		public PartnerDocumentProperty ()
		{
			TypeId = StaticTypeId;
		}

		public DocumentType Type
		{
			get => (DocumentType) (IntValue ?? 0);
			set => IntValue = (long) value;
		}

		public string Number
		{
			get => StringValue;
			set => StringValue = value;
		}
	}
}
