/*
 * Holds one payment line of a form: currency, amount, exchange rate, total and VAT code. Each
 * property is tied by a FormMemberMapping attribute to a form member of the same name.
 */
using Warehouse.Business.Documents;

sealed class PaymentFormRow
{
	string currency;
	double amount;
	double exchangeRate;
	double totalTZS;
	string vatCode;

	public PaymentFormRow()
	{
	}

	[FormMemberMapping("Currency")]
	public string Currency
	{
		get { return currency; }
		set { currency = value; }
	}

	[FormMemberMapping("Amount")]
	public double Amount
	{
		get { return amount; }
		set { amount = value; }
	}

	[FormMemberMapping("ExchangeRate")]
	public double ExchangeRate
	{
		get { return exchangeRate; }
		set { exchangeRate = value; }
	}

	[FormMemberMapping("TotalTZS")]
	public double TotalTZS
	{
		get { return totalTZS; }
		set { totalTZS = value; }
	}

	[FormMemberMapping("VatCode")]
	public string VatCode
	{
		get { return vatCode; }
		set { vatCode = value; }
	}
}
