/*
 * Describes a placed layout element tied to a settings entity of type T. It exposes absolute and
 * plain sizes and position, a type, an icon and an optional color. It has setters for images,
 * background color and drag and press modes, and supports change notification and disposal.
 */
using System;
using System.ComponentModel;
using Gdk;
using Gtk;
using Warehouse.Business.Entities;

namespace Warehouse.Widgets
{

	public interface ILayoutEntity<T> : INotifyPropertyChanged, IDisposable where T : EntityBase<T>, new()
	{
		T ButtonSettings { get; }

		int AbsoluteWidth { get; set; }

		int Width { get; set; }

		int X { get; set; }

		int AbsoluteHeight { get; set; }

		int Height { get; set; }

		int Y { get; set; }

		string Type { get; set; }

		string Icon { get; set; }

		Color? Color { get; set; }

		void SetImage (string imageLocation);

		void SetBackgroundColor (Color? color);

		void SetDragMode (DragMode mode);

		void SetPressMode (PressMode mode);

		void SetEntityImage (Gtk.Image img);

		void SetActionImage (Gtk.Image img);
	}
}
