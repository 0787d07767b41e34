namespace Warehouse.Presentation.Resources
{
	/// <summary>The names the presentation's dialogs check restrictions by and look their texts up by (Translator.GetString).</summary>
	public static class Strings
	{
		/// <summary>The restriction on giving the invoice receipt another partner in the payment window.</summary>
		public const string AllowChangePartnerWhenPrintingInvoice = "AllowChangePartnerWhenPrintingInvoice";
		public const string QuestionDefaultPriceDescriptionDialog = "QuestionDefaultPriceDescriptionDialog";
		public const string Yes = "Yes";
	}
}
