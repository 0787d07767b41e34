using Warehouse.Data.Model;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>The kind of partner a list of partners' documents is for.</summary>
	public enum PartnerType
	{
		Client
	}

	/// <summary>
	/// A customer or supplier.
	/// </summary>
	public partial class Partner : ICacheableEntity<Partner>, IPersistableEntity<Partner>
	{
		public const long DefaultId = 1;

		/// <summary>The keys of the properties kept for a partner's documents.</summary>
		public static class PropertyKeys
		{
			/// <summary>The signature (receipt and Z report numbers, time) of a bureau de change document, as JSON.</summary>
			public const string BureauDocumentSignature = "bureau_document_signature";
		}

		private static readonly EntityTable<Partner> table = new EntityTable<Partner> ("partners",
			"Code", "Company=Name", "MOL=LiablePerson", "City", "Address", "Phone=Telephone", "Phone2=Telephone2", "eMail=Email",
			"TaxNo=TaxNumber", "Bulstat", "Fax", "BankName", "BankCode", "BankAccount", "CardNumber", "BusinessType", "PriceGroup", "GroupID=GroupId", "Deleted", "Guid", "LeadTimeDays",
			"Company2=Name2", "Address2", "MOL2=LiablePerson2", "City2", "International=RequiresInternationalInvoice", "Note", "Birthday");

		/// <summary>Raised with each of its values read from (written to) the database; a handler may change it (the GDPR field encryption).</summary>
		public static event EventHandler<DbFieldEventArgs> PropertyDeserialized
		{
			add => EntityTable<Partner>.PropertyDeserialized += value;
			remove => EntityTable<Partner>.PropertyDeserialized -= value;
		}

		public static event EventHandler<DbFieldEventArgs> PropertySerialized
		{
			add => EntityTable<Partner>.PropertySerialized += value;
			remove => EntityTable<Partner>.PropertySerialized -= value;
		}

		public long Id { get; set; } = -1;

		private List<PartnerProperty> properties;

		/// <summary>The partner's properties (its identity document ...), read when first asked for.</summary>
		public List<PartnerProperty> Properties => properties ??= Id < 0 ? new List<PartnerProperty> () : PartnerProperty.GetAll (Id);
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string LiablePerson { get; set; } = string.Empty;
		public string City { get; set; } = string.Empty;
		public string Address { get; set; } = string.Empty;
		public string Telephone { get; set; } = string.Empty;
		public string Telephone2 { get; set; } = string.Empty;
		public string Email { get; set; } = string.Empty;
		public string TaxNumber { get; set; } = string.Empty;
		public string Bulstat { get; set; } = string.Empty;
		public string Fax { get; set; } = string.Empty;
		public string BankName { get; set; } = string.Empty;
		public string BankCode { get; set; } = string.Empty;
		public string BankAccount { get; set; } = string.Empty;
		/// <summary>The number of the partner's customer card.</summary>
		public string CardNumber { get; set; } = string.Empty;
		/// <summary>Whom the partner trades with us as: 0 both, 1 a supplier, 2 a customer.</summary>
		public int BusinessType { get; set; }
		public PriceGroup PriceGroup { get; set; } = PriceGroup.RetailPrice;
		public long GroupId { get; set; } = 1;
		public bool Deleted { get; set; }
		/// <summary>Names the partner to other databases, so that an import finds it again.</summary>
		public string Guid { get; set; } = System.Guid.NewGuid ().ToString ();

		public static CacheEntityCollection<Partner> Cache { get; } = new CacheEntityCollection<Partner> ();

		/// <summary>The groups as an import last left them.</summary>
		public static List<PartnersGroup> GroupsCache { get; set; }

		public Partner CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		/// <summary>The kinds of partner by their BusinessType, for a report's filter.</summary>
		public static KeyValuePair<int, string> [] GetAllTypeFilters ()
		{
			return new [] {
				new KeyValuePair<int, string> (0, Translator.GetString ("Legal entity")),
				new KeyValuePair<int, string> (1, Translator.GetString ("Individual"))
			};
		}

		/// <summary>The partners a text box suggests as the user types.</summary>
		/// <summary>The partner the logged-in user is locked to; false when the user is locked to none.</summary>
		public static bool TryGetLocked (out Partner partner)
		{
			long id = BusinessDomain.LoggedUser?.LockedPartnerId ?? 0;
			partner = id > 0 ? Cache.GetById (id) : null;
			return partner != null;
		}

		public static IManageableListModel<Partner> GetForAutoComplete ()
		{
			return new BindingListModel<Partner> (GetAll ());
		}

		public static List<Partner> GetAll ()
		{
			return table.GetAll ("Deleted = 0");
		}

		/// <summary>How many partners there are, the deleted ones left out.</summary>
		public static long GetCount ()
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM partners WHERE Deleted = 0");
		}

		/// <summary>
		/// Checks the partner before it is saved: a name, and one no other partner has (a warning the
		/// callback may let pass); false when the callback stops the save.
		/// </summary>
		public bool Validate (ValidateCallback callback, StateHolder state)
		{
			if (Str.IsEmpty (Name))
				return callback (new ValidationErrorArgs (Translator.GetString ("Partner name cannot be empty!"), ErrorSeverity.Error, 0, state));
			Partner same = table.GetFirst ("Company = @name AND ID <> @id AND Deleted = 0", new DbParam ("name", Name), new DbParam ("id", Id));
			return same == null || callback (new ValidationErrorArgs (string.Format (Translator.GetString ("Partner with the name \"{0}\" already exists!"), Name), ErrorSeverity.Warning, 0, state, same));
		}

		/// <summary>The partners of the group (of all groups with null) whose name has the text, without the default partner where asked.</summary>
		public static BindingListModel<Partner> GetAll (long? groupId, string name, bool excludeSystemPartner)
		{
			return new BindingListModel<Partner> (GetAll (groupId).Where (p => (name == null || (p.Name ?? string.Empty).IndexOf (name, StringComparison.CurrentCultureIgnoreCase) >= 0) &&
				(!excludeSystemPartner || p.Id != DefaultId)));
		}

		/// <summary>The partner that documents for the partner are kept under; a partner here belongs to no other, so it is itself.</summary>
		public static long GetMainPartnerId (long id)
		{
			return id;
		}

		/// <summary>The partner that documents for this one are kept under (see GetMainPartnerId).</summary>
		public Partner GetMainPartner ()
		{
			long mainId = GetMainPartnerId (Id);
			return mainId == Id ? this : GetById (mainId);
		}

		public static Partner GetById (long id)
		{
			return table.GetById (id);
		}

		public static Partner GetByCode (string code)
		{
			return table.GetFirst ("Code = @code AND Deleted = 0", new DbParam ("code", code));
		}

		public static Partner GetByName (string name)
		{
			return table.GetFirst ("Company = @name AND Deleted = 0", new DbParam ("name", name));
		}

		public static Partner GetByPhone (string phone)
		{
			return table.GetFirst ("Phone = @phone AND Deleted = 0", new DbParam ("phone", phone));
		}

		public static Partner GetByTaxNumber (string taxNumber)
		{
			return table.GetFirst ("TaxNo = @taxNumber AND Deleted = 0", new DbParam ("taxNumber", taxNumber));
		}

		public static Partner GetByBulstat (string bulstat)
		{
			return table.GetFirst ("Bulstat = @bulstat AND Deleted = 0", new DbParam ("bulstat", bulstat));
		}

		/// <summary>The first partner that is not deleted.</summary>
		public static long GetDefaultId ()
		{
			return table.GetFirst ("Deleted = 0")?.Id ?? DefaultId;
		}

		public static Partner GetByGuid (string guid)
		{
			return table.GetFirst ("Guid = @guid", new DbParam ("guid", guid));
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>The days the supplier takes to deliver what is ordered from it.</summary>
		public int LeadTimeDays { get; set; }

		/// <summary>The partners of the group, or of all groups with null.</summary>
		public static List<Partner> GetAll (long? groupId)
		{
			return groupId.HasValue ? table.GetAll ("Deleted = 0 AND GroupID = @group", new Warehouse.Data.DbParam ("group", groupId.Value)) : GetAll ();
		}

		/// <summary>The name as documents print it.</summary>
		public string Name2 { get; set; } = string.Empty;
		/// <summary>The address as documents print it, such as a delivery address.</summary>
		public string Address2 { get; set; } = string.Empty;
		/// <summary>The liable person and city as documents print them.</summary>
		public string LiablePerson2 { get; set; } = string.Empty;
		public string City2 { get; set; } = string.Empty;
		/// <summary>Whether the partner's invoices are drawn up in their international form.</summary>
		public bool RequiresInternationalInvoice { get; set; }
		public string Note { get; set; } = string.Empty;
		public DateTime? Birthday { get; set; }

		/// <summary>The partner whose customer card has the number, in any letter case.</summary>
		public static Partner GetByCard (string cardNumber)
		{
			return table.GetFirst ("LOWER(CardNumber) = LOWER(@card) AND Deleted = 0", new DbParam ("card", cardNumber));
		}
	}
}
