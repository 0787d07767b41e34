using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>A tag that partners are marked with (the orders the customer display's status board shows).</summary>
	public class PartnersTag : GroupBase, ICacheableEntity<PartnersTag>
	{
		private static readonly EntityTable<PartnersTag> table = new EntityTable<PartnersTag> ("partnerstags", "Name");

		public static CacheEntityCollection<PartnersTag> Cache { get; } = new CacheEntityCollection<PartnersTag> ();

		public static PartnersTagConnections ConnectionCache { get; } = new PartnersTagConnections ();

		public static PartnersTag GetById (long id)
		{
			return table.GetById (id);
		}

		public static List<PartnersTag> GetAll ()
		{
			return table.GetAll ();
		}
	}

	/// <summary>The ties of partners to their tags.</summary>
	public class PartnersTagConnections
	{
		/// <summary>The ties are read from the database each time: there is nothing kept to forget.</summary>
		public void ClearRequest (bool clear)
		{
		}

		public bool CheckIfAssigned (long partnerId, long tagId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM partnerstags_partners WHERE PartnerID = @partner AND TagID = @tag",
				new DbParam ("partner", partnerId), new DbParam ("tag", tagId)) > 0;
		}
	}
}
