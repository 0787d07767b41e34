namespace Warehouse.Data;

/// <summary>
/// A few values carried together; two containers are equal when all their values are.
/// </summary>
public class ObjectsContainer<T1, T2>
{
    public T1 Value1 { get; set; }
    public T2 Value2 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2)
    {
        Value1 = value1;
        Value2 = value2;
    }

    protected virtual object[] Values => new object[] { Value1, Value2 };

    public override bool Equals(object obj) =>
        obj is ObjectsContainer<T1, T2> other && other.GetType() == GetType() && Values.SequenceEqual(other.Values);

    public override int GetHashCode() =>
        Values.Aggregate(17, (hash, value) => hash * 31 + (value?.GetHashCode() ?? 0));
}

public class ObjectsContainer<T1, T2, T3> : ObjectsContainer<T1, T2>
{
    public T3 Value3 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2, T3 value3) : base(value1, value2)
    {
        Value3 = value3;
    }

    protected override object[] Values => base.Values.Append(Value3).ToArray();
}

public class ObjectsContainer<T1, T2, T3, T4> : ObjectsContainer<T1, T2, T3>
{
    public T4 Value4 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2, T3 value3, T4 value4) : base(value1, value2, value3)
    {
        Value4 = value4;
    }

    protected override object[] Values => base.Values.Append(Value4).ToArray();
}

public class ObjectsContainer<T1, T2, T3, T4, T5> : ObjectsContainer<T1, T2, T3, T4>
{
    public T5 Value5 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) : base(value1, value2, value3, value4)
    {
        Value5 = value5;
    }

    protected override object[] Values => base.Values.Append(Value5).ToArray();
}

public class ObjectsContainer<T1, T2, T3, T4, T5, T6> : ObjectsContainer<T1, T2, T3, T4, T5>
{
    public T6 Value6 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6) : base(value1, value2, value3, value4, value5)
    {
        Value6 = value6;
    }

    protected override object[] Values => base.Values.Append(Value6).ToArray();
}

public class ObjectsContainer<T1, T2, T3, T4, T5, T6, T7> : ObjectsContainer<T1, T2, T3, T4, T5, T6>
{
    public T7 Value7 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7) : base(value1, value2, value3, value4, value5, value6)
    {
        Value7 = value7;
    }

    protected override object[] Values => base.Values.Append(Value7).ToArray();
}

public class ObjectsContainer<T1, T2, T3, T4, T5, T6, T7, T8> : ObjectsContainer<T1, T2, T3, T4, T5, T6, T7>
{
    public T8 Value8 { get; set; }

    public ObjectsContainer() { }

    public ObjectsContainer(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7, T8 value8) : base(value1, value2, value3, value4, value5, value6, value7)
    {
        Value8 = value8;
    }

    protected override object[] Values => base.Values.Append(Value8).ToArray();
}
