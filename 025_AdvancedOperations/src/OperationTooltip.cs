/*
 * A custom tooltip that describes an operation and the operations related to it. A bold header
 * (type, number, date) and a separator are always the first two children of a vertical box. Below
 * them, callers add one row per related operation and optional italic note rows. HasDetailRows and
 * ClearDetailRows rely on those first two fixed children to tell rows apart from the header.
 */
using Gtk;
using Warehouse.AdvancedOperations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;

internal sealed class OperationTooltip : CustomToolTip
{
	private readonly VBox rowsBox;
	private readonly Label headerLabel;
	private readonly HSeparator separator;

	public OperationTooltip(Container parent) : base(parent)
	{
		rowsBox = new VBox(false, 4);
		Label label = new Label();
		label.Xalign = 0f;
		headerLabel = label;
		rowsBox.PackStart(headerLabel, false, false, 0);
		separator = new HSeparator();
		rowsBox.PackStart(separator, false, false, 0);

		Alignment alignment = new Alignment(0f, 0f, 1f, 1f) { TopPadding = 6, LeftPadding = 8, RightPadding = 8, BottomPadding = 6 };
		alignment.Add(rowsBox);
		Frame frame = new Frame { Shadow = ShadowType.Out };
		frame.Add(alignment);
		// Only the frame's current content is shown here. Rows added later call Show or ShowAll
		// themselves.
		frame.ShowAll();
		BorderWidth = 0;
		Add(frame);
	}

	public bool HasDetailRows()
	{
		// More than two children means at least one row beyond the header and separator.
		return rowsBox.Children.Length > 2;
	}

	public void ClearDetailRows()
	{
		// Children is an array, so removing widgets does not disturb this loop. Only the header
		// and separator are kept.
		foreach (Widget child in rowsBox.Children)
		{
			if (child != headerLabel && child != separator)
			{
				rowsBox.Remove(child);
			}
		}
	}

	public void SetHeader(Operation operation)
	{
		string typeName = Translator.GetOperationTypeGlobalName(operation.OperationType);
		string number = Operation.GetFormattedOperationNumber(operation.Id);
		string date = BusinessDomain.GetFormattedDate(operation.Date);
		// The header text is a format string filled with the type name, formatted number and
		// formatted date.
		headerLabel.Markup = (string)new PangoStyle { Bold = true, Text = string.Format(StringResolver.ResolveString(-1290990815), typeName, number, date) };
	}

	public void AddOperationRow(OperationWrapper operation)
	{
		// The arrow string is derived from the related operation's transformation direction.
		string arrow = RelatedDocumentsHelper.GetArrowString(operation.TransformationDirection);
		string typeName = Translator.GetOperationTypeGlobalName(operation.OperationType);
		string number = Operation.GetFormattedOperationNumber(operation.Id);
		string date = BusinessDomain.GetFormattedDate(operation.Date);

		HBox row = new HBox(false, 6);
		Label arrowLabel = new Label { Markup = (string)new PangoStyle { Bold = true, Text = arrow } };
		arrowLabel.Xalign = 0f;
		row.PackStart(arrowLabel, false, false, 0);
		Label typeLabel = new Label { Text = typeName };
		typeLabel.Xalign = 0f;
		row.PackStart(typeLabel, false, false, 0);
		Label numberLabel = new Label { Text = StringResolver.ResolveString(-1290990834) + number };
		numberLabel.Xalign = 0f;
		row.PackStart(numberLabel, false, false, 0);
		Label dateLabel = new Label { Text = date };
		dateLabel.Xalign = 0f;
		row.PackStart(dateLabel, false, false, 0);
		row.ShowAll();
		rowsBox.PackStart(row, false, true, 0);
	}

	public void AddNoteRow(int count)
	{
		Label label = new Label
		{
			Markup = (string)new PangoStyle
			{
				Italic = true,
				Text = string.Format(Translator.GetString(StringResolver.ResolveString(-1290990842), StringResolver.ResolveString(-1290992775)), count)
			}
		};
		label.Xalign = 0f;
		label.Show();
		rowsBox.PackStart(label, false, true, 0);
	}
}
