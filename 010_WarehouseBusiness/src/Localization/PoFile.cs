/*
 * Reads and writes gettext .po catalogs and keeps them in memory for lookup and editing. Parse
 * feeds each line to the private Parser state machine. The parser buffers quoted strings until the
 * next keyword or a blank line commits them, then hands each finished entry to Add. Add routes a
 * header entry aside and indexes the first non-obsolete entry per key. Entries keeps file order
 * for Write, while byKey serves Find, GetOrAdd and Remove, so any direct edit to Entries needs
 * RebuildIndex afterwards.
 */
using System.Globalization;
using System.Text;
using Warehouse.Data;

namespace Warehouse.Business.Localization;

/// <summary>
/// A .po catalog as an ordered list of entries with a key→entry index. The
/// header entry (msgid "") is kept apart from the rest.
/// </summary>
public sealed class PoFile
{
	public PoEntry? Header { get; set; }
	/// <summary>
	/// Comment lines read ahead of the first entry; Write emits them verbatim before the header.
	/// </summary>
	public List<string> Preamble { get; } = new();
	public List<PoEntry> Entries { get; } = new();

	public string? Path { get; set; }

	public IReadOnlyDictionary<string, PoEntry> ByKey => byKey;
	/// <summary>
	/// Ordinal index holding at most one entry per key: the first non-obsolete one added, never the
	/// header.
	/// </summary>
	private readonly Dictionary<string, PoEntry> byKey = new(StringComparer.Ordinal);

	public PoEntry? Find(string? context, string msgId)
	{
		// Goes through the index only, so obsolete entries and later duplicates that Entries still
		// lists are not found here.
		return byKey.TryGetValue(PoEntry.MakeKey(context, msgId), out var entry) ? entry : null;
	}

	public PoEntry? FindByKey(string key)
	{
		return byKey.TryGetValue(key, out var entry) ? entry : null;
	}

	/// <summary>
	/// Returns the indexed entry for the pair, or appends a new one with only context and msgid set
	/// and indexes it through Add.
	/// </summary>
	public PoEntry GetOrAdd(string? context, string msgId)
	{
		var entry = Find(context, msgId);
		if (entry == null)
		{
			entry = new PoEntry { Context = context, MsgId = msgId };
			Add(entry);
		}
		return entry;
	}

	public void Add(PoEntry entry)
	{
		// Any entry reporting IsHeader replaces Header outright instead of being listed, so the
		// last header added this way wins.
		if (entry.IsHeader)
		{
			Header = entry;
			return;
		}

		Entries.Add(entry);
		// Duplicate keys all stay in Entries and are written out, but only the first one added
		// remains reachable by key.
		if (!entry.Obsolete && !byKey.ContainsKey(entry.Key))
			byKey[entry.Key] = entry;
	}

	/// <summary>
	/// Only an indexed entry can be removed; for an unknown pair, or one present only as obsolete,
	/// this returns false and changes nothing.
	/// </summary>
	public bool Remove(string? context, string msgId)
	{
		var entry = Find(context, msgId);
		if (entry == null)
			return false;

		Entries.Remove(entry);
		byKey.Remove(entry.Key);
		return true;
	}

	/// <summary>
	/// Needed after Entries is edited directly, as SaveDelta's RemoveAll does; otherwise the index
	/// can point at entries no longer listed. It keeps the same first-wins rule as Add.
	/// </summary>
	public void RebuildIndex()
	{
		byKey.Clear();
		foreach (var entry in Entries)
		{
			if (!entry.Obsolete && !byKey.ContainsKey(entry.Key))
				byKey[entry.Key] = entry;
		}
	}

	/// <summary>Reads a field (Language, PO-Revision-Date, ...) of the header.</summary>
	public string? GetHeaderField(string name)
	{
		if (Header == null)
			return null;

		// A header line matches when the text before its first colon equals name ignoring case.
		// For example, "Language: de_DE" with name "language" returns "de_DE". A line starting
		// with a colon never matches.
		foreach (var line in Header.MsgStr.Split('\n'))
		{
			int i = line.IndexOf(':');
			if (i > 0 && string.Equals(line.Substring(0, i).Trim(), name, StringComparison.OrdinalIgnoreCase))
				return line.Substring(i + 1).Trim();
		}
		return null;
	}

