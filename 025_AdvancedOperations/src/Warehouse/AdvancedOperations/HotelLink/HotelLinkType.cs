/*
 * Names six hotel system link types a hotel link can use.
 */
namespace Warehouse.AdvancedOperations.HotelLink
{
    enum HotelLinkType
    {
        ProtelApi, MewsSystemsConnectorApi, FidelioOperaM87, MineLor, ClockPMSPlus, 
        CreatoSolutions
    }
}
