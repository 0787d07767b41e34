/*
 * Dialog that shows one toggle button per given tag, plus a "New tag..." button holding an empty
 * string and a "W/o tag" button holding null. Only one button stays pressed at a time. The _tags
 * map holds each button's current tag value, and GetSelectedValue returns the value of an active
 * button. The _reentrant flag stops the Active changes made inside OnButtonClicked and
 * SetActiveTag from re-running that logic. Pressing the new-tag button asks for a name and stores
 * it on that button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

sealed class OptionChoiceEditDialog : EditNew
{
	bool _reentrant;
	readonly Dictionary<ToggleButton, string> _tags = new Dictionary<ToggleButton, string>();
	/// <summary>
	/// This Data key marks the new-tag button. It is set true only when the button's tag is the
	/// empty string at creation, and the mark stays after the button is renamed.
	/// </summary>
	const string TAG_IS_NEW = "TagIsNew!";

	public OptionChoiceEditDialog(string tag, string[] tags)
	{
		dlgEditNew.Title = Translator.GetString("Select tag");
		InitializeTags(tags);
		// A null or whitespace initial tag selects the "W/o tag" button. A tag that is not in the
		// list is put on the new-tag button.
		SetActiveTag(String.IsNullOrWhiteSpace(tag) ? null : tag);
	}

	/// <summary>
	/// Returns null when no button is active, which is the same result as choosing the no-tag
	/// button.
	/// </summary>
	public string GetSelectedValue() => _tags.Keys.Where(o => o.Active).Select(GetTag).FirstOrDefault();

	void InitializeTags(string[] tags)
	{
		// Handlers are detached from the previous buttons before the map is cleared.
		foreach(ToggleButton button in _tags.Keys)
			button.Clicked -= OnButtonClicked;
		_tags.Clear();
		var panelControl = new VerticalOverflowPanel();
		foreach(var tag in tags) {
			var button = CreateButton(tag);
			_tags.Add(button, tag);
			panelControl.AddItem(button);
		}

		var newTag = CreateButton(String.Empty);
		_tags.Add(newTag, String.Empty);
		panelControl.AddItem(newTag);

		var noTag = CreateButton(null);
		_tags.Add(noTag, null);
		panelControl.AddItem(noTag);

		var hbox = new HBox();
		// The one-pixel labels act as spacers that force a minimum height of 300 and a minimum
		// width of 400.
		hbox.PackStart(new Label { HeightRequest = 300, WidthRequest = 1 }, false, false, 0);
		hbox.PackStart(panelControl, true, true, 0);
		var panel = new VBox();
		panel.PackStart(new Label { WidthRequest = 400, HeightRequest = 1 }, false, false, 0);
		panel.PackStart(hbox, true, true, 0);
		panel.ShowAll();
		algContents.DestroyChild();
		algContents.Add(panel);
	}

	ToggleButton CreateButton(string tag)
	{
		var label = new Label { Markup = GetTagPangoStyle(tag) };
		var alignment = new Alignment(0, 0, 1, 1) { LeftPadding = 10, RightPadding = 10, TopPadding = 10, BottomPadding = 10 };
		alignment.Add(label);
		var button = new ToggleButton { Relief = ReliefStyle.None };
		button.Data[TAG_IS_NEW] = tag == String.Empty;
		button.Clicked += OnButtonClicked;
		button.Add(alignment);
		button.ShowAll();
		return button;
	}

	static PangoStyle GetTagPangoStyle(string tag)
	{
		// Empty or whitespace tags render italic and not bold. Null shows "W/o tag" and the empty
		// string shows "New tag...".
		bool empty = String.IsNullOrWhiteSpace(tag);
		return new PangoStyle {
			Bold = !empty,
			Italic = empty,
			Size = PangoStyle.TextSize.Large,
			Text = tag == null ? Translator.GetString("W/o tag", "Select tag") : (tag == String.Empty ? Translator.GetString("New tag...") : tag)
		};
	}

	void OnButtonClicked(object sender, EventArgs args)
	{
		if(_reentrant)
			return;

		string tag;
		try {
			_reentrant = true;
			var button = (ToggleButton) sender;
			// The clicked button is forced active even if the click toggled it off, and every
			// other button is cleared. A second click on the same button therefore keeps it
			// selected.
			button.Active = true;
			foreach(ToggleButton otherButton in _tags.Keys)
				if(otherButton != button)
					otherButton.Active = false;

			// Only the new-tag button goes on to the name prompt.
			if(!((bool) button.Data[TAG_IS_NEW]))
				return;

			tag = _tags[button] ?? String.Empty;
			using(var dialog = new MessageEntry(Translator.GetString("Purchases mark tag:"), null, Translator.GetString("Create or rename mark tag"), null)) {
				if(!String.IsNullOrWhiteSpace(tag))
					dialog.Text = tag;
				if(dialog.Run() != ResponseType.Ok) {
					// Cancelling the prompt leaves no button active.
					button.Active = false;
					return;
				}
				tag = dialog.Text;
				// Blank input returns the button to its "New tag..." state with an empty value.
				if(String.IsNullOrWhiteSpace(tag))
					tag = String.Empty;
				_tags[button] = tag;
				button.SetChildLabelText(GetTagPangoStyle(tag), true);
			}
		} finally {
			_reentrant = false;
		}
		// This runs after the guard is released. An empty result calls SetActiveTag(null), which
		// deactivates the new-tag button and activates "W/o tag" because it holds null.
		if(tag == String.Empty)
			SetActiveTag(null);
	}

	void SetActiveTag(string tag)
	{
		if(_reentrant)
			return;

		try {
			_reentrant = true;
			// All buttons are cleared first, then an entry whose value equals tag is activated and
			// the method returns.
			foreach(ToggleButton button in _tags.Keys)
				button.Active = false;
			foreach(var tagEntry in _tags) {
				if(tagEntry.Value != tag)
					continue;
				tagEntry.Key.Active = true;
				return;
			}
			// When no entry matches, the tag is written onto the new-tag button, which is found by
			// its Data mark, and that button is activated.
			var defaultButton = _tags.First(o => ((bool) o.Key.Data[TAG_IS_NEW])).Key;
			if(defaultButton == null)
				return;
			_tags[defaultButton] = tag;
			defaultButton.SetChildLabelText(new PangoStyle {
				Bold = true,
				Size = PangoStyle.TextSize.Large,
				Text = tag
			}, true);
			defaultButton.Active = true;
		} finally {
			_reentrant = false;
		}
	}

	string GetTag(ToggleButton button) => _tags[button];
}
