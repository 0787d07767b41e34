using Warehouse.Business.Geometry;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// A thin line that divides the elements of a layout: across its allocation's middle when
    /// horizontal, down it otherwise, in the theme's foreground colour.
    /// </summary>
    public class CustomDrawDivider : CustomDrawable
    {
        public CustomDrawDivider(object parent, bool addToParent = true) : base(parent, addToParent)
        {
        }

        public bool IsHorizontal { get; set; }

        public ButtonTheme Theme { get; set; } = ButtonTheme.Default;

        public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
        {
            // One pixel across the line; the container adds the packing's padding around it.
            minimalSize = new SizeI(1, 1);
            return base.GetMinimalSize(context, width);
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
                return;

            RectangleD alloc = Allocation;
            context.LineWidth = 1;
            context.SetColor((Theme ?? ButtonTheme.Default).FgColor);
            if (IsHorizontal) {
                double y = (int) (alloc.Y + alloc.Height / 2) + 0.5;
                context.MoveTo(alloc.X, y);
                context.LineTo(alloc.X + alloc.Width, y);
            } else {
                double x = (int) (alloc.X + alloc.Width / 2) + 0.5;
                context.MoveTo(x, alloc.Y);
                context.LineTo(x, alloc.Y + alloc.Height);
            }
            context.Stroke();
        }
    }
}
