/*
 * Shows field sources as a wrapping list of toggle buttons and tracks which ones are selected.
 * Each toggle updates the selection list, rebuilds every button through UpdateMosts, and then
 * raises the list-changed handlers with the source's position in the full list. Once something is
 * selected, PackMosts hides sources that are not related to the selection. AreDisabled greys out
 * buttons that have too many parent or child links to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.ReportDesigner;

internal sealed class SourceSelectorPanel : ScrolledWindow
{
    #region members

    /// <summary>
    /// Full list of candidate sources; its order sets the index reported in list-changed events.
    /// </summary>
    private readonly List<FieldsSource> _sources;
    private readonly Dictionary<ToggleButton, FieldsSource> _checks = new Dictionary<ToggleButton, FieldsSource>();
    /// <summary>
    /// Current selection; GetSelectedSources returns this same list, so callers see later toggles
    /// without calling again.
    /// </summary>
    private readonly List<FieldsSource> _select = new List<FieldsSource>();
    private readonly Viewport _panel = new Viewport();
    private readonly VerticalOverflowPanel _overflow = new VerticalOverflowPanel();
    private ListChangedEventHandler _changed;

    #endregion

    #region constructors

    public SourceSelectorPanel(List<FieldsSource> sources)
    {
        _sources = sources;

        _panel.ShadowType = ShadowType.None;
        _panel.Show();

        this.Add(_panel);

        _overflow.Show();
        _panel.Add(_overflow);

        // Builds the first set of buttons with an empty selection, so every source is shown.
        this.UpdateMosts(null);
    }
    #endregion

    #region methods

    public void AddListChanged(ListChangedEventHandler most)
    {
        // Retries the compare-and-swap until the new chain is published with no concurrent change
        // in between.
        while (true)
        {
            var eventHandler = _changed;

            var comparand = (ListChangedEventHandler)Delegate.Combine(eventHandler, most);

            var value = System.Threading.Interlocked.CompareExchange(ref _changed, comparand, eventHandler);

            if (value == eventHandler)
            {
                break;
            }
        }
    }

    public void RemoveListChanged(ListChangedEventHandler most)
    {
        while (true)
        {
            var eventHandler = _changed;

            var value1 = (ListChangedEventHandler)Delegate.Remove(eventHandler, most);

            var value2 = System.Threading.Interlocked.CompareExchange(ref _changed, value1, eventHandler);

            if (value2 == eventHandler)
            {
                break;
            }
        }
    }

    public List<FieldsSource> GetSelectedSources()
    {
        return _select;
    }

    public void SetSources(IEnumerable<FieldsSource> selecteds)
    {
        this.UpdateMosts(selecteds);
    }

    private IEnumerable<FieldsSource> PackMosts(IEnumerable<FieldsSource> selecteds)
    {
        // A null argument keeps the current selection; any non-null sequence, even an empty one,
        // replaces it.
        if (selecteds != null)
        {
            _select.Clear();
            _select.AddRange(selecteds);
        }

        // the sources to show
        List<FieldsSource> list = new List<FieldsSource>();
        foreach (var parent in _sources)
        {
            var selected = false;

            // the elements selecteds : enabled only those without relation with other selecteds
            if (_select.Count > 0)
            {
                if (_select.Contains(parent))
                {
                    selected = true;
                }
                else
                {
                    // parentDependencies adds up over all selected sources. It gains 1 each time
                    // this source is a child of a selected one. It gains 1 plus the number of
                    // selected sources that also list that child, for each selected source that is
                    // this source's child. The source is shown only while the total is exactly 1;
                    // at 0 it stays hidden, and at 2 or more the loop stops and it is hidden.
                    // Example: selection [S], with S listing P once, gives 1, so P is shown;
                    // adding T, which also lists P, gives 2.
                    var parentDependencies = 0;
                    foreach (var sourceSelect in _select)
                    {
                        // check if a selected source contains the current source as a child
                        parentDependencies += sourceSelect.GetChildren().Count(current => current == parent);

                        // check if the current source contains a selected source as a child
                        foreach (var child in parent.GetChildren())
                        {
                            if (child == sourceSelect)
                            {
                                parentDependencies++;
                                parentDependencies += _select.Count(other => other.GetChildren().Any(current => current == sourceSelect));
                            }
                        }

                        if (parentDependencies > 0)
                        {
                            selected = parentDependencies == 1;

                            if (parentDependencies > 1)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                selected = true;
            }

            if (selected)
            {
                list.Add(parent);
            }
        }

        return list;
    }

    private static bool AreDisabled(IEnumerable<FieldsSource> selected, FieldsSource current)
    {
        var where = current;

        // no children : always allow
        if (where.GetChildren().Length == 0)
        {
            return true;
        }

        // Counts links with the selection in both directions and returns true below two;
        // CreateCheck uses true as the enabled state. Example: one selected source listing current
        // as a child gives 1, so the button stays usable.
        var instances = 0;
        foreach (var source in selected)
        {
            // the selected source is a parent
            instances += source.GetChildren().Count(item => item == where);

            // the selected source is an children
            instances += where.GetChildren().Count(item => item == source);
        }

        return instances < 2;
    }

    private void UpdateMosts(IEnumerable<FieldsSource> selecteds)
    {
        // Handlers are detached from the old buttons before the map and panel are cleared, so
        // discarded buttons no longer call CheckToggled.
        foreach (var item in _checks.Keys)
        {
            item.Toggled -= this.CheckToggled;
        }

        _checks.Clear();
        _overflow.Clear();

        var mosts = this.PackMosts(selecteds);
        foreach (var current in mosts)
        {
            var check = this.CreateCheck(current);

            _checks.Add(check, current);

            _overflow.AddItem(check);
        }
    }

    private ToggleButton CreateCheck(FieldsSource most)
    {
        uint left = 0;

        Gtk.Table table = new Gtk.Table(1, 1, false) { ColumnSpacing = 5 };

        if (!string.IsNullOrEmpty(most.GetCaption()))
        {
            // The image, when present, takes column 0 and pushes the label to column 1; ++left
            // advances the attach column for each piece.
            table.Attach(FormHelper.LoadImage(most.GetCaption()), left, ++left, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }

        var caption = new Label
        {
            Markup = new PangoStyle
            {
                Size = PangoStyle.TextSize.Regular,
                Text = most.GetName()
            }
        };

        table.Attach(caption, left, ++left, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        Alignment panel = new Alignment(0, 0, 1, 1) { TopPadding = 10, BottomPadding = 10, LeftPadding = 5, RightPadding = 5 };
        panel.Add(table);

        // Enabled buttons are flat and disabled ones keep normal relief. Active mirrors current
        // membership and is set before the handler is attached, so building a button raises no
        // toggle.
        var active = _select.Count == 0 || AreDisabled(_select, most);
        ToggleButton check;
        check = new ToggleButton
        {
            Relief = active ? ReliefStyle.None : ReliefStyle.Normal,
            Active = _select.Contains(most),
            Sensitive = active
        };
        check.Toggled += this.CheckToggled;
        check.Add(panel);

        check.ShowAll();

        return check;
    }

    private void CheckToggled(object sender, EventArgs args)
    {
        var check = (ToggleButton)sender;

        // the source bound to the toggled button
        var index = _checks[check];

        // update the selected sources
        if (check.Active)
        {
            _select.Add(index);
        }
        else
        {
            _select.Remove(index);
        }

        // Rebuilds all buttons, replacing the sender; check still refers to the old button, whose
        // Active state is read below.
        this.UpdateMosts(null);

        // The event index is the source's position in _sources, not its position in the selection.
        _changed?.Invoke(this, new ListChangedEventArgs(check.Active ? ListChangedType.ItemAdded : ListChangedType.ItemDeleted, _sources.IndexOf(index)));
    }

    #endregion
}
