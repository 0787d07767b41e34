// Stand-in: the helpers that StringResolver (the hidden-string decoder of this part) names and no
// part holds. They let the decoder compile and decode nothing: the hidden strings are not shipped,
// so every member throws. The decoder stops earlier anyway, on its missing embedded resource.
using System;

internal static class IntegrityChecker
{
	internal static long ComputeKey()
	{
		throw new InvalidOperationException("hidden strings are not shipped");
	}
}

internal interface IGenericCursorSource<T>
{
	IGenericCursor<T> GetEnumerator();
}

internal interface IGenericCursor<T>
{
	bool MoveNext();
	T GetCurrent();
	void Close();
}

internal static partial class Iterators
{
	internal sealed class XorIterator : IGenericCursorSource<int>
	{
		internal int count;

		public XorIterator(int state)
		{
		}

		IGenericCursor<int> IGenericCursorSource<int>.GetEnumerator()
		{
			throw new InvalidOperationException("hidden strings are not shipped");
		}
	}
}
