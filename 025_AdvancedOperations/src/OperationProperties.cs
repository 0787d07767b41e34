/// <summary>
/// The keys a sale line keeps its access-control values under: the card scanned for the user sent to the access
/// controllers, and the access level the card is given.
/// </summary>
internal static class OperationProperties
{
    public const string AccessControlUsersToCardReader = "AccessControlUsersToCardReader";
    public const string AccessControlLevelFrom = "AccessControlLevelFrom";
}
