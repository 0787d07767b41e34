/// <summary>
/// Request is zero, so an unset MessageKind reads as a request.
/// </summary>
internal enum MessageKind
{
	Request = 0,
	Response = 1
}
