using System;
using System.Collections.Generic;
using Cairo;
using Gdk;
using Gtk;
using Warehouse.AxisWidgets;
using Warehouse.Business;

namespace Warehouse.Component
{
	/// <summary>
	/// Aspecto común de las ventanas y diálogos propios: la clase CSS <see cref="CssClass"/> pide la paleta de AxisWeb
	/// (<see cref="AxisWebPalette"/> escuchada de la configuración y encendida por <see cref="Apply"/>); los diálogos
	/// la reciben con <see cref="ApplyTo"/>.
	/// </summary>
	public static class AppStyle
	{
		/// <summary>
		/// A single display-wide provider, created on the first `Apply` and reused afterwards.
		/// Later calls only reload its stylesheet, so switching themes never stacks a second
		/// provider on the display.
		/// </summary>
		static CssProvider provider;
		/// <summary>
		/// Guards the settings subscription. Repeated calls to `Apply`, including the ones the
		/// handler itself makes, attach only one handler.
		/// </summary>
		static bool subscribed;

		/// <summary>Clase CSS de los diálogos con los colores y la geometría de la ventana «Cobrar» de AxisWeb;
		/// se pone en el diálogo y hereda a toda su interfaz (<see cref="ApplyTo"/>).</summary>
		public const string CssClass = "axisweb";
		/// <summary>Botón al estilo AxisWeb en el color de pago, se pone en un widget.</summary>
		public const string PayClass = "axis-pay";
		/// <summary>Botón principal al estilo AxisWeb (aceptar/cobrar), se pone en un widget.</summary>
		public const string ConfirmClass = "axis-confirm";
		/// <summary>Etiqueta grande del «Total».</summary>
		public const string TotalClass = "axis-total";
		/// <summary>Etiqueta sobre una entrada numérica, en color tenue.</summary>
		public const string CaptionClass = "axis-caption";
		/// <summary>Etiqueta del cambio, en grande y negrita.</summary>
		public const string ChangeClass = "axis-change";
		/// <summary>Entrada del Importe resaltado, en grande.</summary>
		public const string AmountClass = "axis-amount";
		/// <summary>Etiqueta de color tenue.</summary>
		public const string MutedClass = "axis-muted";
		/// <summary>Botón sin relleno al estilo AxisWeb, su etiqueta en color tenue y subrayada al pasar; se pone en
		/// un rótulo que se puede pulsar (renombrar grupos de precios).</summary>
		public const string LinkLabelClass = "axis-link-label";
		/// <summary>Redondea las esquinas de un widget (12 px).</summary>
		public const string RoundedClass = "axis-rounded";
		/// <summary>Marca el marco del TextView de un comentario o nota al estilo de un campo de AxisWeb;
		/// lo pone <see cref="StyleTextFields"/>.</summary>
		public const string TextFieldClass = "axis-text-field";
		/// <summary>Ventana principal.</summary>
		public const string MainWindowClass = "axis-main";
		/// <summary>Barra de herramientas de la ventana principal.</summary>
		public const string ToolbarClass = "axis-toolbar";
		/// <summary>Pestañas de las páginas de la ventana principal.</summary>
		public const string WorkBookClass = "axis-workbook";
		/// <summary>Barra de estado de la ventana principal.</summary>
		public const string StatusBarClass = "axis-statusbar";
		/// <summary>Botón de búsqueda de la barra de herramientas.</summary>
		public const string ToolbarSearchClass = "axis-toolbar-search";
		/// <summary>Cinta de opciones.</summary>
		public const string RibbonClass = "axis-ribbon";
		/// <summary>Fila de pestañas de la cinta.</summary>
		public const string RibbonStripClass = "axis-ribbon-strip";
		/// <summary>Botón «Archivo» de la cinta.</summary>
		public const string RibbonFileClass = "axis-ribbon-file";
		/// <summary>Pestaña de la cinta.</summary>
		public const string RibbonTabClass = "axis-ribbon-tab";
		/// <summary>Pestaña elegida de la cinta.</summary>
		public const string RibbonTabSelectedClass = "axis-ribbon-tab-on";
		/// <summary>Pestaña contextual de la cinta.</summary>
		public const string RibbonContextTabClass = "axis-ribbon-context";
		/// <summary>Botón de búsqueda de la cinta.</summary>
		public const string RibbonSearchClass = "axis-ribbon-search";
		/// <summary>Botón para plegar la cinta.</summary>
		public const string RibbonCollapseClass = "axis-ribbon-collapse";
		/// <summary>Cuerpo desplazable de la cinta.</summary>
		public const string RibbonBodyClass = "axis-ribbon-body";
		/// <summary>Caja de los grupos de la cinta.</summary>
		public const string RibbonGroupsClass = "axis-ribbon-groups";
		/// <summary>Grupo de la cinta.</summary>
		public const string RibbonGroupClass = "axis-ribbon-group";
		/// <summary>Rótulo de un grupo de la cinta.</summary>
		public const string RibbonCaptionClass = "axis-ribbon-caption";
		/// <summary>Botón grande de la cinta.</summary>
		public const string RibbonLargeClass = "axis-ribbon-large";
		/// <summary>Botón pequeño de la cinta.</summary>
		public const string RibbonSmallClass = "axis-ribbon-small";
		/// <summary>Popover de una pestaña plegada de la cinta.</summary>
		public const string RibbonPopoverClass = "axis-ribbon-popover";
		/// <summary>Botón de cerrar de la cinta (Windows y Linux).</summary>
		public const string RibbonCloseClass = "axis-ribbon-close";
		/// <summary>Botón de cerrar de la cinta (macOS).</summary>
		public const string RibbonCloseMacClass = "axis-ribbon-close-mac";

