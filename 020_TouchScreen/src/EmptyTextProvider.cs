/// <summary>
/// Loyalty provider whose code and display name are both empty strings.
/// </summary>
internal sealed class EmptyTextProvider : LoyaltyProvider
{
    public override string GetCode()
    {
        return string.Empty;
    }

    public override string GetDisplayName()
    {
        return string.Empty;
    }
}
