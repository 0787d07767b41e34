/*
 * Marks a custom report entry as a report or as a group that nests other entries.
 */
namespace Warehouse.ReportDesigner {
    public enum CustomReportEntityType {
        Report = 0,
        Group = 1,
    }
}
