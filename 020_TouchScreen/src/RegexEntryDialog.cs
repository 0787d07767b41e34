/*
 * Opens a message-entry dialog with translated order-for-customer title and insert-customer
 * prompt, pre-filled with the argument, and sets a validation pattern plus translated error
 * message.
 */
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

sealed class RegexEntryDialog : MessageEntry
{
    public RegexEntryDialog(string productName) : base(Translator.GetString(TranslatableStrings.CmdOrderForCustomer), "id.dialogEntryCustomer", Translator.GetString(TranslatableStrings.CmdInsertCustomer), null)
    {
        this.Text = productName;
        // Anchored pattern: one to 40 ASCII letters only, so spaces, digits or accented letters
        // fail.
        this.ValidationRegex = "^[a-zA-Z]{1,40}$";
        this.ValidationErrorMessage = Translator.GetString(TranslatableStrings.ValidationCustomer);
    }

    public override string HelpFile
    {
        get
        {
            return "id.dialogMessageEntryCustomer";
        }
    }
}
