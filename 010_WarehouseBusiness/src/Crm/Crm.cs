/*
 * Enumerations for CRM activity types and opportunity outcomes; an opportunity defaults to Open at
 * 0.
 */
namespace Warehouse.Business.Crm
{
    public enum ActivityType
    {
        NotSet = 0,
        Call = 1,
        Meeting = 2,
        Email = 3,
        Task = 4
    }

    public enum OpportunityStatus
    {
        Open = 0,
        Won = 1,
        Lost = 2
    }
}
