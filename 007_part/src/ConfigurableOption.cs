/*
 * Base for labelled option rows. Subclasses read and apply a value of the stored type, and this
 * class sets the row's label text when the label is built.
 */
using System;

internal abstract class ConfigurableOption : LabelledRow
{
	protected readonly Type optionType;
	private readonly string labelText;

	public abstract void Apply (object value);

	public abstract object Read ();

	protected ConfigurableOption (Type optionType, string labelText)
	{
		this.optionType = optionType;
		this.labelText = labelText;
	}

	/// <summary>
	/// The base label setup runs first, and then its text is replaced by the constructor's label.
	/// </summary>
	protected override void BuildLabel ()
	{
		base.BuildLabel ();
		SetText (labelText);
	}

	/// <summary>
	/// A null value becomes an empty string.
	/// </summary>
	protected static string ToDisplayString (object value)
	{
		if (value == null)
			return string.Empty;

		return value.ToString ();
	}
}
