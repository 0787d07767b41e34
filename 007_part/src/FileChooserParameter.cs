/*
 * Edits a file path through an editable entry and a Choose button that opens the platform's
 * open-file dialog. A path is accepted only if a file exists there, and this check is made again
 * on each Validate and GetValue call. The file also defines a command table with an int setting
 * and a string value item.
 */
using System;

using Gtk;

using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;

internal sealed class FileChooserParameter : ParameterEditor
{
	private Entry entry;
	private Button button;

	/// <summary>
	/// Initializes a new instance of the <see cref="FileChooserParameter"/> class.
	/// </summary>
	public FileChooserParameter(string label)
		: base(typeof(string), label)
	{
		InitializeEditor();
	}

	/// <summary>
	/// Initializes the editor.
	/// </summary>
	private void InitializeEditor()
	{
		entry = new Entry();
		((Box) container).PackStart(entry, true, true, 1);
		button = new Button
		{
			Label = "Choose"
		};
		button.Clicked += OnChooseClicked;
		((Box) container).PackEnd(button, false, true, 2);
		BuildLabel();
	}

	private void OnChooseClicked(object sender, EventArgs args)
	{
		string fileName;
		// The current text is passed as the starting path, with no filters. A false result, such
		// as a cancelled dialog, returns early and keeps the entry.
		if (PresentationDomain.OSIntegration.ChooseFileForOpen(
			Translator.GetString("ChooseFilePromt"),
			entry.Text, out fileName, new FileChooserFilter[] { }) == false) return;

		entry.Text = fileName;
	}

	public override bool Validate(bool markInvalid, bool ignoreErrors)
	{
		// Existence is checked against the disk at validation time, so a path that was valid
		// earlier can fail later; empty text fails because File.Exists returns false for it.
		if (System.IO.File.Exists(entry.Text) == false && ignoreErrors == false)
		{
			if (markInvalid) entry.SelectRegion(0, entry.Text.Length);
			return false;
		}
		return true;
	}

	public override void Reset()
	{
		entry.Text = string.Empty;
	}

	public override object GetValue()
	{
		// A typed path with no file behind it yields an empty string rather than the typed text.
		return System.IO.File.Exists(entry.Text) ? entry.Text : string.Empty;
	}
}

internal sealed class IntStringCommand2 : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="IntStringCommand2"/> class.
	/// </summary>
	public IntStringCommand2()
		: base(DeviceCommands.AnalogReceiptPrint)
	{
		AddSetting(new TextSettingItem(typeof(int), Translator.GetString("ColumnCount")));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("Text1")));
	}
}
