/// <summary>
/// A control for displaying messages.
/// </summary>
internal class ChartContainer : Gtk.VBox
{
    /// <summary>
    /// Initializes a new instance of the ChartContainer class.
    /// </summary>
    public ChartContainer()
    {
    }

    /// <summary>
    /// Changes the text displayed by this control.
    /// </summary>
    protected void SetText(string text)
    {
        // Disconnect any previously associated child control
        if (Children.Length > 0)
        {
            // Only the first child is removed. The container holds just the one label this method
            // adds, so repeated calls keep a single child.
            Remove(Children[0]);
        }

        var control = new Warehouse.Component.WrapLabel
        {
            Markup = new Warehouse.Component.PangoStyle
            {
                Text = text,
                Italic = true,
            },
            HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center,
            VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Middle,
        };
        // The label is shown before it is added, so it appears without calling ShowAll on the
        // container.
        control.Show();
        Add(control);
    }
}
