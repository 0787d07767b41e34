using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gtk;
using GLib;

namespace Warehouse.Component
{
	/// <summary>
	/// Extensions para <see cref="Builder"/>: id asignado en el builder, enumeración
	/// de sus objetos y desligado de widgets raíz.
	/// </summary>
	public static class BuilderExtensions
	{
		// El identificador del builder (el id="..." del glade/ui) vive en el
		// buildable, no en el widget — gtk_buildable_get_buildable_id existe en GTK4,
		// pero gtk-sharp no lo expone.
		[DllImport("libgtk-4.1.dylib", EntryPoint = "gtk_buildable_get_buildable_id")]
		private static extern IntPtr gtk_buildable_get_name_mac(IntPtr buildable);
		/// <summary>
		/// Each native entry point is bound once per platform library name, and the caller picks
		/// one at run time with RuntimeInformation, so only the matching library is ever loaded.
		/// </summary>
		[DllImport("libgtk-4-1.dll", EntryPoint = "gtk_buildable_get_buildable_id")]
		private static extern IntPtr gtk_buildable_get_name_win(IntPtr buildable);
		[DllImport("libgtk-4.so.1", EntryPoint = "gtk_buildable_get_buildable_id")]
		private static extern IntPtr gtk_buildable_get_name_linux(IntPtr buildable);

		//Id asignado en el builder (el id="..." del glade/ui), null si no tiene.
		public static string BuilderId(this Gtk.Widget widget)
		{
			if (widget == null) return null;
			try
			{
				IntPtr ptr;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) ptr = gtk_buildable_get_name_mac(widget.Handle);
				else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) ptr = gtk_buildable_get_name_win(widget.Handle);
				else ptr = gtk_buildable_get_name_linux(widget.Handle);
				// The returned string belongs to GTK and is copied here without freeing; a zero
				// pointer means the object was built without an id.
				return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr);
			}
			catch { return null; }
		}

		// Todos los objetos creados por el builder (gtk_builder_get_objects),
		// recorriendo la GSList nativa y liberándola al final.
		public static List<GLib.Object> AllObjects(this Builder builder)
		{
			var nodes = new List<GLib.Object>();
			IntPtr ptr;
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) ptr = gtk_builder_get_objects_mac(builder.Handle);
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) ptr = gtk_builder_get_objects_win(builder.Handle);
			else ptr = gtk_builder_get_objects_linux(builder.Handle);

			var current = ptr;
			while (current != IntPtr.Zero)
			{
				// Each GSList node starts with its data pointer, and the next pointer follows one
				// pointer size later.
				var obj = Marshal.ReadIntPtr(current);
				if (obj != IntPtr.Zero)
				{
					// The false argument takes no ownership: the builder keeps its own reference
					// to each object.
					var node = GLib.Object.GetObject (obj, false);
					if (node != null) nodes.Add (node);
				}
				current = Marshal.ReadIntPtr(current, IntPtr.Size);
			}
			// Only the list cells are released, never the objects, because gtk_builder_get_objects
			// hands back a list that the caller must free but objects that it does not own.
			g_slist_free(ptr);

			return nodes;
		}
		// g_slist_free vive en GLib, no en GTK.
		[DllImport("libglib-2.0.0.dylib", EntryPoint = "g_slist_free")]
		private static extern void g_slist_free_mac(IntPtr list);
		[DllImport("libglib-2.0-0.dll", EntryPoint = "g_slist_free")]
		private static extern void g_slist_free_win(IntPtr list);
		[DllImport("libglib-2.0.so.0", EntryPoint = "g_slist_free")]
		private static extern void g_slist_free_linux(IntPtr list);
        [DllImport("libgtk-4.1.dylib", EntryPoint = "gtk_builder_get_objects")]
        private static extern IntPtr gtk_builder_get_objects_mac(IntPtr builder);
        [DllImport("libgtk-4-1.dll", EntryPoint = "gtk_builder_get_objects")]
        private static extern IntPtr gtk_builder_get_objects_win(IntPtr builder);
        [DllImport("libgtk-4.so.1", EntryPoint = "gtk_builder_get_objects")]
        private static extern IntPtr gtk_builder_get_objects_linux(IntPtr builder);
        private static void g_slist_free(IntPtr list)
		{
			if (list == IntPtr.Zero) return;
			try
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) g_slist_free_mac(list);
				else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) g_slist_free_win(list);
				else g_slist_free_linux(list);
			}
			catch { }
		}

		public static void DetachRoot (this Builder builder, string rootWidget)
		{
			builder.DetachRoots (rootWidget);
		}

		// Desliga los widgets indicados de su padre y destruye las ventanas
		// de la plantilla que los contenían, salvo las que son raíz a su vez.
		public static void DetachRoots (this Builder builder, params string[] rootWidgets)
		{
			var roots = new HashSet<Gtk.Window>();
			var kept = new List<Gtk.Widget>();

			// A null params array is treated as empty, and empty ids are skipped.
			foreach (var id in rootWidgets ?? new string[0])
			{
				if (string.IsNullOrEmpty (id))
					continue;

				var widget = builder.GetObject (id) as Widget;

				// Windows are not detached themselves. Their template window would be the widget
				// itself, so it is never destroyed here.
				if (widget == null)
					continue;

				kept.Add (widget);

				if (widget is Gtk.Window)
					continue;

				// The template window is noted before removal, while the widget still has its
				// parent chain.
				var window = widget.Toplevel as Gtk.Window;

				if (window != null && window != widget)
					roots.Add (window);

				widget.RemoveFromParent ();
			}

			// The windows are destroyed only after every widget is detached, so a window holding
			// two roots loses neither of them.
			foreach (var window in roots)
				if (! kept.Contains (window))
					window.Destroy ();
		}

		// Aplica el id del builder como nombre del widget cuando el nombre
		// está vacío, es el propio id o es solo el nombre de su tipo.
		public static void ApplyBuilderNames (this Builder builder)
		{
			foreach (var obj in builder.AllObjects())
			{
				if (! (obj is Gtk.Widget widget))
					continue;

				var id = widget.BuilderId();

				if (string.IsNullOrEmpty (id))
					continue;

				var name = widget.Name;

				// A default name, such as the C# or GType class name, is replaced by the id. A
				// name the code set on purpose is kept.
				if (string.IsNullOrEmpty (name)
					|| name == widget.GetType ().Name
					|| name == GLib.Object.GetObject (widget.Handle)?.GetType ().Name
					|| name == id
					|| IsGTypeName (widget, name))
				{
					widget.Name = id;
				}

				// Los Box con la clase "alignment" se vuelven homogéneos.
				if (widget is Gtk.Box box && box.StyleContext.HasClass ("alignment"))
					box.Homogeneous = true;
			}
		}

		private static bool IsGTypeName (Widget widget, string name)
		{
			// Only names that start with "Gtk" are compared with the native type name, which keeps
			// other names from matching.
			if (! name.StartsWith ("Gtk", StringComparison.Ordinal))
				return false;

			return name == widget.NativeType.ToString ();
		}
	}
}
