using System.Linq.Expressions;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The texts of an entity's properties in other languages. No such texts are stored in this
	/// build (their store is not in the first commit), so a set gives the entity's own value, or
	/// the suggested one, for every language.
	/// </summary>
	public class LocalizationSet
	{
		public static LocalizationSetCache Cache { get; } = new LocalizationSetCache ();

		/// <summary>Deletes the texts kept for the entity in other languages; none are kept in this build.</summary>
		public static void DeleteForEntity<T> (long id)
		{
		}

		/// <summary>The property's text in the language; the entity's own value when there is none.</summary>
		public string GetLocalizedPropertyValue<T> (T entity, Expression<Func<string>> property, string language)
		{
			return property.Compile () ();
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
