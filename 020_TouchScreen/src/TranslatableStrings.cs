/// <summary>
/// Texts of the touch screen's dialogs, passed to Translator.GetString; a class of the add-in's
/// resources that no part held (only the names its built callers use).
/// </summary>
internal static class TranslatableStrings
{
	public const string ExitWindowTitle = "Note";
	public const string LockCode = "Enter the note:";
	public const string MonitoreaMenu = "Kitchen display";
	public const string MonitoreaReport = "Kitchen display report";
	public const string NameOf_heading = "{0}";
	public const string KitchenPrinterButtonsOrderSetup = "Kitchen printer buttons";
	public const string KitchenPrinterButtons = "Number of kitchen printer buttons:";
	public const string KitchenPrinterButtonNames = "Names of the kitchen printer buttons";
	public const string ButtonNumber = "Button {0}";
	public const string BackToList = "Back to the list";
	public const string NamesDuplicate = "The name \"{0}\" is given twice. Do you want to keep it?";
	public const string CmdOrderForCustomer = "Order for a customer";
	public const string CmdInsertCustomer = "Enter the customer's name:";
	public const string ValidationCustomer = "The name may hold 1 to 40 letters without spaces.";

}
