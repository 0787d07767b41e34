using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Represents the collection of bar groups displayed in a bar chart.
/// </summary>
internal sealed class ItemCollection : IList<BarChartItemCollection>, IList
{
    /// <summary>
    /// Owner passed to every group on attach; each change to the collection is reported to it
    /// through BarGroupDataChanged.
    /// </summary>
    private readonly BarChartView chart;
    private readonly List<BarChartItemCollection> groups;

    /// <summary>
    /// The extent fields are refreshed only by RecomputeExtents; Add, Clear, Insert and the indexer
    /// leave them as they were.
    /// </summary>
    private double primaryMax = 0.0;
    private double secondaryMax = 0.0;
    private double tertiaryMin = 0.0;

    /// <summary>
    /// Largest group size, not the number of groups; Count gives that.
    /// </summary>
    private int count = 0;

    internal ItemCollection(BarChartView chart)
    {
        this.chart = chart;
        this.groups = new List<BarChartItemCollection>();
    }

    #region Values

    /// <summary>
    /// Returns the largest total of the bar groups in the collection
    /// </summary>
    public double PrimaryMax()
    {
        return this.primaryMax;
    }

    /// <summary>
    /// Returns the maximum value of the bar groups in the collection
    /// </summary>
    public double SecondaryMax()
    {
        return this.secondaryMax;
    }

    /// <summary>
    /// Returns the minimum value of the bar groups in the collection
    /// </summary>
    public double TertiaryMin()
    {
        return this.tertiaryMin;
    }

    /// <summary>
    /// Returns the largest number of bars in any group of the collection
    /// </summary>
    public int MaxItems()
    {
        return this.count;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Sorts the bar groups in the collection using their default comparer.
    /// </summary>
    public void Sort()
    {
        this.groups.Sort();
        this.chart.BarGroupDataChanged();
    }

    /// <summary>
    /// Sorts the bar groups using the specified comparer.
    /// </summary>
    public void Sort(IComparer<BarChartItemCollection> comparer)
    {
        this.groups.Sort(comparer);
        this.chart.BarGroupDataChanged();
    }
    #endregion

    #region internal members

    /// <summary>
    /// Re-calculates the maximum and minimum values of the contained bar groups
    /// </summary>
    internal void RecomputeExtents()
    {
        // Maxima start at zero, so groups with only negative values still report 0 as their
        // maximum and total.
        this.primaryMax = 0;
        this.secondaryMax = 0;
        // Starts at double.MaxValue so the first group sets it; with no groups it stays at
        // double.MaxValue instead of 0.
        this.tertiaryMin = double.MaxValue;

        for (int i = 0; i < this.groups.Count; ++i)
        {
            this.primaryMax = Math.Max(this.primaryMax, this.groups[i].GetTotal());
            this.secondaryMax = Math.Max(this.secondaryMax, this.groups[i].GetMaximum());
            this.tertiaryMin = Math.Min(this.tertiaryMin, this.groups[i].GetMinimum());
        }
    }

    /// <summary>
    /// Re-calculates the largest number of bars in any group of the collection
    /// </summary>
    internal void RecomputeMaxItems()
    {
        // With no groups the result is 0.
        this.count = 0;

        for (int i = 0; i < this.groups.Count; ++i)
        {
            this.count = Math.Max(this.count, this.groups[i].Count);
        }
    }
    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Obtains an enumerator for the groups in the collection.
    /// </summary>
    /// <returns>An enumerator for the groups in the collection.</returns>
    public IEnumerator<BarChartItemCollection> GetEnumerator()
    {
        return this.groups.GetEnumerator();
    }

    /// <summary>
    /// Obtains an enumerator for the groups in the collection.
    /// </summary>
    /// <returns>An enumerator for the groups in the collection.</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.groups.GetEnumerator();
    }

    #endregion
    #region ICollection<BarChartItemCollection> Members

    /// <summary>
    /// Gets the number of groups in the collection.
    /// </summary>
    /// <returns>The number of groups in the collection.</returns>
    public int Count
    {
        get
        {
            return this.groups.Count;
        }
    }

    /// <summary>
    /// Tests if the collection of bar groups is a read-only collection. This member always return flase.
    /// </summary>
    /// <returns><code>false</code>.</returns>
    bool ICollection<BarChartItemCollection>.IsReadOnly
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Adds a bar group to the end of the collection.
    /// </summary>
    /// <param name="value">The bar group to add to the collection.</param>
    public void Add(BarChartItemCollection value)
    {
        // The group is added before it is attached, so it is already in the list when Attach runs.
        this.groups.Add(value);
        value.Attach(this.chart, this);
        // Only the bar count is refreshed here; the extents keep their earlier values.
        this.RecomputeMaxItems();
        this.chart.BarGroupDataChanged();
    }

    /// <summary>
    /// Removes all the bar groups from the collection.
    /// </summary>
    public void Clear()
    {
        // Every group is detached before the list is emptied, so none keeps a reference to this
        // chart.
        foreach (BarChartItemCollection value in this.groups)
        {
            value.Attach(null, null);
        }
        this.groups.Clear();

        this.RecomputeMaxItems();
        this.chart.BarGroupDataChanged();
    }

