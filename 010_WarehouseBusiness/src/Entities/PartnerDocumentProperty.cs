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

		/// <summary>The kinds of documents: their value (IntValue), key and name.</summary>
		public static Tuple<int, string, string> [] GetAllTypes ()
		{
			return Enum.GetValues (typeof (DocumentType)).Cast<DocumentType> ().Distinct ()
				.Select (t => Tuple.Create ((int) t, t.ToString (), Translator.GetString (t.ToString ()))).ToArray ();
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

	/// <summary>A guest's sex (IntValue: 1 male, 2 female).</summary>
	public class PartnerGenderProperty : PartnerProperty
	{
		public const long StaticTypeId = 3;

		public PartnerGenderProperty ()
		{
			TypeId = StaticTypeId;
		}

		/// <summary>The sexes: their value (IntValue), short and full name.</summary>
		public static Tuple<int, string, string> [] GetAllTypes ()
		{
			return new [] {
				Tuple.Create (1, Translator.GetString ("M"), Translator.GetString ("Male")),
				Tuple.Create (2, Translator.GetString ("F"), Translator.GetString ("Female"))
			};
		}
	}

	/// <summary>A guest's nationality, as the two-letter code of the country (StringValue; PartnerProperty.GetAllCountries).</summary>
	public class PartnerCountryProperty : PartnerProperty
	{
		public const long StaticTypeId = 4;

		public PartnerCountryProperty ()
		{
			TypeId = StaticTypeId;
		}
	}

	/// <summary>A guest's date of birth (DateValue), where the partner's own Birthday is not given.</summary>
	public class PartnerBirthdayProperty : PartnerProperty
	{
		public const long StaticTypeId = 6;

		public PartnerBirthdayProperty ()
		{
			TypeId = StaticTypeId;
		}
	}

	/// <summary>The country that issued a guest's identity document, as its two-letter code (StringValue).</summary>
	public class PartnerDocumentIssueCountryProperty : PartnerProperty
	{
		public const long StaticTypeId = 5;

		public PartnerDocumentIssueCountryProperty ()
		{
			TypeId = StaticTypeId;
		}
	}
}
