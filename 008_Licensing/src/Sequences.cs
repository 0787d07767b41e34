/*
 * Three lazily evaluated integer sequences, each built as a hand-written iterator state machine
 * over the IEnumerableSource interfaces. SeededSequence reads up to seven values from a
 * FibonacciSequence given the same Seed and scrambles each one with XORs. FibonacciSequence in
 * turn pulls one value per step from an endless DoublingSequence to perturb its recurrence. Each
 * class is both the source and its own first enumerator: GetEnumerator hands back the same object
 * when it is untouched and called on the creating thread, and a fresh instance otherwise. The
 * state codes are shared: -2 not yet enumerated, 0 ready, 1 suspended after a yield, -3 running
 * with an open inner source, and -1 running or finished.
 */
using System;
using System.Diagnostics;
using System.Threading;

static class Sequences
{
	/// <summary>
	/// Yields 1, 2, 4, 8, 16, 32, then 5 in place of 64, and keeps doubling (10, 20, 40, …).
	/// MoveNext never returns false once started, so consumers must bound how many values they
	/// take.
	/// </summary>
	internal sealed class DoublingSequence : IEnumerableSource<int>, IUntypedEnumerableSource, ICompiledEnumerator<int>, IDisposeState, IEnumeratorCore
	{
		int state;
		int current;
		int initialThreadId;
		int value;

		[DebuggerHidden]
		public DoublingSequence(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposeState.Dispose()
		{
			// Setting the state back to -2 lets a later GetEnumerator call on the creating thread
			// reuse this object.
			state = -2;
		}

		bool IEnumeratorCore.MoveNext()
		{
			switch (state)
			{
				case 0:
					state = -1;
					value = 1;
					break;
				case 1:
					state = -1;
					// Doubling 32 gives 64, which is swapped for 5. Every later value is 5 times a
					// power of two, so it never equals 64 again.
					value += value;
					if (value == 64)
						value = 5;
					break;
				default:
					return false;
			}
			current = value;
			state = 1;
			return true;
		}

		[DebuggerHidden]
		int ICompiledEnumerator<int>.GetCurrent()
		{
			return current;
		}

		[DebuggerHidden]
		void IEnumeratorCore.Reset()
		{
			throw new NotSupportedException();
		}

		[DebuggerHidden]
		object IEnumeratorCore.GetCurrent()
		{
			return current;
		}

		[DebuggerHidden]
		ICompiledEnumerator<int> IEnumerableSource<int>.GetEnumerator()
		{
			Sequences.DoublingSequence enumerator;
			// An untouched source asked on its creating thread becomes its own enumerator. Every
			// other call gets a new instance, so repeated or concurrent enumerations don't share
			// counters.
			if (state == -2 && initialThreadId == Thread.CurrentThread.ManagedThreadId)
			{
				state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new Sequences.DoublingSequence(0);
			}
			return enumerator;
		}

		[DebuggerHidden]
		IEnumeratorCore IUntypedEnumerableSource.GetUntypedEnumerator()
		{
			return ((IEnumerableSource<int>)this).GetEnumerator();
		}
	}

	/// <summary>
	/// Fibonacci-like recurrence mixed with the doubling values. For a positive Seed it yields Seed
	/// values; for Seed 3 it yields at remaining 3, 2 and 1, then stops when the countdown reaches
	/// 0.
	/// </summary>
	internal sealed class FibonacciSequence : IEnumerableSource<int>, IUntypedEnumerableSource, ICompiledEnumerator<int>, IDisposeState, IEnumeratorCore
	{
		int state;

		int current;

		int initialThreadId;

		/// <summary>
		/// Countdown copied from Seed in GetEnumerator. It is decremented before each value after
		/// the first, so a Seed of 0 or less moves away from zero instead of stopping.
		/// </summary>
		int remaining;

		public int Seed;

		int previous;

		int value;

		ICompiledEnumerator<int> source;

		/// <summary>
		/// Latest value taken from the doubling source. It is used by the next step's recurrence,
		/// not by the value yielded alongside it.
		/// </summary>
		int sourceValue;

