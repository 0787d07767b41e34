namespace Warehouse.Data;

/// <summary>Three values kept together, as one answer carries them.</summary>
public class TripleValue<T1, T2, T3>
{
    public T1 Value1 { get; set; }
    public T2 Value2 { get; set; }
    public T3 Value3 { get; set; }

    public TripleValue(T1 value1, T2 value2, T3 value3)
    {
        Value1 = value1;
        Value2 = value2;
        Value3 = value3;
    }
}
