/*
 * An immutable pair with value equality: two pairs are equal when both parts match under their
 * types' default comparers, and equal pairs get equal hashes.
 */
using System;

internal sealed class Pair<T0, T1>
{
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T0 first;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly T1 second;

  [System.Diagnostics.DebuggerHidden]
  public Pair(T0 first, T1 second)
  {
    this.first = first;
    this.second = second;
  }

  public T0 GetFirst()
  {
    return this.first;
  }

  public T1 GetSecond()
  {
    return this.second;
  }

  [System.Diagnostics.DebuggerHidden]
  public override bool Equals(object obj)
  {
    // A null or non-pair argument becomes null through the as cast and yields false, while the
    // same reference returns true at once.
    Pair<T0, T1> other = obj as Pair<T0, T1>;
    if ((object) this == (object) other)
      return true;
    if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first))
      return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second);
    return false;
  }

  [System.Diagnostics.DebuggerHidden]
  public override int GetHashCode()
  {
    // Null parts are accepted because the default comparer hashes them without throwing, and the
    // multiplier weights the first hash so that swapping the parts usually changes the result.
    return (238939702 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
  }

  [System.Diagnostics.DebuggerHidden]
  public override string ToString()
  {
    string format = ResourceStrings.GetString(-936573679);
    object[] args = new object[2];
    // A null part becomes a null argument, which string.Format prints as empty text.
    args[0] = this.first != null ? this.first.ToString() : (string) null;
    args[1] = this.second != null ? this.second.ToString() : (string) null;
    return string.Format((IFormatProvider) null, format, args);
  }
}
