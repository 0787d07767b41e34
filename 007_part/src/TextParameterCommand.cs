/// <summary>
/// Settings panel for command value 86 with two DateTimeEditor settings and no text settings, each
/// editor given its own translated label.
/// </summary>
internal sealed class TextParameterCommand : DeviceCommandTable
{
	public TextParameterCommand() : base((Warehouse.Data.DeviceCommands)86)
	{
		AddSetting(new DateTimeEditor(Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678791395), null)));
		AddSetting(new DateTimeEditor(Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678791410), null)));
	}
}
