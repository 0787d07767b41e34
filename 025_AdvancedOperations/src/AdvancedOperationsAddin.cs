/// <summary>The add-in itself: its name, which its shortcuts' paths begin with and its layouts are looked up under.</summary>
internal static class AdvancedOperationsAddin
{
	public const string Name = "Warehouse.AdvancedOperations";
}
