/*
 * Text-entry dialog whose input is checked against a fixed regex, showing a fixed translated error
 * message when it does not match. A blank or missing default value falls back to the same
 * translated string passed as the first base argument.
 */
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

internal sealed class ValidatedMessageEntry : MessageEntry
{
	public ValidatedMessageEntry(string defaultValue)
		: base(Translator.GetString(StringDecoder.Decode(-56700735)), StringDecoder.Decode(-56700715), Translator.GetString(StringDecoder.Decode(-56709840)), null)
	{
		Text = string.IsNullOrWhiteSpace(defaultValue) ? Translator.GetString(StringDecoder.Decode(-56700735)) : defaultValue;
		ValidationRegex = StringDecoder.Decode(-56709828);
		ValidationErrorMessage = Translator.GetString(StringDecoder.Decode(-56700621));
	}

	public override string HelpFile => StringDecoder.Decode(-56700574);
}
