namespace Warehouse.AdvancedOperations.Business
{
	/// <summary>The texts the operations look up with Translator, and the key of the signature they keep.</summary>
	internal static class Translations
	{
		public const string Signature = "Signature";
		public const string Cash_return = "Cash return";
		public const string Product_expense_on_supplier_return = "Product expense on supplier return";
	}
}
