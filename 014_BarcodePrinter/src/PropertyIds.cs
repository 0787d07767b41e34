/// <summary>
/// The keys of the operation properties the label printing reads. An operation's price group is
/// kept under "price_group", the key the price change page keeps it under.
/// </summary>
static class PropertyIds
{
	public const string PRICE = "price_group";
}
