namespace Warehouse.Data;

/// <summary>
/// An operation would take more of an item than there is; the message is the item's name.
/// </summary>
public class InsufficientItemAvailabilityException : Exception
{
    public InsufficientItemAvailabilityException(string itemName, long itemId = 0) : base(itemName)
    {
        ItemName = itemName;
        ItemId = itemId;
    }

    public string ItemName { get; }
    public long ItemId { get; }
    /// <summary>The location that lacks the item, when one does.</summary>
    public long? LocationId { get; set; }
    /// <summary>The type of location that lacks the item, when no single location does.</summary>
    public long? LocationTypeId { get; set; }
    /// <summary>Whether the user may go on anyway.</summary>
    public bool CanOverride { get; set; }
}
