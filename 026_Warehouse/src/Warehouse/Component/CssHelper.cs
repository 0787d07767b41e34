using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Warehouse.Component
{
	/// <summary>
	/// Per-widget CSS overrides, stored by state and property and compiled into one provider
	/// attached to that widget's own style context.
	/// </summary>
	public static class CssHelper
	{
		/// <summary>
		/// Replacement for GTK2's widget.ModifyText.
		/// Converts a color to a CSS color string and applies it as a color
		/// in the given state on the widget's style context.
		/// </summary>
		public static void ModifyText(this Gtk.Widget widget, Gtk.StateType state, Gdk.Color? color = null)
		{
			// A null colour removes the override for that state, so the widget falls back to the
			// theme or stylesheet colour.
			SetCss(widget, state, "color", color.HasValue ? ToCss(color.Value) : null);
		}

		/// <summary>
		/// Replacement for GTK2's widget.SetForegroundCss.
		/// Applies a foreground color to the widget via CSS.
		/// </summary>
		public static void SetForegroundCss(this Gtk.Widget widget, Gtk.StateType state, Gdk.Color? color = null)
		{
			SetCss(widget, state, "color", color.HasValue ? ToCss(color.Value) : null);
		}

		/// <summary>
		/// Replacement for GTK2's widget.SetBackground.
		/// Removes any background image so background-color wins over theme gradients.
		/// </summary>
		public static void SetBackgroundCss(this Gtk.Widget widget, Gtk.StateType state, Gdk.Color? color = null)
		{
			SetCss(widget, state, "background-color", color.HasValue ? ToCss(color.Value) : null);
			// The background image is cleared together with the colour, so theme gradients cannot
			// cover the colour. Passing null removes both overrides and restores the theme
			// background.
			SetCss(widget, state, "background-image", color.HasValue ? "none" : null);
		}

		/// <summary>
		/// Replacement for GTK2's widget.SetBackground with an RGBA color.
		/// </summary>
		public static void SetBackgroundCss(this Gtk.Widget widget, Gtk.StateType state, Gdk.RGBA color)
		{
			SetCss(widget, state, "background-color", ToCss(color));
			// An RGBA colour always sets both properties; this overload has no way to clear them.
			SetCss(widget, state, "background-image", "none");
		}

		/// <summary>
		/// Replacement for GTK2's widget.ModifyFont.
		/// Applies family, size, weight and style from a FontDescription via CSS.
		/// </summary>
		public static void SetFontCss(this Gtk.Widget widget, Pango.FontDescription font)
		{
			// A null font clears all four font properties, but only for the Normal state.
			if (font == null)
			{
				SetCss(widget, Gtk.StateType.Normal, "font-family", null);
				SetCss(widget, Gtk.StateType.Normal, "font-size", null);
				SetCss(widget, Gtk.StateType.Normal, "font-weight", null);
				SetCss(widget, Gtk.StateType.Normal, "font-style", null);
				return;
			}

			// The family is quoted so names with spaces stay one token, and the shared fallback
			// list is appended. An empty family removes the override.
			SetCss(widget, Gtk.StateType.Normal, "font-family", string.IsNullOrEmpty(font.Family) ? null : "\"" + font.Family + "\"" + ExtraFonts.CssFallback);

			if (font.Size > 0)
			{
				// Pango sizes are in units of 1/1024. A size of 12288 becomes "12pt", or "12px"
				// when the size is absolute. The invariant culture keeps a dot as the decimal
				// separator.
				var size = font.Size / (double)Pango.Scale.PangoScale;
				SetCss(widget, Gtk.StateType.Normal, "font-size", size.ToString(CultureInfo.InvariantCulture) + (font.SizeIsAbsolute ? "px" : "pt"));
			}
			else
			{
				SetCss(widget, Gtk.StateType.Normal, "font-size", null);
			}

			// Weight 400 is the normal weight, so no override is stored for it. Any other weight,
			// such as 700, is written as a number.
			SetCss(widget, Gtk.StateType.Normal, "font-weight", (int)font.Weight == 400 ? null : ((int)font.Weight).ToString(CultureInfo.InvariantCulture));
			SetCss(widget, Gtk.StateType.Normal, "font-style", font.Style == Pango.Style.Normal ? null : font.Style.ToString().ToLowerInvariant());
		}

		/// <summary>
		/// Core method: stores the CSS property per widget+state in a CssProvider
		/// and (re)loads the combined CSS on the widget's StyleContext.
		/// </summary>
		public static void SetCss(Gtk.Widget widget, Gtk.StateType state, string property, string value)
		{
			if (widget == null)
				return;

			// The table holds each entry weakly through the widget, so the entry and its provider
			// live only as long as the widget. The provider is attached once, on the first call
			// for that widget, at application priority 600.
			WidgetCss entry = table.GetValue(widget, w =>
			{
				var widgetCss = new WidgetCss();
				w.StyleContext.AddProvider(widgetCss.Provider, 600);
				return widgetCss;
			});

			var key = Tuple.Create(state, property);
			// Removing a key that was never set is harmless, and the stylesheet is still rebuilt.
			if (value == null)
			{
				entry.Values.Remove(key);
			}
			else
			{
				entry.Values[key] = value;
			}

			// The whole stylesheet is rebuilt from every stored value on each call. Once the last
			// value is removed it loads an empty sheet.
			entry.Provider.LoadFromData(Build(entry.Values));
		}

		/// <summary>
		/// Groups declarations by state into one rule per selector. For example, Normal colour plus
		/// Prelight background gives "* { color: …; }" and "*:hover { background-color: …; }".
		/// </summary>
		static string Build(Dictionary<Tuple<Gtk.StateType, string>, string> values)
		{
			var byState = new Dictionary<Gtk.StateType, System.Text.StringBuilder>();
			foreach (var pair in values)
			{
				if (!byState.TryGetValue(pair.Key.Item1, out var body))
					byState[pair.Key.Item1] = body = new System.Text.StringBuilder();
				body.Append(pair.Key.Item2).Append(": ").Append(pair.Value).Append("; ");
			}

			var sb = new System.Text.StringBuilder();
			foreach (var state in byState)
				sb.Append(Selector(state.Key)).Append(" { ").Append(state.Value).Append("}\n");
			return sb.ToString();
		}

		/// <summary>
		/// Normal and any state not listed map to the plain selector, which applies in every state.
		/// </summary>
		static string Selector(Gtk.StateType state)
		{
			switch (state)
			{
				case Gtk.StateType.Prelight: return "*:hover";
				case Gtk.StateType.Active: return "*:active";
				case Gtk.StateType.Selected: return "*:selected";
				case Gtk.StateType.Insensitive: return "*:disabled";
				case Gtk.StateType.Focused: return "*:focus";
				default: return "*";
			}
		}

		public static string ToCss(Gdk.Color color)
		{
			// The 16-bit channels are shifted down to 8 bits: 0xFFFF becomes 255 and 0x8000
			// becomes 128.
			return string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2})", color.Red >> 8, color.Green >> 8, color.Blue >> 8);
		}

		public static string ToCss(Gdk.RGBA color)
		{
			// The channels are scaled from 0–1 to 0–255 and rounded. Alpha stays a fraction,
			// formatted with the invariant culture so it never gets a comma decimal separator.
			return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})",
				(int)Math.Round(color.Red * 255),
				(int)Math.Round(color.Green * 255),
				(int)Math.Round(color.Blue * 255),
				color.Alpha.ToString(CultureInfo.InvariantCulture));
		}

		readonly static ConditionalWeakTable<Gtk.Widget, WidgetCss> table = new ConditionalWeakTable<Gtk.Widget, WidgetCss>();

		sealed class WidgetCss
		{
			public readonly Gtk.CssProvider Provider = new Gtk.CssProvider();
			public readonly Dictionary<Tuple<Gtk.StateType, string>, string> Values = new Dictionary<Tuple<Gtk.StateType, string>, string>();
		}
	}
}
