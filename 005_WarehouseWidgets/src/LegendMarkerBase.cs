/*
 * Abstract EventBox base for the swatch shown beside legend text.
 */
using Gtk;

namespace Warehouse.Widgets
{
    public abstract class LegendMarkerBase : EventBox
    {
        protected LegendMarkerBase() : base()
        { }
    }
}
