/*
 * Shows an undecorated top-level window whose content sits in a central Alignment, ringed by
 * twelve thin event-box handles used to resize it with the mouse. Entering any handle records the
 * pointer position and the window's position and size. Motion over a handle then computes a new
 * size, and for left or top edges a new position, from the pointer's offset against that record.
 * Moving the window as well as resizing it keeps the opposite edge fixed. Cursors are assigned
 * once the window is mapped, and handle colours are set whenever the style changes. Every handle
 * also writes its raw events to the console.
 */
using System;
using Gdk;
using Gtk;
using MonoDevelop.Components;

internal class ResizeFrameWindow : Gtk.Window
{
    /// <summary>
    /// Callers reach this through GetContentAlignment and place the window's content inside it.
    /// </summary>
    private readonly Alignment contentAlignment;

    private readonly EventBox topLeftHandle;
    private readonly EventBox topHandle;
    private readonly EventBox topRightHandle;
    private readonly EventBox leftTopHandle;
    private readonly EventBox leftHandle;
    private readonly EventBox leftBottomHandle;
    private readonly EventBox rightTopHandle;
    private readonly EventBox rightHandle;
    private readonly EventBox rightBottomHandle;
    private readonly EventBox bottomLeftHandle;
    private readonly EventBox bottomHandle;
    private readonly EventBox bottomRightHandle;
    
