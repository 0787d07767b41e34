namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A VAT rate that items are sold with.
	/// </summary>
	public class VATGroup : ICacheableEntity<VATGroup>
	{
		public const long DefaultVATGroupId = 1;

		private static readonly EntityTable<VATGroup> table = new EntityTable<VATGroup> ("vatgroups",
			"Code", "Name", "VATValue=VatValue");

		public long Id { get; set; } = -1;
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		/// <summary>The rate in percent.</summary>
		public double VatValue { get; set; }

		public static CacheEntityCollection<VATGroup> Cache { get; } = new CacheEntityCollection<VATGroup> ();

		public VATGroup CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		public static List<VATGroup> GetAll ()
		{
			return table.GetAll ();
		}

		public static VATGroup GetById (long id)
		{
			return table.GetById (id);
		}

		/// <summary>
		/// Adds the VAT of the amount to the group's sum in <paramref name="vatByGroup"/> (by the
		/// group's id): the part of it the rate makes when <paramref name="includesVat"/>, else the
		/// rate of it.
		/// </summary>
		public void AccumulateBreakdown (double amount, bool includesVat, Dictionary<long, double> vatByGroup)
		{
			double vat = includesVat ? amount * VatValue / (100 + VatValue) : amount * VatValue / 100;
			vatByGroup.TryGetValue (Id, out double sum);
			vatByGroup [Id] = sum + vat;
		}

		/// <summary>The code of the VAT group a fiscal printer's tax group stands for: its letter, as the device manager reads it back.</summary>
		public static string GetVATCode (Warehouse.Data.FiscalPrinterTaxGroup taxGroup)
		{
			// The group's first name: the enum's other names for it share its value, and ToString may give any of them.
			return typeof (Warehouse.Data.FiscalPrinterTaxGroup).GetFields (System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).First (f => (Warehouse.Data.FiscalPrinterTaxGroup) f.GetValue (null) == taxGroup).Name;
		}

		/// <summary>The fiscal printer's tax group a VAT code stands for (<see cref="GetVATCode"/> read back); an exempt code gives Exempt, one of no group Unknown.</summary>
		public static Warehouse.Data.FiscalPrinterTaxGroup GetVATCodeValue (string code)
		{
			if (Enum.TryParse (code, true, out Warehouse.Data.FiscalPrinterTaxGroup taxGroup))
				return taxGroup;
			return code != null && code.IndexOf ("Exempt", StringComparison.OrdinalIgnoreCase) >= 0 ? Warehouse.Data.FiscalPrinterTaxGroup.Exempt : Warehouse.Data.FiscalPrinterTaxGroup.Unknown;
		}

		/// <summary>The VAT codes by the fiscal printers' tax groups (<see cref="GetVATCode"/>).</summary>
		public static Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, string> VatCodes { get; } = Enum.GetValues (typeof (Warehouse.Data.FiscalPrinterTaxGroup)).Cast<Warehouse.Data.FiscalPrinterTaxGroup> ().Distinct ().ToDictionary (g => g, GetVATCode);

		public override string ToString ()
		{
			return Name;
		}
	}

	public static class VATGroupCache
	{
		/// <summary>
		/// The VAT group with this code, cached once read; null when no group has it. VAT groups are
		/// not kept per operation type here, so <paramref name="operationType"/> leaves out none.
		/// </summary>
		public static VATGroup GetByCode (this CacheEntityCollection<VATGroup> cache, string code, Warehouse.Data.OperationType operationType = default)
		{
			VATGroup group = VATGroup.GetAll ().FirstOrDefault (g => g.Code == code);
			cache.Set (group);
			return group;
		}
	}
}
