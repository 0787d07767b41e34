/*
 * Four visibility settings, numbered explicitly so stored ordinal values stay fixed.
 */
namespace Warehouse.ReportDesigner {
    public enum VisibilityType {
        AlwaysVisible = 0,
        AlwaysInvisible = 1,
        SelectableAndVisible = 2,
        SelectableAndInvisible = 3,
    }
}
