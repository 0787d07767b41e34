namespace Warehouse.Business.Restaurant.Combo
{
    /// <summary>
    /// One option a guest picked, received off the wire and therefore always suspect: how many a group
    /// will take is the POS's call, never a number a device sent.
    /// </summary>
    public sealed class ComboChoice
    {
        public long OptionId { get; set; }
        /// <summary>
        /// A value sent by a device, not a limit; group Min and Max come from the combo definition.
        /// </summary>
        public double Times { get; set; } = 1;
    }
}
