/*
 * PIN prompt for ending all user sessions, built on a message entry dialog with a default text and
 * a validation pattern.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

internal sealed class TextEntryDialog : MessageEntry
{
	public TextEntryDialog(string defaultText)
		: base(Translator.GetString("Résiliation de connexion"), "pincode.png", Translator.GetString("Veuillez entrer le code PIN pour résilier toutes les connexions utilisateurs"), null)
	{
        Text = defaultText;
        // Accepts one to four ASCII letters or digits and nothing else.
        ValidationRegex = @"^[a-zA-Z0-9]{1,4}$";
		ValidationErrorMessage = Translator.GetString("Le code PIN doit être composé de 4 chiffres ou lettres.");
	}

    public override string HelpFile
    {
        get { return "CancelUsersSessions"; }
    }
}