    public
        ResizeFrameWindow() : base(Gtk.WindowType.Toplevel)
    {
        CanFocus = true;
        Decorated = false;
        HasFrame = false;
        // With no decoration and no frame, the handles built below are the only way to resize the
        // window.
        TypeHint = WindowTypeHint.PopupMenu;
        
        {
            // The top row is 3 pixels high. Its 15-pixel corner pieces stay fixed while the middle
            // piece expands to fill the width.
            var topRow = new HBox {HeightRequest = 3};

            {
                topLeftHandle = new EventBox {WidthRequest = 15};
                topLeftHandle.MotionNotifyEvent += OnTopLeftMotion;
                topLeftHandle.EnterNotifyEvent += OnHandleEnter;
                // The WidgetEvent handler only logs events; resizing is driven by the motion and
                // enter handlers.
                topLeftHandle.WidgetEvent += OnHandleEvent;
                topRow.PackStart(topLeftHandle, false, true, 0);

                topHandle = new EventBox();
                topHandle.MotionNotifyEvent += OnTopMotion;
                topHandle.EnterNotifyEvent += OnHandleEnter;
                topHandle.WidgetEvent += OnHandleEvent;
                topRow.PackStart(topHandle, true, true, 0);

                topRightHandle = new EventBox {WidthRequest = 15};
                topRightHandle.MotionNotifyEvent += OnTopRightMotion;
                topRightHandle.EnterNotifyEvent += OnHandleEnter;
                topRightHandle.WidgetEvent += OnHandleEvent;
                topRow.PackStart(topRightHandle, false, true, 0);
            }

            var layout = new VBox();

            {
                layout.PackStart(topRow, false, true, 0);
            }
            
            // The left column is 3 pixels wide. Its 15-pixel end pieces reuse the corner handlers,
            // so the corner areas react the same whether grabbed from the row or from the column.
            var leftColumn = new VBox {WidthRequest = 3};

            {
                leftTopHandle = new EventBox {HeightRequest = 15};
                leftTopHandle.MotionNotifyEvent += OnTopLeftMotion;
                leftTopHandle.EnterNotifyEvent += OnHandleEnter;
                leftTopHandle.WidgetEvent += OnHandleEvent;
                leftColumn.PackStart(leftTopHandle, false, true, 0);

                leftHandle = new EventBox();
                // The left edge is handled by an inline lambda. Width grows as the pointer moves
                // left, and the window shifts by the same amount, which keeps the right edge
                // still. For example, starting at X 100 with width 300, moving the pointer from
                // 100 to 90 gives width 310 at X 90.
                leftHandle.MotionNotifyEvent += (sender, args) =>
                {
                    Display.Default.GetPointer(out var x, out var y);
                    Resize(windowStart.Width + pointerStart.X - x, windowStart.Height);
                    Move(windowStart.X + x - pointerStart.X, windowStart.Y);
                    QueueDraw();
                };
                leftHandle.EnterNotifyEvent += OnHandleEnter;
                leftHandle.WidgetEvent += OnHandleEvent;
                leftColumn.PackStart(leftHandle, true, true, 0);

                leftBottomHandle = new EventBox {HeightRequest = 15};
                leftBottomHandle.MotionNotifyEvent += OnBottomLeftMotion;
                leftBottomHandle.EnterNotifyEvent += OnHandleEnter;
                leftBottomHandle.WidgetEvent += OnHandleEvent;
                leftColumn.PackStart(leftBottomHandle, false, true, 0);
            }
            
            var middleRow = new HBox();

            {
                middleRow.PackStart(leftColumn, false, true, 0);

                // With both scales set to 1, the Alignment stretches its child to fill the whole
                // middle cell.
                contentAlignment = new Alignment(1, 1, 1, 1);
                middleRow.PackStart(contentAlignment, true, true, 0);

                var rightColumn = new VBox {WidthRequest = 3};

                {
                    rightTopHandle = new EventBox {HeightRequest = 15};
                    rightTopHandle.MotionNotifyEvent += OnTopRightMotion;
                    rightTopHandle.EnterNotifyEvent += OnHandleEnter;
                    rightTopHandle.WidgetEvent += OnHandleEvent;
                    rightColumn.PackStart(rightTopHandle, false, true, 0);

                    rightHandle = new EventBox();
                    rightHandle.MotionNotifyEvent += OnRightMotion;
                    rightHandle.EnterNotifyEvent += OnHandleEnter;
                    rightHandle.WidgetEvent += OnHandleEvent;
                    rightColumn.PackStart(rightHandle, true, true, 0);

                    rightBottomHandle = new EventBox {HeightRequest = 15, AboveChild = true};
                    rightBottomHandle.MotionNotifyEvent += OnBottomRightMotion;
                    rightBottomHandle.EnterNotifyEvent += OnHandleEnter;
                    rightBottomHandle.WidgetEvent += OnHandleEvent;
                    rightColumn.PackStart(rightBottomHandle, false, true, 0);
                }
                middleRow.PackStart(rightColumn, false, true, 0);
            }
            layout.PackStart(middleRow, true, true, 0);

            var bottomRow = new HBox {HeightRequest = 3};

            {
                bottomLeftHandle = new EventBox {WidthRequest = 15};
                bottomLeftHandle.MotionNotifyEvent += OnBottomLeftMotion;
                bottomLeftHandle.EnterNotifyEvent += OnHandleEnter;
                bottomLeftHandle.WidgetEvent += OnHandleEvent;
                bottomRow.PackStart(bottomLeftHandle, false, true, 0);

                bottomHandle = new EventBox();
                bottomHandle.MotionNotifyEvent += OnBottomMotion;
                bottomHandle.EnterNotifyEvent += OnHandleEnter;
                bottomHandle.WidgetEvent += OnHandleEvent;
                bottomRow.PackStart(bottomHandle, true, true, 0);

                bottomRightHandle = new EventBox {WidthRequest = 15, AboveChild = true};
                bottomRightHandle.MotionNotifyEvent += OnBottomRightMotion;
                bottomRightHandle.EnterNotifyEvent += OnHandleEnter;
                bottomRightHandle.WidgetEvent += OnHandleEvent;
                bottomRow.PackStart(bottomRightHandle, false, true, 0);
            }
            
            layout.PackStart(bottomRow, false, true, 0);

            // ShowAll is applied to the layout only, so the window itself still needs showing by
            // its owner.
            layout.ShowAll();
            Add(layout);
        }
    }

