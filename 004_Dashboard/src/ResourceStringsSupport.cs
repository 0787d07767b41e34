// Stand-in: the helpers that ResourceStrings (the hidden-string decoder of this part) names and no
// part holds. They let the decoder compile and decode nothing: the hidden strings are not shipped,
// so every member throws. The decoder stops earlier anyway, on its missing embedded resource.
using System;

internal static class AssemblyFingerprint
{
	internal static long ComputeFingerprint()
	{
		throw new InvalidOperationException("hidden strings are not shipped");
	}
}

internal interface ITypedEnumerable<T>
{
	ITypedEnumerator<T> GetEnumerator();
}

internal interface ITypedEnumerator<T> : IDisposable
{
	bool MoveNext();
	T Current();
}

internal static partial class Iterators
{
	internal sealed class TransformedIterator : ITypedEnumerable<int>
	{
		public TransformedIterator(int state)
		{
		}

		public int Input { get; set; }

		ITypedEnumerator<int> ITypedEnumerable<int>.GetEnumerator()
		{
			throw new InvalidOperationException("hidden strings are not shipped");
		}
	}
}
