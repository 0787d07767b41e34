/*
 * A drawable whose OnDraw paints nothing; construction just forwards parent and addToParent to
 * CustomDrawable.
 */
using Cairo;
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
    public class Blank : CustomDrawable
    {
        public Blank(object parent, bool addToParent = true) : base(parent, addToParent)
        {
        }

        public override void OnDraw(CustomDrawContext context)
        {
        }
    }
}