    /// <summary>
    /// These cursors are static and shared by every instance; OnMapped assigns them.
    /// </summary>
    private static readonly Cursor horizontalCursor = new Cursor(CursorType.SbHDoubleArrow);
    private static readonly Cursor verticalCursor = new Cursor(CursorType.SbVDoubleArrow);
    private static readonly Cursor topLeftCursor = new Cursor(CursorType.TopLeftCorner);
    private static readonly Cursor topRightCursor = new Cursor(CursorType.TopRightCorner);
    private static readonly Cursor bottomLeftCursor = new Cursor(CursorType.BottomLeftCorner);
    private static readonly Cursor bottomRightCursor = new Cursor(CursorType.BottomRightCorner);

    /// <summary>
    /// OnHandleEnter fills these, and every motion handler reads them; each drag is measured from
    /// the state at the moment the pointer entered a handle.
    /// </summary>
    private Point pointerStart;
    private Rectangle windowStart;
    
    public Alignment
        GetContentAlignment()
    {
        return contentAlignment;
    }

    private void
        OnHandleEvent(object sender, WidgetEventArgs args)
    {
        // Crossing events log their coordinates, type, mode and state. Any other event logs its
        // type and the event object. The format strings come from StringResolver by key.
        switch (args.Event)
        {
            case EventCrossing crossing:
                Console.WriteLine(StringResolver.Lookup(1335494211), crossing.X, crossing.Y, crossing.XRoot, crossing.YRoot, crossing.Type, crossing.Mode, crossing.State);
                break;
            default:
                Console.WriteLine(StringResolver.Lookup(1335494291), args.Event.Type, args.Event);
                break;
        }
    }

    private void
        OnTopLeftMotion(object sender, MotionNotifyEventArgs args)
    {
        // GetPointer gives root-window coordinates, which match the window position that
        // OnHandleEnter read with GetPosition.
        Display.Default.GetPointer(out var x, out var y);

        // Both size values grow by how far the pointer moved left and up, and the window moves by
        // the same amounts. Together these keep the bottom-right corner in place.
        Resize(this.windowStart.Width + this.pointerStart.X - x, this.windowStart.Height + this.pointerStart.Y - y);
        Move(this.windowStart.X + x - this.pointerStart.X, this.windowStart.Y + y - this.pointerStart.Y);
        QueueDraw();
    }

    private void
        OnTopMotion(object sender, MotionNotifyEventArgs args)
    {
        Display.Default.GetPointer(out var x, out var y);

        // Only the height changes; moving up by 10 adds 10 to the height and lowers Y by 10.
        Resize(windowStart.Width, windowStart.Height + pointerStart.Y - y);
        Move(windowStart.X, windowStart.Y + y - pointerStart.Y);
        QueueDraw();
    }

    private void
        OnTopRightMotion(object sender, MotionNotifyEventArgs args)
    {
        Display.Default.GetPointer(out var x, out var y);

        // Width follows rightward movement and height follows upward movement. Only Y shifts, so
        // the left and bottom edges stay put.
        Resize(windowStart.Width + x - pointerStart.X, windowStart.Height + pointerStart.Y - y);
        Move(windowStart.X, windowStart.Y + y - pointerStart.Y);
        QueueDraw();
    }

    private void
        OnRightMotion(object sender, MotionNotifyEventArgs args)
    {
        Display.Default.GetPointer(out var x, out var y);

        // No Move is needed, because growing to the right leaves the left edge where it is.
        Resize(windowStart.Width + x - pointerStart.X, windowStart.Height);
        QueueDraw();
    }

    private void
        OnBottomLeftMotion(object sender, MotionNotifyEventArgs args)
    {
        Display.Default.GetPointer(out var x, out var y);

        // This mirrors the top-right case: width grows leftward with a matching X shift, and
        // height grows downward with no Y shift.
        Resize(windowStart.Width + pointerStart.X - x, windowStart.Height + y - pointerStart.Y);
        Move(windowStart.X + x - pointerStart.X, windowStart.Y);
        QueueDraw();
    }

