using System.Linq.Expressions;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The texts of an entity's properties in other languages. An entity's texts are stored in no
	/// table, so its set gives the entity's
	/// own value, or the suggested one; a set read from JSON (a setting's texts) gives its own.
	/// </summary>
	public class LocalizationSet
	{
		public static LocalizationSetCache Cache { get; } = new LocalizationSetCache ();

		/// <summary>Texts kept as JSON (a setting's texts in other languages): by property name, then by language.</summary>
		private Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>> ();

		/// <summary>The set of the texts kept in <paramref name="json"/>; an empty set for none.</summary>
		public static LocalizationSet FromJson (string json)
		{
			return new LocalizationSet { texts = string.IsNullOrWhiteSpace (json) ? new Dictionary<string, Dictionary<string, string>> () :
				Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>> (json) };
		}

		/// <summary>The texts kept, as JSON: what <see cref="FromJson"/> reads back.</summary>
		public string ToJson ()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject (texts);
		}

		/// <summary>The text kept for the property in the language; null when there is none.</summary>
		public string GetText (string property, string language)
		{
			return texts.TryGetValue (property, out Dictionary<string, string> byLanguage) && byLanguage.TryGetValue (language, out string text) ? text : null;
		}

		/// <summary>The texts kept for the property, by language.</summary>
		public IEnumerable<KeyValuePair<string, string>> GetTexts (string property)
		{
			return texts.TryGetValue (property, out Dictionary<string, string> byLanguage) ? byLanguage : Enumerable.Empty<KeyValuePair<string, string>> ();
		}

		/// <summary>Keeps the property's text in the language; an empty text drops it.</summary>
		public void SetText (string property, string language, string text)
		{
			if (!texts.TryGetValue (property, out Dictionary<string, string> byLanguage))
				texts [property] = byLanguage = new Dictionary<string, string> ();
			if (string.IsNullOrEmpty (text))
				byLanguage.Remove (language);
			else
				byLanguage [language] = text;
		}

		/// <summary>Stores the set as the texts of the entity; none are kept.</summary>
		public void CommitChanges (long id)
		{
		}

		/// <summary>Deletes the texts kept for the entity in other languages; none are kept.</summary>
		public static void DeleteForEntity<T> (long id)
		{
		}

		/// <summary>The property's text in the language; the entity's own value when there is none.</summary>
		public string GetLocalizedPropertyValue<T> (T entity, Expression<Func<string>> property, string language)
		{
			string name = (property.Body as MemberExpression)?.Member.Name;
			return name != null && texts.TryGetValue (name, out Dictionary<string, string> byLanguage) && language != null && byLanguage.TryGetValue (language, out string text)
				? text : property.Compile () ();
		}

		/// <summary>The property's text in the language; the suggested text when there is none.</summary>
		public string GetSuggestedPropertyValue (Expression<Func<string>> property, string suggested, string language)
		{
			return suggested;
		}
	}

	/// <summary>The localization sets of entities, by entity class and id.</summary>
	public class LocalizationSetCache
	{
		/// <summary>The sets are made anew each time: there is nothing kept to forget.</summary>
		public void Clear (bool clear)
		{
		}

		public LocalizationSet GetForEntity<T> (long id)
		{
			return new LocalizationSet ();
		}
	}
}