		/// <summary>Pone el estilo al diálogo y marca su botón principal, si lo hay, con <see cref="ConfirmClass"/>.</summary>
		public static void ApplyTo(Gtk.Widget dialog, Gtk.Widget primary = null)
		{
			// Both parts are null-safe on their own. `primary` still gets the confirm class when
			// `dialog` is null, but the text-field pass needs a root to walk.
			dialog?.StyleContext.AddClass(CssClass);
			primary?.StyleContext.AddClass(ConfirmClass);
			if (dialog != null)
				StyleTextFields(dialog);
		}

		/// <summary>Los campos de comentario/nota (un TextView suelto o en su ventana con barras) llevan un margen
		/// interior de 8 px a los lados y 6 px arriba y abajo y se les marca <see cref="TextFieldClass"/> para que
		/// pinten el marco en la paleta; recursivo por si el diálogo los trae en una hoja o un panel.</summary>
		static void StyleTextFields(Gtk.Widget root)
		{
			// The walk covers the whole subtree, including `root` itself. Every text view in the
			// dialog gets the same inner margins and frame treatment, however deeply it is nested.
			foreach (TextView text in Descendants<TextView>(root))
			{
				text.LeftMargin = text.RightMargin = 8;
				text.TopMargin = text.BottomMargin = 6;
				// el marco es el ScrolledWindow que lo contiene, directo o a través de un intermedio
				var frame = text.Parent as ScrolledWindow ?? text.Parent?.Parent as ScrolledWindow;
				if (frame != null)
				{
					frame.AddCssClass(TextFieldClass);
					// el viewport pintaba el fondo del sistema encima del marco redondeado del campo
					frame.Overflow = Overflow.Hidden;
				}
			}
		}

		/// <summary>Añade una clase CSS a un widget.</summary>
		public static void AddClass(Gtk.Widget widget, string cssClass) => widget?.StyleContext.AddClass(cssClass);

		/// <summary>Busca el botón principal visible por su nombre, en el orden de <see cref="primaryIds"/>;
		/// recursivo por si está en una caja.</summary>
		public static Gtk.Button FindPrimary(Gtk.Widget root)
		{
			// The outer loop runs over the ids, so the id order decides which button wins, not the
			// tree order. In a dialog with a visible `btnApply` first in the tree and a visible
			// `btnOK` later, `btnOK` is returned. Hidden buttons are skipped, and null means no
			// listed name is both present and visible.
			foreach (var id in primaryIds)
				foreach (Gtk.Button button in Descendants<Gtk.Button>(root))
					if (button.Name == id && button.Visible)
						return button;
			return null;
		}

