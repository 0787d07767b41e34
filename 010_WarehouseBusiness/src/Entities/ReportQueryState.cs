using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The last query of each list, under the list's key, kept while the program runs: a list opened
	/// again starts from the filters it was left with.
	/// </summary>
	public static class ReportQueryState
	{
		static readonly Dictionary<string, DataQuery> queries = new Dictionary<string, DataQuery> ();

		public static void SetByClass (string queryClass, DataQuery query)
		{
			lock (queries)
				queries [queryClass] = query;
		}

		/// <summary>False, with no query, when none was kept under the key.</summary>
		public static bool TryGetByClass (string queryClass, out DataQuery query)
		{
			lock (queries)
				return queries.TryGetValue (queryClass, out query);
		}
	}
}
