/// <summary>
/// The messages drivers report device errors with.
/// </summary>
internal static class ErrorText
{
    public const string ConnectionProblem = "The connection to the device has failed.";
}
