namespace Warehouse.Component.Exchange
{
	/// <summary>The ids the document exchangers go by.</summary>
	public static class DataExchangers
	{
		/// <summary>The Hub's sharing of a document through the cloud (an RS.GE waybill from a form).</summary>
		public const string Sync = "Sync";
	}
}
