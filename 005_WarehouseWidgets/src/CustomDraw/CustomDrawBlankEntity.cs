/*
 * A button entity wrapping a new, empty T, drawn over a faded copy of its theme background with
 * optional images in its bottom corners.
 */
using Warehouse.Business.Geometry;
using Warehouse.Business.Entities;
using Warehouse.Widgets.CustomDraw.Themes;
using Gtk;
using Gdk;

namespace Warehouse.Widgets.CustomDraw
{
    public class CustomDrawBlankEntity<T> : CustomDrawButtonEntity<T> where T : EntityBase<T>, new()
    {
        private Pixbuf entityImage, actionImage;
        public CustomDrawBlankEntity(CustomDrawableContainer parent) : base(parent, new T())
        {
            ApplyBackground(Theme);
        }

        public override ButtonTheme Theme
        {
            get => base.Theme;
            set
            {
                // A null theme skips ApplyBackground, so the previous bgColor stays.
                if (value != null)
                {
                    ApplyBackground(value);
                }
                base.Theme = value;
            }
        }

        /// <summary>
        /// Copies the theme's BgColor with alpha set to 0.2 into bgColor; used by the constructor
        /// and by each non-null Theme assignment.
        /// </summary>
        private void ApplyBackground(ButtonTheme theme)
        {
            var color = theme.BgColor;
            color.A = 0.2;
            bgColor = color;
        }

        /// <summary>
        /// A null Gtk.Image or a null Pixbuf clears the image; QueueDrawIdle schedules a repaint.
        /// </summary>
        public override void SetEntityImage(Gtk.Image img)
        {
            entityImage = img?.Pixbuf;
            QueueDrawIdle();
        }
        public override void SetActionImage(Gtk.Image img)
        {
            actionImage = img?.Pixbuf;
            QueueDrawIdle();
        }

        public override void OnDraw(CustomDrawContext context)
        {
            base.OnDraw(context);
            // The base draws first; both images are skipped while hidden.
            if (!Visible) { return; }
            if (entityImage != null)
            {
                // Bottom-left with a 5-pixel margin: an allocation at Y 0 with height 60 and a
                // 16-high image puts it at Y 39.
                context.SetSourcePixbuf(entityImage,
                    Allocation.X + 5,
                    Allocation.Y + Allocation.Height - entityImage.Height - 5);
                context.Paint();
            }
            if (actionImage != null)
            {
                // Bottom-right with the same 5-pixel margin.
                context.SetSourcePixbuf(actionImage,
                    Allocation.X + Allocation.Width - actionImage.Width - 5,
                    Allocation.Y + Allocation.Height - actionImage.Height - 5);
                context.Paint();
            }
        }
    }
}
