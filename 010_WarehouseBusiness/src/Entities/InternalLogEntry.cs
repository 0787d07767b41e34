using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A message that one station of the program leaves in the database for another (a payment
	/// request for the router and its answer), found by the prefix it starts with.
	/// </summary>
	public class InternalLogEntry : IIdentifiableEntity
	{
		private static readonly EntityTable<InternalLogEntry> table = new EntityTable<InternalLogEntry> ("internallog", "Message", "CreatedAt");

		public long Id { get; set; } = -1;
		public string Message { get; set; } = string.Empty;
		public DateTime CreatedAt { get; set; }

		public static void AddNew (string message)
		{
			table.Save (new InternalLogEntry { Message = message, CreatedAt = BusinessDomain.Now });
		}

		/// <summary>The oldest <paramref name="count"/> entries whose message starts with <paramref name="prefix"/>.</summary>
		public static List<InternalLogEntry> GetAll (string prefix, int count = int.MaxValue)
		{
			return table.GetAll ("Message LIKE @prefix", new DbParam ("prefix", prefix + "%"))
				.Where (e => e.Message.StartsWith (prefix, StringComparison.Ordinal)).Take (count).ToList ();
		}

		public static void Delete (params long [] ids)
		{
			foreach (long id in ids)
				table.Delete (id);
		}
	}
}
