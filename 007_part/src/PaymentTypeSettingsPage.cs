/*
 * Page for the Payment command, with two settings.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class PaymentTypeSettingsPage : DeviceCommandTable
{
	public PaymentTypeSettingsPage()
		:base(DeviceCommands.Payment)
	{
		// Arguments are passed in registration order: the payment type, then the amount as a
		// string.
		AddSetting(new ComboParameter(ComboParameter.PaymentTypeChoices(), typeof(BasePaymentType), Translator.GetString("Payment type")));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Amount")));
	}
}
