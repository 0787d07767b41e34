/// <summary>
/// The names the add-in's feedback events are tracked under (BusinessDomain.FeedbackProvider).
/// </summary>
internal static class BusinessDomainAddinConstants
{
	public const string SDLinkCategory = "SDLink";
	public const string FeedbackEventSmiImages = "SMI images";
	public const string FeedbackEventEdited = "Edited";
}
