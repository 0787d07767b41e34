using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A company the database keeps documents for: the user's own, with its name, address and
	/// tax numbers as documents print them. One of them is the default.
	/// </summary>
	public class CompanyRecord : ICacheableEntity<CompanyRecord>
	{
		private static readonly EntityTable<CompanyRecord> table = new EntityTable<CompanyRecord> ("companies",
			"Code", "Name", "MOL=LiablePerson", "City", "Address", "Phone=Telephone", "TaxNo=TaxNumber", "Bulstat", "IsDefault", "Email");

		public long Id { get; set; } = -1;
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string LiablePerson { get; set; } = string.Empty;
		public string City { get; set; } = string.Empty;
		public string Address { get; set; } = string.Empty;
		public string Telephone { get; set; } = string.Empty;
		public string Email { get; set; } = string.Empty;
		public string TaxNumber { get; set; } = string.Empty;
		public string Bulstat { get; set; } = string.Empty;
		public bool IsDefault { get; set; }
		/// <summary>The company's account for VAT at its bank, which a tourist board's report names the company by; not kept in the companies' table, so empty unless set.</summary>
		public string BankVATAccount { get; set; } = string.Empty;
		public bool IsSaved => Id > 0;

		public static CacheEntityCollection<CompanyRecord> Cache { get; } = new CacheEntityCollection<CompanyRecord> ();

		/// <summary>The default company, or else the first one; null in a database without companies.</summary>
		public static CompanyRecord Default => table.GetAll ().OrderByDescending (c => c.IsDefault).FirstOrDefault ();

		public CompanyRecord CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		public static List<CompanyRecord> GetAll ()
		{
			return table.GetAll ();
		}

		public static CompanyRecord GetById (long id)
		{
			return table.GetById (id);
		}

		public static CompanyRecord GetByName (string name)
		{
			return table.GetFirst ("Name = @name", new DbParam ("name", name));
		}

		public static CompanyRecord GetByCode (string code)
		{
			return table.GetFirst ("Code = @code", new DbParam ("code", code));
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}
