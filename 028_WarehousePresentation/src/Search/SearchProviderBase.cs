using System.Linq;

namespace Warehouse.Presentation.Search
{
	/// <summary>Finds what matches a search term, at most the given number of results.</summary>
	public abstract class SearchProviderBase
	{
		public abstract SearchResult [] Search (string term, int maxResults);

		/// <summary>Whether a term is worth searching names for: it holds more than blanks.</summary>
		protected static bool CanDoSearchForTerm (string term)
		{
			return !string.IsNullOrWhiteSpace (term);
		}

		/// <summary>A new operation made out to the partner, as a found partner's action opens it.</summary>
		protected static T GetOperationWithDefaultsForPartner<T> (T operation, Warehouse.Business.Entities.Partner partner) where T : Warehouse.Business.Operations.Operation
		{
			operation.PartnerId = partner.Id;
			return operation;
		}

		/// <summary>Whether a term can be the number of a document: digits only.</summary>
		protected static bool CanDoSearchForIdTerm (string term)
		{
			return CanDoSearchForTerm (term) && term.Trim ().All (char.IsDigit);
		}
	}
}