		/// <summary>
		/// A lazy, depth-first, pre-order walk. The root is yielded first when it matches, then
		/// each child subtree in sibling order.
		/// </summary>
		static IEnumerable<T> Descendants<T>(Gtk.Widget w) where T : Gtk.Widget
		{
			if (w is T match)
				yield return match;
			for (var child = w.FirstChild; child != null; child = child.NextSibling)
				foreach (T found in Descendants<T>(child))
					yield return found;
		}

		/// <summary>Paleta activa de la interfaz del puesto: clara con el selector <c>UseClasicIntefaceTheme</c>, oscura si no.</summary>
		public static AxisWidgets.AxisWebPalette Palette
			=> BusinessDomain.AppConfiguration.UseClasicIntefaceTheme ? AxisWidgets.AxisWebPalette.Light : AxisWidgets.AxisWebPalette.Dark;

		/// <summary>Pinta la paleta de AxisWeb en los diálogos (<see cref="CssClass"/>), en la ventana principal y en la
		/// cinta de opciones, y pide al sistema el modo oscuro cuando la paleta lo es; se repite al cambiar
		/// <c>UseClasicIntefaceTheme</c>.</summary>
		public static void Apply()
		{
			// Without a default display nothing is styled and nothing is subscribed. A later call
			// made once a display exists can still do both.
			var display = Display.Default;
			if (display == null)
				return;
			// el selector clásico cambia la paleta en caliente
			if (!subscribed)
			{
				subscribed = true;
				// The handler reruns the whole method, which re-reads `Palette` and reloads the
				// same provider. Toggling the setting repaints every styled window without
				// reopening it.
				BusinessDomain.AppConfiguration.PropertyChanged += (_, e) =>
				{
					if (e.PropertyName == nameof(ConfigurationProvider.UseClasicIntefaceTheme))
						Apply();
				};
			}
			// The palette is read once, so every colour in one pass comes from the same light or
			// dark set, even if the setting changes mid-build.
			var palette = Palette;
			var settings = Settings.Default;
			if (settings != null)
				settings.ApplicationPreferDarkTheme = palette.IsDark; // los pintores ajenos de GTK (desplegables, barra del título) siguen el tema
			if (provider == null)
			{
				provider = new CssProvider ();
				// Priority 600 is the GTK application level. It sits above the theme and settings
				// providers, so these rules override the system theme but stay below user-level
				// CSS.
				StyleContext.AddProviderForDisplay (display, provider, 600);
			}
			var chrome = Hex(palette.Chrome);
			var chromeButton = Hex(palette.ChromeButton);
			var chromeInk = Hex(palette.ChromeInk);
			var appBg = Hex(palette.AppBg);
			var card = Hex(palette.Card);
			var key = Hex(palette.Key);
			var ink = Hex(palette.Ink);
			var muted = Hex(palette.InkMuted);
			var border = Hex(palette.RailBorder);
			var pay = Hex(palette.Pay);
			var field = Hex(palette.Field);
			var tileOn = Hex(palette.TileOn);
			var tileOnInk = Hex(palette.TileOnInk);
			// The hover shade for keys moves toward white on the dark palette and toward black on
			// the light one, so hover always contrasts with the key colour.
			var keyHover = Hex(AxisWebPalette.Mix(palette.Key, palette.IsDark ? new Cairo.Color(1, 1, 1) : new Cairo.Color(0, 0, 0), 0.06));
			var payPressed = Hex(AxisWebPalette.Mix(palette.Pay, new Cairo.Color(0, 0, 0), 0.12));
			var send = Hex(palette.Send);
			var sendPressed = Hex(AxisWebPalette.Mix(palette.Send, new Cairo.Color(0, 0, 0), 0.12));
			var link = Hex(palette.Link);
			var vat = Hex(palette.Vat);
			var ticketVat = Hex(palette.TicketVat);
			// hover de las pestañas de la cinta: el chasis aclarado
			var chromeLow = Hex(AxisWebPalette.Mix(palette.Chrome, new Cairo.Color(1, 1, 1), 0.12));
			var searchBg = Hex(palette.SearchBg);
			var searchPlaceholder = Hex(palette.SearchPlaceholder);
			var tileInk = Hex(palette.TileInk);
			var refund = Hex(palette.Refund);
			var refundPressed = Hex(AxisWebPalette.Mix(palette.Refund, new Cairo.Color(0, 0, 0), 0.15));
			// frames y separadores: en oscuro el borde sale de la tarjeta aclarada
			if (palette.IsDark)
				border = Hex(AxisWebPalette.Mix(palette.Card, new Cairo.Color(1, 1, 1), 0.14));
			// `LoadFromData` replaces the provider's previous contents, so each call fully swaps
			// the palette. In this interpolated string, doubled braces become literal CSS braces
			// and single braces insert the colour variables and class names.
			provider.LoadFromData($@"
/* Diálogos con el aspecto de AxisWeb (clase «{CssClass}», ver ApplyTo). Referencia: la ventana «Cobrar» de la web:
   tarjeta blanca, botones y campos sin borde en el azul claro Key, confirmación en verde.
   Radios: 6px controles (campos, combos, botones), 10px botones grandes (confirmar), 12px tarjetas y marcos.
   Separación: los campos van rellenos y sin borde, así que cajas y rejillas llevan border-spacing (GTK4 lo suma al
   espaciado de los .ui, que en GTK3 dejaban a 0 porque el borde de Adwaita ya separaba). */
.{CssClass} {{ background-color: {card}; color: {ink}; }}
.{CssClass} .dialog-action-area, .{CssClass} .dialog-vbox {{ background-color: {card}; }}
/* el área de acción de GTK4 va vacía en casi todos los diálogos (los botones están en el contenido): sin relleno, margen
   ni separación, o dejaba una franja en blanco bajo los botones */
.{CssClass} box.dialog-vbox {{ padding: 6px; border-spacing: 0; }}
.{CssClass} .dialog-action-box {{ padding: 0; margin: 0; }}
.{CssClass} .dialog-action-area {{ margin: 0; padding: 0; }}
.{CssClass} grid {{ border-spacing: 6px 3px; }}
.{CssClass} box {{ border-spacing: 4px; }}
.{CssClass} button box, .{CssClass} .linked, .{CssClass} spinbutton, .{CssClass} entry box,
.{CssClass} notebook > header box, .{CssClass} popover box {{ border-spacing: 0; }}
.{CssClass} label {{ color: {ink}; }}
.{CssClass} button {{ background-image: none; background-color: {key}; color: {ink}; border: none;
    border-radius: 6px; box-shadow: none; text-shadow: none; -gtk-icon-shadow: none; padding: 3px 8px; min-height: 24px; }}
.{CssClass} button label {{ color: {ink}; }}
.{CssClass} button:hover {{ background-color: {keyHover}; }}
.{CssClass} button:active, .{CssClass} button:checked {{ background-color: {tileOn}; color: {tileOnInk}; }}
.{CssClass} button:disabled {{ opacity: 0.5; }}
.{CssClass} button.{PayClass} {{ background-color: {pay}; }}
.{CssClass} button.{PayClass} label {{ color: #FFFFFF; font-weight: bold; }}
.{CssClass} button.{PayClass}:hover {{ background-color: {payPressed}; }}
.{CssClass} button.{ConfirmClass} {{ background-color: {send}; min-height: 34px; border-radius: 8px; }}
.{CssClass} button.{ConfirmClass} label {{ color: #FFFFFF; font-weight: bold; font-size: 12pt; }}
.{CssClass} button.{ConfirmClass}:hover {{ background-color: {sendPressed}; }}
.{CssClass} entry, .{CssClass} spinbutton {{ background-image: none; background-color: {key}; color: {ink};
    border: 2px solid transparent; border-radius: 6px; box-shadow: none; min-height: 26px; }}
/* piezas unidas (combo con entrada, campo con botón): una sola pieza, radio solo en las esquinas de fuera */
.{CssClass} .linked > * {{ margin: 0; }}
.{CssClass} .linked:not(.vertical) > *:not(:last-child) {{ border-top-right-radius: 0; border-bottom-right-radius: 0; }}
.{CssClass} .linked:not(.vertical) > *:not(:first-child) {{ border-top-left-radius: 0; border-bottom-left-radius: 0; }}
.{CssClass} combobox button.combo {{ padding: 2px 6px; min-height: 24px; }}
/* rótulos que se pueden pulsar (renombrar grupos de precios): texto, con fondo tenue y subrayado al pasar */
.{CssClass} button.{LinkLabelClass} {{ background-color: transparent; padding: 2px 4px; }}
.{CssClass} button.{LinkLabelClass} label {{ color: {muted}; }}
.{CssClass} button.{LinkLabelClass}:hover {{ background-color: alpha({key}, 0.6); }}
.{CssClass} button.{LinkLabelClass}:hover label {{ color: {ink}; text-decoration-line: underline; }}
.{CssClass} entry:focus, .{CssClass} spinbutton:focus {{ border-color: {pay}; }}
/* los − + de un spin no son botones sueltos: sin el relleno de 12 px de los botones (cada spin medía 140 px y los
   filtros de fecha y hora de los informes ensanchaban el diálogo) y con el fondo del propio campo */
.{CssClass} spinbutton > button {{ padding: 0 6px; min-width: 20px; background-color: transparent; border-radius: 0; }}
.{CssClass} spinbutton > button:hover {{ background-color: {keyHover}; }}
.{CssClass} entry selection {{ background-color: {pay}; color: #FFFFFF; }}
.{CssClass} checkbutton {{ padding: 1px; min-height: 20px; }}
.{CssClass} checkbutton label {{ color: {ink}; }}
.{CssClass} separator {{ background-color: {border}; }}
.{CssClass} .{MutedClass} {{ color: {muted}; }}
.{RoundedClass} {{ border-radius: 12px; }}
/* listas GtkListBox (paleta de comandos): la fila marcada como una ficha activa */
.{CssClass} list > row:selected {{ background-color: {tileOn}; }}
.{CssClass} list > row:selected label {{ color: {tileOnInk}; }}
.{CssClass} label.{TotalClass} {{ font-size: 20pt; font-weight: bold; color: {ink}; }}
.{CssClass} label.{CaptionClass} {{ font-size: 12pt; color: {muted}; }}
.{CssClass} label.{ChangeClass} {{ font-size: 18pt; font-weight: bold; color: {send}; }}
.{CssClass} entry.{AmountClass} {{ font-size: 16pt; font-weight: bold; }}
.{CssClass} notebook, .{CssClass} notebook > stack {{ background-color: {card}; }}
.{CssClass} notebook > header {{ background-color: {card}; border-color: {border}; box-shadow: none; }}
.{CssClass} notebook > header tab {{ background-color: transparent; border: none; box-shadow: none; padding: 3px 8px; min-height: 22px; }}
.{CssClass} notebook > header tab label {{ color: {muted}; }}
.{CssClass} notebook > header tab:checked {{ box-shadow: inset 0 -3px {pay}; }}
.{CssClass} notebook > header tab:checked label {{ color: {ink}; font-weight: bold; }}
.{CssClass} textview, .{CssClass} textview text {{ background-color: transparent; color: {ink}; }}
.{CssClass} scrolledwindow.{TextFieldClass} {{ background-color: {key}; border-radius: 6px; }}
.{CssClass} scrolledwindow {{ border-radius: 6px; }}
.{CssClass} frame {{ border-radius: 12px; }}
.{CssClass} frame > border {{ border-color: {border}; border-radius: 12px; }}
/* Ventana principal: el marco con la misma paleta (las páginas llevan «{CssClass}» o su tema táctil) */
window.{MainWindowClass} {{ background-color: {card}; }}
.{ToolbarClass} {{ background-color: {card}; border-bottom: 1px solid {border}; padding: 2px 4px; border-spacing: 2px; }}
.{ToolbarClass} button {{ background-image: none; background-color: transparent; border: none; box-shadow: none;
    border-radius: 6px; padding: 2px 4px; }}
.{ToolbarClass} button:hover {{ background-color: {key}; }}
.{ToolbarClass} button:active {{ background-color: {tileOn}; }}
.{ToolbarClass} separator {{ background-color: {border}; margin: 4px 3px; min-width: 1px; }}
.{ToolbarClass} button label {{ color: {ink}; }}
.{ToolbarClass} button.{ToolbarSearchClass} {{ background-color: {field}; border: 1px solid {border}; padding: 2px 10px; min-width: 220px; }}
.{ToolbarClass} button.{ToolbarSearchClass} label {{ color: {muted}; }}
notebook.{WorkBookClass} > header {{ background-color: {card}; border-color: {border}; box-shadow: none; }}
notebook.{WorkBookClass} > header tab {{ background-color: transparent; border: none; box-shadow: none; padding: 3px 10px; }}
notebook.{WorkBookClass} > header tab label {{ color: {muted}; }}
notebook.{WorkBookClass} > header tab:checked {{ box-shadow: inset 0 -3px {pay}; }}
notebook.{WorkBookClass} > header tab:checked label {{ color: {ink}; font-weight: bold; }}
notebook.{WorkBookClass} > header tab button {{ background-color: transparent; border: none; box-shadow: none;
    border-radius: 6px; padding: 2px; min-height: 0; min-width: 0; }}
notebook.{WorkBookClass} > header tab button:hover {{ background-color: {key}; }}
.{StatusBarClass} {{ background-color: {card}; border-top: 1px solid {border}; padding: 0 8px; }}
.{StatusBarClass} label {{ color: {muted}; }}
/* Cinta de opciones: la fila de pestañas ocupa el sitio de la barra de menús (misma altura) sobre el azul de AxisWeb;
   la pestaña elegida se funde con los grupos (tarjeta); la contextual de un vertical, en ámbar como en Office */
.{RibbonStripClass} {{ background-color: {chrome}; padding: 2px 6px 0 6px; }}
/* sólo los hijos directos de la fila: la pestaña plegada abre su contenido en un popover hijo de la pestaña, que no
   debe heredar estas reglas */
.{RibbonStripClass} > button, .{RibbonStripClass} > box > button, .{RibbonStripClass} > menubutton > button {{
    background-image: none; box-shadow: none; text-shadow: none; border: none; min-height: 22px; }}
.{RibbonStripClass} > box > button.{RibbonTabClass} {{ background-color: transparent; border-radius: 6px 6px 0 0; padding: 2px 10px 3px 10px; }}
.{RibbonStripClass} > box > button.{RibbonTabClass} > label {{ color: {chromeInk}; }}
.{RibbonStripClass} > box > button.{RibbonTabClass}:hover {{ background-color: {chromeLow}; }}
.{RibbonStripClass} > box > button.{RibbonTabClass}.{RibbonTabSelectedClass} {{ background-color: {card}; }}
.{RibbonStripClass} > box > button.{RibbonTabClass}.{RibbonTabSelectedClass} > label {{ color: {ink}; font-weight: bold; }}
.{RibbonStripClass} > box > button.{RibbonContextTabClass} {{ box-shadow: inset 0 2px {ticketVat}; }}
.{RibbonStripClass} > box > button.{RibbonContextTabClass} > label {{ color: {ticketVat}; font-weight: bold; }}
.{RibbonStripClass} > box > button.{RibbonContextTabClass}.{RibbonTabSelectedClass} > label {{ color: {vat}; }}
.{RibbonStripClass} > menubutton.{RibbonFileClass} > button {{ background-color: {pay}; border-radius: 6px; padding: 2px 12px; margin: 0 6px 3px 0; }}
.{RibbonStripClass} > menubutton.{RibbonFileClass} > button label {{ color: {tileInk}; font-weight: bold; }}
.{RibbonStripClass} > menubutton.{RibbonFileClass} > button:hover {{ background-color: {payPressed}; }}
.{RibbonStripClass} > button.{RibbonSearchClass} {{ background-color: {searchBg}; border-radius: 6px; padding: 1px 10px; margin-bottom: 3px; min-width: 200px; }}
.{RibbonStripClass} > button.{RibbonSearchClass} label, .{RibbonStripClass} > button.{RibbonSearchClass} image {{ color: {searchPlaceholder}; }}
.{RibbonStripClass} > button.{RibbonCollapseClass} {{ background-color: transparent; border-radius: 6px; padding: 2px 6px; margin-bottom: 3px; }}
.{RibbonStripClass} > button.{RibbonCollapseClass}:hover {{ background-color: {chromeLow}; }}
/* cerrar sin barra de título: la X de Windows y Linux (roja al pasar) y el círculo rojo de macOS */
.{RibbonStripClass} > button.{RibbonCloseClass} {{ background-color: transparent; border-radius: 6px; padding: 2px 10px; margin: 0 0 3px 4px; }}
.{RibbonStripClass} > button.{RibbonCloseClass}:hover {{ background-color: {refund}; }}
.{RibbonStripClass} > button.{RibbonCloseMacClass} {{ background-color: {refund}; border-radius: 9999px; min-width: 12px; min-height: 12px;
    padding: 0; margin: 0 10px 3px 4px; }}
.{RibbonStripClass} > button.{RibbonCloseMacClass}:hover {{ background-color: {refundPressed}; }}
scrolledwindow.{RibbonBodyClass} {{ background-color: {card}; border-bottom: 1px solid {border}; }}
.{RibbonGroupsClass} {{ background-color: {card}; padding: 4px 4px 0 4px; }}
.{RibbonGroupClass} {{ border-right: 1px solid {border}; padding: 0 6px; }}
.{RibbonGroupClass}:last-child {{ border-right: none; }}
.{RibbonCaptionClass} {{ color: {muted}; font-size: 8pt; padding: 2px 0 3px 0; }}
.{RibbonGroupsClass} button, .{RibbonGroupsClass} menubutton > button {{ background-image: none; background-color: transparent; border: none;
    box-shadow: none; text-shadow: none; border-radius: 6px; }}
.{RibbonGroupsClass} button label {{ color: {ink}; }}
.{RibbonGroupsClass} button:hover {{ background-color: {key}; }}
.{RibbonGroupsClass} button:active, .{RibbonGroupsClass} button:checked {{ background-color: {tileOn}; }}
.{RibbonGroupsClass} button:checked label {{ color: {tileOnInk}; }}
.{RibbonGroupsClass} button:disabled {{ opacity: 0.45; }}
.{RibbonGroupsClass} .{RibbonLargeClass}, .{RibbonGroupsClass} menubutton.{RibbonLargeClass} > button {{ padding: 4px 2px; min-width: 62px; }}
.{RibbonGroupsClass} .{RibbonLargeClass} label {{ font-size: 9pt; }}
.{RibbonGroupsClass} .{RibbonSmallClass}, .{RibbonGroupsClass} menubutton.{RibbonSmallClass} > button {{ padding: 1px 8px 1px 4px; min-height: 22px; }}
popover.{RibbonPopoverClass} > contents {{ background-color: {card}; padding: 0; }}
");
		}

		/// <summary>CSS #RRGGBB de un color de la paleta.</summary>
		public static string Hex(Cairo.Color c)
			=> string.Format("#{0:X2}{1:X2}{2:X2}", (int)Math.Round(c.R * 255), (int)Math.Round(c.G * 255), (int)Math.Round(c.B * 255));

		/// <summary>
		/// The order here is the priority used by `FindPrimary`. Names are compared
		/// case-sensitively, which is why both `btnOK` and `btnOk` are listed.
		/// </summary>
		static readonly string[] primaryIds = { "btnOK", "btnOk", "btnSave", "btnYes", "btnAccept", "btnApply" };
	}
}
