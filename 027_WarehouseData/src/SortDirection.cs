namespace Warehouse.Data
{
    // Enum used for values that can be in 3 states; asc or desc or not sorted.
    public enum SortDirection
    {
        /// <summary>
        /// None is zero, so an unset SortDirection defaults to unsorted.
        /// </summary>
        None = 0,
        Ascending = 1,
        Descending = 2,
        // Other names of the directions above, with the same value.
        Asc = Ascending,
        Along = Ascending,
        Desc = Descending
    }
}
