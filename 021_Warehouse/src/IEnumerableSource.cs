using Warehouse.Business.Devices;
using Warehouse.Component.Documenting;

internal interface IEnumerableSource<T0> : IEnumeratorSource
{
    IRecordEnumerator<T0> GetEnumerator();
}

internal interface IEnumeratorSource
{
    IIterator GetIterator();
}
