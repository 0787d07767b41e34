/// <summary>The names the payment processors track their events under (FeedbackProvider.TrackEvent's category).</summary>
static class Operations
{
	public const string Payment = "Payment";
}
