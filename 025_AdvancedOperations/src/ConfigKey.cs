/// <summary>
/// The local settings of the currency switch's setup: whether a switch was started and the rate
/// it saved (the switcher's own keys, CurrencySwitcher), and the choices the setup dialog keeps.
/// </summary>
internal static class ConfigKey
{
	public const string AdvancedOperationsCurrencySwitchStarted = Warehouse.AdvancedOperations.Business.Operations.CurrencySwitcher.LC_IN_PROGRESS;
	public const string AdvancedOperationsCurrencySwitchExchangeAmount = Warehouse.AdvancedOperations.Business.Operations.CurrencySwitcher.LC_SECONDARY_RATE;
	public const string AdvancedOperationsCurrencySwitchCopyDatabase = "AdvancedOperationsCurrencySwitchCopyDatabase";
	public const string AdvancedOperationsCurrencySwitchCopyDatabaseName = "AdvancedOperationsCurrencySwitchCopyDatabaseName";
	public const string AdvancedOperationsCurrencySwitchDocumentsReadonly = "AdvancedOperationsCurrencySwitchDocumentsReadonly";
}
