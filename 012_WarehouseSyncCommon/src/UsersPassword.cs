namespace Warehouse.Sync.Common
{
	/// <summary>The users' passwords as the sync hands them on.</summary>
	public static class UsersPassword
	{
		/// <summary>The assembly the users' classes were kept in before, named in the type names of serialized objects.</summary>
		public const string LegacyAssemblyName = "Warehouse.Data";
	}
}
