/*
 * Keeps a chart view's bars in a list usable through both the generic and non-generic list
 * interfaces, and points each item at its owning collection. Adding, inserting, removing and
 * clearing set or drop the item's owner through AttachToOwner, ask the attached ItemCollection to
 * recompute its maximum item count, and redraw the chart. Replacing an item by index only
 * reattaches and redraws, and sorting only redraws. Title, total and weight extents are cached
 * here, and title changes are sent to the chart as a title redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Warehouse.Dashboard.Controls.BarChart;

internal sealed class BarChartItemCollection : IList<BarChartItem>, IList
{
	readonly List<BarChartItem> items = new List<BarChartItem>();
	/// <summary>
	/// Set by the constructor and again by Attach; RequestRedraw and NotifyChanged skip the call
	/// when it is null.
	/// </summary>
	BarChartView chart;
	/// <summary>
	/// Null until Attach supplies it; every use checks for null first.
	/// </summary>
	ItemCollection data;
	/// <summary>
	/// Weight extents of the current items, rebuilt from scratch by each Accumulate call rather
	/// than adjusted per change.
	/// </summary>
	double min, max;
	string title;
	/// <summary>
	/// Running sum of every amount passed to Accumulate; removing or clearing items leaves it
	/// unchanged.
	/// </summary>
	double total;

	internal BarChartItemCollection(BarChartView chart)
	{
		this.chart = chart;
	}

	public string GetTitle()
	{
		return this.title;
	}

	public void SetTitle(string title)
	{
		// An equal title returns early, so setting the same title causes no title redraw.
		if (this.title == title)
			return;
		this.title = title;
		this.NotifyChanged();
	}

	public double GetTotal()
	{
		return this.total;
	}

	public double GetMaximum()
	{
		return this.max;
	}

	public double GetMinimum()
	{
		return this.min;
	}

	internal void RequestRedraw()
	{
		if (this.chart != null)
			this.chart.Redraw();
	}

	internal void NotifyChanged()
	{
		this.NotifyChanged(false);
	}

	internal void NotifyChanged(bool updateOnly)
	{
		if (this.chart != null)
			this.chart.RedrawTitle(updateOnly);
	}

	public void Sort()
	{
		// With no comparer, List.Sort relies on BarChartItem's own ordering and throws
		// InvalidOperationException if the items cannot be compared.
		this.items.Sort();
		this.RequestRedraw();
	}

	public void Sort(IComparer<BarChartItem> comparer)
	{
		this.items.Sort(comparer);
		this.RequestRedraw();
	}

	/// <summary>
	/// Adds the amount to the total, then rescans every item's Weight for the extents: weights 2, 7
	/// and 5 give max 7 and min 2. With no items, max stays 0 and min stays double.MaxValue, and
	/// because max starts at 0 it never drops below 0.
	/// </summary>
	internal void Accumulate(double amount)
	{
		this.total += amount;
		this.max = 0;
		this.min = double.MaxValue;
		for (int i = 0; i < this.items.Count; i++)
		{
			var x = this.items[i].Weight;
			this.max = Math.Max(this.max, x);
			this.min = Math.Min(this.min, x);
		}
		// Runs only after min and max have been set for every item.
		if (this.data != null)
			this.data.RecomputeExtents();
	}

	/// <summary>
	/// Replaces both links, then has the new data recompute its extents at once.
	/// </summary>
	internal void Attach(BarChartView chart, ItemCollection data)
	{
		this.chart = chart;
		this.data = data;
		if (this.data != null)
			this.data.RecomputeExtents();
	}

	public IEnumerator<BarChartItem> GetEnumerator()
	{
		return this.items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.items.GetEnumerator();
	}

	public int Count
	{
		get { return this.items.Count; }
	}

	bool ICollection<BarChartItem>.IsReadOnly
	{
		get { return false; }
	}

	public void Add(BarChartItem item)
	{
		this.items.Add(item);
		item.AttachToOwner(this);
		if (this.data != null)
			this.data.RecomputeMaxItems();
		this.chart.Redraw();
	}

	public void Clear()
	{
		foreach (var item in this.items)
			item.AttachToOwner(null);
		this.items.Clear();
		if (this.data != null)
			this.data.RecomputeMaxItems();
		this.chart.Redraw();
	}

	public bool Contains(BarChartItem item)
	{
		return this.items.Contains(item);
	}

	void ICollection<BarChartItem>.CopyTo(BarChartItem[] array, int arrayIndex)
	{
		this.items.CopyTo(array, arrayIndex);
	}

	public bool Remove(BarChartItem item)
	{
		item.AttachToOwner(null);
		var retVal = this.items.Remove(item);
		if (this.data != null)
			this.data.RecomputeMaxItems();
		this.chart.Redraw();
		return retVal;
	}

	void ICollection.CopyTo(Array array, int index)
	{
		((ICollection)this.items).CopyTo(array, index);
	}

	/// <summary>
	/// Locks taken through ICollection synchronize on this wrapper, not on the inner list.
	/// </summary>
	object ICollection.SyncRoot
	{
		get { return this; }
	}

	bool ICollection.IsSynchronized
	{
		get { return false; }
	}

	public BarChartItem this[int index]
	{
		get
		{
			return this.items[index];
		}
		set
		{
			// Assigning the same reference again returns early, skipping the detach, attach and
			// redraw.
			if (this.items[index] == value)
				return;
			// The old item loses its owner before it is overwritten, and the new one gains it
			// after.
			this.items[index].AttachToOwner(null);
			this.items[index] = value;
			this.items[index].AttachToOwner(this);
			this.chart.Redraw();
		}
	}

	public int IndexOf(BarChartItem item)
	{
		return this.items.IndexOf(item);
	}

	public void Insert(int index, BarChartItem item)
	{
		item.AttachToOwner(this);
		this.items.Insert(index, item);
		if (this.data != null)
			this.data.RecomputeMaxItems();
		this.chart.Redraw();
	}

	public void RemoveAt(int index)
	{
		this.items[index].AttachToOwner(null);
		this.items.RemoveAt(index);
		if (this.data != null)
			this.data.RecomputeMaxItems();
		this.chart.Redraw();
	}

	/// <summary>
	/// Every non-generic member casts its argument, so a value that is not a BarChartItem throws
	/// InvalidCastException.
	/// </summary>
	int IList.Add(object item)
	{
		this.Add((BarChartItem)item);
		// Add always appends, so the new index is Count minus one, for example 4 after a fifth
		// item.
		return this.Count - 1;
	}

	bool IList.Contains(object item)
	{
		return this.Contains((BarChartItem)item);
	}

	int IList.IndexOf(object item)
	{
		return this.IndexOf((BarChartItem)item);
	}

	void IList.Insert(int index, object item)
	{
		this.Insert(index, (BarChartItem)item);
	}

	void IList.Remove(object item)
	{
		this.Remove((BarChartItem)item);
	}

	object IList.this[int index]
	{
		get
		{
			return this[index];
		}
		set
		{
			this[index] = (BarChartItem)value;
		}
	}

	bool IList.IsReadOnly
	{
		get { return false; }
	}

	bool IList.IsFixedSize
	{
		get { return false; }
	}
}