	public void SetHeaderField(string name, string value)
	{
		// With no header yet, an empty one is created, so the field ends up as its only line.
		if (Header == null)
			Header = new PoEntry();

		// Empty lines are dropped, so the rewritten MsgStr has one field per line and ends in
		// exactly one "\n".
		var lines = Header.MsgStr.Split('\n').Where(l => l.Length > 0).ToList();
		for (int i = 0; i < lines.Count; i++)
		{
			int colon = lines[i].IndexOf(':');
			if (colon > 0 && string.Equals(lines[i].Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
			{
				// Only the first matching line is replaced, and its key is rewritten in name's
				// casing.
				lines[i] = name + ": " + value;
				Header.MsgStr = string.Join("\n", lines) + "\n";
				return;
			}
		}
		lines.Add(name + ": " + value);
		Header.MsgStr = string.Join("\n", lines) + "\n";
	}

	public void TouchRevisionDate()
	{
		SetHeaderField("PO-Revision-Date", FormatDate(DateTimeOffset.Now));
	}

	/// <summary>
	/// Minute precision, followed by the offset with its colon removed, so an offset of +01:00 is
	/// written as +0100.
	/// </summary>
	public static string FormatDate(DateTimeOffset date)
	{
		return date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
			+ date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", string.Empty);
	}

	/// <summary>
	/// Creation and revision stamps both get the current time. The plural rule gives two forms, and
	/// msgid stays at PoEntry's default.
	/// </summary>
	public static PoEntry NewHeader(string locale, string projectName)
	{
		string now = FormatDate(DateTimeOffset.Now);
		return new PoEntry
		{
			MsgStr = "Project-Id-Version: " + projectName + "\n" +
				"Report-Msgid-Bugs-To: \n" +
				"POT-Creation-Date: " + now + "\n" +
				"PO-Revision-Date: " + now + "\n" +
				"Last-Translator: \n" +
				"Language-Team: \n" +
				"Language: " + locale + "\n" +
				"MIME-Version: 1.0\n" +
				"Content-Type: text/plain; charset=UTF-8\n" +
				"Content-Transfer-Encoding: 8bit\n" +
				"Plural-Forms: nplurals=2; plural=(n != 1);\n" +
				"X-Generator: " + projectName + " translation editor\n"
		};
	}

	/// <summary>
	/// UTF-8 without a byte order mark; Save uses it for every .po file it writes.
	/// </summary>
	private static readonly UTF8Encoding utf8NoBom = new UTF8Encoding(false);

	public static PoFile Load(string path)
	{
		// BOM detection is enabled, so a file with a UTF-16 or UTF-8 BOM is decoded by that mark;
		// without one, the file is read as UTF-8.
		using var reader = new StreamReader(path, Encoding.UTF8, true);
		var file = Parse(reader);
		file.Path = path;
		return file;
	}

	public static PoFile Parse(TextReader reader)
	{
		var file = new PoFile();
		var parser = new Parser(file);
		string? line;
		while ((line = reader.ReadLine()) != null)
			parser.Feed(line);
		// The last entry usually has no blank line after it, so this final Flush is what commits
		// it.
		parser.Flush();
		return file;
	}

	private sealed class Parser
	{
		/// <summary>
		/// Tells CommitPending which field the text buffered in target belongs to.
		/// </summary>
		private enum Pending { None, Context, MsgId, MsgIdPlural, MsgStr, PluralStr }

		private readonly PoFile file;
		private PoEntry? current;
		private StringBuilder? target;
		/// <summary>
		/// False until the first entry or header is flushed; while false, non-obsolete comment
		/// lines are also copied into Preamble.
		/// </summary>
		private bool seenEntry;
		/// <summary>
		/// Set once msgid is read for the current entry. A comment, msgctxt or msgid arriving while
		/// it is set starts the next entry.
		/// </summary>
		private bool hasMsgId;
		private Pending pending;

		public Parser(PoFile file)
		{
			this.file = file;
		}

		/// <summary>
		/// Created lazily, so comments read ahead of a msgid attach to the entry they precede.
		/// </summary>
		private PoEntry Current => current ??= new PoEntry();

		public void Feed(string rawLine)
		{
			string line = rawLine.TrimEnd('\r');

			if (line.Trim().Length == 0)
			{
				Flush();
				return;
			}

			bool obsolete = false;
			// Obsolete lines lose "#~" and leading spaces and are parsed like ordinary lines, with
			// the entry marked Obsolete; "#~| x" becomes "#| x" so it reaches PreviousLines.
			if (line.StartsWith("#~", StringComparison.Ordinal))
			{
				obsolete = true;
				line = line.Substring(2).TrimStart();

				// An obsolete previous-msgid comment hides behind "#~| ".
				if (line.StartsWith("|", StringComparison.Ordinal))
					line = "#" + line;
			}

			if (line.StartsWith("#", StringComparison.Ordinal))
			{
				if (hasMsgId)
					Flush();

				var entry = Current;
				if (obsolete)
					entry.Obsolete = true;

				if (line.StartsWith("#,", StringComparison.Ordinal))
				{
					// "#, fuzzy, c-format" yields the flags "fuzzy" and "c-format"; empty pieces
					// between commas are dropped.
					entry.Flags.AddRange(line.Substring(2).Split(',').Select(f => f.Trim()).Where(f => f.Length > 0));
				}
				else if (line.StartsWith("#:", StringComparison.Ordinal))
				{
					// Our exported references are space separated, but PO
					// permits several per line.
					string refs = line.Substring(2).Trim();
					// A reference containing "::" is kept as one item, spaces included; any other
					// line is split on spaces and tabs into several references.
					if (refs.Contains("::"))
						entry.References.Add(refs);
					else
						entry.References.AddRange(refs.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
				}
				else if (line.StartsWith("#.", StringComparison.Ordinal))
				{
					entry.ExtractedComments.Add(line.Substring(2).TrimStart());
				}
				else if (line.StartsWith("#|", StringComparison.Ordinal))
				{
					entry.PreviousLines.Add(line.Substring(2).TrimStart());
				}
				else
				{
					// A bare "#" is stored as an empty comment, which WriteEntry writes back as
					// "#".
					entry.TranslatorComments.Add(line.Length > 1 ? line.Substring(1).TrimStart() : string.Empty);
				}

				// A line lands both in the entry's lists and in Preamble. Flush later empties
				// Preamble if the first entry is not a header, or empties the header's own lists
				// if it is, so each line is written only once.
				if (!seenEntry && !obsolete)
					file.Preamble.Add(line);
				return;
			}

			if (line.StartsWith("\"", StringComparison.Ordinal))
			{
				// Continuation strings append to the field being read; one arriving outside any
				// field is dropped.
				if (target != null)
					target.Append(Unescape(Quoted(line)));
				return;
			}

			string keyword;
			string value;
			// The keyword runs up to the first space; the rest, unquoted and unescaped, starts the
			// buffer.
			int space = line.IndexOf(' ');
			if (space < 0)
			{
				keyword = line;
				value = string.Empty;
			}
			else
			{
				keyword = line.Substring(0, space);
				value = line.Substring(space + 1).TrimStart();
			}

			string text = Unescape(Quoted(value));
			var currentEntry = Current;
			if (obsolete)
				currentEntry.Obsolete = true;

			if (keyword == "msgctxt")
			{
				if (hasMsgId)
				{
					Flush();
					currentEntry = Current;
					if (obsolete)
						currentEntry.Obsolete = true;
				}
				// Context is set to empty at once, so msgctxt "" still gives a non-null Context,
				// which differs from having no context; the buffered text replaces it on commit.
				target = new StringBuilder(text);
				currentEntry.Context = string.Empty;
				pending = Pending.Context;
				return;
			}

			if (keyword == "msgid")
			{
				if (hasMsgId)
				{
					Flush();
					currentEntry = Current;
					if (obsolete)
						currentEntry.Obsolete = true;
				}
				// Commits a buffered msgctxt before msgid's buffer replaces it.
				CommitPending();
				hasMsgId = true;
				target = new StringBuilder(text);
				pending = Pending.MsgId;
				return;
			}

			if (keyword == "msgid_plural")
			{
				CommitPending();
				target = new StringBuilder(text);
				pending = Pending.MsgIdPlural;
				return;
			}

			if (keyword == "msgstr")
			{
				CommitPending();
				target = new StringBuilder(text);
				pending = Pending.MsgStr;
				return;
			}

			// Each msgstr[n] is appended to PluralStrs in file order; the number in brackets is
			// not read.
			if (keyword.StartsWith("msgstr[", StringComparison.Ordinal))
			{
				CommitPending();
				target = new StringBuilder(text);
				pending = Pending.PluralStr;
				return;
			}

			// Any other keyword drops the buffered string without committing it, and continuation
			// lines after it are ignored.
			target = null;
			pending = Pending.None;
		}

		/// <summary>Moves the buffered string into the field it belongs to.</summary>
		private void CommitPending()
		{
			if (current == null || target == null)
			{
				pending = Pending.None;
				return;
			}

			string value = target.ToString();
			switch (pending)
			{
			case Pending.Context:
				current.Context = value;
				break;
			case Pending.MsgId:
				current.MsgId = value;
				break;
			case Pending.MsgIdPlural:
				current.MsgIdPlural = value;
				break;
			case Pending.MsgStr:
				current.MsgStr = value;
				break;
			case Pending.PluralStr:
				(current.PluralStrs ??= new List<string>()).Add(value);
				break;
			}
			target = null;
			pending = Pending.None;
		}

		/// <summary>Ends the current entry; safe to call repeatedly.</summary>
		public void Flush()
		{
			CommitPending();

			if (current == null)
				return;

			// An entry that never got a msgid, such as a run of comments only, is discarded here
			// without being added.
			if (hasMsgId)
			{
				// Only the first non-obsolete header becomes Header this way; its comment lists
				// are cleared because their lines are still held in Preamble.
				if (current.IsHeader && file.Header == null && !current.Obsolete)
				{
					file.Header = current;
					current.TranslatorComments.Clear();
					current.ExtractedComments.Clear();
					current.References.Clear();
					current.Flags.Clear();
					current.PreviousLines.Clear();
				}
				else
				{
					// The first regular entry owns the comments read so far, so they leave
					// Preamble.
					if (!seenEntry)
						file.Preamble.Clear();
					file.Add(current);
				}
				seenEntry = true;
			}

			current = null;
			hasMsgId = false;
		}

		private static string Quoted(string s)
		{
			// A line missing its closing quote loses only the opening one; text without quotes
			// comes back trimmed.
			s = s.Trim();
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
				return s.Substring(1, s.Length - 2);
			if (s.Length >= 1 && s[0] == '"')
				return s.Substring(1);
			return s;
		}
	}

	/// <summary>
	/// Resolves C-style escapes. Octal takes up to three digits: "\101" gives 1, then 1*8+0=8, then
	/// 8*8+1=65, which is 'A'. An unknown escape keeps its backslash, and a lone trailing backslash
	/// is kept.
	/// </summary>
	public static string Unescape(string s)
	{
		if (s.IndexOf('\\') < 0)
			return s;

		var sb = new StringBuilder(s.Length);
		for (int i = 0; i < s.Length; i++)
		{
			char ch = s[i];
			if (ch != '\\' || i + 1 >= s.Length)
			{
				sb.Append(ch);
				continue;
			}

			char next = s[++i];
			switch (next)
			{
			case 'n': sb.Append('\n'); break;
			case 't': sb.Append('\t'); break;
			case 'r': sb.Append('\r'); break;
			case 'a': sb.Append('\a'); break;
			case 'b': sb.Append('\b'); break;
			case 'f': sb.Append('\f'); break;
			case 'v': sb.Append('\v'); break;
			case '"': sb.Append('"'); break;
			case '\\': sb.Append('\\'); break;
			default:
				if (next >= '0' && next <= '7')
				{
					int code = 0;
					for (int n = 0; n < 3 && i < s.Length && s[i] >= '0' && s[i] <= '7'; n++, i++)
						code = code * 8 + (s[i] - '0');
					// The digit loop leaves i one past the last digit; stepping back lets the
					// outer loop's increment land on the next character.
					i--;
					sb.Append((char)code);
				}
				else
				{
					sb.Append('\\').Append(next);
				}
				break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Only quote, backslash, newline, tab and carriage return are escaped; vertical tab, form feed
	/// and other characters are written unchanged.
	/// </summary>
	public static string Escape(string s)
	{
		var sb = new StringBuilder(s.Length + 8);
		foreach (char ch in s)
		{
			switch (ch)
			{
			case '"': sb.Append("\\\""); break;
			case '\n': sb.Append("\\n"); break;
			case '\t': sb.Append("\\t"); break;
			case '\r': sb.Append("\\r"); break;
			case '\v': sb.Append(ch); break;
			case '\f': sb.Append(ch); break;
			case '\\': sb.Append("\\\\"); break;
			default: sb.Append(ch); break;
			}
		}
		return sb.ToString();
	}

	public void Save(string path)
	{
		string? folder = System.IO.Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(folder))
			Directory.CreateDirectory(folder);

		// LF line endings on every platform; Path is updated only after the write completes
		// without an exception.
		using var writer = new StreamWriter(path, false, utf8NoBom) { NewLine = "\n" };
		Write(writer);
		Path = path;
	}

	public void Write(TextWriter writer)
	{
		// Entries are separated by blank lines, which is also how Parse tells them apart.
		foreach (var line in Preamble)
			writer.Write(line + "\n");

		if (Header != null)
			WriteEntry(writer, Header, true);

		foreach (var entry in Entries)
		{
			writer.Write("\n");
			WriteEntry(writer, entry, false);
		}
	}

	private static void WriteEntry(TextWriter writer, PoEntry entry, bool isHeader)
	{
		// Only keyword lines get "#~ "; comments of obsolete entries are written without it.
		string prefix = entry.Obsolete ? "#~ " : string.Empty;

		foreach (var comment in entry.TranslatorComments)
			writer.Write(comment.Length == 0 ? "#\n" : "# " + comment + "\n");
		foreach (var comment in entry.ExtractedComments)
			writer.Write("#. " + comment + "\n");
		if (entry.References.Count > 0)
		{
			// One "#:" line per reference, so a reference the parser kept whole reads back as the
			// same single reference.
			foreach (var reference in entry.References)
				writer.Write("#: " + reference + "\n");
		}
		if (entry.Flags.Count > 0)
			writer.Write("#, " + string.Join(", ", entry.Flags) + "\n");
		foreach (var line in entry.PreviousLines)
			writer.Write("#| " + line + "\n");

		if (entry.Context != null)
			WriteString(writer, prefix, "msgctxt", entry.Context);

		WriteString(writer, prefix, "msgid", entry.MsgId);

		// Plural entries write msgid_plural and msgstr[0], msgstr[1] and so on, one per stored
		// form; their MsgStr is not written.
		if (entry.IsPlural)
		{
			WriteString(writer, prefix, "msgid_plural", entry.MsgIdPlural);
			var forms = entry.PluralStrs ?? new List<string>();
			for (int i = 0; i < forms.Count; i++)
				WriteString(writer, prefix, "msgstr[" + i + "]", forms[i]);
		}
		else if (isHeader)
		{
			// The header is written as an empty first string followed by one line per field with
			// its "\n" restored. It never gets the obsolete prefix.
			writer.Write("msgstr \"\"\n");
			foreach (var line in entry.MsgStr.Split('\n'))
			{
				if (line.Length > 0)
					writer.Write("\"" + Escape(line) + "\\n\"\n");
			}
		}
		else
		{
			WriteString(writer, prefix, "msgstr", entry.MsgStr);
		}
	}

	private static void WriteString(TextWriter writer, string prefix, string keyword, string value)
	{
		// One quoted line per keyword; embedded newlines become \n escapes, so long strings are
		// not wrapped.
		writer.Write(prefix + keyword + " \"" + Escape(value) + "\"\n");
	}
}
