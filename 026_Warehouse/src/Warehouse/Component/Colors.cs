namespace Warehouse.Component
{
    /// <summary>
    /// Named colours, with the values of the common web colour names.
    /// </summary>
    public static class Colors
    {
        public static ColorD Black { get; } = new ColorD ((byte) 0x00, (byte) 0x00, (byte) 0x00);
        public static ColorD White { get; } = new ColorD ((byte) 0xFF, (byte) 0xFF, (byte) 0xFF);
        public static ColorD Red { get; } = new ColorD ((byte) 0xFF, (byte) 0x00, (byte) 0x00);
        public static ColorD DarkRed { get; } = new ColorD ((byte) 0x8B, (byte) 0x00, (byte) 0x00);
        public static ColorD LightRed { get; } = new ColorD ((byte) 0xFF, (byte) 0x7F, (byte) 0x7F);
        public static ColorD LightPink { get; } = new ColorD ((byte) 0xFF, (byte) 0xB6, (byte) 0xC1);
        public static ColorD Green { get; } = new ColorD ((byte) 0x00, (byte) 0x80, (byte) 0x00);
        public static ColorD DarkGreen { get; } = new ColorD ((byte) 0x00, (byte) 0x64, (byte) 0x00);
        public static ColorD LightGreen { get; } = new ColorD ((byte) 0x90, (byte) 0xEE, (byte) 0x90);
        public static ColorD Honeydew { get; } = new ColorD ((byte) 0xF0, (byte) 0xFF, (byte) 0xF0);
        public static ColorD Blue { get; } = new ColorD ((byte) 0x00, (byte) 0x00, (byte) 0xFF);
        public static ColorD DarkBlue { get; } = new ColorD ((byte) 0x00, (byte) 0x00, (byte) 0x8B);
        public static ColorD Orange { get; } = new ColorD ((byte) 0xFF, (byte) 0xA5, (byte) 0x00);
        public static ColorD DarkOrange { get; } = new ColorD ((byte) 0xFF, (byte) 0x8C, (byte) 0x00);
        public static ColorD LightGray { get; } = new ColorD ((byte) 0xD3, (byte) 0xD3, (byte) 0xD3);
        public static ColorD Silver { get; } = new ColorD ((byte) 0xC0, (byte) 0xC0, (byte) 0xC0);
        public static ColorD DimGray { get; } = new ColorD ((byte) 0x69, (byte) 0x69, (byte) 0x69);
    }
}
