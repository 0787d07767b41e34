/// <summary>
/// The restriction names of the order page's interventions; no part registers them, so they are
/// free to every user (RestrictionTree.HasAccess).
/// </summary>
internal static class InterventionAuthorization
{
	public const string TransferItemsPermissionCode = "TransferItems";
}
