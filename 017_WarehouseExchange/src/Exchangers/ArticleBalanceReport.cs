namespace Warehouse.Exchange.Exchangers
{
	/// <summary>
	/// The number of records an exchange writes or reads without a licence, as the other
	/// exchangers' limitation of ten rows.
	/// </summary>
	static class ArticleBalanceReport
	{
		public const int MaxOutputRecordsNr = 10;
	}
}
