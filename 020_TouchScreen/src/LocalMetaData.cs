/// <summary>
/// The keys of the operation and line values the kitchen display reads: the line a linked line
/// belongs after, and the sale a point-of-sale order was made from.
/// </summary>
internal static class LocalMetaData
{
	public const string KitchenLink_DetailParentLinkID = "KitchenLink_DetailParentLinkID";
	public const string PointOfSale_OriginalSaleId = "PointOfSale_OriginalSaleId";
}
