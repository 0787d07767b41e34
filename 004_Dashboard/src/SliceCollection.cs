using System.Collections.Generic;


/// <summary>
/// Represents a collection of pie chart pies.
/// </summary>
internal sealed class SliceCollection : IList<ChartSlice>, System.Collections.IList
{
	#region Constructors (1) 

	/// <summary>
	/// Initializes a new instance of the SliceCollection class.
	/// </summary>
	internal SliceCollection(ChartContext piechart)
	{
		chart = piechart;
		slices = new List<ChartSlice>();
	}

	#endregion Constructors 


	#region Fields (3) 

	private ChartContext chart;
	private List<ChartSlice> slices;
	/// <summary>
	/// This is a running sum kept up by the slices through AddToTotal, never recomputed. Every path
	/// that adds or drops a slice must go through SetOwner or the total drifts.
	/// </summary>
	private double total;

	#endregion Fields 


	#region Methods (4) 

	/// <summary>
	/// Gets the total weight (sum) of all pies in the collection.
	/// </summary>
	public double GetTotal()
	{
		return total;
	}

	/// <summary>
	/// Sorts all the pies using the default comparer.
	/// </summary>
	public void Sort()
	{
		// This uses ChartSlice.CompareTo, giving ascending weight. List.Sort is not stable, so
		// slices of equal weight may swap places.
		slices.Sort();
		chart.RequestRedraw();
	}

	/// <summary>
	/// Sorts the pies using the specified comparer.
	/// </summary>
	/// <param name="comparer">The comparer to use.</param>
	public void Sort(System.Collections.Generic.IComparer<ChartSlice> comparer)
	{
		slices.Sort(comparer);
		chart.RequestRedraw();
	}

	internal void AddToTotal(double change)
	{
		total += change;
	}

	#endregion Methods 


	#region IEnumerable Interface Implementation


	/// <summary>
	/// Gets the enumerator for this collection.
	/// </summary>
	public IEnumerator<ChartSlice> GetEnumerator()
	{
		return slices.GetEnumerator();
	}


	#endregion

	#region IEnumerable Interface Implementation

