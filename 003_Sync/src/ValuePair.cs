/// <summary>
/// Mutable holder of two int values read and written through get and set methods; both start at
/// zero.
/// </summary>
internal sealed class ValuePair
{
    private int firstValue;
    private int secondValue;

    public int GetFirstValue()
    {
        return firstValue;
    }

    public void SetFirstValue(int value)
    {
        firstValue = value;
    }

    public int GetSecondValue()
    {
        return secondValue;
    }

    public void SetSecondValue(int value)
    {
        secondValue = value;
    }
}
