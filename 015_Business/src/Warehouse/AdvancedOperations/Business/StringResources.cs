namespace Warehouse.AdvancedOperations.Business
{
	/// <summary>The texts of the booking profile's rate types editor, looked up with Translator (RateTitle and StringWithBrackets are contexts).</summary>
	internal static class StringResources
	{
		public const string RateTitle = "Rate";
		public const string StringWithBrackets = "StringWithBrackets";
		public const string RateTypesOfThisProfile = "Rate types of this profile";
		public const string RateTypesEdit_GridHeader_RateTypeName = "Rate type";
		public const string RateTypesEdit_GridHeader_Item = "Item";
		public const string RateTypesEdit_ColumnPlaceholderText_RateType = "Enter the item of the rate";
		public const string RateTypesEdit_LACCol_Header = "{0} rate";
		public const string RateTypesEdit_RuleName = "{0}: {1} {2}";
		public const string RateTypesEdit_DeleteQuestion = "Delete rate type";
		public const string RateTypesEdit_DeleteQuestion_MainText = "Do you want to delete the rate type?";
		public const string RateTypesEdit_MissingName = "Enter the name of the rate type.";
		public const string RateTypesEdit_MissingBannerModel = "Choose the item of the rate type.";
		public const string RateTypesEdit_NameDuplicated = "Another rate type has the same name.";
		public const string RateTypesEdit_BannerModelDuplicated = "Another rate type has the same item.";
		public const string Create = "Save";
		public const string Cancel = "Cancel";
	}
}
