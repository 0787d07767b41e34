/// <summary>
/// The keys of a restaurant order's values that the order status board reads: its number, and
/// the time a line was prepared and delivered. They are the three keys the kitchen display polls
/// (KitchenDisplayPage.GetPropertiesLastUpdate, in the same order), hidden as they are there.
/// </summary>
internal static class PropertyKeys
{
    public static string RestaurantOrderNumber => StringDecoder.Decode(-56702909);
    public static string RestaurantOrderPrepareTime => StringDecoder.Decode(-56702866);
    public static string RestaurantOrderDeliverTime => StringDecoder.Decode(-56702877);
}
