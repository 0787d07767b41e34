/*
 * Draws a rounded button with the selected user's picture on the left, the user's name in the
 * middle and a down arrow on the right, and raises a private event when it is left-clicked.
 * SetUsers supplies the list and selected id. SelectUser clears the cached picture so the next
 * OnDraw loads it from UserImage.Cache, falling back to a default icon. Press, release and motion
 * switch a hover flag, and the two colour getters blend from the previous colours towards the
 * current ones while OnDraw keeps queueing redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Images;
using Cairo;
using Color = Cairo.Color;

sealed partial class UserSelectorWidget : CustomDrawable
{
    /// <summary>
    /// Length of the colour fade, in milliseconds.
    /// </summary>
    const double ColorChangeMilliseconds = 150d;

    static readonly Color _colorNormal = new Color(28 / 255d, 28 / 255d, 28 / 255d);
    static readonly Color _colorHover = new Color(0, 213 / 255d, 75 / 255d);
    static readonly Color _colorNormalOther = new Color(245 / 255d, 245 / 255d, 245 / 255d);
    static readonly Color _colorHoverOther = new Color(245 / 255d, 245 / 255d, 245 / 255d);

    static readonly Color _colorDisabled = new Color(17 / 255d, 17 / 255d, 17 / 255d);
    /// <summary>
    /// Drawn when no user is selected, or the user's picture is missing or fails to load.
    /// </summary>
    static readonly Pixbuf _defaultIcon = Pixbuf.LoadFromResource(StringResolver.ResolveString(-1291022500));

    /// <summary>
    /// Cached picture for the selected user; null means OnDraw must load it again.
    /// </summary>
    Pixbuf _image;
    /// <summary>
    /// Colours at the moment hover last changed; a fade starts from these.
    /// </summary>
    Color? _colorBeginning;
    Color? _colorBeginningOther;
    /// <summary>
    /// Time the fade ends; null when no fade is running.
    /// </summary>
    DateTime? _changeStart;
    bool _hover;

    List<User> _users;
    long? _selectedUserId;

    readonly PangoTextSizeMeasurementCache _fontCacher = new();

    public UserSelectorWidget(object dataContext) : base(dataContext, true)
    {
    }

    /// <summary>
    /// Kept private and reached only through the two methods below.
    /// </summary>
    event EventHandler SelectChanged;

    public void AddSelectionChangedHandler(EventHandler handler)
    {
        SelectChanged += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler handler)
    {
        SelectChanged -= handler;
    }

    public override void OnDraw(CustomDrawContext cr)
    {
        RectangleD allocation = Allocation;

        // Room for the name: the full width minus the picture square and the arrow square (each as
        // wide as the control is high) and 4 pixels on each side; e.g. 200 by 40 gives 200 - 80 -
        // 8 = 112.
        double albuleftedgeElementsWidth = allocation.Width - allocation.Height * 2 - 8d;

        // A null list or an unmatched id leaves the name empty.
        User selectedUser = _users?.FirstOrDefault(o => o.Id == _selectedUserId);
        string currentUserName = selectedUser?.Name ?? string.Empty;

        PangoStyle style = new()
        {
            Text = currentUserName
        };

        // The measured size is used only to centre the text vertically; the layout below
        // ellipsizes at the end when the name is wider than the text area.
        SizeI textSize = _fontCacher.FitExactSizeMarkup(cr.Layout, style, int.MaxValue, (int)(allocation.Height / 2.5), Pango.EllipsizeMode.None);
        cr.Layout.Ellipsize = Pango.EllipsizeMode.End;
        cr.Layout.Alignment = Pango.Alignment.Center;
        // Pango widths are in Pango units, hence the scale factor.
        cr.Layout.Width = (int)(albuleftedgeElementsWidth * Pango.Scale.PangoScale);
        cr.Layout.SetMarkup((string)style);

        cr.SetColor(GetButtonBackgroundColor());  //Рисуем задний фон кнопки
        cr.RoundedRectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height, 10, CairoCorners.All);
        cr.Fill();

        cr.SetColor(GetButtonTextColor());  //Рисуем название кнопки
        // Text starts 4 pixels right of the picture square.
        cr.MoveTo(allocation.X + allocation.Height + 4d, allocation.Y + (allocation.Height - textSize.Height) / 2d);
        cr.ShowLayout();

        // Loads the picture at most once per selection; later draws reuse _image.
        if (_image is null && _selectedUserId.HasValue)
        {
            try
            {
                UserImage userImage = UserImage.Cache.Get(_selectedUserId.Value, 0, true);
                if (userImage is not null)
                {
                    _image = userImage.Data.LoadGtkImage().Pixbuf;
                }
            }
            catch (Exception ex)
            {
                // A lost connection is not logged; the default icon is drawn instead.
                if (!DataHelper.HasException<DbConnectionLostException>(ex))
                {
                    ErrorHandling.LogException(ex);
                }
            }
        }

        if (_image is null)
        {
            _image = _defaultIcon;
        }

        //прозрачный квадрат для размещения изображения
        RectangleD imageRect = new()
        {
            X = allocation.X,
            Y = allocation.Y,
            Width = allocation.Height,
            Height = allocation.Height
        };
        //Рисуем пустой прямоугольник для изображения
        if (_image != _defaultIcon || !_selectedUserId.HasValue)
        {
            // A real picture, or no selected user, gets the plain dark fill behind it.
            cr.SetColor(_colorDisabled);
        }
        else
        {
            // Only the default icon of a selected user gets a gradient behind it, chosen by
            // GradientPainter from the user id.
            GradientPainter.DrawGradientByDigitSum(cr.Context, imageRect, _selectedUserId.Value);
        }

        // Rounding only the left corners follows the button's outline; FillPreserve keeps the path
        // so Clip can confine the picture to it.
        cr.RoundedRectangle(imageRect.X, imageRect.Y, imageRect.Width, imageRect.Height, 10, CairoCorners.TopLeft | CairoCorners.BottomLeft);
        cr.FillPreserve();
        cr.Clip();

        //Рисуем изображение
        Pixbuf image = _image;
        // A picture narrower than the square is centred at its own size instead of being enlarged.
        if (imageRect.Width > image.Width)
        {
            imageRect.X += (imageRect.Width - image.Width) / 2;
            imageRect.Y += (imageRect.Height - image.Height) / 2;
            imageRect.Width = image.Width;
            imageRect.Height = image.Height;
        }

        // Cover fit: the picture is scaled to fill the square in both directions and the overflow
        // is split evenly and clipped. For a 100x50 picture in a 40 square, imageRatio = 40*100/50
        // = 80 > 40, so scale = 40/50 = 0.8, X moves left by 20 and the drawn area is 80x40.
        double imageRatio = imageRect.Height * image.Width / image.Height;
        double scale;
        if (imageRatio > imageRect.Width)
        {//при изменении ширины, изображения выходит за грань
            scale = imageRect.Height / image.Height;
            imageRect.X -= (imageRatio - imageRect.Width) / 2;
            imageRect.Width += imageRatio - imageRect.Width;
        }
        else  //при изменении высоты изображения выходит за грань
        {
            // Taller pictures: the width is matched and the extra height is split above and below.
            double imageRatio2 = imageRect.Width * image.Height / image.Width;
            scale = imageRect.Width / image.Width;
            imageRect.Y -= (imageRatio2 - imageRect.Height) / 2;
            imageRect.Height += imageRatio2 - imageRect.Height;
        }

        // Skips painting when the target area is under 2 pixels in either direction.
        if (imageRect.Width > 1 && imageRect.Height > 1)
        {
            if (scale.IsEqualTo(1)) //Без маштабирования
            {
                cr.SetSourcePixbuf(image, imageRect.X, imageRect.Y);
                cr.Paint();
            }
            else
            {
                using Pixbuf scaledImage = new(Colorspace.Rgb, true, 8, (int)imageRect.Width, (int)imageRect.Height);
                // Scale writes into a new pixbuf of the target size, which is disposed when the
                // block ends.
                image.Scale(scaledImage, 0, 0, scaledImage.Width, scaledImage.Height, 0, 0, scale, scale, InterpType.Hyper);

                cr.SetSourcePixbuf(scaledImage, imageRect.X, imageRect.Y);
                cr.Paint();
            }
        }

        // The clip is removed so the arrow on the right is not cut off.
        cr.ResetClip();

        //Рисуем стрелочку
        Pixbuf arrow = ImageResources.ArrowDown;
        // Centres the arrow in a square as wide as the control is high at the right edge.
        cr.SetSourcePixbuf(arrow,
            allocation.X + allocation.Width - allocation.Height + (allocation.Height - arrow.Width) / 2d,
            allocation.Y + (allocation.Height - arrow.Height) / 2d);
        cr.Paint();

        // While a fade runs, each draw queues the next one until the colour getters clear
        // _changeStart.
        if (_changeStart.HasValue)
        {
            //Перерисовывем во время анимации
            QueueDrawIdle();
        }
    }

    #region Методы расчета цвета выполняем в лобовую
    Color GetButtonBackgroundColor()
    {
        double k;

        DateTime now = DateTime.Now;
        // A fade whose end time has passed ends here, and the target colour is returned.
        if (_changeStart.HasValue && _changeStart.Value <= now)
        {
            _changeStart = null; //Конец анимации
        }

        if (!_changeStart.HasValue || !_colorBeginning.HasValue)
        {
            return BackgroundColorNormal; //Обычный цвет фона
        }

        // k falls from 1 at the start of the fade to 0 at its end; with 75 ms left it is 0.5, an
        // even mix of the start and target colours.
        k = (_changeStart.Value - now).TotalMilliseconds / ColorChangeMilliseconds;

        Color backgroundColorNormal = BackgroundColorNormal;
        return new Color(_colorBeginning.Value.R * k + backgroundColorNormal.R * (1 - k),
                              _colorBeginning.Value.G * k + backgroundColorNormal.G * (1 - k),
                              _colorBeginning.Value.B * k + backgroundColorNormal.B * (1 - k));
    }

    Color GetButtonTextColor()
    {
        double k;

        DateTime now = DateTime.Now;
        // Usually already cleared by GetButtonBackgroundColor, which OnDraw calls first.
        if (_changeStart.HasValue && _changeStart.Value <= now)
        {
            _changeStart = null; //Конец анимации
        }

        if (!_changeStart.HasValue || !_colorBeginningOther.HasValue)
        {
            return TextColorNormal; //Обычный цвет текста
        }

        k = (_changeStart.Value - now).TotalMilliseconds / ColorChangeMilliseconds;

        Color textColorNormal = TextColorNormal;
        return new Color(_colorBeginningOther.Value.R * k + textColorNormal.R * (1 - k),
                              _colorBeginningOther.Value.G * k + textColorNormal.G * (1 - k),
                              _colorBeginningOther.Value.B * k + textColorNormal.B * (1 - k));
    }

    /// <summary>
    /// Target colours for the current hover state; the fades end on these.
    /// </summary>
    Color BackgroundColorNormal => !_hover ? _colorNormal : _colorHover;

    Color TextColorNormal => !_hover ? _colorNormalOther : _colorHoverOther;
    #endregion

    void SetHoverState(bool hover)
    {
        // An unchanged state starts no new fade.
        if (_hover == hover)
        {
            return;
        }

        _colorBeginning = BackgroundColorNormal;
        _colorBeginningOther = TextColorNormal;
        // Pressing sets the end time to now, so the next draw ends the fade and shows the hover
        // colours at once; releasing sets it 150 ms ahead, giving a fade back to normal.
        _changeStart = hover ? DateTime.Now : DateTime.Now.AddMilliseconds(ColorChangeMilliseconds);
        _hover = hover;
        QueueDrawIdle();
    }

    protected override void OnMotionNotifyEvent(object sender, Gtk.MotionNotifyEventArgs args)
    {
        // Any pointer motion clears the hover state, fading back to normal if it was set.
        SetHoverState(false);
    }

    protected override void OnButtonPressEvent(object sender, Gtk.ButtonPressEventArgs args)
    {
        try
        {
            // Only left single presses on an enabled, visible control count; the event type check
            // excludes double and triple presses.
            if (EventsAllowed && Sensitive && Visible && args.Event.Button == 1 && args.Event.Type == Gdk.EventType.ButtonPress)
            {
                if (EventsAllocation.Contains(args.Event.X, args.Event.Y))
                {
                    SetHoverState(true);
                    FireSelect();
                    // Marks the press as handled.
                    args.RetVal = true;
                    QueueDrawIdle();
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from handlers run by FireSelect are logged instead of passed on.
            ErrorHandling.LogException(ex);
        }
    }

    protected override void OnButtonReleaseEvent(object sender, Gtk.ButtonReleaseEventArgs args)
    {
        try
        {
            if (EventsAllowed && Sensitive && Visible && args.Event.Button == 1 && args.Event.Type == Gdk.EventType.ButtonRelease)
            {
                if (EventsAllocation.Contains(args.Event.X, args.Event.Y))
                {
                    SetHoverState(false);
                    args.RetVal = true;
                    QueueDrawIdle();
                }
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);
        }
    }

    void FireSelect()
    {
        SelectChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SetUsers(List<User> users, long? selectedUserId)
    {
        _users = users;
        // SelectUser also clears the cached picture, so the selection is drawn fresh from the new
        // list.
        SelectUser(selectedUserId);
    }

    /// <summary>Shows the user with the id as the selected one, with that user's picture.</summary>
    public void SelectUser(long? userId)
    {
        _selectedUserId = userId;
        // Clearing _image makes the next OnDraw load this user's picture from the cache.
        _image = null;
        QueueDrawIdle();
    }

    public User GetSelectedUser()
    {
        // Returns null when no list is set or no user has the selected id, including when the id
        // is null.
        return _users?.FirstOrDefault(o => o.Id == _selectedUserId);
    }
}
