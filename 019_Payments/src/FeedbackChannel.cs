/// <summary>The channels the internal-log processor tracks its events under (FeedbackProvider.TrackEvent's category).</summary>
static class FeedbackChannel
{
	public const string Operations = "Operations";
}
