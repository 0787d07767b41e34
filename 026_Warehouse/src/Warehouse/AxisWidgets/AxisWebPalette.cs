/*
 * Holds two fixed colour palettes as Cairo colours, parsed once from hex strings through C. It
 * also has helpers that convert a Cairo colour to a Gdk.Color and blend two colours. Dark and
 * Light are the only instances, since the constructor is private. Each initializer sets every
 * colour role except Accent and AccentHover, which keep the same field defaults in both. IsDark
 * records which variant an instance is.
 */
using System;
using Cairo;

namespace Warehouse.AxisWidgets {
    /// <summary>
    /// One resolved set of colours for the POS screens, in a dark and a light variant.
    /// </summary>
    public class AxisWebPalette {
        /// <summary>
        /// These colours are parsed during static initialisation, so a malformed string here makes
        /// the whole type fail to initialise.
        /// </summary>
        public static readonly AxisWebPalette Dark = new AxisWebPalette (true) {
            Chrome            = C ("#204F9F"),            ChromeButton      = C ("#1A3F80"),
            ChromeInk         = C ("#CFE0FF"),
            Ticket            = C ("#152A55"),            TicketBand        = C ("#1E3F7A"),
            TicketInk         = C ("#F2F5FA"),            TicketInkSoft     = C ("#DCE6F8"),
            TicketInkMuted    = C ("#8FA3C7"),
            TicketKey         = C ("#26314A"),            TicketField       = C ("#0A2347"),
            TicketVat         = C ("#FFB74D"),            TicketDanger      = C ("#FF8A80"),
            Pay               = C ("#1F6FEB"),            Send              = C ("#1F7A4D"),
            Refund            = C ("#B3261E"),            RefundSoft        = C ("#4A2630"),
            Ok                = C ("#7BE495"),
            AppBg             = C ("#12161F"),            Card              = C ("#1B2130"),
            CardAlt           = C ("#171D2B"),            Key               = C ("#26314A"),
            Field             = C ("#12161F"),            Ink               = C ("#F2F5FA"),
            InkSoft           = C ("#DCE6F8"),            InkMuted          = C ("#8FA3C7"),
            Link              = C ("#9CC3FF"),            Vat               = C ("#FFB74D"),
            Danger            = C ("#FF8A80"),
            SearchBg          = C ("#FFFFFF"),            SearchInk         = C ("#12161F"),
            SearchPlaceholder = C ("#5C6773"),
            Rail              = C ("#2A2E35"),            RailBorder        = C ("#00000000"),
            RailInk           = C ("#FFFFFF"),
            Tile              = C ("#3A3F48"),            TileBorder        = C ("#4A515C"),
            TileInk           = C ("#FFFFFF"),
            TileGlyph         = C ("#1AFFFFFF"),          TileOn            = C ("#7FB3E6"),
            TileOnInk         = C ("#0A2347"),            TileOnGlyph       = C ("#1F0A2347"),
            ItemCard          = C ("#2C3340"),            ItemCardBorder    = C ("#3E5A8C"),
            ItemCardHover     = C ("#343C4B"),            ItemCode          = C ("#A9B8D0"),
            ItemInk           = C ("#FFFFFF")
        };

        /// <summary>
        /// Keeps the chrome, ticket-panel, Pay, Send and Refund colours of Dark, while most page,
        /// card, ink, rail, tile and item colours differ.
        /// </summary>
        public static readonly AxisWebPalette Light = new AxisWebPalette (false) {
            Chrome            = C ("#204F9F"),            ChromeButton      = C ("#1A3F80"),
            ChromeInk         = C ("#CFE0FF"),
            Ticket            = C ("#152A55"),            TicketBand        = C ("#1E3F7A"),
            TicketInk         = C ("#F2F5FA"),            TicketInkSoft     = C ("#DCE6F8"),
            TicketInkMuted    = C ("#8FA3C7"),
            TicketKey         = C ("#26314A"),            TicketField       = C ("#0A2347"),
            TicketVat         = C ("#FFB74D"),            TicketDanger      = C ("#FF8A80"),
            Pay               = C ("#1F6FEB"),            Send              = C ("#1F7A4D"),
            Refund            = C ("#B3261E"),            RefundSoft        = C ("#F7D9D6"),
            Ok                = C ("#1F7A4D"),
            AppBg             = C ("#EAF2FE"),            Card              = C ("#FFFFFF"),
            CardAlt           = C ("#FFFFFF"),            Key               = C ("#DDE8F8"),
            Field             = C ("#FFFFFF"),            Ink               = C ("#10203B"),
            InkSoft           = C ("#1B2A44"),            InkMuted          = C ("#5C6773"),
            Link              = C ("#2A62C4"),            Vat               = C ("#B06A00"),
            Danger            = C ("#C62828"),
            SearchBg          = C ("#FFFFFF"),            SearchInk         = C ("#10203B"),
            SearchPlaceholder = C ("#5C6773"),
            Rail              = C ("#FFFFFF"),            RailBorder        = C ("#C9D8EE"),
            RailInk           = C ("#0A2347"),
            Tile              = C ("#204F9F"),            TileBorder        = C ("#204F9F"),
            TileInk           = C ("#FFFFFF"),
            TileGlyph         = C ("#1AFFFFFF"),          TileOn            = C ("#7FB3E6"),
            TileOnInk         = C ("#0A2347"),            TileOnGlyph       = C ("#1F0A2347"),
            ItemCard          = C ("#FFFFFF"),            ItemCardBorder    = C ("#3E5A8C"),
            ItemCardHover     = C ("#EAF2FE"),            ItemCode          = C ("#3D5A8A"),
            ItemInk           = C ("#10203B")
        };

