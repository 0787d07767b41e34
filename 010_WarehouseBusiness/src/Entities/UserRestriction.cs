namespace Warehouse.Business.Entities
{
	/// <summary>The restrictions of the users' access.</summary>
	public static class UserRestriction
	{
		/// <summary>The restrictions are judged by the user's level each time (RestrictionTree.HasAccess): nothing kept to forget.</summary>
		public static void SetCollectionHasChanged ()
		{
		}

		/// <summary>No restriction is kept by name (see above), so none is left to delete.</summary>
		public static void Delete (string name)
		{
		}
	}
}
