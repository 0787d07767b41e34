/*
 * Lists the kinds of capture. Numbering starts at 1, so 0 names none.
 */
namespace Warehouse.Business.Capture
{
    public enum CaptureKind
    {
        Purchase = 1,
        Sale = 2,
        Waste = 3,
        StockTaking = 4
    }
}