    private void
        OnBottomMotion(object sender, MotionNotifyEventArgs args)
    {
        Display.Default.GetPointer(out var x, out var y);

        // Only the height changes, and the top edge stays where it is.
        Resize(windowStart.Width, windowStart.Height + y - pointerStart.Y);
        QueueDraw();
    }

    private void
        OnBottomRightMotion(object sender, MotionNotifyEventArgs args)
    {
        Display.Default.GetPointer(out var x, out var y);
        // For example, a 300x200 window with the pointer moved by (+20, +10) becomes 320x210.
        var width = windowStart.Width + x - pointerStart.X;
        var height = windowStart.Height + y - pointerStart.Y;

        Console.WriteLine(StringResolver.Lookup(1335494383), width, height);

        Resize(width, height);
        QueueDraw();
    }

    private void
        OnHandleEnter(object sender, EnterNotifyEventArgs args)
    {
        // Taking the snapshot on enter means the next motion on this handle is measured from the
        // point where the pointer crossed into it.
        Display.Default.GetPointer(out var x, out var y);
        pointerStart.X = x;
        pointerStart.Y = y;
        // The x and y variables are reused, first for the window position and then for its size.
        GetPosition(out x, out y);
        windowStart.X = x;
        windowStart.Y = y;
        GetSize(out x, out y);
        windowStart.Width = x;
        windowStart.Height = y;
    }

    protected override void OnMapped()
    {
        base.OnMapped();
        // A handle's GdkWindow exists only after realization, so cursors are set here after
        // base.OnMapped. The corner pieces in the rows and the columns share the same corner
        // cursors.
        topLeftHandle.GdkWindow.Cursor = topLeftCursor;
        topHandle.GdkWindow.Cursor = verticalCursor;
        topRightHandle.GdkWindow.Cursor = topRightCursor;
        leftTopHandle.GdkWindow.Cursor = topLeftCursor;
        leftHandle.GdkWindow.Cursor = horizontalCursor;
        leftBottomHandle.GdkWindow.Cursor = bottomLeftCursor;
        rightTopHandle.GdkWindow.Cursor = topRightCursor;
        rightHandle.GdkWindow.Cursor = horizontalCursor;
        rightBottomHandle.GdkWindow.Cursor = bottomRightCursor;
        bottomLeftHandle.GdkWindow.Cursor = bottomLeftCursor;
        bottomHandle.GdkWindow.Cursor = verticalCursor;
        bottomRightHandle.GdkWindow.Cursor = bottomRightCursor;
    }

    protected override void OnStyleSet(Style previousStyle)
    {
        base.OnStyleSet(previousStyle);

        // Handles take the background colour at 80% lightness; for example, L 0.9 becomes 0.72.
        var color = (HslColor)Style.Background(StateType.Normal);

        color.L *= 0.8;
        
        // ModifyBg gives each event box a visible fill, which shows up as the dark frame around
        // the content.
        topLeftHandle.ModifyBg(StateType.Normal, color);
        topHandle.ModifyBg(StateType.Normal, color);
        topRightHandle.ModifyBg(StateType.Normal, color);
        leftTopHandle.ModifyBg(StateType.Normal, color);
        leftHandle.ModifyBg(StateType.Normal, color);
        leftBottomHandle.ModifyBg(StateType.Normal, color);
        rightTopHandle.ModifyBg(StateType.Normal, color);
        rightHandle.ModifyBg(StateType.Normal, color);
        rightBottomHandle.ModifyBg(StateType.Normal, color);
        bottomLeftHandle.ModifyBg(StateType.Normal, color);
        bottomHandle.ModifyBg(StateType.Normal, color);
        bottomRightHandle.ModifyBg(StateType.Normal, color);
    }
}
