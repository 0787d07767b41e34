namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// The result of checking a licence (product, dates, challenge), and the state a licence file
	/// gives its licence (Active).
	/// </summary>
	public enum LicenseStatus
	{
		Valid,
		InvalidProduct,
		OutdatedVersion,
		Immature,
		Expired,
		ChallengeCodeMissing,
		UnsupportedChallengeType,
		InvalidCode,
		HardwareMismatch,
		ValidationError,
		Active
	}
}
