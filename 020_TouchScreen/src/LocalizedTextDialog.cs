/*
 * Shows a text entry that needs at least one non-whitespace character and carries per-locale
 * variants of that text. The constructor loads the given locale/text pairs into a LocalizationSet
 * under the Text key, and ToPairs reads the pairs back from that same key.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;

internal sealed class LocalizedTextDialog : MessageEntry
{
	private readonly LocalizationSet localizationSet;

	public LocalizedTextDialog(string text, KeyValuePair<string, string>[] textsByLocale)
		: base(Translator.GetString("Additional language texts"), "gtk-texts", Translator.GetString("Predefined texts by country"), null)
	{
		Text = text;
		// The pattern \S matches any non-whitespace character, so blank or all-space input fails
		// validation.
		ValidationRegex = @"\S";
		ValidationErrorMessage = Translator.GetString("Text is required.");

		localizationSet = new LocalizationSet();
		foreach (KeyValuePair<string, string> localized in textsByLocale)
			localizationSet.SetText(nameof(Text), localized.Key, localized.Value);
		SetTextLocalizations(localizationSet);
	}

	public override string HelpFile => "configurar-touchscreen";

	public KeyValuePair<string, string>[] ToPairs()
	{
		return localizationSet.GetTexts(nameof(Text)).ToArray();
	}
}
