namespace Warehouse.Data;

/// <summary>Four values kept together, as one answer carries them.</summary>
public class CompositeKey<T1, T2, T3, T4>
{
    public T1 Value1 { get; set; }
    public T2 Value2 { get; set; }
    public T3 Value3 { get; set; }
    public T4 Value4 { get; set; }

    public CompositeKey(T1 value1, T2 value2, T3 value3, T4 value4)
    {
        Value1 = value1;
        Value2 = value2;
        Value3 = value3;
        Value4 = value4;
    }
}
