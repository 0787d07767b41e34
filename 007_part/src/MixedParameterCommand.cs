/// <summary>
/// Settings panel for command value 57 with three settings: a double text field, a combo of payment
/// type choices typed as BasePaymentType, and a long text field, each with a translated label.
/// </summary>
internal sealed class MixedParameterCommand : DeviceCommandTable
{
	public MixedParameterCommand() : base((Warehouse.Data.DeviceCommands)57)
	{
		AddSetting(new TextSettingItem(typeof(double), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678790757), null)));
		AddSetting(new ComboParameter(ComboParameter.PaymentTypeChoices(), typeof(Warehouse.Data.BasePaymentType), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678790852), null)));
		AddSetting(new TextSettingItem(typeof(long), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678792794), null)));
	}
}