		[DebuggerHidden]
		public FibonacciSequence(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposeState.Dispose()
		{
			int state = this.state;
			// States -3 and 1 are the only ones in which the inner doubling enumerator is open, so
			// only they release it before the object is marked -2.
			if (state == -3 || state == 1)
			{
				ReleaseSource();
			}
			source = null;
			this.state = -2;
		}

		bool IEnumeratorCore.MoveNext()
		{
			bool handled = false;
			try
			{
				switch (state)
				{
					case 0:
						state = -1;
						previous = 0;
						value = 1;
						// The doubling source is created at -2, so on this thread its
						// GetEnumerator returns that same object, reset to 0.
						source = ((IEnumerableSource<int>)new Sequences.DoublingSequence(-2)).GetEnumerator();
						state = -3;
						break;
					case 1:
						state = -3;
						remaining--;
						if (remaining == 0)
						{
							ReleaseSource();
							handled = true;
							return false;
						}
						int last = value;
						// Because + binds tighter than ^, this computes (last + previous +
						// remaining) ^ (-1358275320 + sourceValue). For the second value with Seed
						// 3 that is (1 + 0 + 2) ^ (-1358275320 + 1).
						value = last + previous + remaining ^ -1358275320 + sourceValue;
						previous = last;
						break;
					default:
						handled = true;
						return false;
				}
				if (source.MoveNext())
				{
					sourceValue = source.GetCurrent();
					current = value;
					state = 1;
					handled = true;
					return true;
				}
				ReleaseSource();
				source = null;
				handled = true;
				return false;
			}
			finally
			{
				// handled stays false only when an exception escapes the switch or the source. In
				// that case the enumerator disposes itself and its source before the exception
				// propagates.
				if (!handled)
				{
					((IDisposeState)this).Dispose();
				}
			}
		}

		void ReleaseSource()
		{
			state = -1;
			if (source != null)
			{
				source.Dispose();
			}
		}

		[DebuggerHidden]
		int ICompiledEnumerator<int>.GetCurrent()
		{
			return current;
		}

		[DebuggerHidden]
		void IEnumeratorCore.Reset()
		{
			throw new NotSupportedException();
		}

		[DebuggerHidden]
		object IEnumeratorCore.GetCurrent()
		{
			return current;
		}

		[DebuggerHidden]
		ICompiledEnumerator<int> IEnumerableSource<int>.GetEnumerator()
		{
			Sequences.FibonacciSequence enumerator;
			if (state == -2 && initialThreadId == Thread.CurrentThread.ManagedThreadId)
			{
				state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new Sequences.FibonacciSequence(0);
			}
			// Seed is read here, when enumeration starts, so changing it afterwards does not
			// affect a running countdown.
			enumerator.remaining = Seed;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumeratorCore IUntypedEnumerableSource.GetUntypedEnumerator()
		{
			return ((IEnumerableSource<int>)this).GetEnumerator();
		}
	}

	/// <summary>
	/// Yields up to seven values, each a Fibonacci value XORed with the seed and then conditionally
	/// XORed again depending on its low bits. It yields fewer when the inner sequence, which gives
	/// Seed values for a positive Seed, ends first.
	/// </summary>
	internal sealed class SeededSequence : IEnumerableSource<int>, IUntypedEnumerableSource, ICompiledEnumerator<int>, IDisposeState, IEnumeratorCore
	{
		int state;
		int current;
		int initialThreadId;
		int activeSeed;
		public int Seed;
		int remaining;
		ICompiledEnumerator<int> source;

		[DebuggerHidden]
		public SeededSequence(int state)
		{
			this.state = state;
			initialThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposeState.Dispose()
		{
			int state = this.state;
			if (state == -3 || state == 1)
			{
				ReleaseSource();
			}
			source = null;
			this.state = -2;
		}

		bool IEnumeratorCore.MoveNext()
		{
			bool handled = false;
			try
			{
				switch (state)
				{
					case 0:
						state = -1;
						remaining = 7;
						var inner = new Sequences.FibonacciSequence(-2);
						inner.Seed = activeSeed;
						source = ((IEnumerableSource<int>)inner).GetEnumerator();
						state = -3;
						break;
					case 1:
						state = -3;
						// The limit is checked on resume. After the seventh yield, the eighth
						// MoveNext releases the inner source and returns false.
						if (remaining == 0)
						{
							ReleaseSource();
							handled = true;
							return false;
						}
						break;
					default:
						handled = true;
						return false;
				}
				if (source.MoveNext())
				{
					int next = source.GetCurrent() ^ activeSeed;
					// The second test sees the result of the first XOR, so the two adjustments are
					// applied in order rather than independently.
					if ((next & 3) == 0)
					{
						next ^= 2005660044;
					}
					remaining--;
					if ((next & 15) == 0)
					{
						next ^= -1189707964;
					}
					current = next;
					state = 1;
					handled = true;
					return true;
				}
				ReleaseSource();
				source = null;
				handled = true;
				return false;
			}
			finally
			{
				if (!handled)
				{
					((IDisposeState)this).Dispose();
				}
			}
		}

		void ReleaseSource()
		{
			state = -1;
			if (source != null)
			{
				source.Dispose();
			}
		}

		[DebuggerHidden]
		int ICompiledEnumerator<int>.GetCurrent()
		{
			return current;
		}

		[DebuggerHidden]
		void IEnumeratorCore.Reset()
		{
			throw new NotSupportedException();
		}

		[DebuggerHidden]
		object IEnumeratorCore.GetCurrent()
		{
			return current;
		}

		[DebuggerHidden]
		ICompiledEnumerator<int> IEnumerableSource<int>.GetEnumerator()
		{
			Sequences.SeededSequence enumerator;
			if (state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
			{
				state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new Sequences.SeededSequence(0);
			}
			// activeSeed is captured here, and both the inner Fibonacci Seed and the XOR use this
			// snapshot.
			enumerator.activeSeed = Seed;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumeratorCore IUntypedEnumerableSource.GetUntypedEnumerator()
		{
			return ((IEnumerableSource<int>)this).GetEnumerator();
		}
	}
}
