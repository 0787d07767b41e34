/*
 * Adds optional file logging and three modal dialog helpers to the class. A shared flag, toggled
 * by the chainable EnableLogging and DisableLogging, gates every WriteLog call. WriteLog appends
 * one formatted entry to a file named from a cached base path, and reports write failures without
 * throwing. Each dialog helper runs a modal dialog and returns a string, with an empty string when
 * the user does not confirm.
 */
using System;
using System.IO;

using Gtk;

using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

internal sealed partial class CallSiteCache
{
	#region Logging

	private string GetLogFilePath()
	{
		// The path is built on first use and stored in currentTarget, so later calls reuse it
		// without touching StoragePaths again.
		return currentTarget ?? (currentTarget = Path.Combine(StoragePaths.UserAppDataFolder, ResourceStrings.GetLocalizedString(1533605476)));
	}

	/// <summary>
	/// Returns this so logging can be switched on within a chained call.
	/// </summary>
	public CallSiteCache EnableLogging()
	{
		isEnabled = true;
		return this;
	}

	public CallSiteCache DisableLogging()
	{
		isEnabled = false;
		return this;
	}

	private void WriteLog(string source, string operation, string details)
	{
		// When disabled, nothing is formatted and the path is never built.
		if (!isEnabled)
			return;

		try
		{
			// The file name is the cached path plus a suffix formatted from the current time, and
			// the entry is also formatted with that time.
			File.AppendAllText(GetLogFilePath() + string.Format(ResourceStrings.GetLocalizedString(1533605669), DateTime.Now),
				string.Format(ResourceStrings.GetLocalizedString(1533605647), DateTime.Now, source, operation, details, Environment.NewLine));
		}
		catch (Exception ex)
		{
			// Failures are reported and swallowed, so a logging problem never interrupts the
			// caller.
			ErrorHandling.LogException(ex, (string) null, ErrorSeverity.Error);
		}
	}

	private void WriteLog(string operation, string details)
	{
		// Supplies a fixed localized source for callers that have none.
		WriteLog(ResourceStrings.GetLocalizedString(1533602045), operation, details);
	}

	#endregion

	#region Dialogs

	private static string SelectFromList(string message, string[] items)
	{
		using (MessageSelect dialog = new MessageSelect(message, items))
		{
			// Any response other than Ok yields an empty string, so a cancel looks the same as an
			// empty selection.
			return ((DialogBase) dialog).Run() == ResponseType.Ok ? dialog.SelectedItem : string.Empty;
		}
	}

	private static string PromptValidatedEntry(string message, string mask)
	{
		// Builds the validation pattern from the mask by a chain of literal replacements. Each
		// Replace sees the output of the ones before it, so reordering them can change the result.
		string pattern = mask.Replace(ResourceStrings.GetLocalizedString(1533605490), ResourceStrings.GetLocalizedString(1533605450));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605443), ResourceStrings.GetLocalizedString(1533605467));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605418), ResourceStrings.GetLocalizedString(1533605410));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605435), ResourceStrings.GetLocalizedString(1533605450));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533554451), ResourceStrings.GetLocalizedString(1533605427));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605400), ResourceStrings.GetLocalizedString(1533605393));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605876), ResourceStrings.GetLocalizedString(1533605837));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605846), ResourceStrings.GetLocalizedString(1533605807));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533605818), ResourceStrings.GetLocalizedString(1533605807));
		pattern = pattern.Replace(ResourceStrings.GetLocalizedString(1533569044), ResourceStrings.GetLocalizedString(1533605811));
		// The converted mask is wrapped in a fixed prefix and suffix.
		pattern = ResourceStrings.GetLocalizedString(1533605764) + pattern + ResourceStrings.GetLocalizedString(1533605788);

		using (MessageEntry dialog = new MessageEntry(Translator.GetString(ResourceStrings.GetLocalizedString(1533559714), (string) null),
			string.Empty, message, ResourceStrings.GetLocalizedString(1533605780)))
		{
			dialog.ValidationRegex = pattern;
			// Cancelling or closing returns an empty string instead of the typed text.
			if (((DialogBase) dialog).Run() != ResponseType.Ok)
				return string.Empty;

			return dialog.Text;
		}
	}

	private static string AskQuestion(string message, string buttonSet)
	{
		// An unrecognized buttonSet falls back to a single OK button.
		MessageButtons buttons = MessageButtons.OK;
		if (buttonSet == ResourceStrings.GetLocalizedString(1533605759))
			buttons = MessageButtons.OK;
		else if (buttonSet == ResourceStrings.GetLocalizedString(1533605744))
			buttons = MessageButtons.Yes | MessageButtons.No;
		else if (buttonSet == ResourceStrings.GetLocalizedString(1533605700))
			buttons = MessageButtons.OK | MessageButtons.Cancel;
		else if (buttonSet == ResourceStrings.GetLocalizedString(1533605723))
			buttons = MessageButtons.Yes | MessageButtons.No | MessageButtons.Cancel;

		ResponseType response = Message.ShowQuestionDialog(Translator.GetString(ResourceStrings.GetLocalizedString(1533559714), (string) null),
			message, string.Empty, ResourceStrings.GetLocalizedString(1533605780), buttons, (Func<Gdk.Pixbuf>) null);

		switch (response)
		{
			case ResponseType.No:
				return ResourceStrings.GetLocalizedString(1533542793);
			case ResponseType.Yes:
				return ResourceStrings.GetLocalizedString(1533562380);
			case ResponseType.Cancel:
				return ResourceStrings.GetLocalizedString(1533559509);
			// Ok maps back to the same string used to request the OK-only button set.
			case ResponseType.Ok:
				return ResourceStrings.GetLocalizedString(1533605759);
			// Any other response, such as closing the dialog, gives an empty string.
			default:
				return string.Empty;
		}
	}

	#endregion
}
