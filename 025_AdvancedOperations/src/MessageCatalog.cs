/// <summary>The texts of the booking profile's package editor, looked up with Translator, by the part of the program they belong to.</summary>
internal static class MessageCatalog
{
	internal static class AdvancedOperations
	{
		public const string PACKAGE_EDITOR_CAPTION = "Package";
		public const string PACKAGE_EDITOR_ALL_RATE_TYPES = "All rate types";
		public const string PACKAGE_EDITOR_PARTICULAR_RATE_TYPE = "Rate type:";
		public const string PACKAGE_EDITOR_ADD_TO_RATE = "Add to the rate";
		public const string PACKAGE_EDITOR_SUBTRACT_FROM_RATE = "Subtract from the rate";
		public const string PACKAGE_EDITOR_TITLE_IS_REQUIRED = "Enter the name of the package.";
		public const string BOOKING_EDITOR_ITEM_PACKAGE_QUANTITY_CAPTION = "Quantity";
		public const string BOOKING_EDITOR_ITEM_PACKAGE_PRICE_CAPTION = "Price";
		public const string BOOKING_EDITOR_ITEM_PACKAGE_IS_EMPTY = "The package has no items.";
		public const string BOOKING_EDITOR_CHARD_APPLICATION_CAPTION = "Charged";
		public const string TEMPLATE_EDITOR_MULTIPLIER_CAPTION = "Multiplier";
	}

	internal static class Common
	{
		public const string NAME = "Name";
		public const string OK_BUTTON_CAPTION = "OK";
		public const string CANCEL_BUTTON_CAPTION = "Cancel";
		public const string YES_COMMAND = "Yes";
	}

	internal static class Booking
	{
		public const string CONFIRM = "Confirm";
		public const string DELETE_ITEM_QUESTION = "Do you want to delete the item?";
	}

	internal static class Dialogs
	{
		public const string ITEM = "Item";
		public const string NEW_ITEMS_ENTRY_PLACEHOLDER_TEXT = "Enter an item";
	}
}
