/*
 * Shows a hand-drawn drop-down of suggestions under a text entry, taken from a list model of T
 * that is filtered by the entry text once typing pauses. Keys and mouse events move a selection
 * through the main rows. When the selected row carries an array of sub entries, the selection can
 * also move through a second column on the right half. Return, Tab or a left click commits the
 * choice: it either raises Selected or writes the value's text into the entry.
 * DelayedAnimatedFilter runs model.SetFilter under a lock and shows a loading animation through
 * GLib idle callbacks, and the model's Reset notification queues the redraw. OnExposeEvent first
 * resizes the popup to the rows it needs and returns, then paints on a later expose: rows with
 * matched words in bold, the sub column, and key/value lines for the selected sub entry, using row
 * heights measured once per entry font size.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Cairo;
using Gdk;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw.Animations;
using GLib;
using Context = Cairo.Context;
using Key = Gdk.Key;
using Rectangle = Gdk.Rectangle;
using PangoCairoHelper = Warehouse.Component.PangoCairoHelper;
using Window = Gtk.Window;

namespace Warehouse.Widgets.CustomDraw
{
    /// <summary>
    /// Popup state shared with the base class is selectedRow, selectedSubRow, inSubGrid, displayed
    /// and forceDisplay; -1 in either selection field means nothing is selected.
    /// </summary>
    public class TextEntryAutoComplete<T> : TextEntryAutoComplete
    {
        #region Global contants -----------------------------------------------------------------------------------------

        /// <summary>
        /// Measures markup for DrawRow and DrawExpandedInfo; several of those measurements leave
        /// their text in _pangoLayout, which is then drawn directly.
        /// </summary>
        private readonly PangoTextSizeMeasurementCache _textSizeMeasurementCache = new();
        /// <summary>
        /// For the main text and the image, a null or whitespace name means the item itself is
        /// used. For the sub entries, info text and expanded lines, it turns that feature off.
        /// </summary>
        private readonly string _mainEntityPropertyName;
        private readonly string _helperImagePropertyName;
        private readonly string _subEntitiesPropertyName;
        private readonly string _subEntityInfoPropertyName;
        private readonly string _expandedInfoPropertyName;
        /// <summary>Drawn at the right of a row that has sub entries, which Right opens.</summary>
        private const string EntryString = "›";

        #endregion

        #region DrawingContext ------------------------------------------------------------------------------------------

        /// <summary>
        /// Small-size style used to measure sub rows and as the template for expanded info lines;
        /// DrawExpandedInfo clones it, so this instance keeps its settings.
        /// </summary>
        private readonly PangoStyle _subEntityTextStyle;
        /// <summary>
        /// Held only around model.SetFilter in DelayedAnimatedFilter, so two delayed filter runs
        /// cannot call SetFilter at the same time.
        /// </summary>
        private readonly object _filterSyncObject = new();
        /// <summary>
        /// Plays the loading animation that OnExposeEvent paints while a filter is pending; it is
        /// given QueueDraw as its callback.
        /// </summary>
        private readonly Animator _animator;
        /// <summary>
        /// Restarted on each typed key, Backspace or stale expose; stopped by Escape and commits;
        /// disposed and nulled in Dispose.
        /// </summary>
        private DebounceHelper _debounceHelper;
        /// <summary>
        /// While true, OnExposeEvent paints only the animation. Set by expose when the filter is
        /// stale and by StartAnimProc; cleared by the idle callback queued after SetFilter.
        /// </summary>
        private bool _animationIsStarting;
        /// <summary>
        /// Created anew on each expose and disposed on every return path of OnExposeEvent; the
        /// drawing helpers all paint through it.
        /// </summary>
        private Context _mainContext;
        /// <summary>
        /// Created lazily on the first full draw and reused afterwards. Its alignment and width are
        /// changed per draw, so each helper sets the alignment it needs.
        /// </summary>
        private Pango.Layout _pangoLayout;
        /// <summary>
        /// Font size DrawRow last saw on the entry; a change forces the row height to be measured
        /// again.
        /// </summary>
        private float? _lastCheckedEntryFontSize;
        /// <summary>
        /// Row-height cache flags; the values are only measured once _pangoLayout exists.
        /// </summary>
        private bool _renewComponentSizes = true;
        private int _itemHeight;
        private bool _renewSubItemSizes = true;
        private int _subItemSize;

        #endregion

        /// <summary>
        /// A row shows a model item, or its <paramref name="mainEntityPropertyName"/> property, with
        /// the picture in <paramref name="helperImagePropertyName"/>; the array in
        /// <paramref name="subEntitiesPropertyName"/> holds the sub entries that Right opens, each
        /// with the info text of <paramref name="subEntityInfoPropertyName"/> and the key/value
        /// lines of <paramref name="expandedInfoPropertyName"/>. The model is filtered once typing
        /// pauses for 300 ms.
        /// </summary>
        public TextEntryAutoComplete(string mainEntityPropertyName = null, string helperImagePropertyName = null, string subEntitiesPropertyName = null, string subEntityInfoPropertyName = null, string expandedInfoPropertyName = null)
        {
            _mainEntityPropertyName = mainEntityPropertyName;
            _helperImagePropertyName = helperImagePropertyName;
            _subEntitiesPropertyName = subEntitiesPropertyName;
            _subEntityInfoPropertyName = subEntityInfoPropertyName;
            _expandedInfoPropertyName = expandedInfoPropertyName;
            _subEntityTextStyle = new PangoStyle { Size = PangoStyle.TextSize.Small };
            _animator = new Animator(QueueDraw);
            _debounceHelper = new DebounceHelper(DelayedAnimatedFilter, 300);
            // Default of 10 main rows, which gives MaxSubSuggestions a value of 5.
            _maxSuggestions = 10;
        }

        #region SourceModel ---------------------------------------------------------------------------------------------

        private IManageableListModel<T> _sourceModel;
        private int _maxSuggestions;

        /// <summary>
        /// Called on every SourceModel read, so a host can hand out a new model at any time; the
        /// getter swaps the ListChanged subscription when the instance changes.
        /// </summary>
        public Func<IManageableListModel<T>> OnModelRequested;
        public IManageableListModel<T> SourceModel
        {
            get
            {
                // Read once into a local so the null check and the call use the same delegate.
                var getter = OnModelRequested;
                if (getter != null)
                {
                    var model = getter();
                    // Compared by reference, so only a different instance re-subscribes. A null
                    // result also detaches the old model, and callers then see null.
                    if (!ReferenceEquals(_sourceModel, model))
                        SourceModel = model;
                }

                return _sourceModel;
            }
            set
            {
                // Unsubscribes before replacing, so a Reset from the old model no longer queues
                // redraws here.
                if (_sourceModel != null)
                    _sourceModel.ListChanged -= SourceModel_ListChanged;
                _sourceModel = value;
                if (_sourceModel != null)
                    _sourceModel.ListChanged += SourceModel_ListChanged;
            }
        }

        /// <summary>
        /// Caps the main rows. The popup is this many rows tall whenever the sub column is shown or
        /// the loading animation runs.
        /// </summary>
        public int MaxSuggestions
        {
            get { return _maxSuggestions; }
            set { _maxSuggestions = value; }
        }

        /// <summary>
        /// Integer half of MaxSuggestions: 10 gives 5 and 7 gives 3, so the sub rows fit in the top
        /// half of a full-height popup.
        /// </summary>
        public int MaxSubSuggestions
        {
            get { return _maxSuggestions / 2; }
        }

        #endregion

        #region Colors --------------------------------------------------------------------------------------------------
        /// <summary>
        /// A BorderWidth of 0 or less turns off the border and both divider lines.
        /// </summary>
        public Cairo.Color BgColor { get; set; }
        public Cairo.Color FgColor { get; set; }
        public Cairo.Color BgSelectionColor { get; set; }
        public Cairo.Color FgSelectionColor { get; set; }
        public double BorderWidth { get; set; }
        public Cairo.Color BorderColor { get; set; }
        #endregion

        #region Private methods -----------------------------------------------------------------------------------------
        /// <summary>
        /// Row height is the pixel height of a fixed sample string at the entry's last font size,
        /// plus 8 px of padding. It is cached until DrawRow sees the font size change. Before
        /// _pangoLayout exists it returns the stored value, which is 0 at start.
        /// </summary>
        private int CalculateComponentHeights()
        {
            if (_renewComponentSizes && _pangoLayout != null)
            {
                // calculate main suggestion item size
                if (entry?.LastFontSize != null)
                    _pangoLayout.SetMarkup((string)new PangoStyle{Text="<ང>", ExactSize = entry.LastFontSize});
                else
                    _pangoLayout.SetText("<ང>");
                // Example: a sample 18 px high gives 26 px rows.
                _pangoLayout.GetPixelSize(out _, out _itemHeight);
                _itemHeight += 8;
                
                _renewComponentSizes = false;
            }
            return _itemHeight;
        }

        /// <summary>
        /// Sub row height is the sample string in the small style plus 2 px. Only this method
        /// clears _renewSubItemSizes, so the value is measured once.
        /// </summary>
        private int GetSubSuggestionComponentSize()
        {
            if (_renewSubItemSizes && _pangoLayout != null)
            {
                // calculate subcell suggestion item size
                _pangoLayout.SetMarkup(_subEntityTextStyle.GetMarkup("<ང>"));
                _pangoLayout.GetPixelSize(out _, out _subItemSize);
                _subItemSize += 2;
                _renewSubItemSizes = false;
            }
            return _subItemSize;
        }

        /// <summary>
        /// Returns true when the key is consumed. When fromEntry is false the key did not reach the
        /// entry, so Backspace and printable characters edit entry.Text here.
        /// </summary>
        protected override bool HandleKeyPress(Key gdkKey, bool fromEntry)
        {
            T[] subCell;
            var model = SourceModel;
            if (model == null || entry == null)
                return false;

            // Runs for every key once a model and entry exist, even for keys that end up returning
            // false.
            PositionWindow();
            switch (gdkKey)
            {
                case Key.Up:
                case Key.KP_Up:
                    // Arrow keys are ignored while the popup is hidden, so the entry keeps its
                    // normal caret behaviour.
                    if (!Visible) return false;
                    if (inSubGrid)
                    {
                        if (selectedSubRow > 0)
                            selectedSubRow--;
                        else
                        {
                            // Up from the first sub row wraps to the last visible one: with 8 sub
                            // entries and 5 allowed it jumps from 0 to 4.
                            subCell = GetClosestPropertyContent(model);
                            selectedSubRow = Math.Min((subCell?.Length ?? 0), MaxSubSuggestions) - 1;
                        }
                    }
                    else
                    {
                        // Main rows do not wrap upward; Up stops at -1, which leaves no row
                        // selected.
                        if (selectedRow > -1)
                            selectedRow--;
                    }
                    QueueDraw();
                    return true;
                case Key.Down:
                case Key.KP_Down:
                    if (!Visible) return false;
                    if (inSubGrid)
                    {
                        subCell = GetClosestPropertyContent(model);
                        // Down wraps to 0 after the last sub row that is both present and within
                        // MaxSubSuggestions.
                        if (subCell != null && selectedSubRow < (subCell.Length - 1) && selectedSubRow < MaxSubSuggestions - 1)
                            selectedSubRow++;
                        else
                            selectedSubRow = 0;
                    }
                    else
                    {
                        // Example: with 3 matches, Down from row 2 goes to 0; with 20 matches and
                        // a limit of 10, Down from row 9 goes to 0.
                        if (selectedRow < model.Count - 1 && selectedRow < _maxSuggestions - 1)
                            selectedRow++;
                        else
                            selectedRow = 0;
                    }
                    QueueDraw();
                    return true;
                case Key.Right:
                case Key.KP_Right:
                    if (!Visible) return false;
                    if (inSubGrid)
                        return false;

                    // Right opens the sub column only if the selected main row has a non-empty sub
                    // array; the first sub row is selected. Otherwise the key passes on.
                    subCell = GetClosestPropertyContent(model);
                    if (subCell is { Length: > 0 })
                    {
                        selectedSubRow = 0;
                        inSubGrid = true;
                        QueueDraw();
                        return true;
                    }

                    return false;
                case Key.Left:
                case Key.KP_Left:
                    if (!Visible) return false;
                    if (!inSubGrid)
                        return false;
                    // Left leaves the sub column and clears its selection; the main selection is
                    // kept.
                    selectedSubRow = -1;
                    inSubGrid = false;
                    QueueDraw();
                    return true;
                case Key.BackSpace:
                    // Backspace clears forceDisplay. The list then re-filters if the text is still
                    // at least minimalSearchLength long, and hides otherwise. It is never
                    // consumed.
                    forceDisplay = false;
                    if (!fromEntry)
                    {
                        var entryLength = entry.Text.Length;
                        if (entryLength > 0)
                            entry.Text = entry.Text.Substring(0, entryLength - 1);
                    }
                    if (entry.Text.Length >= minimalSearchLength)
                        _debounceHelper.Signal();
                    else
                        OnHide();
                    return false;
                case Key.Escape:
                    // Stopping the debouncer first keeps a pending filter from reopening the list
                    // after it is hidden.
                    _debounceHelper.Stop();
                    OnHide();
                    return true;
                case Key.Tab:
                case Key.Return:
                case Key.KP_Enter:
                    // Stops a pending filter before committing, so the list does not come back
                    // after the choice is made.
                    _debounceHelper.Stop();
                    if (Visible)
                    {
                        if (inSubGrid)
                        {
                            subCell = GetClosestPropertyContent(model);
                            if (selectedSubRow >= 0 && selectedSubRow < subCell.Length)
                            {
                                try
                                {
                                    // With no Selected handler, the sub entry's ToString goes into
                                    // the entry. With a handler, the handler gets the entity and
                                    // the entry text is not changed here.
                                    var onSelected = Selected;
                                    if (onSelected == null)
                                        entry.Text = (subCell[selectedSubRow])?.ToString() ?? string.Empty;
                                    else
                                        onSelected(this, new()
                                        {
                                            SelectedEntity = subCell[selectedSubRow]
                                        });
                                }
                                catch (ArgumentOutOfRangeException){ }
                                catch(DbConnectionLostException){ }

                                OnHide();

                                return true;
                            }
                        }
                        else
                        {
                            if (selectedRow >= 0 && selectedRow < model.Count)
                            {
                                try
                                {
                                    var onSelected = Selected;
                                    if (onSelected == null)
                                    {
                                        // Uses the main property's value when a property name is
                                        // set, else the row item itself.
                                        var valueToEnterInCells =
                                            string.IsNullOrWhiteSpace(_mainEntityPropertyName) ? model[selectedRow] : model[selectedRow, _mainEntityPropertyName]; 
                                        entry.Text = (valueToEnterInCells)?.ToString() ?? string.Empty;
                                    }
                                    else
                                        onSelected(this, new()
                                        {
                                            SelectedEntity = model[selectedRow]
                                        });
                                }
                                catch (ArgumentOutOfRangeException){ }
                                catch(DbConnectionLostException){ }

                                OnHide();

                                return true;
                            }
                        }
                    }

                    // Reached when the popup is hidden or nothing valid is selected. Tab returns
                    // false so focus still moves on, while Return and Enter are consumed.
                    OnHide();
                    return (gdkKey != Key.Tab);
                default:
                    // Turns the keyval into its Unicode character; 0 marks keys with no character,
                    // such as Shift or F1, which are left alone.
                    var c = (char)Keyval.ToUnicode((uint)gdkKey);
                    if (c != 0)
                    {
                        // The character is appended only when the key came from outside the entry,
                        // since the entry inserts its own keys.
                        if (!fromEntry)
                            entry.Text += c;
                        forceDisplay = false;
                        _debounceHelper.Signal();
                    }

                    return false;
            }
        }

        /// <summary>
        /// Hover follows the pointer, but only for events in the popup's own GdkWindow.
        /// </summary>
        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            if (evnt.Window.Handle == GdkWindow.Handle)
            {
                // Row index from the pointer height: with 26 px rows, y = 60 inside the popup
                // gives row 2.
                var row = ((int)evnt.Y - Allocation.Y) / CalculateComponentHeights();
                var model = SourceModel;
                var newSubSelect = false;
                var subCell = GetClosestPropertyContent(model);
                // The right half counts as the sub column only when the selected main row has sub
                // entries.
                if (subCell is { Length: > 0 })
                {
                    var x = (int) evnt.X - Allocation.X;
                    var width = Allocation.Width * 50 / 100;
                    if (x > width)
                        newSubSelect = true;
                }
                if (newSubSelect)
                {
                    // Moving into the sub column switches over even if the row is out of range;
                    // OnExposeEvent clamps selectedSubRow before painting.
                    if ((row != selectedSubRow && 0 <= row && row < subCell.Length) || !inSubGrid)
                    {
                        selectedSubRow = row;
                        inSubGrid = true;
                        QueueDraw();
                    }
                }
                else if ((row != selectedRow && 0 <= row && row < model.Count) || inSubGrid)
                {
                    selectedRow = row;
                    selectedSubRow = -1;
                    inSubGrid = false;
                    QueueDraw();
                }
            }

            return base.OnMotionNotifyEvent(evnt);
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            // For a click outside the popup, the show button's area and the click point are both
            // moved to screen coordinates by adding their window origins, because the two lie in
            // different windows. A click on that button closes the list and is consumed.
            if (evnt.Window.Handle != GdkWindow.Handle)
            {
                // clicked outside of widget
                if (ManualShowButton?.GdkWindow != null)
                {
                    ManualShowButton.GdkWindow.GetOrigin(out var x, out var y);
                    var suggestShowButtonaArea = ManualShowButton.Allocation;
                    suggestShowButtonaArea.Offset(x, y);
                        
                    evnt.Window.GetOrigin(out var globalX, out var globalY);
                    globalX += (int)evnt.X;
                    globalY += (int)evnt.Y;

                    if (suggestShowButtonaArea.Contains(globalX, globalY))
                    {
                        ManualHide();
                        return true;
                    }
                }
                return base.OnButtonPressEvent(evnt);
            }

            var y1 = (int)evnt.Y - Allocation.Y;
            // A click above the popup's top edge is passed on without changing the selection.
            if (y1 < 0) // user clicked outside on the top (inside usually leads to cut off suggestions which are rare but possible) 
                return base.OnButtonPressEvent(evnt);

            GrabFocus();
            var model = SourceModel;
            // The counts are capped the same way as in drawing, so a click maps to a drawn row.
            var modelCount = Math.Min(model.Count, _maxSuggestions);
            var subCellSuggestion = GetClosestPropertyContent(model);
            var subCellCount = Math.Min(subCellSuggestion?.Length ?? 0, MaxSubSuggestions);
            
            // determine click target if suggestions with subentries are visible
            if (subCellCount > 0)
            {
                // A click in the left half picks a main row and one in the right half picks a sub
                // row, but only while the sub column is shown.
                var x = (int) evnt.X - Allocation.X;
                var width = Allocation.Width * 50 / 100;
                if (x < width) // selection in main cell
                    selectedRow = Math.Min(y1 / CalculateComponentHeights(), modelCount);
                else
                    selectedSubRow = Math.Min(y1 / CalculateComponentHeights(), subCellCount - 1);
            }
            else // no sub cell
                selectedRow = Math.Min(y1 / CalculateComponentHeights(), modelCount);
            
            // A single left press on a shown list commits through the Tab path. Double-click
            // events are of another type and only redraw.
            if (displayed && evnt.Button == 1 && evnt.Type==EventType.ButtonPress)
            {
                HandleKeyPress(Key.Tab, true);
                return true;
            }

            QueueDraw();
            return base.OnButtonPressEvent(evnt);
        }

        /// <summary>
        /// Called by the debouncer, and all its GTK work is queued through Idle.Add. If the model
        /// already holds the entry text, it only shows the list.
        /// </summary>
        private void DelayedAnimatedFilter()
        {
            var model = SourceModel;
            if (model.Filter != entry.Text)
            {
                try
                {
                    // The start callback is queued before SetFilter blocks, and the stop callback
                    // is queued after it in finally. So the animation also ends if SetFilter
                    // throws.
                    Idle.Add(StartAnimProc);
                    lock (_filterSyncObject)
                        model.SetFilter(entry.Text);
                }
                finally
                {
                    Idle.Add(delegate
                    {
                        _animationIsStarting = false;
                        _animator.ShutdownAnimation();
                        return false;
                    });
                }
            }
            else
                Idle.Add(ShowProc);
        }

        /// <summary>
        /// Only a Reset redraws; other list change types are ignored.
        /// </summary>
        private void SourceModel_ListChanged(object sender, ListChangedEventArgs e)
        {
            // SetFilter raises this on the filter's pool thread, so the redraw goes to the GTK main loop
            if (e.ListChangedType == ListChangedType.Reset)
                Idle.Add(delegate
                {
                    QueueDraw();
                    return false;
                });
        }
        #endregion

        #region Overrides -----------------------------------------------------------------------------------------------
        /// <summary>
        /// Hides and returns early when there is nothing to show. A stale filter switches to the
        /// animation, a size mismatch resizes and waits for the next expose, and only then are rows
        /// painted.
        /// </summary>
        protected override bool OnExposeEvent(EventExpose evnt)
        {
            var text = entry.Text;
            var model = SourceModel;
            // Too little text hides the list unless forceDisplay is set, for example by a manual
            // show.
            if ((!forceDisplay && text.Length < minimalSearchLength) || model == null)
            {
                OnHide();
                return true; // stop event propagation as there is nothing to draw
            }

            // A forced show or a stale filter asks for a new filter and turns on the animation for
            // this and later exposes.
            if (forceDisplay || model.Filter != text)
            {
                _debounceHelper.Signal();
                _animationIsStarting = true;
            }

            _mainContext = Gdk.CairoHelper.Create(evnt.Window);

            if (_animationIsStarting)
            {
                if (_animator.AnimationIsRunning)
                {
                    // During the animation the popup is MaxSuggestions rows tall and as wide as
                    // the entry; if it is not, it resizes and paints nothing now.
                    var sizeDec = _maxSuggestions * CalculateComponentHeights();
                    if (sizeDec != Allocation.Height || entry.Allocation.Width != Allocation.Width)
                    {
                        Resize((int)entry.Allocation.Width, sizeDec);
                        _mainContext.DisposeAll();
                        return true;
                    }
                    DrawSurroundingRectangle();
                    if (BorderWidth > 0.0)
                        DrawBorder();
                    _animator.RunAnimation(_mainContext, Allocation.GetRectangleD());
                }
                else
                    OnHide();
                _mainContext.DisposeAll();
                return true; // stop event propagation as we handle custom redering
            }
            
            // An empty result hides the list instead of drawing an empty box.
            if (model.Count == 0)
            {
                OnHide();
                return true; // stop event propagation as there is nothing to draw
            }

            // The layout is created from the first context that gets this far and reused in later
            // exposes.
            _pangoLayout ??= this.CreateLayout(_mainContext);
            
            var modelCount = Math.Min(model.Count, _maxSuggestions);
            // Keeps the selection in [-1, modelCount-1]: if a new filter shrinks the list from 10
            // to 3 rows while row 7 is selected, row 2 becomes selected.
            if (selectedRow < -1)
                selectedRow = -1;
            else if (selectedRow >= modelCount)
                selectedRow = modelCount - 1;

            var subCell = GetClosestPropertyContent(model);
            var subCellCount = Math.Min(subCell?.Length ?? 0, MaxSubSuggestions);
            // With a sub column the popup is full height, so the right side has room for sub rows
            // and expanded info. Example: 3 matches whose selected row has sub entries gives 10
            // rows; without sub entries it gives 3.
            var lines = (subCellCount == 0) ? modelCount : _maxSuggestions;
            var sizeReq = lines * CalculateComponentHeights();
            // After a resize this pass paints nothing; the next expose draws at the new size.
            if (sizeReq != Allocation.Height || entry.Allocation.Width != Allocation.Width)
            {
                Resize((int)entry.Allocation.Width, sizeReq);
                _mainContext.DisposeAll();
                return true;
            }

            if (selectedSubRow < -1)
                selectedSubRow = -1;
            else if (selectedSubRow >= subCellCount)
                selectedSubRow = subCellCount - 1;

            // Marks the list as drawn, which lets a click commit a row.
            displayed = true;

            DrawSurroundingRectangle();
            if (BorderWidth > 0.0)
            {
                DrawBorder();
                
                // Vertical divider at half width, inset 10 px at the top and bottom.
                if (subCellCount > 0) // draw middle row
                {
                    _mainContext.LineWidth = BorderWidth;
                    CairoExtensions.SetColor(_mainContext, BorderColor);
                    var x = Allocation.Width * 50 / 100 - BorderWidth;
                    _mainContext.MoveTo(x, Allocation.Y + 10);
                    _mainContext.LineTo(x, Allocation.Bottom - 10);
                    _mainContext.Stroke();
                }
            }
            
            // First row slot: the left half when a sub column is shown, else the full width; one
            // row high.
            var rectangleMain = new Rectangle
            {
                X = Allocation.X,
                Y = Allocation.Y,
                Width = subCellCount > 0 ? Allocation.Width * 50 / 100 : Allocation.Width,
                Height = CalculateComponentHeights()
            };

            for (int i = 0; i < modelCount; i++)
            {
                if (selectedRow == i)
                {
                    // Only a selected row on the popup's last line gets rounded bottom corners,
                    // matching the rounded background.
                    var corners = i == lines - 1 ? CairoCorners.BottomLeft | CairoCorners.BottomRight : CairoCorners.None;
                    _mainContext.SetColor(BgSelectionColor);
                    _mainContext.RoundedRectangle(rectangleMain.GetRectangleD(), 10, corners, false);
                    _mainContext.Fill();
                    _mainContext.LineWidth = 1.0;
                    _mainContext.SetColor(BgSelectionColor.ColorShade(0.85));
                    _mainContext.RoundedRectangle(rectangleMain.X+0.5, rectangleMain.Y+0.5, rectangleMain.Width - 1, rectangleMain.Height - 1, 10, corners, false);
                    _mainContext.Stroke();
                }

                // A failed read leaves the text null and the sub array empty, so the row is
                // skipped below.
                string rowText = null;
                Gtk.Image rowImage = null;
                var rowSubEntities = Array.Empty<T>();
                try
                {
                    var valueToCheckPatternAgainst =
                        string.IsNullOrWhiteSpace(_mainEntityPropertyName) ? model[i] : model[i, _mainEntityPropertyName]; 
                    rowText = valueToCheckPatternAgainst?.ToString() ?? string.Empty;
                    // The image is the property value, or the item itself, cast to Gtk.Image;
                    // anything else gives no icon.
                    rowImage = (string.IsNullOrWhiteSpace(_helperImagePropertyName) ? model[i] : model[i, _helperImagePropertyName]) as Gtk.Image;
                    // Only decides whether the row shows the arrow marker.
                    rowSubEntities = (string.IsNullOrWhiteSpace(_subEntitiesPropertyName) ? null : model[i, _subEntitiesPropertyName]) as T[];
                }
                catch (ArgumentOutOfRangeException){ }
                catch(DbConnectionLostException){ }
                
                // Rows with empty text are not drawn, but the slot still advances, so row
                // positions match the index math in the mouse handlers.
                if (!string.IsNullOrEmpty(rowText))
                    DrawRow(rowText, rowImage, rectangleMain, selectedRow == i ? StateType.Selected : StateType.Normal, rowSubEntities is { Length: > 0 }, null);
                rectangleMain.Y += rectangleMain.Height;
            }

            if (subCellCount > 0) // draw sub grid for current selected (suggestion) item
            {
                // The sub column starts at the left column's right edge and takes the remaining
                // width.
                rectangleMain = new Rectangle
                {
                    X = rectangleMain.Right,
                    Y = Allocation.Y,
                    Width = Allocation.Width - rectangleMain.Width,
                    Height = CalculateComponentHeights()
                };
                for (int i = 0; i < subCellCount; i++)
                {
                    if (selectedSubRow == i)
                    {
                        var corners = i == lines - 1 ? CairoCorners.BottomLeft | CairoCorners.BottomRight : CairoCorners.None;
                        _mainContext.SetColor(BgSelectionColor);
                        _mainContext.RoundedRectangle(rectangleMain.GetRectangleD(), 10, corners, false);
                        _mainContext.Fill();
                        _mainContext.LineWidth = 1.0;
                        _mainContext.SetColor(BgSelectionColor.ColorShade(0.85));
                        _mainContext.RoundedRectangle(rectangleMain.X + 0.5, rectangleMain.Y + 0.5, rectangleMain.Width - 1, rectangleMain.Height - 1, 10, corners, false);
                        _mainContext.Stroke();
                    }
                    
                    string subRowText = null;
                    Gtk.Image subRowImage = null;
                    string subRowInfo = null;
                    try
                    {
                        // Sub entries are read with GetPropertyValue on the item rather than
                        // through the model indexer.
                        var valueToCheckSubPatternAgainst =
                            string.IsNullOrWhiteSpace(_mainEntityPropertyName) ? subCell[i] : subCell[i]?.GetPropertyValue(_mainEntityPropertyName); 
                        subRowText = valueToCheckSubPatternAgainst?.ToString() ?? string.Empty;
                        subRowImage = (string.IsNullOrWhiteSpace(_helperImagePropertyName) ? subCell[i] : subCell[i]?.GetPropertyValue((_helperImagePropertyName))) as Gtk.Image;
                        // Info text is drawn right-aligned in a link colour. A missing or
                        // non-string value becomes empty and draws nothing.
                        subRowInfo = (string.IsNullOrWhiteSpace(_subEntityInfoPropertyName) ? null : subCell[i]?.GetPropertyValue(_subEntityInfoPropertyName)) as string;
                        if (subRowInfo == null)
                            subRowInfo = string.Empty;
                    }
                    catch (ArgumentOutOfRangeException){ }
                    catch(DbConnectionLostException){ }
                    if (!string.IsNullOrEmpty(subRowText))
                        DrawRow(subRowText, subRowImage, rectangleMain, selectedSubRow == i ? StateType.Selected : StateType.Normal, false, subRowInfo);
                    rectangleMain.Y += rectangleMain.Height;
                }

                // Sub rows are at most half of MaxSuggestions rows, so the lower half of the
                // full-height column holds the selected sub entry's key/value lines.
                if (selectedSubRow >= 0 && !string.IsNullOrWhiteSpace(_expandedInfoPropertyName)) // draw expanded description for currently selected item
                {
                    string[] expandedInfo = null;
                    try
                    {
                        // The array alternates key and value.
                        expandedInfo = subCell[selectedSubRow]?.GetPropertyValue(_expandedInfoPropertyName) as string[];
                    }
                    catch (ArgumentOutOfRangeException){ }
                    catch(DbConnectionLostException){ }

                    if (expandedInfo is { Length: > 0 }) 
                    {
                        if (BorderWidth > 0.0)
                        {
                            _mainContext.LineWidth = BorderWidth;
                            _mainContext.SetColor(BorderColor);
                            // Divider across the sub column at the popup's vertical middle.
                            _mainContext.MoveTo(rectangleMain.X + 10, (Allocation.Y + Allocation.Height / 2) - BorderWidth);
                            _mainContext.LineTo(rectangleMain.Right - 10, (Allocation.Y + Allocation.Height / 2) - BorderWidth);
                            _mainContext.Stroke();
                        }

                        // The lower half, minus 10 px margins top and bottom, gives how many
                        // key/value lines fit. The block is centred in it. Example: height 260
                        // gives area 110; 16 px lines fit 6; 6 strings use 3 lines; the first line
                        // is at top + 140 + (110 - 48) / 2 = top + 171.
                        var areaHeight = Allocation.Height / 2 - 20;
                        var maxColumns = areaHeight / GetSubSuggestionComponentSize();
                        var usedColumns = (int)Math.Ceiling(expandedInfo.Length / 2.0);
                        rectangleMain.Height = GetSubSuggestionComponentSize();
                        rectangleMain.Y = (Allocation.Y + Allocation.Height / 2) + 10;
                        rectangleMain.Y += (areaHeight - Math.Min(usedColumns, maxColumns) * rectangleMain.Height) / 2;
                        // Draws complete pairs only, up to the lines that fit; a trailing key
                        // without a value is not drawn.
                        for (int j = 0, outputCount = 0; (j < expandedInfo.Length - 1) && (outputCount < maxColumns); j += 2, outputCount++)
                        {
                            DrawExpandedInfo(expandedInfo[j], expandedInfo[j+1], rectangleMain);
                            rectangleMain.Y += rectangleMain.Height;
                        }
                    }
                }
            }

            _mainContext.DisposeAll();
            return true; // stop event propagation as this is handled entriely here
        }

        private void DrawSurroundingRectangle()
        {
            _mainContext.SetColor(BgColor);
            // Background over the whole popup, with only the bottom corners rounded so it joins
            // the entry above.
            _mainContext.RoundedRectangle(Allocation.GetRectangleD(), 10, CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
            _mainContext.Fill();
        }

        private void DrawBorder()
        {
            _mainContext.LineWidth = BorderWidth;
            _mainContext.SetColor(BorderColor);
            // Outline inset by BorderWidth on each side, with the bottom corners rounded like the
            // background.
            _mainContext.RoundedRectangle(Allocation.X + BorderWidth, Allocation.Y - BorderWidth, Allocation.Width - BorderWidth * 2, Allocation.Height, 10, CairoCorners.BottomLeft | CairoCorners.BottomRight, false);
            _mainContext.Stroke();
        }

        /// <summary>
        /// Draws one row: the line with each occurrence of the typed words in bold, an optional
        /// icon on the left, and optionally a right-aligned arrow or info text that narrows the
        /// space left for the main text.
        /// </summary>
        private void DrawRow(string line, Gtk.Image icon, Rectangle rectangle, StateType state, bool showEntry, string infoProperty)
        {
            // split input text into different search entries ignoring "" combinations
            var input = entry.Text.Trim().ToLowerInvariant();
            string[] inputEntries;
            // Input fully wrapped in quotes is split on ';' with '"' as the quote character, then
            // each piece on spaces.
            if (input.Length > 2 && input[0] == '"' && input[input.Length - 1] == '"')
            {
                inputEntries = input.QuotedSplit(';', '"').SelectMany(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            }
            else
            {
                // A lone leading or trailing quote is dropped, so a half-typed "abc is searched as
                // abc.
                if (input.Length > 1 && input[0] == '"')
                    input = input.Substring(1);
                else if (input.Length > 1 && input[input.Length - 1] == '"')
                    input = input.Substring(0, input.Length - 1);
                inputEntries = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
            
            // One flag per character of the line; overlapping matches of different words merge
            // into one bold span.
            var flags = new BitArray(line.Length);
            foreach (var ie in inputEntries)
                foreach (var i in line.AllIndexesOf(ie, true))
                    for (int j = i; j < i + ie.Length; j++)
                        flags[j] = true;
            var effectiveInput = new StringBuilder();
            {
                var selectedTextStyle = new PangoStyle { Bold = true };
                var anchorStart = -1;
                // Each unbroken run of flagged characters becomes one bold markup span, and other
                // characters are escaped one by one. Example: line Blue box with input bo gives
                // Blue escaped, then bo in bold, then x.
                for (int i = 0; i < line.Length; i++)
                {
                    if (!flags[i])
                    {
                        if (anchorStart >= 0)
                        {
                            effectiveInput.Append(selectedTextStyle.GetMarkup(line.Substring(anchorStart, i-anchorStart)));
                            anchorStart = -1;
                        }
                        effectiveInput.Append(Markup.EscapeText($"{line[i]}"));
                    }
                    else
                        if (anchorStart < 0)
                            anchorStart = i;
                }

                // Closes a bold run that reaches the end of the line.
                if (anchorStart >= 0)
                    effectiveInput.Append(selectedTextStyle.GetMarkup(line.Substring(anchorStart)));

                var rect = new Rectangle { X = rectangle.X, Y = rectangle.Y, Width = rectangle.Width, Height = CalculateComponentHeights() };
                
                if (icon != null)
                {
                    // The icon sits 10 px from the left and is centred vertically; the text area
                    // then starts after it plus 10 px.
                    Gdk.CairoHelper.SetSourcePixbuf(_mainContext, icon.Pixbuf, rect.X + 10, rect.Y + (rect.Height - icon.Pixbuf.Height) / 2);
                    _mainContext.Paint();
                    rect.X += icon.Pixbuf.Width + 10;
                    rect.Width -= icon.Pixbuf.Width + 10;
                }
                // Save and Restore wrap the Translate, so the next row's coordinates are not
                // shifted even if drawing throws.
                _mainContext.Save();
                try
                {
                    _mainContext.Translate(rect.X, rect.Y);
                    var contextFontSize = entry?.LastFontSize;
                    // A new entry font size marks the row height stale and queues another draw,
                    // because this pass still uses the old height.
                    if (contextFontSize != _lastCheckedEntryFontSize)
                    {
                        _lastCheckedEntryFontSize = contextFontSize;
                        _renewComponentSizes = true;
                        QueueDraw();
                    }
                    var finalText = contextFontSize != null ? (string)new PangoStyle(effectiveInput.ToString(), false) { ExactSize = contextFontSize } : effectiveInput.ToString();
                    // This size is used only to centre the text vertically; the final markup is
                    // loaded into the layout further down.
                    var lineSize = _textSizeMeasurementCache.MeasureMarkup(_pangoLayout, finalText, rect.Width - 20, EllipsizeMode.End);
                    // Example: a 26 px row and 18 px text put the text baseline box at y = 4.
                    _mainContext.MoveTo(10, (rect.Height - lineSize.Height) / 2);

                    if (showEntry)
                    {
                        _pangoLayout.Alignment = Pango.Alignment.Right;
                        var showText = contextFontSize != null ? (string)new PangoStyle(EntryString, false) { ExactSize = contextFontSize } : EntryString;
                        // ShowLayout right after the measurement draws the arrow, so the
                        // measurement leaves that text in the layout. The layout width is then cut
                        // by the arrow width plus 10 px, converted to Pango units, so the main
                        // text is ellipsized before the arrow.
                        var insertLineSize = _textSizeMeasurementCache.MeasureMarkup(_pangoLayout, showText, rect.Width - 20, EllipsizeMode.None);
                        CairoExtensions.SetColor(_mainContext, state==StateType.Selected?FgSelectionColor:FgColor);
                        PangoCairoHelper.ShowLayout(_mainContext, _pangoLayout);
                        _pangoLayout.Width -= (int)((insertLineSize.Width + 10) * Pango.Scale.PangoScale);
                    }
                    else if (!string.IsNullOrWhiteSpace(infoProperty))
                    {
                        _pangoLayout.Alignment = Pango.Alignment.Right;
                        var showText = contextFontSize != null ? (string)new PangoStyle(infoProperty, false) { ExactSize = contextFontSize } : infoProperty;
                        var insertLineSize = _textSizeMeasurementCache.MeasureMarkup(_pangoLayout, showText, rect.Width - 20, EllipsizeMode.None);
                        // Info text takes a link-style colour derived from the row's foreground
                        // colour.
                        CairoExtensions.SetColor(_mainContext, CairoExtensions.GetBlueLinkColor(state==StateType.Selected?FgSelectionColor:FgColor, false));
                        PangoCairoHelper.ShowLayout(_mainContext, _pangoLayout);
                        _pangoLayout.Width -= (int)((insertLineSize.Width + 10) * Pango.Scale.PangoScale);
                    }
                    // Set back to left because the shared layout may still be right-aligned from
                    // the arrow or info text.
                    _pangoLayout.Alignment = Pango.Alignment.Left;

                    // draw left entry
                    _pangoLayout.SetMarkup(finalText);
                    _pangoLayout.Ellipsize = EllipsizeMode.End;
                    CairoExtensions.SetColor(_mainContext, state==StateType.Selected?FgSelectionColor:FgColor);
                    PangoCairoHelper.ShowLayout(_mainContext, _pangoLayout);
                }
                finally
                {
                    _mainContext.Restore();
                }
            }
        }

        /// <summary>
        /// Draws one line of expanded info: the key right-aligned in the left column and the value
        /// in bold in the right column. With a width of 200, each column is (200 - 30) / 2 = 85;
        /// the key starts at x + 10 and the value at x + 105.
        /// </summary>
        private void DrawExpandedInfo(string key, string content, Rectangle rectangle)
        {
            // Cloned so that setting the text and bold does not change the shared small style.
            var style = (PangoStyle)_subEntityTextStyle.Clone();
            style.Text = key;
            var colWidth = (rectangle.Width - 30) / 2;
            _pangoLayout.Alignment = Pango.Alignment.Right;
            var lineSize = _textSizeMeasurementCache.MeasureMarkup(_pangoLayout, (string)style, colWidth, EllipsizeMode.End);

            _pangoLayout.SetMarkup((string)style);
            _mainContext.MoveTo(rectangle.X + 10, rectangle.Y + (rectangle.Height - lineSize.Height) / 2);
            CairoExtensions.SetColor(_mainContext, FgColor);
            PangoCairoHelper.ShowLayout(_mainContext, _pangoLayout);

            style.Text = content;
            style.Bold = true;

            _pangoLayout.Alignment = Pango.Alignment.Left;
            lineSize = _textSizeMeasurementCache.MeasureMarkup(_pangoLayout, (string)style, colWidth, EllipsizeMode.End);

            _pangoLayout.SetMarkup((string)style);
            _mainContext.MoveTo(rectangle.X + 20 + colWidth, rectangle.Y + (rectangle.Height - lineSize.Height) / 2);
            PangoCairoHelper.ShowLayout(_mainContext, _pangoLayout);
        }

        /// <summary>
        /// Returns the sub-entry array of the selected main row. Returns null when no sub-entry
        /// property is set, nothing is selected, the index is past the model's end, the value is
        /// not T[], or the read throws. Keys, mouse and drawing all use it, so they agree on the
        /// sub column.
        /// </summary>
        private T[] GetClosestPropertyContent(IManageableListModel<T> model)
        {
            T[] closestCell = null;
            try
            {
                closestCell = string.IsNullOrWhiteSpace(_subEntitiesPropertyName) || selectedRow < 0 || selectedRow >= model.Count
                    ? null
                    : model[selectedRow, _subEntitiesPropertyName] as T[];
            }
            catch (ArgumentOutOfRangeException){ }
            catch(DbConnectionLostException){ }
            return closestCell;
        }

        /// <summary>
        /// Stops the debouncer first so no delayed filter runs during teardown, then stops the
        /// animation.
        /// </summary>
        public override void Dispose()
        {
            _debounceHelper.Dispose();
            _debounceHelper = null;
            _animator?.ShutdownAnimation();
            base.Dispose();
        }
        #endregion

        #region Local event forwarding ----------------------------------------------------------------------------------

        /// <summary>
        /// Idle callbacks return false so GLib runs them once; this one starts the loading
        /// animation and shows the popup so there is something to animate.
        /// </summary>
        private bool StartAnimProc()
        {
            _animator.StartAnimation(AnimationResources.Loading);
            _animationIsStarting = true;
            OnShow();
            return false;
        }

        private bool StopAnimProc()
        {
            _animationIsStarting = false;
            _animator.ShutdownAnimation();
            return false;
        }

        /// <summary>
        /// Queued when the filter already matches the text, so the list only needs to be shown.
        /// </summary>
        private bool ShowProc()
        {
            OnShow();
            return false;
        }
        #endregion

        #region public events -------------------------------------------------------------------------------------------

        /// <summary>
        /// When subscribed, committing a row raises this with the chosen entity instead of writing
        /// its text into the entry.
        /// </summary>
        public event EventHandler<EntryAutoCompleteSelectedEventArgs<T>> Selected;
        #endregion
    }
}
