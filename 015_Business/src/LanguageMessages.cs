// Stand-in: LanguageMessages is a table of hidden strings (the SQL that DataAccessExtender's
// maintenance statements are built from) whose decoder and resource no part holds. No string
// ships and none is decoded here: every member throws, as a hidden string with no resource does.
using System;

internal static class LanguageMessages
{
	private const string NotShipped = "hidden strings are not shipped";

	internal static string k => throw new InvalidOperationException(NotShipped);
	internal static string l => throw new InvalidOperationException(NotShipped);
	internal static string m => throw new InvalidOperationException(NotShipped);
	internal static string n => throw new InvalidOperationException(NotShipped);
	internal static string o => throw new InvalidOperationException(NotShipped);
	internal static string p => throw new InvalidOperationException(NotShipped);
	internal static string q => throw new InvalidOperationException(NotShipped);
	internal static string r => throw new InvalidOperationException(NotShipped);
	internal static string s => throw new InvalidOperationException(NotShipped);
	internal static string t => throw new InvalidOperationException(NotShipped);
	internal static string u => throw new InvalidOperationException(NotShipped);
	internal static string v => throw new InvalidOperationException(NotShipped);
	internal static string w => throw new InvalidOperationException(NotShipped);
	internal static string x => throw new InvalidOperationException(NotShipped);
	internal static string y => throw new InvalidOperationException(NotShipped);
	internal static string z => throw new InvalidOperationException(NotShipped);
	internal static string aa => throw new InvalidOperationException(NotShipped);
	internal static string ab => throw new InvalidOperationException(NotShipped);
	internal static string ac => throw new InvalidOperationException(NotShipped);
	internal static string ad => throw new InvalidOperationException(NotShipped);
	internal static string ae => throw new InvalidOperationException(NotShipped);
	internal static string af => throw new InvalidOperationException(NotShipped);
	internal static string ag => throw new InvalidOperationException(NotShipped);
	internal static string ah => throw new InvalidOperationException(NotShipped);
	internal static string ai => throw new InvalidOperationException(NotShipped);
	internal static string aj => throw new InvalidOperationException(NotShipped);
	internal static string ak => throw new InvalidOperationException(NotShipped);
	internal static string al => throw new InvalidOperationException(NotShipped);
	internal static string am => throw new InvalidOperationException(NotShipped);
	internal static string an => throw new InvalidOperationException(NotShipped);
	internal static string ao => throw new InvalidOperationException(NotShipped);
	internal static string ap => throw new InvalidOperationException(NotShipped);
	internal static string aq => throw new InvalidOperationException(NotShipped);
	internal static string ar => throw new InvalidOperationException(NotShipped);
}