        /// <summary>
        /// Fixed at construction: true for Dark, false for Light.
        /// </summary>
        public bool IsDark { get; }

        public Color Chrome, ChromeButton, ChromeInk;
        /// <summary>
        /// Neither initializer sets these, so both palettes share the same accent colours.
        /// </summary>
        public Color Accent = C ("#2A62C4");
        public Color AccentHover = C ("#3C74D8");

        public Color Ticket, TicketBand;
        public Color TicketInk, TicketInkSoft, TicketInkMuted;
        public Color TicketKey, TicketField, TicketVat, TicketDanger;
        public Color Pay, Send, Refund, RefundSoft, Ok;

        public Color AppBg, Card, CardAlt, Key, Field;
        public Color Ink, InkSoft, InkMuted;
        public Color Link, Vat, Danger;

        public Color SearchBg, SearchInk, SearchPlaceholder;
        public Color Rail, RailBorder, RailInk;

        public Color Tile, TileBorder, TileInk, TileGlyph, TileOn, TileOnInk, TileOnGlyph;

        public Color ItemCard, ItemCardBorder, ItemCardHover, ItemCode, ItemInk;

        private AxisWebPalette (bool dark) {
            IsDark = dark;
        }

        /// <summary>Parses "#RRGGBB" or "#AARRGGBB" into a Cairo colour.</summary>
        public static Color C (string hex) {
            // Only leading # characters are removed. With 8 hex digits the first pair is alpha, so
            // "#1AFFFFFF" gives a = 26/255 ≈ 0.10 and white, while "#204F9F" keeps a = 1.0. Fewer
            // than 6 digits makes Substring throw, and int.Parse throws on non-hex text.
            string h = hex.TrimStart ('#');
            double a = 1.0;
            if (h.Length == 8) {
                a = int.Parse (h.Substring (0, 2), System.Globalization.NumberStyles.HexNumber) / 255.0;
                h = h.Substring (2);
            }
            int r = int.Parse (h.Substring (0, 2), System.Globalization.NumberStyles.HexNumber);
            int g = int.Parse (h.Substring (2, 2), System.Globalization.NumberStyles.HexNumber);
            int b = int.Parse (h.Substring (4, 2), System.Globalization.NumberStyles.HexNumber);
            // Channels become 0–1 doubles, e.g. 0x4F = 79 gives 79/255 ≈ 0.31.
            return new Color (r / 255.0, g / 255.0, b / 255.0, a);
        }

        /// <summary>Converts to a Gdk.Color with 8-bit channels; alpha is dropped.</summary>
        public static Gdk.Color ToGdk (Color c) {
            // Rounding rather than truncating restores the original bytes after C, so #204F9F
            // comes back as 32, 79, 159.
            return new Gdk.Color (
                (byte)Math.Round (c.R * 255), (byte)Math.Round (c.G * 255), (byte)Math.Round (c.B * 255));
        }

        public static Color Mix (Color a, Color b, double t) {
            // Linear interpolation per channel, alpha included: t = 0 gives a, t = 1 gives b, and
            // black mixed with white at 0.25 gives 0.25 grey. t is not clamped, so values outside
            // 0–1 extrapolate.
            return new Color (a.R + (b.R - a.R) * t, a.G + (b.G - a.G) * t, a.B + (b.B - a.B) * t, a.A + (b.A - a.A) * t);
        }
    }
}
