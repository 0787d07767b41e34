namespace Warehouse.Business.Resv;

public enum BookingStatus { Draft, Confirmed, CheckedIn, Completed, Cancelled, NoShow }

public interface IChannelManager
{
    string Kind { get; }
    /// <summary>
    /// Fetch returns what the channel holds; PushAvailability sends the given number of days
    /// starting at from.
    /// </summary>
    ChannelFetch Fetch(HotelChannel channel);
    void PushAvailability(HotelChannel channel, DateTime from, int days);
}

/// <summary>
/// Rows carry photo bytes, type and hash together; LocalId is settable separately from Key.
/// </summary>
public interface IResvPhotoRow
{
    string Key { get; }
    string? PhotoHash { get; set; }
    byte[]? Photo { get; set; }
    string? PhotoType { get; set; }
    long LocalId { get; set; }
}

/// <summary>A channel manager the hotel's rooms are sold through (its kind names the <see cref="IChannelManager"/> that serves it).</summary>
public class HotelChannel
{
}

/// <summary>What a channel manager returned on a fetch.</summary>
public class ChannelFetch
{
}
