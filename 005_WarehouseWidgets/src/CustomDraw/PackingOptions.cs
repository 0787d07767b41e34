/*
 * Holds placement settings for a drawable: position, a size that defaults to 1 in each direction,
 * expand flags and padding on each side. CutPadding shrinks an allocation by that padding. The
 * horizontal and vertical padding properties read the sum of two sides and split a new total
 * evenly between them.
 */
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
    public class PackingOptions
    {
        private int x;
        private int y;
        private int width = 1;
        private int height = 1;
        private bool expandWidth;
        private bool expandHeight;
        private int paddingLeft;
        private int paddingRight;
        private int paddingTop;
        private int paddingBottom;

        public PackingOptions()
        {
        }

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public bool ExpandWidth
        {
            get { return expandWidth; }
            set { expandWidth = value; }
        }

        public bool ExpandHeight
        {
            get { return expandHeight; }
            set { expandHeight = value; }
        }

        public int PaddingLeft
        {
            get { return paddingLeft; }
            set { paddingLeft = value; }
        }

        public int PaddingRight
        {
            get { return paddingRight; }
            set { paddingRight = value; }
        }

        public int PaddingHorizontal
        {
            get { return PaddingLeft + PaddingRight; }
            // The value is halved with integer division, so setting 5 puts 2 on each side and
            // reading back gives 4.
            set { PaddingLeft = PaddingRight = value / 2; }
        }

        public int PaddingTop
        {
            get { return paddingTop; }
            set { paddingTop = value; }
        }

        public int PaddingBottom
        {
            get { return paddingBottom; }
            set { paddingBottom = value; }
        }

        public int PaddingVertical
        {
            get { return PaddingTop + PaddingBottom; }
            // Halved the same way, e.g. setting 7 gives 3 on top and 3 on bottom.
            set { PaddingTop = PaddingBottom = value / 2; }
        }

        /// <summary>
        /// Cuts the padding from the specified allocation and returns it.
        /// </summary>
        public RectangleD CutPadding(RectangleD allocation)
        {
            // Only positive paddings are cut; a zero or negative padding leaves its side as it is.
            if (PaddingLeft > 0)
            {
                allocation.CutFromLeft(PaddingLeft);
            }
            if (PaddingRight > 0)
            {
                allocation.CutFromRight(PaddingRight);
            }
            if (PaddingTop > 0)
            {
                allocation.CutFromTop(PaddingTop);
            }
            if (PaddingBottom > 0)
            {
                allocation.CutFromBottom(PaddingBottom);
            }
            return allocation;
        }

        public override string ToString()
        {
            // Formats position and size as X;Y+Width;Height.
            return string.Format(
                "{0};{1}+{2};{3} (Size)", X, Y, Width, Height, ExpandWidth, ExpandHeight);
        }
    }
}
