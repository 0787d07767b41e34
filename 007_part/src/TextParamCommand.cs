using Warehouse.Business;
using Warehouse.Data;

internal sealed class TextParamCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TextParamCommand"/> class.
	/// </summary>
	public TextParamCommand()
		: base(DeviceCommands.PrintReceipt)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Text1")));
	}
}
