/// <summary>
/// The user rights the order page asks by name (User.HasAccess (nameof (...))) before lines of a
/// saved order are corrected.
/// </summary>
internal enum EAccessItem
{
	OperationSalesAllowCorrections,
	OperationSalesAllowNewOrderCorrections
}
