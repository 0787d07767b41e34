namespace Warehouse.Business.Entities
{
	/// <summary>Whether users may use a restricted resource of the program.</summary>
	public enum UserRestrictionState
	{
		Allowed,
		Restricted,
		/// <summary>Only to look at: restricted for use.</summary>
		Read = Restricted,
		Write = Allowed,
		ReadWrite = Allowed
	}
}
