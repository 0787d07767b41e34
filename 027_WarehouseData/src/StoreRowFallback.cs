namespace Warehouse.Data;

/// <summary>
/// What to do when TStoreMov has no row for the cell a change touches.
/// </summary>
public static class StoreRowFallback
{
    public enum Decision
    {
        /// <summary>The change is zero; nothing to do.</summary>
        NotNeeded,
        /// <summary>Open the cell and add the change to it.</summary>
        Create,
        /// <summary>Taking it down would put a negative amount in a store that
        /// refuses them.</summary>
        Refuse
    }

    /// <summary>What a change does to the cell it is in, and whether there is a
    /// way to put it back on that cell.</summary>
    public static Decision ForMissingRow(double delta, bool allowNegativeQty)
    {
        // A zero change never opens a row.
        if (Number.IsZero(delta))
            return Decision.NotNeeded;

        // A rise always opens the cell; a fall opens it only where the store allows negative
        // quantities.
        if (delta > 0 || allowNegativeQty)
            return Decision.Create;

        return Decision.Refuse;
    }

    /// <summary>A change measured against what the line was.</summary>
    public static double RevertDelta(double oldQuantity) => -oldQuantity;
}
