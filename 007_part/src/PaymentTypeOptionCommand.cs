/*
 * Command table with a payment-type setting, picked from a combo of payment-type choices, plus one
 * string value item.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class PaymentTypeOptionCommand : DeviceCommandTable
{
	public PaymentTypeOptionCommand () : base (DeviceCommands.PaymentTypeOption)
	{
		AddSetting (new ComboParameter (ComboParameter.PaymentTypeChoices (), typeof (BasePaymentType), Translator.GetString (LocalizedStrings.Get (1678790852))));
		AddValueItem (new TextParameter (typeof (string), Translator.GetString (LocalizedStrings.Get (1678790875))));
	}
}
