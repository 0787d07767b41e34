/// <summary>
/// Empty sealed subclass of ApiErrorResponse that adds nothing to its base type.
/// </summary>
sealed class DefaultClPrinter: ApiErrorResponse
{
}
