/*
 * Merges the shipped template and catalogs of one locale with an admin's delta catalog into one
 * editable list of rows, and writes the delta and merged catalogs back out. Reload loads the
 * template, the regional and base-locale catalogs and the user delta. BuildRows then gathers every
 * non-obsolete singular key from all of them and derives each row's shipped and user translations
 * and its status. SetTranslation is the path that edits the delta and raises RowChanged; Revert
 * and Import go through it. SaveDelta stores the delta as .po and .mo, while Export writes a
 * merged copy to a chosen folder.
 */
using System.Text.RegularExpressions;
using Warehouse.Data;

namespace Warehouse.Business.Localization;

/// <summary>
/// Import's tally: values applied, values already equal to the row, and keys that match no row.
/// </summary>
public sealed class ImportResult
{
	public int Applied { get; set; }
	public int Unchanged { get; set; }
	public int Unknown { get; set; }
}

/// <summary>
/// One locale of one software package: the catalogs shipped with the
/// application (regional and base locale) and the admin's own delta file.
/// The template (.pot) says which keys exist.
/// </summary>
public sealed class TranslationCatalogSet
{
	/// <summary>
	/// One row per key; referencesByKey collects the distinct references seen for a key across all
	/// sources, in first-seen order.
	/// </summary>
	private readonly Dictionary<string, TranslationRow> rowsByKey = new Dictionary<string, TranslationRow>(StringComparer.Ordinal);
	private readonly Dictionary<string, List<string>> referencesByKey = new Dictionary<string, List<string>>(StringComparer.Ordinal);

	private TranslationCatalogSet(string locale, string packageName)
	{
		Locale = locale;
		PackageName = packageName;
	}

	public string Locale { get; }
	public string PackageName { get; }

	/// <summary>
	/// After Load's normalising, "pt_br" has base "pt"; a locale without '_' has no base.
	/// </summary>
	public string? BaseLocale => Locale.Contains('_') ? Locale.Split('_')[0] : null;

	public PoFile? Template { get; private set; }
	public PoFile? AppRegional { get; private set; }
	public PoFile? AppBase { get; private set; }
	/// <summary>
	/// Assigned by Reload, which Load always runs, so it is set once Load returns.
	/// </summary>
	public PoFile UserDelta { get; private set; } = null!;

	public List<TranslationRow> Rows { get; } = new List<TranslationRow>();

	public bool IsDirty { get; private set; }

	/// <summary>
	/// Set when the delta file exists but failed to load; SaveDelta then refuses to write.
	/// </summary>
	private bool deltaUnreadable;

	public event EventHandler<TranslationRow>? RowChanged;

	public static string TemplatePath(string packageName)
	{
		return System.IO.Path.Combine(StoragePaths.LocaleFolder, packageName + ".pot");
	}

	public static string AppCatalogFolder(string locale)
	{
		return System.IO.Path.Combine(StoragePaths.LocaleFolder, locale, "LC_MESSAGES");
	}

	public static string UserCatalogFolder(string locale)
	{
		return System.IO.Path.Combine(StoragePaths.UserLocaleFolder, locale, "LC_MESSAGES");
	}

	public string UserPoPath => System.IO.Path.Combine(UserCatalogFolder(Locale), PackageName + ".po");
	public string UserMoPath => System.IO.Path.Combine(UserCatalogFolder(Locale), PackageName + ".mo");

	public static TranslationCatalogSet Load(string locale, string packageName)
	{
		// "de-AT" becomes "de_at", so folder names and BaseLocale use the lowercase underscore
		// form.
		var set = new TranslationCatalogSet(locale.Replace('-', '_').ToLowerInvariant(), packageName);
		set.Reload();
		return set;
	}

	public void Reload()
	{
		Template = TryLoad(TemplatePath(PackageName));
		AppRegional = TryLoad(System.IO.Path.Combine(AppCatalogFolder(Locale), PackageName + ".po"));
		AppBase = BaseLocale != null ? TryLoad(System.IO.Path.Combine(AppCatalogFolder(BaseLocale), PackageName + ".po")) : null;

		// An admin's own delta that exists but cannot be read is replaced by an empty one below,
		// so SaveDelta is kept from writing that over it.
		var delta = TryLoad(UserPoPath);
		deltaUnreadable = delta == null && System.IO.File.Exists(UserPoPath);
		if (delta == null)
		{
			delta = new PoFile();
			delta.Header = PoFile.NewHeader(Locale, PackageName);
		}
		UserDelta = delta;
		// A delta that loads without a header entry gets a fresh header too.
		if (UserDelta.Header == null)
			UserDelta.Header = PoFile.NewHeader(Locale, PackageName);

		// Reloading drops unsaved edits, because rows are rebuilt from the files.
		IsDirty = false;
		BuildRows();
	}

