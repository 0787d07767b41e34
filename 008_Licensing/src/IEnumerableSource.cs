/// <summary>
/// Iterator contracts: a source hands out a typed enumerator that also offers untyped access,
/// MoveNext, Reset and Dispose.
/// </summary>
interface ICompiledEnumerator<T> : IEnumeratorCore, IDisposeState
{
	new T GetCurrent();
}

interface IDisposeState
{
	void Dispose();
}

interface IEnumeratorCore
{
	bool MoveNext();
	object GetCurrent();
	void Reset();
}

interface IEnumerableSource<T> : IUntypedEnumerableSource
{
	ICompiledEnumerator<T> GetEnumerator();
}

interface IUntypedEnumerableSource
{
	IEnumeratorCore GetUntypedEnumerator();
}
