/*
 * Builds a two-column grid of editors for one form-template element, choosing the rows by the
 * element's kind. Each editor takes its first value from an XML attribute and reports edits
 * through AttributeChanged, passing the element, the attribute, the new value (null for the
 * default) and a coalesce flag. It does not write attributes itself. Show clears and rebuilds the
 * whole grid, and the loading flag keeps that rebuild from raising events. Font and style editors
 * re-parse the attribute text on every change and alter one property before reporting the whole
 * string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation.Designer
{
	/// <summary>
	/// Property editors for the selected form-template element, generated from
	/// the element kind.
	/// </summary>
	public class DesignerProperties : Box
	{
		/// <summary>
		/// First entry of a tri-state combo, standing for an unset (null) value.
		/// </summary>
		const string DefaultChoice = "(default)";

		readonly Grid grid;
		/// <summary>
		/// Next free grid row; AddHeader and AddRow advance it, and Clear resets it to 0.
		/// </summary>
		int row;
		/// <summary>
		/// True while Show builds editors, so setting their initial values raises no
		/// AttributeChanged.
		/// </summary>
		bool loading;
		/// <summary>
		/// Element being edited and the default target for editors given none; null after Clear,
		/// which makes Raise do nothing.
		/// </summary>
		XElement element;
		/// <summary>
		/// Catalog and table source from the last Show, kept so a focus-leave on the raw style
		/// entry can rebuild the panel.
		/// </summary>
		FieldCatalog lastCatalog;
		string lastTableSource;
		/// <summary>
		/// Text of the raw style entry built most recently; each AddStyle call overwrites it, so
		/// with two styles the last one wins.
		/// </summary>
		string lastStyleShown;

		/// <summary>null value = use the default</summary>
		public event Action<XElement, string, string, bool> AttributeChanged;

		public DesignerProperties ()
			: base (Orientation.Vertical, 0)
		{
			grid = new Grid () {
				RowSpacing = 4, ColumnSpacing = 8, MarginStart = 8, MarginEnd = 8, MarginTop = 8, MarginBottom = 8
			};
			Append (grid);
		}

		/// <summary>
		/// Removes children by taking the first one until none are left. It keeps lastCatalog and
		/// lastTableSource so a later rebuild still has them.
		/// </summary>
		public void Clear ()
		{
			element = null;
			Widget child;
			while ((child = grid.FirstChild) != null)
				grid.Remove (child);
			row = 0;
		}

		/// <summary>
		/// Kind matching ignores case. An unknown kind gets only the header and, if the model says
		/// so, a style section. The finally block clears loading even if building throws, so events
		/// are not left muted.
		/// </summary>
		public void Show (XElement e, FieldCatalog catalog, string tableSource)
		{
			Clear ();
			element = e;
			lastCatalog = catalog;
			lastTableSource = tableSource;
			loading = true;
			try {
				string kind = FormTemplateModel.Kind (e);
				AddHeader (kind);
				switch (kind.ToLowerInvariant ()) {
				case "form":
					AddCheck (Translator.GetString ("Landscape"), "landscape");
					break;
				case "section":
					AddChoice (Translator.GetString ("Type"), "type", Enum.GetNames (typeof (Section.Appearance)), Section.Appearance.root.ToString ());
					break;
				case "textbox": {
					// Row fields of the enclosing table come before the catalog fields; with
					// tableSource "X" the list is RowFields("X") followed by Fields.
					var fields = catalog.Fields.ToList ();
					if (!string.IsNullOrEmpty (tableSource))
						fields = catalog.RowFields (tableSource).Concat (fields).ToList ();
					AddFieldEntry (Translator.GetString ("Field"), "sourceField", fields);
					AddEntry (Translator.GetString ("Text"), "text");
					AddFieldEntry (Translator.GetString ("Format field"), "sourceFormat", catalog.Formats);
					AddEntry (Translator.GetString ("Format"), "format", "{0}");
					AddCheck (Translator.GetString ("Wrap"), "wrap");
					AddFont ("font");
					break;
				}
				case "picture":
					AddFileEntry (Translator.GetString ("File"), "fileName");
					AddEntry (Translator.GetString ("Resource"), "resource");
					AddChoice (Translator.GetString ("Size mode"), "sizeMode", Enum.GetNames (typeof (SizeMode)), SizeMode.keepAspect.ToString ());
					break;
				case "barcode":
					AddFieldEntry (Translator.GetString ("Field"), "sourceField", catalog.Fields);
					break;
				case "hline":
				case "vline":
					AddSpin (Translator.GetString ("Thickness"), "thickness", 1, 0, 20, 0.5);
					AddEntry (Translator.GetString ("Length"), "length");
					break;
				case "table":
					AddFieldEntry (Translator.GetString ("Rows from"), "sourceTable", catalog.Tables);
					// The default is true, so unchecking raises "false" and checking again raises
					// null.
					AddCheck (Translator.GetString ("Header"), "hasHeader", defaultValue : true);
					AddFieldEntry (Translator.GetString ("Footer when"), "sourceTableHasFooterSource", catalog.FooterSources);
					break;
				case "column":
					AddColumn (e, catalog, tableSource);
					break;
				case "header":
				case "footer":
				case "template":
					AddFont ("font");
					break;
				}
				// The style section comes after the kind-specific rows for any element with a
				// style, using that element's model default.
				if (FormTemplateModel.HasStyle (e))
					AddStyle ("style", FormTemplateModel.DefaultStyleFor (e));
			} finally {
				loading = false;
			}
		}

		/// <summary>
		/// Edits made while loading or with no element are dropped; a null target falls back to the
		/// element.
		/// </summary>
		void Raise (string attribute, string value, bool coalesce = false, XElement target = null)
		{
			if (loading || element == null)
				return;
			AttributeChanged? .Invoke (target ?? element, attribute, value, coalesce);
		}

		/// <summary>
		/// Returns null when the attribute is missing or when both target and element are null.
		/// </summary>
		string Attr (string name, XElement target = null)
		{
			return (string)((target ?? element)? .Attribute(name));
		}

		void AddHeader (string text)
		{
			// Escaping makes markup characters in the text show literally inside the bold tags.
			var label = new Label () { Markup = "<b>" + GLib.Markup.EscapeText (text) + "</b>", Xalign = 0, MarginBottom = 4 };
			grid.Attach (label, 0, row++, 2, 1);
		}

		void AddRow (string caption, Widget widget)
		{
			var label = new Label () { Text = caption, Xalign = 0 };
			widget.Hexpand = true;
			grid.Attach (label, 0, row, 1, 1);
			grid.Attach (widget, 1, row, 1, 1);
			row++;
		}

		/// <summary>
		/// Every keystroke raises with coalesce true. Cleared text is raised as an empty string,
		/// not null.
		/// </summary>
		Entry AddEntry (string caption, string attribute, string placeholder = null, XElement target = null)
		{
			var entry = new Entry () { Text = Attr (attribute, target) ?? string.Empty, PlaceholderText = placeholder, Name = "prop_" + attribute };
			entry.Changed += delegate {
				Raise (attribute, entry.Text, coalesce: true, target: target);
			};
			AddRow (caption, entry);
			return entry;
		}

		/// <summary>
		/// Picking from the list sets the entry text, which fires Changed, so choices go out
		/// through the same Raise path as typing.
		/// </summary>
		void AddFieldEntry (string caption, string attribute, IEnumerable<string> choices, XElement target = null)
		{
			var line = new Box (Orientation.Horizontal, 4);
			var entry = new Entry () { Text = Attr (attribute, target) ?? string.Empty, Hexpand = true, Name = "prop_" + attribute };
			entry.Changed += delegate {
				Raise (attribute, entry.Text, coalesce: true, target: target);
			};
			line.Append (entry);
			line.Append (ChoicesButton (choices, choice => entry.Text = choice));
			AddRow (caption, line);
		}

		/// <summary>
		/// Clicking a choice passes its text to chosen and closes the popover; the list scrolls
		/// once it exceeds 360 in height.
		/// </summary>
		static MenuButton ChoicesButton (IEnumerable<string> choices, Action<string> chosen)
		{
			var list = new Box (Orientation.Vertical, 0);
			var scroll = new ScrolledWindow () {
				HscrollbarPolicy = PolicyType.Never,
				VscrollbarPolicy = PolicyType.Automatic,
				Child = list,
				PropagateNaturalWidth = true,
				MaxContentHeight = 360,
				PropagateNaturalHeight = true
			};
			var popover = new Popover () { Child = scroll };
			foreach (string choice in choices) {
				string value = choice;
				var button = new Button () {
					Child = new Label () { Text = choice, Xalign = 0 },
					HasFrame = false
				};
				button.Clicked += delegate {
					chosen (value);
					popover.Popdown ();
				};
				list.Append (button);
			}
			return new MenuButton () { IconName = "pan-down-symbolic", Popover = popover, TooltipText = Translator.GetString ("Available fields") };
		}

		/// <summary>
		/// Always edits the current element, never a separate target.
		/// </summary>
		void AddFileEntry (string caption, string attribute)
		{
			var line = new Box (Orientation.Horizontal, 4);
			var entry = new Entry () { Text = Attr (attribute) ?? string.Empty, Hexpand = true };
			entry.Changed += delegate {
				Raise (attribute, entry.Text, coalesce: true);
			};
			var browse = new Button () { Label = "..." };
			browse.Clicked += delegate {
				// Each supported picture extension becomes a mask, for example "png" gives
				// "*.png".
				var imageFilter = new FileChooserFilter () { Name = Translator.GetString ("Images"), FileMasks = FormHelper.GetAllSupportedPictureExtensions ().Select (ext => "*." + ext).ToArray () };
				string fileName;
				// If the dialog is cancelled the entry is left unchanged.
				if (PresentationDomain.OSIntegration.ChooseFileForOpen (Translator.GetString ("Select Image"), null, out fileName, new [] { imageFilter }))
					entry.Text = fileName;
			};
			line.Append (entry);
			line.Append (browse);
			AddRow (caption, line);
		}

		void AddCheck (string caption, string attribute, bool defaultValue = false, XElement target = null)
		{
			var check = new CheckButton ();
			string value = Attr (attribute, target);
			// A missing or unparsable value shows defaultValue.
			check.Active = value != null && bool.TryParse (value, out bool parsed) ? parsed : defaultValue;
			check.Toggled += delegate {
				// writing the default value clears the attribute
				Raise (attribute, check.Active == defaultValue ? null : check.Active.ToString ().ToLowerInvariant (), target: target);
			};
			AddRow (caption, check);
		}

		/// <summary>
		/// Raises with coalesce false; choosing the default raises null.
		/// </summary>
		void AddChoice (string caption, string attribute, IEnumerable<string> choices, string defaultValue)
		{
			var combo = new ComboBoxText ();
			var items = choices.ToList ();
			foreach (string choice in items)
				combo.AppendText (choice);
			string current = Attr (attribute) ?? defaultValue;
			// Matching ignores case; a value not in the list gives FindIndex -1, which Math.Max
			// turns into the first item.
			combo.Active = Math.Max (0, items.FindIndex (c => string.Equals (c, current, StringComparison.OrdinalIgnoreCase)));
			combo.Changed += delegate {
				string value = combo.ActiveText;
				Raise (attribute, string.Equals (value, defaultValue, StringComparison.OrdinalIgnoreCase) ? null : value);
			};
			AddRow (caption, combo);
		}

		void AddSpin (string caption, string attribute, double defaultValue, double min, double max, double step)
		{
			// Shows one decimal when the step is below 1, e.g. step 0.5 gives Digits 1.
			var spin = new SpinButton (min, max, step) { Digits = (uint)(step < 1 ? 1 : 0) };
			string value = Attr (attribute);
			// Parsing and formatting use the invariant culture, so "1.5" round-trips whatever the
			// user's locale.
			spin.Value = value != null && double.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : defaultValue;
			spin.ValueChanged += delegate {
				// Values within 0.001 of the default are raised as null; with thickness default 1,
				// a value of 1.5 raises "1.5" and 1 raises null.
				Raise (attribute, Math.Abs (spin.Value - defaultValue) < 0.001 ? null : spin.Value.ToString (CultureInfo.InvariantCulture), coalesce: true);
			};
			AddRow (caption, spin);
		}

		/// <summary>Column elements wrap TextBox children instead of having
		/// source or style attributes; editors target those inner elements.</summary>
		void AddColumn (XElement column, FieldCatalog catalog, string tableSource)
		{
			var cell = column.Element ("Template");
			var header = column.Element ("Header");
			// Editors below target the first TextBox child of Template and of Header, not the
			// column.
			var cellText = cell != null ? cell.Elements ().FirstOrDefault (c => FormTemplateModel.IsKind (c, "TextBox")) : null;
			var headerText = header != null ? header.Elements ().FirstOrDefault (c => FormTemplateModel.IsKind (c, "TextBox")) : null;

			var fields = catalog.Fields.ToList ();
			if (!string.IsNullOrEmpty (tableSource))
				fields = catalog.RowFields (tableSource).Concat (fields).ToList ();
			if (cellText != null) {
				AddFieldEntry (Translator.GetString ("Field"), "sourceField", fields, cellText);
				AddEntry (Translator.GetString ("Text"), "text", target : cellText);
				AddCheck (Translator.GetString ("Wrap"), "wrap", target : cellText);
			} else
				AddFieldEntry (Translator.GetString ("Field"), "sourceField", fields);
			if (headerText != null) {
				// The header field list uses only catalog fields, without the table's row fields.
				AddFieldEntry (Translator.GetString ("Header field"), "sourceField", catalog.Fields, headerText);
				AddEntry (Translator.GetString ("Header text"), "text", target : headerText);
			}
			if (cell != null)
				AddStyle ("style", new ObjectStyle (), target : cell, title : Translator.GetString ("Cell style"));
			if (header != null)
				AddStyle ("style", new ObjectStyle (), target : header, title : Translator.GetString ("Header style"));
			if (cellText != null)
				AddFont ("font", target : cellText);
		}

		void AddFont (string attribute, XElement target = null)
		{
			AddHeader (Translator.GetString ("Font"));
			ObjectFont defaultFont = new ObjectFont ();
			// Re-reads the attribute on each call, so every handler starts from the current text.
			ObjectFont Load ()
			{
				ObjectFont font = new ObjectFont ();
				string value = Attr (attribute, target);
				if (!string.IsNullOrEmpty (value))
					font.LoadFromString (value);
				return font;
			}
			void Apply (ObjectFont font)
			{
				// Serializes only differences from a fresh ObjectFont; an empty result is raised
				// as null.
				string value = font.ToString (defaultFont);
				Raise (attribute, string.IsNullOrEmpty (value) ? null : value, coalesce: true, target: target);
			}
			// Placeholder shows the documents' default font name, or nothing if it cannot be read.
			var name = new Entry () { Text = Load ().Name ?? string.Empty, PlaceholderText = DataHelperFontName () };
			name.Changed += delegate {
				ObjectFont font = Load ();
				font.Name = name.Text;
				Apply (font);
			};
			AddRow (Translator.GetString ("Name"), name);
			// Size ranges from 1 to 100 in steps of 0.5.
			var size = new SpinButton (1, 100, 0.5) { Digits = 1, Value = Load ().Size };
			size.ValueChanged += delegate {
				ObjectFont font = Load ();
				font.Size = (float)size.Value;
				Apply (font);
			};
			AddRow (Translator.GetString ("Size"), size);
			var toggles = new Box (Orientation.Horizontal, 8);
			var bold = new CheckButton () { Label = Translator.GetString ("Bold"), Active = Load ().Bold };
			bold.Toggled += delegate {
				ObjectFont font = Load ();
				font.Bold = bold.Active;
				Apply (font);
			};
			var italic = new CheckButton () { Label = Translator.GetString ("Italic"), Active = Load ().Italic };
			italic.Toggled += delegate {
				ObjectFont font = Load ();
				font.Italic = italic.Active;
				Apply (font);
			};
			var underline = new CheckButton () { Label = Translator.GetString ("Underline"), Active = Load ().Underline };
			underline.Toggled += delegate {
				ObjectFont font = Load ();
				font.Underline = underline.Active;
				Apply (font);
			};
			toggles.Append (bold);
			toggles.Append (italic);
			toggles.Append (underline);
			AddRow (string.Empty, toggles);
		}

		static string DataHelperFontName ()
		{
			try {
				return DataHelper.DefaultDocumentsFont;
			} catch {
				return string.Empty;
			}
		}

		/// <summary>text style attribute: widgets edit the parsed model and
		/// always write the whole round-trippable string; the raw entry edits
		/// keys the widgets do not know</summary>
		void AddStyle (string attribute, ObjectStyle defaultStyle, XElement target = null, string title = null)
		{
			AddHeader (title ?? Translator.GetString ("Style"));
			ObjectStyle Load ()
			{
				// The parsed style is the default with the attribute's text laid over it; Apply
				// serializes against defaultStyle and raises null when nothing differs.
				var style = (ObjectStyle)defaultStyle.Clone ();
				string value = Attr (attribute, target);
				if (!string.IsNullOrEmpty (value))
					style.LoadFromString (value);
				return style;
			}
			void Apply (ObjectStyle style)
			{
				string value = style.ToString (defaultStyle);
				Raise (attribute, string.IsNullOrEmpty (value) ? null : value, coalesce: true, target: target);
			}

			var current = Load ();
			// A relative size is shown in preference to an absolute one.
			var width = new Entry () { Text = SizeText (current.Width, current.RelativeWidth), PlaceholderText = Translator.GetString ("auto") };
			width.TooltipText = Translator.GetString ("Hundredths of an inch, or a percentage of the parent (50%)");
			width.Changed += delegate {
				ObjectStyle style = Load ();
				// Text that is empty or unparsable clears both values, meaning auto.
				ParseSize (width.Text, out double? value, out double? relative);
				style.Width = value;
				style.RelativeWidth = relative;
				Apply (style);
			};
			AddRow (Translator.GetString ("Width"), width);
			var height = new Entry () { Text = SizeText (current.Height, current.RelativeHeight), PlaceholderText = Translator.GetString ("auto") };
			height.TooltipText = width.TooltipText;
			height.Changed += delegate {
				ObjectStyle style = Load ();
				ParseSize (height.Text, out double? value, out double? relative);
				style.Height = value;
				style.RelativeHeight = relative;
				Apply (style);
			};
			AddRow (Translator.GetString ("Height"), height);
			AddEnumChoice<HorizontalAlignment> (Translator.GetString ("Horizontal align"), current.HAlign, v => {
				var style = Load ();
				style.HAlign = v;
				Apply (style);
			});
			AddEnumChoice<VerticalAlignment> (Translator.GetString ("Vertical align"), current.VAlign, v => {
				var style = Load ();
				style.VAlign = v;
				Apply (style);
			});
			AddNullableSpin (Translator.GetString ("Padding"), current.Padding, v => {
				var style = Load ();
				style.Padding = v;
				Apply (style);
			});
			AddNullableSpin (Translator.GetString ("Border"), current.Border, v => {
				var style = Load ();
				style.Border = v;
				Apply (style);
			});
			AddNullableSpin (Translator.GetString ("Inner border"), current.InnerBorder, v => {
				var style = Load ();
				style.InnerBorder = v;
				Apply (style);
			});
			AddNullableSpin (Translator.GetString ("Spacing"), current.Spacing, v => {
				var style = Load ();
				style.Spacing = v;
				Apply (style);
			});
			AddTriState (Translator.GetString ("Fill width"), current.HFill, v => {
				var style = Load ();
				style.HFill = v;
				Apply (style);
			});
			AddTriState (Translator.GetString ("Fill height"), current.VFill, v => {
				var style = Load ();
				style.VFill = v;
				Apply (style);
			});
			var vbreak = new CheckButton () { Active = current.AllowVBreak };
			vbreak.Toggled += delegate {
				ObjectStyle style = Load ();
				style.AllowVBreak = vbreak.Active;
				Apply (style);
			};
			AddRow (Translator.GetString ("Split across pages"), vbreak);
			// Raw text is raised as typed, empty text as an empty string.
			var raw = new Entry () { Name = "prop_style_raw", Text = Attr (attribute, target) ?? string.Empty, TooltipText = "width, height, halign, valign, padding, hpadding, vpadding, border, innerborder, spacing, hfill, vfill, allowvbreak, bgcolor, fgcolor, bordercolor..." };
			raw.Changed += delegate {
				Raise (attribute, raw.Text, coalesce: true, target: target);
			};
			var focus = new EventControllerFocus ();
			// Leaving the raw entry with changed text rebuilds the whole panel so the structured
			// editors show the new values.
			focus.Leave += delegate {
				// refresh only when the text differs from what was shown
				if (element != null && lastCatalog != null && raw.Text != (lastStyleShown ?? string.Empty))
					Show (element, lastCatalog, lastTableSource);
			};
			raw.AddController (focus);
			lastStyleShown = raw.Text;
			AddRow (Translator.GetString ("Style text"), raw);
		}

		/// <summary>
		/// Relative 50 gives "50%", value 120 gives "120", and neither gives an empty string.
		/// </summary>
		static string SizeText (double? value, double? relative)
		{
			if (relative.HasValue)
				return relative.Value.ToString (CultureInfo.InvariantCulture) + "%";
			return value.HasValue ? value.Value.ToString (CultureInfo.InvariantCulture) : string.Empty;
		}

		/// <summary>
		/// "50%" sets relative to 50, " 120 " sets value to 120, and "" or "abc" leaves both null.
		/// </summary>
		static void ParseSize (string text, out double? value, out double? relative)
		{
			value = null;
			relative = null;
			text = (text ?? string.Empty).Trim ();
			if (text.Length == 0)
				return;
			bool percent = text.EndsWith ("%");
			if (!double.TryParse (text.TrimEnd ('%').Trim (), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
				return;
			if (percent)
				relative = parsed;
			else
				value = parsed;
		}

		void AddEnumChoice<T> (string caption, T current, Action<T> apply)
			where T : struct, Enum
		{
			var combo = new ComboBoxText ();
			string[] names = Enum.GetNames (typeof (T));
			foreach (string name in names)
				combo.AppendText (name);
			// A current value whose name is not defined gives index -1, which leaves the combo
			// with no selection.
			combo.Active = Array.IndexOf (names, current.ToString ());
			combo.Changed += delegate {
				// Only names that parse back to T are applied.
				if (Enum.TryParse (combo.ActiveText, out T value))
					apply (value);
			};
			AddRow (caption, combo);
		}

		void AddNullableSpin (string caption, float? current, Action<float?> apply)
		{
			// -1 stands for unset; any negative value is applied as null, range -1 to 500 in steps
			// of 1.
			var spin = new SpinButton (-1, 500, 1) { Digits = 0, TooltipText = Translator.GetString ("-1 = default") };
			spin.Value = (double)(current ?? -1);
			spin.ValueChanged += delegate {
				apply (spin.Value < 0 ? null : (float?)spin.Value);
			};
			AddRow (caption, spin);
		}

		void AddTriState (string caption, bool? current, Action<bool?> apply)
		{
			var combo = new ComboBoxText ();
			combo.AppendText (DefaultChoice);
			combo.AppendText (Translator.GetString ("Yes"));
			combo.AppendText (Translator.GetString ("No"));
			// Index 0 means null, 1 true and 2 false; the Changed handler maps them back the same
			// way.
			combo.Active = !current.HasValue ? 0 : (current.Value ? 1 : 2);
			combo.Changed += delegate {
				apply (combo.Active == 0 ? null : (bool?)(combo.Active == 1));
			};
			AddRow (caption, combo);
		}
	}
}
