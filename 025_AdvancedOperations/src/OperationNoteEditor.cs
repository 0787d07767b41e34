/*
 * Provides a touch-screen operation property editor, registered as a Mono.Addins extension, that
 * holds one string property on an operation. Initialize binds the editor to an operation, finds or
 * creates the property under a fixed key, and shows its value on a label. The button from
 * EditorWidget opens a choice dialog with suggestions for that key, and a new choice is written
 * back and marks the operation dirty. ValidateRequiredProperty reuses the same path to force a
 * value when the property is required.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Component;

[global::Mono.Addins.Extension("/Warehouse/Presentation/TouchOperationPropertyEditor")]
sealed class OperationNoteEditor : TouchOperationPropertyEditor
{
	private Operation operation;
	private OperationProperty property;
	
	private Button button;
	private Label label;
	
	public OperationNoteEditor()
	{
	}

	public override bool AppliesToDetailsGrid { get { return false; } }
	public override string Key { get { return StringResolver.ResolveString(-1290967397); } }
	public override string Name { get { return Translator.GetString(StringResolver.ResolveString(-1290967397)); } }
	public override int Order { get { return 1; } }
	public override bool CanBeRequired { get { return true; } }
	
	/// <summary>
	/// Builds the widget on first access only, so repeated reads return the same button.
	/// </summary>
	public override Widget EditorWidget
	{
		get
		{
			InitializeEditorWidget();
			return button;
		}
	}
	
	public override bool CheckAvailableFor(OperationType ot)
	{
		return true;
	}
	
	/// <summary>
	/// InitializeEditorWidget must run before UpdateLabel, because the label it writes to is
	/// created there.
	/// </summary>
	public override void Initialize(Operation o)
	{
		operation = o;
		
		InitializeEditorWidget();

		// Reuses an existing property with this key and adds one only when none is found, so
		// calling Initialize again on the same operation creates no duplicate.
		property = o.Properties.FirstOrDefault(p => p.Key == StringResolver.ResolveString(-1290967397));

		if (property == null)
		{
			property = new OperationProperty { Key = StringResolver.ResolveString(-1290967397) };
			o.Properties.Add(property);
		}

		UpdateLabel(property.StringValue);
	}
	
	/// <summary>
	/// Opens the dialog only when the current value is null, empty or whitespace. The result is
	/// true only if a non-blank value exists afterwards, so cancelling the dialog fails validation.
	/// </summary>
	public override bool ValidateRequiredProperty(Operation o)
	{
		Initialize(o);
		if (!string.IsNullOrWhiteSpace(property.StringValue))
		{
			return true;
		}
		
		RunDialog();

		return !string.IsNullOrWhiteSpace(property.StringValue);
	}
	
	private void InitializeEditorWidget()
	{
		if (button != null)
		{
			return;
		}

		var questionLabel = new Label { Xalign = 0f, Markup = new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = Translator.GetString("What kind of product is being processed?") } };
		label = new Label();
		
		var box = new HBox { Spacing = 4 };
		box.PackStart(questionLabel, true, true, 0);
		box.PackStart(label, false, true, 0);

		var alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 5,
			RightPadding = 5,
			TopPadding = 5,
			BottomPadding = 5,
		};
		
		alignment.Add(box);

		button = new Button(alignment);
		button.ShowAll();
		button.Clicked += HandleButtonClicked;
	}
	
	private void RunDialog()
	{
		// Issue notes take their suggestions from the sales order type rather than their own.
		var operationType = operation.OperationType;
		if (operationType == OperationType.IssueNote)
		{
			operationType = OperationType.SalesOrder;
		}
		string[] suggestions = OperationProperty.GetStringSuggestions(operationType, StringResolver.ResolveString(-1290967397)).ToArray();
		using (var dialog = new OptionChoiceEditDialog(property.StringValue, suggestions))
		{
			if (dialog.Run() == ResponseType.Ok)
			{
				string selectedValue = dialog.GetSelectedValue();
				// Picking the value already stored changes nothing and leaves IsDirty as it was.
				if (selectedValue == property.StringValue)
				{
					return;
				}
				property.StringValue = selectedValue;
				UpdateLabel(selectedValue);
				operation.IsDirty = true;
			}
		}
	}
	
	private void UpdateLabel(string v)
	{
		// A non-blank value is shown in bold; otherwise an italic translated placeholder appears.
		// The bold text is read from property.StringValue, which every caller has already set to
		// the value passed in.
		label.SetMarkup(!string.IsNullOrWhiteSpace(v) ? new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Medium, Text = property.StringValue } : new PangoStyle { Italic = true, Size = PangoStyle.TextSize.Medium, Text = Translator.GetString("None selected!", StringResolver.ResolveString(-1290967397)) });
	}
	
	private void HandleButtonClicked(object sender, EventArgs e)
	{
		RunDialog();
	}
}
