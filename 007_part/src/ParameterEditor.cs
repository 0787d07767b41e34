/*
 * Declares the abstract base for parameter editors. It stores the value type and the label text
 * and requires subclasses to provide GetValue, Validate and Reset. Subclasses pack their widgets
 * and then call BuildLabel, which applies the stored text. The file also holds TextParameter, a
 * read-only option display, and a command table with one bool value item.
 */
using System;

using Gtk;

using Warehouse.Business;
using Warehouse.Data;

internal sealed class EnableCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="EnableCommand"/> class.
	/// </summary>
	public EnableCommand()
		: base(DeviceCommands.ShortReceiptOpen)
	{
		AddValueItem(new TextParameter(typeof(bool), Translator.GetString("IsOutOfRequest")));
	}
}

internal abstract class ParameterEditor : LabelledRow
{
	protected readonly Type valueType;
	private readonly string labelText;

	public abstract object GetValue();
	public abstract bool Validate(bool markInvalid, bool ignoreErrors);
	/// <summary>
	/// Clears this instance.
	/// </summary>
	public abstract void Reset();

	protected ParameterEditor(Type valueType, string labelText)
	{
		this.valueType = valueType;
		this.labelText = labelText;
	}

	/// <summary>
	/// The base step runs first, then the label gets the text passed to the constructor.
	/// </summary>
	protected override void BuildLabel()
	{
		base.BuildLabel();
		SetText(labelText);
	}

	/// <summary>
	/// With allowEmpty, null or empty text counts as provided. Otherwise the text counts only when
	/// BusinessDomain converts it to a non-null object of the given type.
	/// </summary>
	protected static bool IsValueProvided(Type type, string value, bool allowEmpty)
	{
		if (allowEmpty && string.IsNullOrEmpty(value)) return true;
		return BusinessDomain.GetObjectValue(type, value) != null;
	}
}

internal sealed class TextParameter : ConfigurableOption
{
	private Entry entry;

	/// <summary>
	/// Initializes a new instance of the <see cref="TextParameter"/> class.
	/// </summary>
	public TextParameter(Type type, string label)
		: base(type, label)
	{
		InitializeEditor();
	}

	/// <summary>
	/// Initializes the editor.
	/// </summary>
	private void InitializeEditor()
	{
		// Read-only, so the text changes only through Apply.
		entry = new Entry { IsEditable = false };
		((Box) container).PackStart(entry, true, true, 1);
		BuildLabel();
	}

	public override void Apply(object value)
	{
		entry.Text = ToDisplayString(value);
	}

	public override object Read()
	{
		// Reads back the default value for the option type, not the text shown in the entry.
		return DataProvider.GetDefaultValue(optionType);
	}
}
