/*
 * Edits a date through a read-only text entry and a Choose button that opens a date dialog. The
 * entry text is the only state: it is written as a formatted date and parsed back by the dialog
 * handler, Validate and GetValue. DateTime.MinValue marks text that does not parse. A new editor
 * starts with today's date.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

internal sealed class DateParameter : ParameterEditor
{
	private Entry entry;
	private Button button;

	/// <summary>
	/// Initializes a new instance of the <see cref="DateParameter"/> class.
	/// </summary>
	public DateParameter(string label)
		: base(typeof(string), label)
	{
		InitializeEditor();
		entry.Text = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
	}

	/// <summary>
	/// Initializes the editor.
	/// </summary>
	private void InitializeEditor()
	{
		// Not editable, so the text changes only through the dialog or Reset.
		entry = new Entry { IsEditable = false, WidthRequest = 100 };
		((Box) container).PackStart(entry, true, true, 0);
		button = new Button { Label = "Choose" };
		button.Clicked += OnChooseClicked;
		((Box) container).PackStart(button, false, true, 0);
		BuildLabel();
	}

	private void OnChooseClicked(object sender, EventArgs args)
	{
		using (ChooseDate dialog = new ChooseDate())
		{
			DateTime date = BusinessDomain.GetDateValue(entry.Text);
			// The dialog is preselected only when the current text parses, so after Reset it opens
			// on its own default.
			if (date != DateTime.MinValue) dialog.Selection = date;
			// Any response other than Ok leaves the entry unchanged.
			if (dialog.Run() != ResponseType.Ok) return;

			entry.Text = BusinessDomain.GetFormattedDate(dialog.Selection);
		}
	}

	public override bool Validate(bool markInvalid, bool ignoreErrors)
	{
		// Fails only when the text does not parse and errors are not ignored; markInvalid selects
		// the whole text to highlight it.
		if (BusinessDomain.GetDateValue(entry.Text) == DateTime.MinValue && ignoreErrors == false)
		{
			if (markInvalid) entry.SelectRegion(0, entry.Text.Length);
			return false;
		}
		return true;
	}

	public override void Reset()
	{
		// Empty text does not parse, so Validate then fails unless errors are ignored.
		entry.Text = string.Empty;
	}

	public override object GetValue()
	{
		DateTime date = BusinessDomain.GetDateValue(entry.Text);
		// Unparsed text returns MinValue as is; otherwise the time of day is dropped, so a value
		// of 14:30 becomes 00:00 on the same day.
		return date == DateTime.MinValue ? date : date.Date;
	}
}
