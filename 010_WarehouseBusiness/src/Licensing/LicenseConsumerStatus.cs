namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// Whether a licence consumer found a licence it can use.
	/// </summary>
	public enum LicenseConsumerStatus
	{
		Invalid,
		Valid,
		/// <summary>A licence of the limited edition.</summary>
		Limited,
		/// <summary>A trial licence.</summary>
		Test,

		NoLicense = Invalid,
		OK = Valid,
		Ok = Valid,
		Active = Valid,
		Authorised = Valid,
		Licensed = Valid,
		Unlimited = Valid,
		Correct = Valid,
		ActiveSubscription = Valid,
		Terminated = Invalid,
		Error = Invalid,
		Completed = Valid,
		ValidCommercial = Valid,
		Admin = Valid,
		Normal = Valid,
		Confirmed = Valid,
		ConsumerVerified = Valid,
		Available = Valid
	}
}
