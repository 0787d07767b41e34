using System;
using System.ComponentModel;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// A button that stands for one entity of a grid or flow layout: its own copy of the entity's
    /// settings holds the position, size, icon and colour, and every change is written into that
    /// copy. The layout places and draws the button itself, so it is not added to the parent's
    /// drawables.
    /// </summary>
    public abstract class CustomDrawButtonEntity<T> : CustomDrawButton, ICustomDrawLayoutEntity<T>
        where T : EntityBase<T>, new()
    {
        protected readonly T buttonSettings;
        protected DragMode dragMode;
        protected PressMode pressMode;

        protected CustomDrawButtonEntity(CustomDrawableContainer parent, T settings)
            : base(parent, addToParent: false)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            buttonSettings = (T)settings.Clone();
            if (settings.Color.HasValue) Color = settings.Color.Value.ToGDKColor();
            if (!string.IsNullOrEmpty(settings.Icon)) Icon = settings.Icon;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T ButtonSettings => buttonSettings;

        public CustomDrawable ParentLayout { get; set; }

        public int AbsoluteWidth
        {
            get { return (int)Allocation.Width; }
            set
            {
                Width = value;
                OnPropertyChanged(nameof(AbsoluteWidth));
            }
        }

        /// <summary>An unset width or height counts as one cell, an unset X or Y as 0.</summary>
        public int Width
        {
            get { return buttonSettings.Width ?? 1; }
            set { buttonSettings.Width = value; }
        }

        public int X
        {
            get { return buttonSettings.X ?? 0; }
            set { buttonSettings.X = value; }
        }

        public int AbsoluteHeight
        {
            get { return (int)Allocation.Height; }
            set
            {
                Height = value;
                OnPropertyChanged(nameof(AbsoluteHeight));
            }
        }

        public int Height
        {
            get { return buttonSettings.Height ?? 1; }
            set { buttonSettings.Height = value; }
        }

        public int Y
        {
            get { return buttonSettings.Y ?? 0; }
            set { buttonSettings.Y = value; }
        }

        public virtual string Type
        {
            get { return buttonSettings.Type; }
            set { buttonSettings.Type = value; }
        }

        public string Icon
        {
            get { return buttonSettings.Icon; }
            set
            {
                buttonSettings.Icon = value;
                SetImage(value);
                OnPropertyChanged(nameof(Icon));
            }
        }

        public Gdk.Color? Color
        {
            get
            {
                var color = buttonSettings.Color;
                return color.HasValue ? color.Value.ToGDKColor() : (Gdk.Color?)null;
            }
            set
            {
                if (value.HasValue) buttonSettings.Color = value.Value.ToColorSetting();
                SetBackgroundColor(value);
                OnPropertyChanged(nameof(Color));
            }
        }

        public virtual void SetImage(string imageLocation) { }

        public abstract void SetEntityImage(Gtk.Image img);

        public abstract void SetActionImage(Gtk.Image img);

        public virtual void SetBackgroundColor(Gdk.Color? color) { }

        public virtual void SetDragMode(DragMode mode)
        {
            dragMode = mode;
        }

        public virtual void SetPressMode(PressMode mode)
        {
            pressMode = mode;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
