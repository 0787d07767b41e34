namespace Warehouse.Business.Reporting
{
	/// <summary>One location's row of the summary: its closed figures, by the column indices of <see cref="SummaryReport"/>.</summary>
	public sealed class SummaryEntity
	{
		public long Id { get; set; }
		public string Name { get; set; } = string.Empty;
		public double[] Values { get; set; } = new double[0];
		public string Currency { get; set; } = string.Empty;
	}

	/// <summary>A location the user may choose in the summary.</summary>
	public sealed class SummaryLocation
	{
		public long Id { get; set; }
		public string Name { get; set; } = string.Empty;
	}

	/// <summary>How many days a good's stock lasts at the pace it sold in the period; -1 when it did not sell.</summary>
	public sealed class SummaryStockCover
	{
		public string Name { get; set; } = string.Empty;
		public double Stock { get; set; }
		public double PerDay { get; set; }
		public double Days { get; set; }
	}
}
