namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>Whether the partner editor shows the tab of the partner's last operations.</summary>
		[ConfigurationMember ("true")]
		public bool ShowInPartnerLastOperations { get; set; }

		/// <summary>How many of the last operations the editors' last-operations tabs list.</summary>
		[ConfigurationMember ("10")]
		public int LastOperationsMaxCount { get; set; }

		/// <summary>The kinds of operations those tabs list, as their numbers joined by commas; empty for invoices and sales.</summary>
		[ConfigurationMember ("")]
		public string LastOperationsTypes { get; set; }

		[ConfigurationMember ("true")]
		public bool EnablePercentDiscounts { get; set; }

		[ConfigurationMember ("false")]
		public bool EnableValueDiscounts { get; set; }
	}
}
