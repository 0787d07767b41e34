/// <summary>
/// Settings panel for command value 70 with two settings, each a combo of boolean choices typed as
/// bool and given a translated label.
/// </summary>
internal sealed class BoolParameterCommand : DeviceCommandTable
{
	public BoolParameterCommand() : base((Warehouse.Data.DeviceCommands)70)
	{
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794623), null)));
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678790716), null)));
	}
}