    /// <summary>
    /// Tests if a specified bar group is a member of the collection.
    /// </summary>
    /// <param name="value">The bar group to find in the collection.</param>
    /// <returns><code>true</code> if the bar group is in the collection; otherweise <code>false</code>.</returns>
    public bool Contains(BarChartItemCollection value)
    {
        return this.groups.Contains(value);
    }

    /// <summary>
    /// Copies the collection of bar group to a one dimension array.
    /// </summary>
    /// <param name="array">The one dimsimension to copy the collection of bar group to</param>
    /// <param name="arrayIndex">The zero-based relative index in array at which copying begins.</param>
    void ICollection<BarChartItemCollection>.CopyTo(BarChartItemCollection[] array, int arrayIndex)
    {
        this.groups.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Removes a specific group from the collection.
    /// </summary>
    /// <param name="value">The group to remove from the collection.</param>
    /// <returns><code>true</code> if bar group is removed successfully otherwise <code>false</code>.</returns>
    public bool Remove(BarChartItemCollection value)
    {
        // Detaching happens before the lookup, so a group that is not in the collection is still
        // detached.
        value.Attach(null, null);
        bool bRtn = this.groups.Remove(value);
        // Extents are recomputed after removal, since the removed group may have held the maximum
        // or minimum.
        this.RecomputeExtents();
        this.RecomputeMaxItems();

        this.chart.BarGroupDataChanged();

        return bRtn;
    }
    #endregion

    #region ICollection Members

    /// <summary>
    /// Copies the collection of bar group to a one dimension array.
    /// </summary>
    /// <param name="array">The one dimsimension to copy the collection of bar group to</param>
    /// <param name="index">The zero-based relative index in array at which copying begins.</param>
    void ICollection.CopyTo(Array array, int index)
    {
        ((System.Collections.ICollection)this.groups).CopyTo(array, index);
    }

    /// <summary>
    /// Gets an object that can be used to synchronize access to the collection. This member always returns <b>this</b>.
    /// </summary>
    /// <returns><b>this</b></returns>
    object ICollection.SyncRoot
    {
        get
        {
            return this;
        }
    }

    /// <summary>
    /// Tests if the collection is synchronized. This member always returns false.
    /// </summary>
    /// <returns><b>false</b></returns>
    bool ICollection.IsSynchronized
    {
        get
        {
            return false;
        }
    }
    #endregion

    #region IList Members

    /// <summary>
    /// Gets or sets the bar group at the specified index in the collection.
    /// </summary>
    public BarChartItemCollection this[int index]
    {
        get
        {
            return this.groups[index];
        }
        set
        {
            // Assigning the same group again returns early, so it is not detached and no change is
            // reported.
            if (this.groups[index] == value)
                return;

            // The old group is detached before it is replaced and the new one is attached after,
            // so only the stored group stays linked to the chart.
            this.groups[index].Attach(null, null);
            this.groups[index] = value;
            this.groups[index].Attach(this.chart, this);

            this.chart.BarGroupDataChanged();
        }
    }


    /// <summary>
    /// Retrieves the index of a specified bar group in the collection.
    /// </summary>
    /// <param name="value">The bar group to locate.</param>
    /// <returns>The index of <paramref name="value"/> if found in the collection; otherwise, -1.</returns>
    public int IndexOf(BarChartItemCollection value)
    {
        return this.groups.IndexOf(value);
    }

    /// <summary>
    /// Inserts a bar group in the collection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which value should be inserted.</param>
    /// <param name="value">The group to insert into the collection.</param>
    public void Insert(int index, BarChartItemCollection value)
    {
        // Unlike Add, the group is attached before insertion.
        value.Attach(this.chart, this);
        this.groups.Insert(index, value);
        this.RecomputeMaxItems();
        this.chart.BarGroupDataChanged();
    }

    /// <summary>
    /// Removes the group at the specified index from the collection.
    /// </summary>
    /// <param name="index">The zero-based index of the group to remove.</param>
    public void RemoveAt(int index)
    {
        // The group is detached before removal, as the index is no longer valid for it afterwards.
        this.groups[index].Attach(null, null);
        this.groups.RemoveAt(index);
        this.RecomputeExtents();
        this.RecomputeMaxItems();
        this.chart.BarGroupDataChanged();
    }

    int IList.Add(object value)
    {
        // The cast throws InvalidCastException for objects that are not bar groups; Add appends,
        // so the new index is Count - 1.
        this.Add((BarChartItemCollection)value);
        return this.Count - 1;
    }

    bool IList.Contains(object value)
    {
        return this.Contains((BarChartItemCollection)value);
    }

    int IList.IndexOf(object value)
    {
        return this.IndexOf((BarChartItemCollection)value);
    }

    void IList.Insert(int index, object value)
    {
        this.Insert(index, (BarChartItemCollection)value);
    }

    void IList.Remove(object value)
    {
        this.Remove((BarChartItemCollection)value);
    }

    object IList.this[int index]
    {
        get
        {
            return this[index];
        }
        set
        {
            this[index] = (BarChartItemCollection)value;
        }
    }

    /// <summary>
    /// Tests if this is is a read-only collection. This member always returns <b>false</b>.
    /// </summary>
    bool IList.IsReadOnly
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Tests if the collection is a fixed size collection. This member always returns <b>false</b>.
    /// </summary>
    bool IList.IsFixedSize
    {
        get
        {
            return false;
        }
    }
    #endregion
}
