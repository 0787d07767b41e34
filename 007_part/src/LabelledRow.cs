/*
 * Base for a labelled input row: a label plus an HBox that subclasses fill with their widget.
 */
using Gtk;
using Warehouse.Component;

internal abstract class LabelledRow
{
	private Label label;

	protected readonly HBox container = new HBox();

	/// <summary>
	/// The label stays null until a subclass calls BuildLabel; until then GetLabel returns null and
	/// SetText does nothing.
	/// </summary>
	protected LabelledRow()
	{
	}

	public Widget GetLabel()
	{
		return label;
	}

	public Widget GetContainer()
	{
		return container;
	}

	public void SetText(string text)
	{
		if (label != null)
		{
			GtkExtensions.SetText(label, text);
		}
	}

	protected virtual void BuildLabel()
	{
		label = new Label
		{
			Xalign = 0f,
			Markup = string.Empty,
		};
	}
}
