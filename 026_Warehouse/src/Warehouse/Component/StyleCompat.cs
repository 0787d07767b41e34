using System;
using System.Runtime.CompilerServices;

namespace Warehouse.Component;

/// <summary>
/// Compatibility shims for the GTK# 4 style API.
///
/// In GTK# 3 every widget had <c>Style.Foreground[state]</c> etc., which returned mutable
/// <c>Gdk.Color</c> copies that callers tweaked per widget. That API does not exist in Gtk# 4.
/// This class keeps the same call sites working
/// by computing the style from theme colors instead of reading it back out of widgets.
/// </summary>
public static class StyleCompat
{
    public static Gtk.StateFlags ToStateFlags(this Gtk.StateType state) => state switch
    {
        Gtk.StateType.Normal => Gtk.StateFlags.Normal,
        Gtk.StateType.Active => Gtk.StateFlags.Active,
        Gtk.StateType.Prelight => Gtk.StateFlags.Prelight,
        Gtk.StateType.Selected => Gtk.StateFlags.Selected,
        Gtk.StateType.Insensitive => Gtk.StateFlags.Insensitive,
        Gtk.StateType.Inconsistent => Gtk.StateFlags.Inconsistent,
        Gtk.StateType.Focused => Gtk.StateFlags.Focused,
        _ => Gtk.StateFlags.Normal
    };

    /// <summary>
    /// Channels are clamped to 0..1 and scaled to bytes; 0.5 becomes 128. Alpha is dropped.
    /// </summary>
    public static Gdk.Color ToGdkColor(this Gdk.RGBA rgba) => new Gdk.Color(
        (byte)Math.Round(Clamp(rgba.Red) * 255),
        (byte)Math.Round(Clamp(rgba.Green) * 255),
        (byte)Math.Round(Clamp(rgba.Blue) * 255));

    public static Cairo.Color ToCairoColor(this Gdk.RGBA rgba) => new Cairo.Color(
        rgba.Red, rgba.Green, rgba.Blue, rgba.Alpha);

    /// <summary>
    /// Divides by 65535, so channels are taken as 16-bit values; 65535 maps to 1.0.
    /// </summary>
    public static Gdk.RGBA ToRGBA(this Gdk.Color color, double alpha = 1) => new Gdk.RGBA
    {
        Red = color.Red / 65535f,
        Green = color.Green / 65535f,
        Blue = color.Blue / 65535f,
        Alpha = (float)alpha
    };

    private static bool IsDarkTheme =>
        Gtk.Settings.Default?.ApplicationPreferDarkTheme ?? false;

    private static Gdk.RGBA Rgb(double r, double g, double b) => new Gdk.RGBA
    {
        Red = (float)r,
        Green = (float)g,
        Blue = (float)b,
        Alpha = 1f
    };

    /// <summary>
    /// Foreground for a widget + state. Prefer the widget's style color when it is
    /// visible; otherwise fall back to white (selected) or the standard insensitive grey.
    /// </summary>
    public static Gdk.RGBA GetForeground(Gtk.Widget widget, Gtk.StateType state) => state switch
    {
        Gtk.StateType.Selected => Rgb(1, 1, 1),
        Gtk.StateType.Insensitive => Rgb(0.55, 0.55, 0.55),
        _ => widget.StyleColor.Alpha > 0.01f
            ? widget.StyleColor
            : (IsDarkTheme ? Rgb(1, 1, 1) : Rgb(0.13, 0.13, 0.13))
    };

    // Per-widget background overrides, standing in for the GTK# 3
    // `Style.Background[state] = ...` pattern.
    private static readonly ConditionalWeakTable<Gtk.Widget, object> backgrounds =
        new ConditionalWeakTable<Gtk.Widget, object>();

    public static void SetBackground(Gtk.Widget widget, Gdk.RGBA? color)
    {
        // Removing first lets a new colour replace an old one, since Add throws for a key already
        // present; null just clears the override.
        backgrounds.Remove(widget);
        if (color.HasValue)
            backgrounds.Add(widget, color.Value);
    }

    public static Gdk.RGBA GetBackground(Gtk.Widget widget, Gtk.StateType state)
    {
        if (state == Gtk.StateType.Selected)
            return Rgb(0.208, 0.518, 0.894);
        // The table holds weak keys, so an override does not keep a destroyed widget alive.
        if (widget is not null && backgrounds.TryGetValue(widget, out var value))
            return (Gdk.RGBA)value;

        return IsDarkTheme ? Rgb(0.141, 0.141, 0.141) : Rgb(0.980, 0.980, 0.980);
    }

    // GTK# 3 names, so existing call sites only need `Style.` -> `StyleCompat.`.
    public static Gdk.Color Foreground(Gtk.Widget widget, Gtk.StateType state) =>
        GetForeground(widget, state).ToGdkColor();

    public static Gdk.Color Background(Gtk.Widget widget, Gtk.StateType state) =>
        GetBackground(widget, state).ToGdkColor();

    /// <summary>Background for editable text areas — slightly more lifted than Background.</summary>
    public static Gdk.Color Base(Gtk.Widget widget, Gtk.StateType state) => state switch
    {
        Gtk.StateType.Selected => Background(widget, state),
        _ => Shade(GetBackground(widget, Gtk.StateType.Normal), 1.08).ToGdkColor()
    };

    public static Gdk.Color Text(Gtk.Widget widget, Gtk.StateType state) => Foreground(widget, state);

    public static Gdk.Color Light(Gtk.Widget widget, Gtk.StateType state) =>
        Shade(GetBackground(widget, state), 1.30).ToGdkColor();

    public static Gdk.Color Dark(Gtk.Widget widget, Gtk.StateType state) =>
        Shade(GetBackground(widget, state), 0.70).ToGdkColor();

    /// <summary>
    /// Averages the 1.30 and 0.70 shades, so it equals the background unless clamping at 1 cut the
    /// lighter one.
    /// </summary>
    public static Gdk.Color Mid(Gtk.Widget widget, Gtk.StateType state)
    {
        var light = Shade(GetBackground(widget, state), 1.30);
        var dark = Shade(GetBackground(widget, state), 0.70);
        return new Gdk.RGBA
        {
            Red = (light.Red + dark.Red) / 2,
            Green = (light.Green + dark.Green) / 2,
            Blue = (light.Blue + dark.Blue) / 2,
            Alpha = 1f
        }.ToGdkColor();
    }

    /// <summary>
    /// Each channel is multiplied and clamped to 0..1, so 0.98 times 1.30 gives 1.0, not 1.274;
    /// alpha is kept.
    /// </summary>
    public static Gdk.RGBA Shade(Gdk.RGBA color, double factor) => new Gdk.RGBA
    {
        Red = (float)Clamp(color.Red * factor),
        Green = (float)Clamp(color.Green * factor),
        Blue = (float)Clamp(color.Blue * factor),
        Alpha = color.Alpha
    };

    private static double Clamp(double v) => v < 0 ? 0 : (v > 1 ? 1 : v);
}
