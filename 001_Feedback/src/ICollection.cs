/// <summary>
/// A typed source hands out cursors that add a typed Current and a Release step to the untyped
/// cursor.
/// </summary>
interface IItemSource<T0> : IEnumerableSource
{
	new ITypedCursor<T0> GetEnumerator();
}

interface ITypedCursor<T0> : ICursor, IResourceReleaser
{
	new T0 Current { get; }
}

interface ICursor
{
	bool MoveNext();
	object Current { get; }
	void Reset();
}

interface IEnumerableSource
{
	ICursor GetEnumerator();
}

interface IResourceReleaser
{
	void Release();
}
