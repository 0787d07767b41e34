/*
 * Event data for a hotel reservation search, carrying search type, text and customer filter
 * records through get and set pairs; fields keep their defaults, null for text and filters, until
 * set.
 */
using Warehouse.AdvancedOperations.HotelLink;

sealed class HotelSearchEventArgs : System.EventArgs
{
    HotelReservationSearchType searchType;
    string searchText;
    CustomerRecord[] searchFilters;

    public HotelReservationSearchType GetSearchType() => this.searchType;

    public void SetSearchType(HotelReservationSearchType value) => this.searchType = value;

    public string GetSearchText() => this.searchText;

    public void SetSearchText(string value) => this.searchText = value;

    public CustomerRecord[] GetSearchFilters() => this.searchFilters;

    public void SetSearchFilters(CustomerRecord[] value) => this.searchFilters = value;
}
