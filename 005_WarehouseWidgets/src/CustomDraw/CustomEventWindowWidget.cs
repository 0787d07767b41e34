using System;
using Gdk;
using Gtk;
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// A widget drawn with Cairo by <see cref="OnDraw"/> that takes pointer and key events through
	/// an input window of its own. It draws on its parent's window, or on a window of its own where
	/// <see cref="UseNewGtkRealization"/> says so; either way drawing uses the coordinates of the
	/// allocation, and events arrive relative to the widget's top-left corner.
	/// </summary>
	public abstract class CustomEventWindowWidget : Widget
	{
		/// <summary>
		/// The Pango layout of the widget, made when it is realized; drawing and measuring use it.
		/// </summary>
		protected Pango.Layout layout;
		private Gdk.Window eventWindow;
		private uint drawIdle;

		protected CustomEventWindowWidget ()
		{
			if (!UseNewGtkRealization)
				WidgetFlags |= WidgetFlags.NoWindow;
		}

		/// <summary>
		/// Whether the widget gets a window of its own to draw on instead of drawing on its parent's.
		/// </summary>
		protected virtual bool UseNewGtkRealization => false;

		protected abstract void OnDraw (CustomDrawContext context);

		public Widget GetTopWidget ()
		{
			return this;
		}

		/// <summary>
		/// Redraws the widget once the main loop is idle; requests made before then add nothing.
		/// </summary>
		public void QueueDrawIdle ()
		{
			if (drawIdle != 0)
				return;
			drawIdle = GLib.Idle.Add (() => {
				drawIdle = 0;
				QueueDraw ();
				return false;
			});
		}

		protected override void OnRealized ()
		{
			// Read again here: a subclass may decide only after the base constructor has run.
			if (UseNewGtkRealization)
				WidgetFlags &= ~WidgetFlags.NoWindow;
			else
				WidgetFlags |= WidgetFlags.NoWindow;
			WidgetFlags |= WidgetFlags.Realized;
			var attributes = new WindowAttr {
				WindowType = Gdk.WindowType.Child,
				X = Allocation.X,
				Y = Allocation.Y,
				Width = Allocation.Width,
				Height = Allocation.Height,
				EventMask = (int) (Events | EventMask.ExposureMask | EventMask.ButtonPressMask | EventMask.ButtonReleaseMask |
					EventMask.PointerMotionMask | EventMask.KeyPressMask | EventMask.KeyReleaseMask |
					EventMask.EnterNotifyMask | EventMask.LeaveNotifyMask | EventMask.ScrollMask)
			};
			if (UseNewGtkRealization) {
				attributes.Wclass = WindowClass.InputOutput;
				attributes.Visual = Visual;
				attributes.Colormap = Colormap;
				GdkWindow = new Gdk.Window (ParentWindow, attributes,
					WindowAttributesType.X | WindowAttributesType.Y | WindowAttributesType.Visual | WindowAttributesType.Colormap);
				GdkWindow.UserData = Handle;
				Style = Style.Attach (GdkWindow);
				Style.SetBackground (GdkWindow, StateType.Normal);
			} else {
				GdkWindow = ParentWindow;
				attributes.Wclass = WindowClass.InputOnly;
				eventWindow = new Gdk.Window (ParentWindow, attributes, WindowAttributesType.X | WindowAttributesType.Y);
				eventWindow.UserData = Handle;
				Style = Style.Attach (GdkWindow);
			}
			layout = CreatePangoLayout (null);
		}

		protected override void OnUnrealized ()
		{
			if (eventWindow != null) {
				eventWindow.UserData = IntPtr.Zero;
				eventWindow.Destroy ();
				eventWindow = null;
			}
			if (drawIdle != 0) {
				GLib.Source.Remove (drawIdle);
				drawIdle = 0;
			}
			base.OnUnrealized ();
		}

		protected override void OnMapped ()
		{
			base.OnMapped ();
			eventWindow?.Show ();
		}

		protected override void OnUnmapped ()
		{
			eventWindow?.Hide ();
			base.OnUnmapped ();
		}

		protected override void OnSizeAllocated (Gdk.Rectangle allocation)
		{
			base.OnSizeAllocated (allocation);
			if (!IsRealized)
				return;
			if (eventWindow != null)
				eventWindow.MoveResize (allocation);
			else if (UseNewGtkRealization)
				GdkWindow.MoveResize (allocation);
		}

		protected override bool OnExposeEvent (EventExpose evnt)
		{
			if (!IsDrawable)
				return false;
			using (var context = new CustomDrawContext (Gdk.CairoHelper.Create (evnt.Window), layout)) {
				Gdk.Rectangle area = evnt.Area;
				if (UseNewGtkRealization) {
					context.Rectangle (area.X, area.Y, area.Width, area.Height);
					context.Context.Translate (-Allocation.X, -Allocation.Y);
				} else {
					area.Intersect (Allocation, out Gdk.Rectangle visible);
					context.Rectangle (visible.X, visible.Y, visible.Width, visible.Height);
				}
				context.Clip ();
				OnDraw (context);
			}
			return true;
		}

		/// <summary>
		/// A context for measuring outside a redraw: an unseen surface with the widget's layout.
		/// </summary>
		protected CustomDrawContext CreateMeasuringContext ()
		{
			if (layout == null)
				layout = CreatePangoLayout (null);
			return new CustomDrawContext (new Cairo.Context (new Cairo.ImageSurface (Cairo.Format.Argb32, 1, 1)), layout);
		}
	}
}
