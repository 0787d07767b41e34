namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// The pages an object is drawn on: the rows of pages it spans, one under another, and the
	/// columns of pages, side by side; a page's number counts the columns of the rows above it.
	/// </summary>
	public class PageDistribution
	{
		public int UpperRow { get; set; }
		public int LowerRow { get; set; }
		public int LeftColumn { get; set; }
		public int RightColumn { get; set; }

		public int GetFirstPage (int columns)
		{
			return UpperRow * columns + LeftColumn;
		}

		public int GetLastPage (int columns)
		{
			return LowerRow * columns + RightColumn;
		}

		/// <summary>Whether one of the object's pages is among those from <paramref name="firstPage"/> up to, not including, <paramref name="endPage"/>.</summary>
		public bool IsInAnyPage (int columns, int firstPage, int endPage)
		{
			for (int row = UpperRow; row <= LowerRow; row++)
				for (int column = LeftColumn; column <= RightColumn; column++) {
					int page = row * columns + column;
					if (page >= firstPage && page < endPage)
						return true;
				}
			return false;
		}
	}
}
