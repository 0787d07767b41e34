/*
 * Offers one yes/no setting, shown as a boolean combo, for the payment-method verification device
 * command.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class ColumnSettingsPage : DeviceCommandTable
{
	public ColumnSettingsPage() : base(DeviceCommands.VerifyPaymentMethodsMferp)
	{
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString("Verify payment methods")));
	}
}
