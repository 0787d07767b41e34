/*
 * Paints a rounded rectangle over its allocation in a settable RGBA color, after first filling the
 * whole rectangle with transparent black.
 */
using Warehouse.Business.Geometry;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
    public class RoundedBackground : CustomDrawableContainer
    {
        /// <summary>
        /// Components are Cairo values from 0 to 1; the default 38/255 ≈ 0.149 gives a fully opaque
        /// dark grey.
        /// </summary>
        private double r = 38.0 / 255;
        private double g = 38.0 / 255;
        private double b = 38.0 / 255;
        private double a = 1;

        public RoundedBackground(object parent) : base(
            parent,
            null,
            null
        )
        {

        }

        public double Red
        {
            get => r;
            set => r = value;
        }

        public double Green
        {
            get => g;
            set => g = value;
        }

        public double Blue
        {
            get => b;
            set => b = value;
        }

        public double Alpha
        {
            get => a;
            set => a = value;
        }

        /// <summary>
        /// Write-only; copies all four components from a ColorD.
        /// </summary>
        public ColorD Color
        {
            set
            {
                r = value.R;
                g = value.G;
                b = value.B;
                a = value.A;
            }
        }

        /// <summary>
        /// Raises a size request to at least 30x30 and leaves larger values alone, e.g. 20x50
        /// becomes 30x50.
        /// </summary>
        public void OnSizeRequested(ref Gtk.Requisition requisition)
        {
            if (requisition.Width < 30)
            {
                requisition.Width = 30;
            }

            if (requisition.Height < 30)
            {
                requisition.Height = 30;
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
            {
                return;
            }

            context.SetSourceRGBA(0, 0, 0, 0);
            context.Rectangle(Allocation);
            context.Fill();

            context.SetSourceRGBA(r, g, b, a);
            // Corner radius is fixed at 10 on all corners.
            context.RoundedRectangle(Allocation, 10, CairoCorners.All);
            context.Fill();
        }

        /// <summary>
        /// Shallow copy through MemberwiseClone: the color values are copied and reference fields
        /// are shared.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
