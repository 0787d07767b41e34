using System.Collections;

namespace Warehouse.Data.Model;

/// <summary>
/// Orders values by their own order when they have one, else by their text; an empty value comes
/// first.
/// </summary>
public class BasicComparer : IComparer
{
    public int Compare(object x, object y)
    {
        if (x == null || y == null)
            return x == null ? (y == null ? 0 : -1) : 1;
        if (x is IComparable comparable && x.GetType() == y.GetType())
            return comparable.CompareTo(y);

        return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture);
    }
}
