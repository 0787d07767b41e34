/*
 * Lists five fields a hotel reservation search can be made by.
 */
namespace Warehouse.AdvancedOperations.HotelLink
{
    enum HotelReservationSearchType
    {
        Room, Guest, Key, Company, Event
    }
}
