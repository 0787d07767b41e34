/// <summary>
/// Holds one receipt summary row: a number, a label, and amount, tax base, tax and total, each
/// behind a plain get/set pair with no validation or derived values, so the total is whatever the
/// caller stores rather than base plus tax.
/// </summary>
internal sealed class ReceiptSummary
{
	private long number;
	private string label;
	private double amount;
	private double taxBase;
	private double tax;
	private double total;

	public long GetNumber()
	{
		return number;
	}

	public void SetNumber(long value)
	{
		number = value;
	}

	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	public double GetAmount()
	{
		return amount;
	}

	public void SetAmount(double value)
	{
		amount = value;
	}

	public double GetTaxBase()
	{
		return taxBase;
	}

	public void SetTaxBase(double value)
	{
		taxBase = value;
	}

	public double GetTax()
	{
		return tax;
	}

	public void SetTax(double value)
	{
		tax = value;
	}

	public double GetTotal()
	{
		return total;
	}

	public void SetTotal(double value)
	{
		total = value;
	}
}
