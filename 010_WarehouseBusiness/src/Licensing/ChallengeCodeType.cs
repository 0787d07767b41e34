namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// The type of challenge code that will be created
	/// </summary>
	public enum ChallengeCodeType
	{
		/// <summary>
		/// Values are implicit (0 and 1); reordering members changes them.
		/// </summary>
		ComponentSpecific,
		HarwareFingerprint1
	}
}
