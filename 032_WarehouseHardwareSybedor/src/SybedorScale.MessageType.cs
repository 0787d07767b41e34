namespace Warehouse.Hardware.Sybedor
{
    public abstract partial class SybedorScale
    {
        /// <summary>
        /// The messages the driver sends: zero the scale, read weight, price and total, set the price.
        /// </summary>
        private enum MessageType
        {
            Zero,
            GetValues,
            SetPrice
        }
    }
}
