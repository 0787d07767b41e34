namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>The TCP port the exchange with the POS terminals listens on.</summary>
		[ConfigurationMember ("5000")]
		public int PosPort { get; set; }

		/// <summary>How many lines the exchange's log keeps in view, for all terminals and for each one.</summary>
		[ConfigurationMember ("1000")]
		public int PosKvstring { get; set; }
	}
}
