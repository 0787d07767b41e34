using System;

namespace Warehouse.Component
{
    /// <summary>
    /// The corners of a rectangle that are drawn rounded.
    /// </summary>
    [Flags]
    public enum CairoCorners
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        Top = TopLeft | TopRight,
        Bottom = BottomLeft | BottomRight,
        All = Top | Bottom
    }
}