	/// <summary>
	/// Gets an enumerator for the underlying IList.
	/// </summary>
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return slices.GetEnumerator();
	}

	#endregion

	#region ICollection Interface Implementation


	/// <summary>
	/// Gets the number of elements contained in the collection.
	/// </summary>
	public int Count
	{
		get
		{ 
			return slices.Count;
		}
	}

	bool System.Collections.Generic.ICollection<ChartSlice>.IsReadOnly
	{
		get
		{ 
			return false;
		}
	}


	/// <summary>
	/// Adds a pie to the end of the collection.
	/// </summary>
	/// <param name="item">The pie to add.</param>
	public void Add(ChartSlice item)
	{
		slices.Add(item);
		// No duplicate check is made. Adding the same slice twice lists it twice, but SetOwner
		// with the same chart counts its weight once.
		item.SetOwner(chart);
		chart.RequestRedraw();
	}


	/// <summary>
	/// Removes all pies from the collection.
	/// </summary>
	public void Clear()
	{
		// Each slice is detached first, so its weight leaves the total before the list is emptied.
		// Floating-point rounding can leave a tiny residue rather than exactly zero.
		foreach (ChartSlice li in slices)
		{
			li.SetOwner(null);
		}
		slices.Clear();
		chart.RequestRedraw();
	}


	/// <summary>
	/// Determines whether the collection contains a specific value.
	/// </summary>
	/// <param name="item">The pie to locate in the collection.</param>
	/// <returns><see langword="true"/> if the pie is found in the collection; otherwise, <see langword="false"/>.</returns>
	public bool Contains(ChartSlice item)
	{
		return slices.Contains(item);
	}

	void System.Collections.Generic.ICollection<ChartSlice>.CopyTo(ChartSlice[] array, int index)
	{
		slices.CopyTo(array, index);
	}


	/// <summary>
	/// Removes the first occurrence of a specific pie from the collection.
	/// </summary>
	/// <param name="item">The pie to remove from the collection.</param>
	/// <returns>
	/// <see langword="true"/> if the pie is successfully removed; otherwise, <see langword="false"/>.  This method
	/// also returns <see langword="false"/> if <paramref name="item"/> was not found in the original
	/// collection.
	/// </returns>
	public bool Remove(ChartSlice item)
	{
		// The slice is detached, and a redraw requested, whether or not it was in this list.
		item.SetOwner(null);
		bool result = slices.Remove(item);
		chart.RequestRedraw();
		return result;
	}

	void System.Collections.ICollection.CopyTo(System.Array array, int index)
	{
		((System.Collections.ICollection)slices).CopyTo(array, index);
	}

	object System.Collections.ICollection.SyncRoot
	{
		get
		{
			return this;
		}
	}

	bool System.Collections.ICollection.IsSynchronized
	{
		get
		{ 
			return false;
		}
	}

	#endregion

	#region IList Interface Implementation
	

	/// <summary>
	/// Gets or sets the element at the specified index.
	/// </summary>
	public ChartSlice this[int index]
	{
		get
		{
			return slices[index];
		}
		set
		{
			// Assigning the same reference does nothing. Otherwise the old slice's weight is
			// removed and the new one's added.
			if (slices[index] != value)
			{
				(slices[index]).SetOwner(null);
				slices[index] = value;
				slices[index].SetOwner(chart);
				chart.RequestRedraw();
			}
		}
	}


	/// <summary>
	/// Determines the index of a specific pie in the <see cref="IList{T}"/>.
	/// </summary>
	/// <param name="item">The pie to locate in the <see cref="IList{T}"/>.</param>
	/// <returns>
	/// The index of <paramref name="item"/> if found in the list; otherwise, -1.
	/// </returns>
	public int IndexOf(ChartSlice item)
	{
		return slices.IndexOf(item);
	}


	/// <summary>
	/// Inserts a pie to the <see cref="IList{T}"/> at the specified index.
	/// </summary>
	/// <param name="index">The zero-based index at which value should be inserted.</param>
	/// <param name="item">The pie to insert into the <see cref="IList{T}"/>.</param>
	/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="IList{T}"/>.</exception>
	public void Insert(int index, ChartSlice item)
	{
		// The owner is set before inserting, so a slice owned by another chart throws before the
		// list changes.
		item.SetOwner(chart);
		slices.Insert(index, item);
		chart.RequestRedraw();
	}


	/// <summary>
	/// Removes the list item at the specified index.
	/// </summary>
	/// <param name="index">The zero-based index of the pie to remove.</param>
	/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="IList{T}"/>.</exception>
	public void RemoveAt(int index)
	{
		(slices[index]).SetOwner(null);
		slices.RemoveAt(index);
		chart.RequestRedraw();
	}

	int System.Collections.IList.Add(object value)
	{
		Add((ChartSlice)value);
		// Add appends, so the new index is Count minus one.
		return Count - 1;
	}
	bool System.Collections.IList.Contains(object value)
	{
		// A value that is not a ChartSlice makes these casts throw InvalidCastException.
		return Contains((ChartSlice)value);
	}
	int System.Collections.IList.IndexOf(object value)
	{
		return IndexOf((ChartSlice)value);
	}
	void System.Collections.IList.Insert(int index, object value)
	{
		Insert(index, (ChartSlice)value);
	}
	void System.Collections.IList.Remove(object value)
	{
		Remove((ChartSlice)value);
	}

	object System.Collections.IList.this[int index]
	{
		get
		{
			return this[index];
		}
		set
		{
			this[index] = (ChartSlice)value;
		}
	}

	bool System.Collections.IList.IsReadOnly
	{
		get
		{
			return false;
		}
	}

	bool System.Collections.IList.IsFixedSize
	{
		get
		{
			return false;
		}
	}
	#endregion
}
