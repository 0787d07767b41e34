/*
 * Shows a query result as a table, or an italic placeholder label when there is none, keeping
 * exactly one of the two packed in the box.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;

internal sealed class TableResultView : HBox
{
    #region members

    private readonly TableVisualizer _viewer;
    private readonly Label _noData;
    private DataQueryResult _data;

    #endregion

    #region constructors

    public TableResultView()
    {
        _viewer = new TableVisualizer();
        _viewer.Show();

        _noData = new Label
        {
            Markup = new PangoStyle
            {
                Italic = true,
                Text = Translator.GetString("No data to preview")

            },
            Ellipsize = Pango.EllipsizeMode.End
        };
        _noData.Show();

        // Starts with the placeholder shown.
        this.SetQueryResult(null);
    }
    #endregion

    #region methods

    public TableVisualizer GetVisualizer()
    {
        return _viewer;
    }

    public DataQueryResult GetQueryResult()
    {
        return _data;
    }

    public void SetQueryResult(DataQueryResult data)
    {
        // Removes whichever child is currently shown before packing its replacement.
        if (this.Children.Length != 0)
        {
            this.Remove(this.Children[0]);
        }

        if (data == null)
        {
            this.PackStart(_noData, true, true, 0);
        }
        else
        {
            this.PackStart(_viewer, true, true, 0);

            // Each new result reinitializes the visualizer with a fresh, empty settings
            // collection.
            _viewer.Initialize(data, new VisualizerSettingsCollection(), true);
        }

        _data = data;
    }
    #endregion
}
