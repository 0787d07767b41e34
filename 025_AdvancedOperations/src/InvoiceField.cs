/// <summary>The names of an invoice's properties that the choosers' columns and text filter read.</summary>
static class InvoiceField
{
	public const string Number = "Number";
	public const string Recipient = "RecipientName";
}
