/// <summary>The category the advanced operations' events are tracked under (FeedbackProvider.TrackEvent).</summary>
internal static class TrackingConstants
{
	public const string EventCategory = "AdvancedOperations";
}
