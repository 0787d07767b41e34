using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Presentation.Search
{
	public static class SearchExtensions
	{
		/// <summary>
		/// The items that match every word of the term: each word is found, in any case, in one of
		/// the item's texts.
		/// </summary>
		public static IEnumerable<T> TokenSearch<T> (this IEnumerable<T> items, Func<T, string []> getTexts, string term)
		{
			string [] words = term.Split ((char []) null, StringSplitOptions.RemoveEmptyEntries);
			return items.Where (item => {
				string [] texts = getTexts (item).Where (text => text != null).ToArray ();
				return words.All (word => texts.Any (text => text.IndexOf (word, StringComparison.CurrentCultureIgnoreCase) >= 0));
			});
		}
	}
}
