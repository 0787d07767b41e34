using System;
using System.Collections.Generic;

namespace Warehouse.Business.Suggestion
{
	/// <summary>
	/// One entry offered where an item or partner is not found: a title, the values found
	/// (label and value), and the entity it hands on when chosen. A provider may fill it in later
	/// from a background lookup and hide it when the lookup finds nothing.
	/// </summary>
	public class SuggestionEntity
	{
		public SuggestionEntityIcon Icon { get; set; }
		public Func<object> GetCustomIconObject { get; set; }
		public string Title { get; set; }
		public string LongValue { get; set; }
		public List<KeyValuePair<string, string>> Values { get; } = new List<KeyValuePair<string, string>> ();
		public bool Visible { get; set; } = true;

		/// <summary>Asked when the entry is chosen; true skips it, so nothing is handed on.</summary>
		public Func<SuggestionEntity, bool> BeforeSuggested { get; set; }

		/// <summary>The import that brings the entity's documents with it; null when there is none.</summary>
		public Func<ImportSettings> OnAutoImport { get; set; }

		/// <summary>The entity handed on when the entry is chosen; null while nothing is found.</summary>
		public EntitySuggestedEventArgs OnSuggestedArgs { get; set; }
	}
}
