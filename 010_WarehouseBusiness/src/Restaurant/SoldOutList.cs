/*
 * Keeps the sold-out item ids in memory for up to five seconds behind one lock, reloading from
 * WaiterService.SoldOutItems when empty or stale. A failed reload keeps the previous set, or an
 * empty one, and still restarts the five-second window. Invalidate forces the next Get to reload.
 */
namespace Warehouse.Business.Restaurant;

/// <summary>
/// Short-lived cache of the sold-out item set. Set refreshes it inline from
/// the result of the write.
/// </summary>
public static class SoldOutList
{
    private static readonly object sync = new object();
    private static readonly TimeSpan maxAge = TimeSpan.FromSeconds(5);
    private static HashSet<long>? items;
    private static DateTime readAt = DateTime.MinValue;

    public static ISet<long> Get()
    {
        lock (sync)
        {
            if (items == null || DateTime.UtcNow - readAt > maxAge)
            {
                try { items = new HashSet<long>(Waiter.WaiterService.SoldOutItems()); }
                catch { items = items ?? new HashSet<long>(); }
                readAt = DateTime.UtcNow;
            }

            // The cached set itself is returned, not a copy; later refreshes replace it rather
            // than change it.
            return items;
        }
    }

    public static bool Contains(long itemId) => Get().Contains(itemId);

    public static void Set(long itemId, bool soldOut)
    {
        // The write runs outside this lock; SetSoldOut serialises it on WaiterService's own lock.
        var all = Waiter.WaiterService.SetSoldOut(itemId, soldOut);
        lock (sync) { items = new HashSet<long>(all); readAt = DateTime.UtcNow; }
    }

    public static void Invalidate()
    {
        lock (sync) { readAt = DateTime.MinValue; }
    }
}
