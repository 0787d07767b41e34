namespace Warehouse.Exchange
{
	/// <summary>The names the operation exchange keeps an operation's invoice under, and the measure of an item it makes.</summary>
	public static class Consts
	{
		public const string InvoiceNumberPropertyKey = Warehouse.Business.Operations.Operation.NUMBER_PROPERTY_NAME;
		public const string InvoiceDatePropertyKey = Warehouse.Business.Operations.Operation.DATE_PROPERTY_NAME;
		public const string InvoiceTaxDatePropertyKey = "InvoiceTaxDate";
		public const string InvoiceRecipientPropertyKey = "InvoiceRecipient";
		public const string InvoiceRecipientIdPropertyKey = "InvoiceRecipientId";
		public const string InvoiceProviderPropertyKey = "InvoiceProvider";
		public const string InvoiceReasonPropertyKey = "InvoiceReason";
		public const string InvoiceDescriptionPropertyKey = "InvoiceDescription";
		public const string InvoiceLocationPropertyKey = "InvoiceLocation";
		public const string DefaultItemMUName = "pcs.";
	}
}
