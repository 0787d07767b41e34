using System.Collections.Generic;
using Gtk;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

/// <summary>
/// A read-only column of an operation page's lines (an add-in at
/// /Warehouse/Presentation/OperationPropertyEditor) that shows the value the operation keeps
/// under the editor's key.
/// </summary>
abstract class OperationColumnEditorBase : OperationPropertyEditor
{
	protected WbpOperationBase operationPage;

	public override bool AppliesToDetailsGrid
	{
		get { return true; }
	}

	public override void Initialize (WbpOperationBase operation, List<Button> topButtons)
	{
		operationPage = operation;
	}

	/// <summary>Where a column editor offers a search of its values; none by default.</summary>
	protected virtual void RegisterSearchProvider ()
	{
	}

	/// <summary>The text of a line's cell: the value kept on the operation under the editor's key.</summary>
	protected void CellText_ObjectToStringRequest (object sender, TextRequestEventArgs e)
	{
		e.Text = operationPage?.Operation?.GetStringPropertyValue (Key) ?? string.Empty;
	}

	/// <summary>The style of a line's cell; the grid's own by default.</summary>
	protected virtual void CellStyleCallback (object sender, CellStyleQueryEventArgs args)
	{
	}
}
