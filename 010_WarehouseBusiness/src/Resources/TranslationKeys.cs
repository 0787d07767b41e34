namespace Warehouse.Business.Resources
{
	/// <summary>The texts that the device command panels name their parameters by; each is looked up with Translator.GetString.</summary>
	public static class TranslationKeys
	{
		public const string Description = "Description";
		public const string ParameterAmount = "Amount";
		public const string ParameterDaysBefore = "Days before";
		public const string ParameterDepartmentFlag = "Department flag";
		public const string ParameterName = "Name";
		public const string ParameterPartialReceipt = "Partial receipt";
		public const string ParameterQuantity = "Quantity";
		public const string ParameterSum = "Sum";
		public const string ParameterValue = "Value";
		public const string ParameterWarehouse = "Warehouse";

		// the texts the licence consumers describe themselves by
		public const string CHANGING_FISCAL_PRINTER = "Changing fiscal printer";
		public const string SALE_MODULE = "Sale module";
	}

	/// <summary>The contexts texts are translated in (the second argument of Translator.GetString).</summary>
	public static class TranslationGroups
	{
		public const string LICENSE = "License";
	}
}
