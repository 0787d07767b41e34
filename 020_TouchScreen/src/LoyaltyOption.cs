/// <summary>
/// Plain holder pairing a loyalty option's code with the label shown to the user.
/// </summary>
internal sealed class LoyaltyOption
{
    string _code;
    string _label;

    public string GetCode()
    {
        return _code;
    }
    public void SetCode(string code)
    {
        _code = code;
    }

    public string GetLabel()
    {
        return _label;
    }
    public void SetLabel(string label)
    {
        _label = label;
    }
}