	/// <summary>
	/// A missing file and a failed parse both return null; a parse failure is logged as a warning
	/// and not rethrown.
	/// </summary>
	private static PoFile? TryLoad(string path)
	{
		if (!System.IO.File.Exists(path))
			return null;

		try
		{
			return PoFile.Load(path);
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex, ErrorSeverity.Warning);
			return null;
		}
	}

	private void BuildRows()
	{
		Rows.Clear();
		rowsByKey.Clear();
		referencesByKey.Clear();

		var sources = new List<PoFile>();
		if (Template != null)
			sources.Add(Template);
		if (AppRegional != null)
			sources.Add(AppRegional);
		if (AppBase != null)
			sources.Add(AppBase);
		// The delta comes last, so keys known only to the admin's file still get rows.
		sources.Add(UserDelta);

		foreach (var file in sources)
		{
			foreach (var entry in file.Entries)
			{
				// Plural, header and obsolete entries never become rows.
				if (entry.Obsolete || entry.IsHeader || entry.IsPlural)
					continue;

				if (!rowsByKey.TryGetValue(entry.Key, out var row))
				{
					row = new TranslationRow(this, entry.Key);
					rowsByKey[entry.Key] = row;
					Rows.Add(row);
					referencesByKey[entry.Key] = new List<string>();
				}

				var refs = referencesByKey[entry.Key];
				foreach (var reference in entry.References)
				{
					if (!refs.Contains(reference))
						refs.Add(reference);
				}
			}
		}

		foreach (var row in Rows)
		{
			row.AppTranslation = AppTranslationOf(row.Key);
			row.UserTranslation = NonEmpty(UserDelta.FindByKey(row.Key)?.MsgStr);
			// With no template loaded, every key counts as present in it.
			row.InTemplate = Template == null || Template.ByKey.ContainsKey(row.Key);
			// Only the first collected reference is shown, in shortened form.
			row.Reference = ShortReference(referencesByKey[row.Key].FirstOrDefault());
			row.Status = ComputeStatus(row);
		}

		Rows.Sort((a, b) =>
		{
			int c = string.CompareOrdinal(a.Context, b.Context);
			return c != 0 ? c : string.CompareOrdinal(a.Source, b.Source);
		});
	}

	/// <summary>The shipped regional translation, falling back to the base locale.</summary>
	private string? AppTranslationOf(string key)
	{
		// An empty regional msgstr falls through to the base-locale catalog.
		string? value = NonEmpty(AppRegional?.FindByKey(key)?.MsgStr);
		value ??= NonEmpty(AppBase?.FindByKey(key)?.MsgStr);
		return value;
	}

	private static string? NonEmpty(string? value)
	{
		return string.IsNullOrEmpty(value) ? null : value;
	}

	/// <summary>
	/// An override wins even for keys dropped from the template. For example, a key missing from
	/// the template with no override but a regional translation is Obsolete, not Translated.
	/// </summary>
	private TranslationStatus ComputeStatus(TranslationRow row)
	{
		if (row.UserTranslation != null)
			return TranslationStatus.Overridden;
		if (!row.InTemplate)
			return TranslationStatus.Obsolete;
		if (NonEmpty(AppRegional?.FindByKey(row.Key)?.MsgStr) != null)
			return TranslationStatus.Translated;
		if (NonEmpty(AppBase?.FindByKey(row.Key)?.MsgStr) != null)
			return TranslationStatus.Inherited;
		return TranslationStatus.Untranslated;
	}

	/// <summary>
	/// References of the form "path/Type.cs::Member(args)" reduce to
	/// "cs::Member"-style short names: the part after the last space and
	/// the last dot of the path, and the member without its arguments.
	/// References without "::" reduce to their file name.
	/// </summary>
	public static string ShortReference(string? reference)
	{
		// For example, "src/Orders/Order.cs::Save(int id)" gives path "cs" after the last dot and
		// symbol "Save", so the result is "cs::Save". "src/Order.cs:42" gives "Order.cs:42", and a
		// "::" at position 0 is treated as absent.
		if (string.IsNullOrEmpty(reference))
			return string.Empty;

		int colon = reference.IndexOf("::", StringComparison.Ordinal);
		if (colon <= 0)
		{
			int slash = reference.LastIndexOfAny(new[] { '/', '\\' });
			return slash < 0 ? reference : reference.Substring(slash + 1);
		}

		string path = reference.Substring(0, colon);
		int space = path.LastIndexOf(' ');
		if (space >= 0)
			path = path.Substring(space + 1);

		int dot = path.LastIndexOf('.');
		if (dot >= 0)
			path = path.Substring(dot + 1);

		string symbol = reference.Substring(colon + 2);
		int paren = symbol.IndexOf('(');
		if (paren >= 0)
			symbol = symbol.Substring(0, paren);

		return path + "::" + symbol;
	}

	/// <summary>Every {n} placeholder.</summary>
	private static readonly Regex placeholderRegex = new Regex(@"\{\d+(?:[:,][^}]*)?\}", RegexOptions.Compiled);

	/// <summary>
	/// Sets the admin delta. An empty value or one that matches the shipped
	/// translation removes the override.
	/// </summary>
	public void SetTranslation(TranslationRow row, string value)
	{
		// Line endings become LF before comparing, so "a\r\nb" equals a shipped "a\nb".
		value = (value ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
		string app = row.AppTranslation ?? string.Empty;

		PoEntry.SplitKey(row.Key, out string? context, out string msgId);

		if (value.Length == 0 || value == app)
		{
			// Clearing a row without an override changes nothing and raises no event.
			if (row.UserTranslation == null)
				return;

			UserDelta.Remove(context, msgId);
			row.UserTranslation = null;
		}
		else
		{
			// Setting the same override again is a no-op.
			if (row.UserTranslation == value)
				return;

			var entry = UserDelta.GetOrAdd(context, msgId);
			entry.MsgStr = value;
			// An edited value counts as reviewed, so the fuzzy flag is dropped.
			entry.Flags.Remove("fuzzy");
			// A new delta entry copies template references, or else those gathered from all
			// sources, so saved delta files keep source locations.
			if (entry.References.Count == 0)
			{
				var template = Template?.FindByKey(row.Key);
				if (template != null && template.References.Count > 0)
					entry.References.AddRange(template.References);
				else if (referencesByKey.TryGetValue(row.Key, out var refs))
					entry.References.AddRange(refs);
			}
			row.UserTranslation = value;
		}

		row.Status = ComputeStatus(row);
		IsDirty = true;
		RowChanged?.Invoke(this, row);
	}

	public void Revert(TranslationRow row)
	{
		// Passing the shipped value, or empty when none, always takes SetTranslation's removal
		// branch.
		SetTranslation(row, row.AppTranslation ?? string.Empty);
	}

	public Dictionary<TranslationStatus, int> Counts()
	{
		// Every status starts at zero, so callers can read any status without a missing key.
		var counts = new Dictionary<TranslationStatus, int>();
		foreach (TranslationStatus status in Enum.GetValues(typeof(TranslationStatus)))
			counts[status] = 0;
		foreach (var row in Rows)
			counts[row.Status]++;
		return counts;
	}

	/// <summary>Placeholder and punctuation consistency between source and translation.</summary>
	public static bool Validate(string source, string translation, out string? error, out string? warning)
	{
		error = null;
		warning = null;

		// An empty translation always passes, with no error or warning.
		if (string.IsNullOrEmpty(translation))
			return true;

		// Placeholders compare as sorted lists, so order may differ but text and count must match.
		// "{0} of {1}" against "{1} von {0}" passes; "{0:N2}" against "{0}" fails with the error
		// "{{0:N2}} ≠ {{0}}".
		var sourcePlaceholders = placeholderRegex.Matches(source).Cast<Match>().Select(m => m.Value).OrderBy(v => v).ToList();
		var translationPlaceholders = placeholderRegex.Matches(translation).Cast<Match>().Select(m => m.Value).OrderBy(v => v).ToList();

		if (!sourcePlaceholders.SequenceEqual(translationPlaceholders))
		{
			error = "{" + string.Join(", ", sourcePlaceholders) + "} ≠ {" + string.Join(", ", translationPlaceholders) + "}";
			return false;
		}

		var notes = new List<string>();
		// Warnings only: differing newline counts, leading or trailing whitespace on one side
		// only, or ":", "..." or "?" ending just one of the two.
		if (source.Count(c => c == '\n') != translation.Count(c => c == '\n'))
			notes.Add("\\n");
		if (source.Length > 0 && translation.Length > 0)
		{
			if (char.IsWhiteSpace(source[0]) != char.IsWhiteSpace(translation[0]) ||
				char.IsWhiteSpace(source[source.Length - 1]) != char.IsWhiteSpace(translation[translation.Length - 1]))
				notes.Add("spaces");
			foreach (string ending in new[] { ":", "...", "?" })
			{
				if (source.EndsWith(ending, StringComparison.Ordinal) != translation.EndsWith(ending, StringComparison.Ordinal))
					notes.Add(ending);
			}
		}

		if (notes.Count > 0)
			warning = string.Join(", ", notes);

		return true;
	}

	public void SaveDelta()
	{
		if (deltaUnreadable)
			throw new InvalidOperationException(string.Format(Translator.GetString("{0} could not be read, so it is not written over."), UserPoPath));

		// Empty singular translations are dropped before saving; RemoveAll bypasses the index, so
		// RebuildIndex must follow.
		UserDelta.Entries.RemoveAll(e => !e.Obsolete && !e.IsPlural && e.MsgStr.Length == 0);
		UserDelta.RebuildIndex();

		if (UserDelta.GetHeaderField("Language") == null)
			UserDelta.SetHeaderField("Language", Locale);
		UserDelta.TouchRevisionDate();

		UserDelta.Save(UserPoPath);
		// The .mo gets the header first, then the entries in list order.
		MoWriter.Write(UserMoPath, Entries(UserDelta));
		IsDirty = false;
	}

	/// <summary>
	/// Writes a merged catalog (app regional + admin delta) to the layout the
	/// runtime expects, returning the .po path.
	/// </summary>
	public string Export(string folder)
	{
		// Uses the regional catalog, or the template when there is none; the base-locale catalog
		// is not merged in.
		var source = AppRegional ?? Template;
		var file = new PoFile();

		if (source != null)
		{
			file.Preamble.AddRange(source.Preamble);
			file.Header = source.Header?.Clone();
			foreach (var entry in source.Entries)
			{
				var clone = entry.Clone();
				// Template only: empty translations so the runtime falls back
				// to the source text instead of showing a blank.
				if (source == Template)
					clone.MsgStr = string.Empty;
				file.Add(clone);
			}
		}

		if (file.Header == null)
			file.Header = PoFile.NewHeader(Locale, PackageName);

		// Template keys missing from the regional catalog are added with empty translations.
		if (Template != null && source != Template)
		{
			foreach (var entry in Template.Entries)
			{
				if (entry.Obsolete || entry.IsHeader || entry.IsPlural || file.FindByKey(entry.Key) != null)
					continue;
				var clone = entry.Clone();
				clone.MsgStr = string.Empty;
				file.Add(clone);
			}
		}

		// Delta values are applied last, so they override shipped ones; GetOrAdd adds keys the
		// base lacks.
		foreach (var entry in UserDelta.Entries)
		{
			if (entry.Obsolete || entry.IsHeader || entry.IsPlural || entry.MsgStr.Length == 0)
				continue;
			var target = file.GetOrAdd(entry.Context, entry.MsgId);
			target.MsgStr = entry.MsgStr;
			target.Flags.Remove("fuzzy");
			foreach (var reference in entry.References)
			{
				if (!target.References.Contains(reference))
					target.References.Add(reference);
			}
		}

		if (file.GetHeaderField("Language") == null)
			file.SetHeaderField("Language", Locale);
		file.TouchRevisionDate();

		string poPath = System.IO.Path.Combine(folder, Locale, "LC_MESSAGES", PackageName + ".po");
		file.Save(poPath);
		MoWriter.Write(System.IO.Path.Combine(folder, Locale, "LC_MESSAGES", PackageName + ".mo"), Entries(file));
		return poPath;
	}

	private static IEnumerable<PoEntry> Entries(PoFile file)
	{
		if (file.Header != null)
			yield return file.Header;
		foreach (var entry in file.Entries)
			yield return entry;
	}

	/// <summary>
	/// Upstream updates ship as another .po for the same locale; import applies
	/// its translations on top of the delta.
	/// </summary>
	public ImportResult Import(string poPath)
	{
		// Parse failures propagate to the caller. Nothing is saved here; applied values only mark
		// the set dirty.
		var file = PoFile.Load(poPath);
		var result = new ImportResult();

		foreach (var entry in file.Entries)
		{
			// Fuzzy, empty, plural, header and obsolete entries are skipped and not counted.
			if (entry.Obsolete || entry.IsHeader || entry.IsPlural || entry.IsFuzzy || entry.MsgStr.Length == 0)
				continue;

			if (!rowsByKey.TryGetValue(entry.Key, out var row))
			{
				result.Unknown++;
				continue;
			}

			// Compared with the row's current Translation. Through SetTranslation, a value equal
			// to the shipped one removes an existing override.
			if (row.Translation == entry.MsgStr)
			{
				result.Unchanged++;
				continue;
			}

			SetTranslation(row, entry.MsgStr);
			result.Applied++;
		}

		return result;
	}
}
