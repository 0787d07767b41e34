namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Tells a holder of settings kept in the configuration (a connector's, by the collection's
	/// name) whether a configuration value was saved, here or by the sync from another site,
	/// since it last looked.
	/// </summary>
	public class CacheRefreshChecker
	{
		private readonly string collection;
		private long seenVersion;

		/// <param name="changedAtFirst">Whether the first look tells of a change, though nothing was saved since the checker was made.</param>
		public CacheRefreshChecker (string collection, bool changedAtFirst)
		{
			this.collection = collection;
			seenVersion = changedAtFirst ? -1 : ConfigEntry.Version;
		}

		/// <summary>Whether the configuration changed since the last look; the look takes the change in.</summary>
		public bool CheckCollectionChanged ()
		{
			long version = ConfigEntry.Version;
			if (version == seenVersion)
				return false;

			seenVersion = version;
			return true;
		}

		public override string ToString () => collection;
	}
}
