namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// Whether a licence consumer found a licence it can use.
	/// </summary>
	public enum LicenseConsumerStatus
	{
		Invalid,
		Valid,

		NoLicense = Invalid,
		OK = Valid
	}
}
