using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>A property of a partner; a property of a known type is read by its own class.</summary>
	public class PartnerProperty : EntityProperty, ICacheableEntity<PartnerProperty>
	{
		public static CacheEntityCollection<PartnerProperty> Cache { get; } = new CacheEntityCollection<PartnerProperty> ();

		/// <summary>Raised with each of its values read from (written to) the database; a handler may change it (the GDPR field encryption).</summary>
		public static event EventHandler<DbFieldEventArgs> PropertyDeserialized
		{
			add => EntityTable<PartnerProperty>.PropertyDeserialized += value;
			remove => EntityTable<PartnerProperty>.PropertyDeserialized -= value;
		}

		public static event EventHandler<DbFieldEventArgs> PropertySerialized
		{
			add => EntityTable<PartnerProperty>.PropertySerialized += value;
			remove => EntityTable<PartnerProperty>.PropertySerialized -= value;
		}


		private const string Table = "partnerproperties";

		public long PartnerId { get => OwnerId; set => OwnerId = value; }

		/// <summary>The partner's properties, of the type where one is given.</summary>
		public static List<PartnerProperty> GetAll (long partnerId, long? typeId = null, string stringValue = null, long? intValue = null)
		{
			return Load (Table, Create, partnerId, typeId)
				.Where (p => (stringValue == null || p.StringValue == stringValue) && (intValue == null || p.IntValue == intValue)).ToList ();
		}

		private static PartnerProperty Create (long typeId)
		{
			return typeId == PartnerPreferredCurrencyProperty.StaticTypeId ? new PartnerPreferredCurrencyProperty () :
				typeId == PartnerDocumentProperty.StaticTypeId ? new PartnerDocumentProperty () :
				typeId == PartnerGenderProperty.StaticTypeId ? new PartnerGenderProperty () :
				typeId == PartnerCountryProperty.StaticTypeId ? new PartnerCountryProperty () :
				typeId == PartnerDocumentIssueCountryProperty.StaticTypeId ? new PartnerDocumentIssueCountryProperty () :
				typeId == PartnerBirthdayProperty.StaticTypeId ? new PartnerBirthdayProperty () : new PartnerProperty ();
		}

		public void CommitChanges ()
		{
			Save (Table);
		}

		/// <summary>The countries, by their two-letter code, with their names, as a guest's nationality and a document's country are kept.</summary>
		public static List<KeyValuePair<string, string>> GetAllCountries ()
		{
			return System.Globalization.CultureInfo.GetCultures (System.Globalization.CultureTypes.SpecificCultures)
				.Select (c => { try { return new System.Globalization.RegionInfo (c.Name); } catch (ArgumentException) { return null; } })
				.Where (r => r != null && r.TwoLetterISORegionName.Length == 2).GroupBy (r => r.TwoLetterISORegionName)
				.Select (g => new KeyValuePair<string, string> (g.Key, g.First ().EnglishName)).OrderBy (p => p.Value).ToList ();
		}
	}

	/// <summary>The currency a partner's documents are made out in.</summary>
	public class PartnerPreferredCurrencyProperty : PartnerProperty
	{
		public const long StaticTypeId = 1;

		public PartnerPreferredCurrencyProperty ()
		{
			TypeId = StaticTypeId;
		}

		public long CurrencyId
		{
			get => IntValue ?? 1;
			set => IntValue = value;
		}
	}
}
