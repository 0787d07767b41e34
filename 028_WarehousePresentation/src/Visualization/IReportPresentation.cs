/*
 * Gives a report's visualizer settings, the name of its document form and its preset data query.
 */
using Warehouse.Data;

namespace Warehouse.Presentation.Visualization
{
    public interface IReportPresentation
    {
        VisualizerSettingsCollection VisualizerSettings { get; }
        string DocumentFormName { get; }

        DataQuery PresetQuery
        {
            get;
        }
    }
}
