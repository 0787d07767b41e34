using System;
using System.Runtime.InteropServices;
using Gtk;
using GLib;

namespace Warehouse.Component
{
	/// <summary>
	/// Engancha la señal "map" de todos los widgets: a cada ComboBox mapeado le
	/// aplica <see cref="ComboReopenGuard"/>, y en Entry/SpinButton/SearchEntry pasa
	/// sus controladores de teclado de la fase Bubble a la fase Capture, para que
	/// reciban las teclas antes que los atajos de la ventana.
	/// </summary>
	public static class KeyCapture
	{
		static EmissionHookNative mapHook;

	    public static Action<string> Trace;

        /// <summary>
        /// These bindings use only the macOS library name, so the hook can be installed only where
        /// that library resolves.
        /// </summary>
        [DllImport ("libgobject-2.0.0.dylib", EntryPoint = "g_signal_lookup")]
        private static extern uint g_signal_lookup (string name, IntPtr itype);

        [DllImport ("libgobject-2.0.0.dylib", EntryPoint = "g_signal_add_emission_hook")]
        private static extern ulong g_signal_add_emission_hook (uint signalId, uint detail, EmissionHookNative hook, IntPtr data, IntPtr destroy);

        [DllImport ("libgobject-2.0.0.dylib", EntryPoint = "g_value_get_object")]
        private static extern IntPtr g_value_get_object (IntPtr value);

        // Asegura que la clase de GtkWidget esté inicializada antes de buscar la señal "map".
        [DllImport ("libgobject-2.0.0.dylib", EntryPoint = "g_type_class_ref")]
        private static extern IntPtr g_type_class_ref (IntPtr type);

		public static void Install ()
		{
			if (mapHook != null)
				return;

			// The delegate is kept in a static field so the garbage collector cannot free it while
			// GLib still holds the function pointer.
			mapHook = (hint, nParams, paramValues, data) => {
				try {
					if (nParams > 0 && paramValues != IntPtr.Zero) {
						// The first parameter value of "map" is the widget that is being mapped.
						var ptr = g_value_get_object (paramValues);

						if (ptr != IntPtr.Zero) {
							var widget = GLib.Object.TryGetObject (ptr) as Widget;

							if (widget != null)
								Capture (widget);
						}
					}
				} catch (Exception) {
				}
			    // Returning true keeps the emission hook installed for later emissions.
			    return true;
			};

			// The class is referenced first, because g_signal_lookup returns 0 until the widget
			// class has registered its signals.
			g_type_class_ref (Gtk.Widget.GType.Val);
			uint mapSignal = g_signal_lookup ("map", Gtk.Widget.GType.Val);

			if (mapSignal != 0)
				g_signal_add_emission_hook (mapSignal, 0, mapHook, IntPtr.Zero, IntPtr.Zero);
		}

		public static void Capture (Widget widget)
		{
			if (widget is Gtk.ComboBox combo) {
				ComboReopenGuard.Attach (combo);
				return;
			}

			if (! (widget is Entry)
				&& ! (widget is SpinButton)
				&& ! (widget is SearchEntry))
				return;

			var controller_objects = widget.ObserveControllers ();

			for (uint j = 0; j < controller_objects.NItems; j++) {
				if (! (controller_objects.GetObject (j) is EventControllerKey key_controller))
					continue;

				// Only Bubble controllers are moved. Controllers already set to Capture or None
				// keep their phase, so running this again changes nothing.
				if (key_controller.PropagationPhase != PropagationPhase.Bubble)
					continue;

				key_controller.PropagationPhase = PropagationPhase.Capture;
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate bool EmissionHookNative (IntPtr hint, uint nParams, IntPtr paramValues, IntPtr data);
	}
}
