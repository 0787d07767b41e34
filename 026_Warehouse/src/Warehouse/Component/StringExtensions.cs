using System.Text;

namespace Warehouse.Component
{
	public static class StringExtensions
	{
		/// <summary>The text for a label that reads underscores as mnemonics: each underscore doubled, so it shows as written.</summary>
		public static string GetUnderscoreString (this string text)
		{
			return text?.Replace ("_", "__");
		}

		/// <summary>
		/// The parts of the text between the <paramref name="separator"/>s that stand outside
		/// quotes; the quote marks are dropped. For example "a;\"b;c\"" gives "a" and "b;c".
		/// </summary>
		public static IEnumerable<string> QuotedSplit (this string text, char separator, char quote)
		{
			var part = new StringBuilder ();
			bool quoted = false;
			foreach (char c in text) {
				if (c == quote)
					quoted = !quoted;
				else if (c == separator && !quoted) {
					yield return part.ToString ();
					part.Clear ();
				} else
					part.Append (c);
			}
			yield return part.ToString ();
		}

		/// <summary>Every position where <paramref name="value"/> starts in the text, overlapping ones too; none for an empty value.</summary>
		public static IEnumerable<int> AllIndexesOf (this string text, string value, bool ignoreCase)
		{
			if (string.IsNullOrEmpty (value))
				yield break;
			StringComparison comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
			for (int i = text.IndexOf (value, comparison); i >= 0; i = text.IndexOf (value, i + 1, comparison))
				yield return i;
		}
	}
}
