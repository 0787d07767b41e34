/*
 * Shows a full-window overlay in which a user is picked from a grid of tiles paged by up and down
 * buttons. SetUsers fills the tile list and resets paging. RecalculateWindowSizes runs from OnDraw
 * whenever a recalculation is requested; it derives the panel, header, scroll column and tile
 * areas from the allocation and places only the tiles of the current page. OnDraw then paints the
 * dimmed backdrop, panel, header text, buttons and tiles. Pressing a tile or the close button
 * hides the dialog after a 300 ms timeout, and a tile first hands its id to the user selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Images;
using Warehouse.Widgets.CustomDraw.Themes;
using Geometry = Warehouse.Business.Geometry;

/// <summary>
/// Диалог для выбора пользователя.
/// </summary>
sealed class UserPagedLayoutDialog : LayoutDialogBase
{
    #region Поля

    /// <summary>
    /// Виджет выбора пользователя.
    /// </summary>
    private readonly UserSelectorWidget _userSelector;

    /// <summary>
    /// Расположение содержимого.
    /// </summary>
    private Geometry.RectangleI _contentArea;

    /// <summary>
    /// Расположение заголовка.
    /// </summary>
    private Geometry.RectangleI _centerArea;

    /// <summary>
    /// Расположение кнопок.
    /// </summary>
    private Geometry.RectangleI _buttonsArea;

    /// <summary>
    /// Расположение плиток пользователей.
    /// </summary>
    private Geometry.RectangleI _itemsArea;

    /// <summary>
    /// Строки на странице.
    /// </summary>
    private int _rows;

    /// <summary>
    /// Столбцы на странице.
    /// </summary>
    private int _columns;

    /// <summary>
    /// Максимальное количество кнопок на странице.
    /// </summary>
    private int _maxPageButtons;

    /// <summary>
    /// Номер верхней строки.
    /// </summary>
    private int _topRow;

    /// <summary>
    /// Кнопка закрытия.
    /// </summary>
    private readonly ImageButton _btnClose;

    /// <summary>
    /// Верхняя кнопка.
    /// </summary>
    private readonly ImageButton _btnUp;

    /// <summary>
    /// Нижняя кнопка.
    /// </summary>
    private readonly ImageButton _btnDown;

    /// <summary>
    /// Плитки пользователей.
    /// </summary>
    private readonly List<BookingTile> _buttons = new List<BookingTile>();

    /// <summary>
    /// Кэш измерений текста в пикселях для Pango.
    /// </summary>
    private readonly PangoTextSizeMeasurementCache _pangoTextSizeMeasurementCache = new PangoTextSizeMeasurementCache();

    /// <summary>
    /// Была ли уже достигнута отрисовка.
    /// </summary>
    private bool _alreadyRendered;

    #endregion

    #region Конструктор

    /// <summary>
    /// Creates the close, up and down buttons once; their positions are assigned later in
    /// RecalculateWindowSizes.
    /// </summary>
    public UserPagedLayoutDialog(LayoutBase parentLayout, UserSelectorWidget userSelector) : base(parentLayout)
    {
        _userSelector = userSelector;

        _btnClose = new ImageButton(this, ImageResources.Clear, ImageResources.Clear, Geometry.WidgetPosition.Single, CairoCorners.TopRight, 10)
        {
            Theme = ButtonThemeDialogImageButton.Instance
        }.OnPressed(OnCloseButtonPushed);

        _btnUp = new ImageButton(this, ImageResources.ArrowUp, ImageResources.ArrowUpDisabled, Geometry.WidgetPosition.Top, CairoCorners.TopLeft | CairoCorners.TopRight, 10)
        {
            Theme = ButtonThemeImageButton.Instance
        }.OnPressed(_ =>
        {
            // _topRow is used as the index of the first visible tile, so it moves by a whole row
            // of _columns tiles and is clamped at zero.
            _topRow = Math.Max(0, _topRow - _columns);
            QueueRecalculateWindowSizes();
            QueueDrawIdle();
        });

        _btnDown = new ImageButton(this, ImageResources.ArrowDown, ImageResources.ArrowDownDisabled, Geometry.WidgetPosition.Bottom, CairoCorners.BottomLeft | CairoCorners.BottomRight, 10)
        {
            Theme = ButtonThemeImageButton.Instance
        }.OnPressed(_ =>
        {
            // Clamped to ButtonsTopCountMax so the last page ends on the last row of tiles; the
            // queued layout pass then updates tile visibility and button sensitivity.
            _topRow = Math.Min(ButtonsTopCountMax(), _topRow + _columns);
            QueueRecalculateWindowSizes();
            QueueDrawIdle();
        });
    }

    #endregion

    #region Методы
    /// <summary>
    /// Верхнее максимальное количество.
    /// </summary>
    private int ButtonsTopCountMax()
    {
        // Rounds the tile count up to whole rows and subtracts one page: with 10 tiles, 3 columns
        // and 6 per page, (10 + 2) / 3 * 3 = 12, and 12 - 6 = 6, so the last page starts at tile
        // 6.
        return (_buttons.Count + _columns - 1) / _columns * _columns - _maxPageButtons;
    }

    protected override void RecalculateWindowSizes(CustomDrawContext context)
    {
        // Clears the request flag first, so OnDraw does not lay out again until another
        // recalculation is queued.
        recalculateWindowSizesRequested = false;
        var area = Allocation;
        var windowAlloc = ((Gdk.Rectangle) area).GetRectangleI();

        // Margins scale with the window below 1024x768 and stay at 60 and 145 pixels above it; for
        // example, an 800-pixel-wide window gets 800 * 60 / 1024 = 46.
        _contentArea = new Geometry.RectangleI(
            windowAlloc.Width > 1024 ? 60 : windowAlloc.Width * 60 / 1024,
            windowAlloc.Height > 768 ? 145 : windowAlloc.Height * 145 / 768,
            0, 0);
        // The same margin is left on both sides, which centres the panel in the window.
        _contentArea.Width = windowAlloc.Width - _contentArea.X * 2;
        _contentArea.Height = windowAlloc.Height - _contentArea.Y * 2;

        _centerArea = new Geometry.RectangleI(
            _contentArea.X,
            _contentArea.Y,
            _contentArea.Width,
            windowAlloc.Height > 768 ? 55 : windowAlloc.Height * 55 / 768);

        // The close button is a square as tall as the header, placed at the header's right end.
        _btnClose.Allocation = new Geometry.RectangleD(_centerArea.X + _centerArea.Width - _centerArea.Height, _centerArea.Y, _centerArea.Height, _centerArea.Height);

        // A 75-pixel column at the right of the panel holds the scroll buttons; it starts 25 below
        // the header and is 50 shorter than the space under it.
        _buttonsArea = new Geometry.RectangleI(
                _contentArea.X + _contentArea.Width - 50 - 25,
                _contentArea.Y + _centerArea.Height + 25,
                50 + 25,
                _contentArea.Height - _centerArea.Height - 50);

        _itemsArea = new Geometry.RectangleI(
                _contentArea.X,
                _contentArea.Y + _centerArea.Height,
                _contentArea.Width - 50 - 25,
                _contentArea.Height - _centerArea.Height);

        // Each tile slot is counted as 155 by 195 pixels after 25 pixels of leading padding; an
        // items area 900 wide gives (900 - 25) / 155 = 5 columns.
        _columns = (_itemsArea.Width - 25) / 155;
        _rows = (_itemsArea.Height - 25) / 195;
        _maxPageButtons = _columns * _rows;

        // With no room for even one tile, all tiles are hidden and layout stops, which also keeps
        // the later divisions by _columns and _rows from running with zero.
        if (_maxPageButtons == 0)
        {
            foreach (var itemButton in _buttons)
                itemButton.Visible = false;

            return;
        }

        // Если все кнопки помещаются на одной странице, то скрываем панель с кнопками прокрутки
        if (_maxPageButtons >= _buttons.Count)
        {
            // The scroll column is given back to the tiles; _columns and _rows keep the values
            // computed from the narrower area.
            _buttonsArea = Geometry.RectangleI.Empty;
            _itemsArea = new Geometry.RectangleI(
                _contentArea.X,
                _contentArea.Y + _centerArea.Height,
                _contentArea.Width,
                _contentArea.Height - _centerArea.Height);

            _btnUp.Visible = false;
            _btnDown.Visible = false;
        }
        else
        {
            _btnUp.Visible = true;
            _btnUp.Allocation = new Geometry.RectangleD(
                _buttonsArea.X,
                _buttonsArea.Y,
                50,
                _buttonsArea.Height / 2);
            // Up is enabled only when the first visible tile is not tile 0.
            _btnUp.Sensitive = _topRow > 0;

            _btnDown.Visible = true;
            _btnDown.Allocation = new Geometry.RectangleD(
                _buttonsArea.X,
                _buttonsArea.Y + _buttonsArea.Height / 2,
                50,
                _buttonsArea.Height / 2);
            // Down is enabled only while the page has not reached the last start index.
            _btnDown.Sensitive = _topRow < ButtonsTopCountMax();
        }

        // Узнаем самые удобные размеры для главных кнопок, с учётом отступов между ними.
        int buttonW = (_itemsArea.Width - ((_columns + 1) * 25)) / _columns;
        int buttonH = (_itemsArea.Height - ((_rows + 1) * 25)) / _rows;

        // Ширина должна быть меньше высоты хотя бы на 40.
        if (buttonH - buttonW < 40)
            buttonW = buttonH - 40;

        // Размещаем главные кнопки
        for (int itemIndex = 0, topItemIndex = -1, row = 0, col = 0; itemIndex < _buttons.Count; itemIndex++)
        {
            var itemButton = _buttons[itemIndex];
            // topItemIndex is the tile's slot on the current page; tiles before _topRow or past
            // one full page are hidden.
            topItemIndex = itemIndex - _topRow;
            if (topItemIndex < 0 || topItemIndex >= _maxPageButtons)
            {
                itemButton.Visible = false;
                continue;
            }

            itemButton.Visible = true;
            // Slots fill row by row: with 5 columns, slot 7 lands in row 1, column 2.
            row = topItemIndex / _columns;
            col = topItemIndex % _columns;

            // Each slot adds a 25-pixel gap before itself; for column 2, X = _itemsArea.X + 25 + 2
            // * buttonW + 50.
            itemButton.Allocation = new Geometry.RectangleD
            {
                X = _itemsArea.X + 25 + (col * buttonW) + (col > 0 ? (col * 25) : 0),
                Y = _itemsArea.Y + 25 + (row * buttonH) + (row > 0 ? (row * 25) : 0),
                Width = buttonW,
                Height = buttonH,
            };
        }
    }

    public override void OnDraw(CustomDrawContext context)
    {
        if (!Visible)
            return;

        // Layout is recomputed lazily here, so tile and button allocations are current before any
        // of them draw.
        if (recalculateWindowSizesRequested)
            RecalculateWindowSizes(context);

        // Dims the whole allocation with 70% opaque black behind the panel.
        context.SetSourceRGBA(0, 0, 0, 0.7);
        context.Rectangle(Allocation);
        context.Fill();

        context.SetSourceRGB(38.0 / 255, 38.0 / 255, 38.0 / 255);
        context.RoundedRectangle(_contentArea.X, _contentArea.Y, _contentArea.Width, _contentArea.Height, 10.0, CairoCorners.All, false);
        context.Fill();

        context.SetSourceRGB(34.0 / 255, 34.0 / 255, 34.0 / 255);
        context.RoundedRectangle(_centerArea.X, _centerArea.Y, _centerArea.Width, _centerArea.Height, 10.0, CairoCorners.TopLeft | CairoCorners.TopRight, false);
        context.Fill();

        var headerPangoStyle = new PangoStyle { Text = Translator.GetString("Select a login") };
        // The header text is fitted to the header width less two header heights, which leaves room
        // for the close button, and to half the header height; the measured height then centres
        // the text vertically.
        var headerMeasure = _pangoTextSizeMeasurementCache.FitExactSizeMarkup(context.Layout, headerPangoStyle, _centerArea.Width - (_centerArea.Height * 2), _centerArea.Height / 2);

        context.Layout.Ellipsize = Pango.EllipsizeMode.End;
        context.Layout.Alignment = Pango.Alignment.Center;
        context.Layout.SetMarkup((string) headerPangoStyle);
        // The width is given in Pango units, so the centre alignment spans the full header width.
        context.Layout.Width = (int) (_centerArea.Width * Pango.Scale.PangoScale);

        context.SetSourceRGB(139.0 / 255, 139.0 / 255, 139.0 / 255);
        context.MoveTo(_centerArea.X, _centerArea.Y + ((_centerArea.Height - headerMeasure.Height) / 2));
        context.ShowLayout();

        _btnClose.OnDraw(context);
        _btnUp.OnDraw(context);
        _btnDown.OnDraw(context);

        foreach (var itemButton in _buttons)
            itemButton.OnDraw(context);

        // Marked after every full draw and reset when the dialog is hidden.
        _alreadyRendered = true;
    }

    protected override void OnVisibilityChanged(bool value)
    {
        base.OnVisibilityChanged(value);

        if (value)
            return;

        _alreadyRendered = false;
    }

    /// <summary>
    /// Replaces every tile and goes back to the first page; the new tiles get their positions from
    /// the next layout pass.
    /// </summary>
    public void SetUsers(List<User> entities)
    {
        _buttons.Clear();
        _topRow = 0;
        _buttons.AddRange(entities.Select(bc => new BookingTile(this, bc.Name, bc.Id).WithClickAction(UserTile_OnPressed)));
    }

    private void UserTile_OnPressed(BookingTile userTile)
    {
        // The id is read before the timeout, so the delayed callback selects the user of the tile
        // that was pressed.
        long userId = userTile.GetUserImageId();
        // After 300 ms the user is handed to the selector and the overlay is hidden.
        ComponentHelper.SafeTimeout(() =>
        {
            _userSelector.SelectUser(userId);
            Visible = false;
        }, 300);
    }

    /// <summary>
    /// The close button hides the overlay with the same 300 ms delay as a tile press.
    /// </summary>
    private void OnCloseButtonPushed(ImageButton _) => ComponentHelper.SafeTimeout(() => Visible = false, 300);

    #endregion
}
