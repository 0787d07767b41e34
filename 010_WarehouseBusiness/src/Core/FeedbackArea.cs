namespace Warehouse.Business
{
	/// <summary>The areas of the program whose events FeedbackProvider.TrackEvent is given as their category.</summary>
	public static class FeedbackArea
	{
		public const string Purchasing = "Purchasing";
	}
}
