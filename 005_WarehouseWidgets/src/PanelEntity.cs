/*
 * Holds the shared logic for layout panels that are also GTK event boxes, keeping position, size,
 * type, icon and color in one settings entity of type T. The constructor clones the given settings
 * and pushes the stored size, color and icon through the property setters. Later edits write back
 * into that clone. Subclasses draw the result by overriding SetImage, SetBackgroundColor,
 * SetEntityImage and SetActionImage. The absolute size, Icon and Color setters raise
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using Gdk;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Component;

namespace Warehouse.Widgets
{
    public abstract class PanelEntity<T> : EventBox, ILayoutEntity<T>, INotifyPropertyChanged
        where T : EntityBase<T>, new()
    {
        #region Members
        /// <summary>
        /// The clone made in the constructor; every layout property reads and writes this copy
        /// rather than the caller's instance.
        /// </summary>
        protected readonly T buttonSettings;
        protected DragMode dragMode;
        protected PressMode pressMode;
        #endregion

        #region Construction
        protected PanelEntity(T settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            // Cloning comes first, so the setters below write into the copy.
            buttonSettings = (T)settings.Clone();
            if (settings.Width.HasValue) Width = settings.Width.Value;
            if (settings.Height.HasValue) Height = settings.Height.Value;
            // The Color and Icon setters call the virtual SetBackgroundColor and SetImage, so a
            // subclass override runs inside this base constructor, before the subclass constructor
            // body.
            if (settings.Color.HasValue) Color = settings.Color.Value.ToGDKColor();
            if (!String.IsNullOrEmpty(settings.Icon)) Icon = settings.Icon;
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        public T ButtonSettings
        {
            get { return buttonSettings; }
        }
        #region Width
        public int AbsoluteWidth
        {
            // Allocation is the size GTK actually laid out, so a read right after setting can
            // still return the old size until the next allocation.
            get { return Allocation.Width; }
            set
            {
                // The value is both stored in the settings and sent to GTK as a size request.
                Width = value;
                WidthRequest = value;
                OnPropertyChanged("AbsoluteWidth");
            }
        }
        public int Width
        {
            // A missing width falls back to 1, as Height does, while X and Y fall back to 0.
            get { return buttonSettings.Width ?? 1; }
            set { buttonSettings.Width = value; }
        }
        #endregion
        #region X

        public int X
        {
            get { return buttonSettings.X ?? 0; }
            set { buttonSettings.X = value; }
        }
        #endregion
        #region Height
        public int AbsoluteHeight
        {
            get { return Allocation.Height; }
            set
            {
                Height = value;
                HeightRequest = value;
                OnPropertyChanged("AbsoluteHeight");
            }
        }

        public int Height
        {
            get { return buttonSettings.Height ?? 1; }
            set { buttonSettings.Height = value; }
        }
        #endregion
        #region Y
        public int Y
        {
            get { return buttonSettings.Y ?? 0; }
            set { buttonSettings.Y = value; }
        }
        #endregion
        #region Type
        public virtual string Type
        {
            get { return buttonSettings.Type; }
            set { buttonSettings.Type = value; }
        }
        #endregion
        #region Icon
        public string Icon
        {
            get { return buttonSettings.Icon; }
            set
            {
                buttonSettings.Icon = value;
                SetImage(value);
                OnPropertyChanged("Icon");
            }
        }
        #endregion
        #region Color
        public Gdk.Color? Color
        {
            get
            {
                var color = buttonSettings.Color;
                // The stored setting is converted to a GDK color on each read.
                return color.HasValue ? color.Value.ToGDKColor() : (Gdk.Color?) null;
            }
            set
            {
                // A null value still reaches SetBackgroundColor and raises Color, but the stored
                // setting is written only when a value is present.
                if (value.HasValue) buttonSettings.Color = ((Gdk.Color) value).ToColorSetting();
                SetBackgroundColor(value);
                OnPropertyChanged("Color");
            }
        }
        #endregion
        #endregion

        #region Abstract methods
        /// <summary>
        /// SetImage and SetBackgroundColor do nothing by default; the Icon and Color setters call
        /// them.
        /// </summary>
        public virtual void SetImage(string imageLocation) { }
        public abstract void SetEntityImage(Gtk.Image img);
        public abstract void SetActionImage(Gtk.Image img);
        public virtual void SetBackgroundColor(Gdk.Color? color) { }
        #endregion

        #region Virtual methods
        public virtual void SetDragMode(DragMode mode)
        {
            dragMode = mode;
        }
        public virtual void SetPressMode(PressMode mode)
        {
            pressMode = mode;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Only the AbsoluteWidth, AbsoluteHeight, Icon and Color setters call this; Width, Height,
        /// X, Y and Type change without notice.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
