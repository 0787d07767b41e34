/*
 * Shows field sources as a checkable tree of FieldNode rows and keeps the check marks consistent
 * across levels. Rows live in a TreeStore taken from a TreeNodeStore vault: column 0 is rendered
 * as markup, column 1 holds the FieldNode and column 2 holds the checked flag. Checking or
 * unchecking a row spreads the value down its subtree and up through its ancestors. Each toggle,
 * whether from the user or from code, raises both the row-toggled and selection-changed handlers.
 * Populate rebuilds the root rows and OnSourcesChanged patches them, after which UpdatePanel shows
 * either the tree or a "No result" label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.ReportDesigner;

internal sealed class FieldTreePanel : VBox
{
    #region members

    private readonly ScrolledWindow _panel;
    private readonly TreeView _tree;
    private readonly Label _noResult;
    /// <summary>
    /// Full list of sources in a fixed order; OnSourcesChanged walks it to work out where each root
    /// row belongs.
    /// </summary>
    private readonly IEnumerable<FieldsSource> _sources;
    private TreeStore _store;
    /// <summary>
    /// Owns the tree rows, and _store is its TreeStore; InitializeTree creates both and must run
    /// before anything reads either.
    /// </summary>
    private TreeNodeStore<FieldNode, DbField[]> _vault;
    /// <summary>
    /// Handler chains built by the Add and Remove methods below rather than by event declarations.
    /// </summary>
    private EventHandler _selectionChanged;
    private EventHandler<ToggledArgs> _toggled;

    #endregion

    #region constructors
    public FieldTreePanel(IEnumerable<FieldsSource> most)
    {
        _sources = most;

        _tree = new TreeView();
        // Must come before UpdatePanel, which asks _vault for its root count; _panel and _noResult
        // are also created before that call because UpdatePanel packs one of them.
        this.InitializeTree();

        _panel = new ScrolledWindow();
        _panel.Add(_tree);
        _panel.ShowAll();

        _noResult = new Label
        {
            Markup = new PangoStyle
            {
                Italic = true,
                Text = Translator.GetString("No result")

            },
            Ellipsize = Pango.EllipsizeMode.End
        };
        _noResult.Show();

        this.UpdatePanel();
    }
    #endregion

    #region methods

    public void AddSelectionChanged(EventHandler most)
    {
        // Lock-free add: combine against a snapshot and publish only if no other thread replaced
        // the chain in between, otherwise retry with the newer value.
        while (true)
        {
            var eventHandler = _selectionChanged;

            var comparand = (EventHandler)Delegate.Combine(eventHandler, most);

            var value = System.Threading.Interlocked.CompareExchange(ref _selectionChanged, comparand, eventHandler);

            if (value == eventHandler)
            {
                break;
            }
        }
    }

    public void RemoveSelectionChanged(EventHandler most)
    {
        // Same compare-and-swap retry as the add method, removing the handler instead.
        while (true)
        {
            var eventHandler = _selectionChanged;

            var value1 = (EventHandler)Delegate.Remove(eventHandler, most);

            var value2 = System.Threading.Interlocked.CompareExchange(ref _selectionChanged, value1, eventHandler);

            if (value2 == eventHandler)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Same retry pattern, applied to the row-toggled chain.
    /// </summary>
    public void AddRowToggled(EventHandler<ToggledArgs> most)
    {
        while (true)
        {
            var eventHandler = _toggled;

            var comparand = (EventHandler<ToggledArgs>)Delegate.Combine(eventHandler, most);

            var value = System.Threading.Interlocked.CompareExchange(ref _toggled, comparand, eventHandler);

            if (value == eventHandler)
            {
                break;
            }
        }
    }

    public void RemoveRowToggled(EventHandler<ToggledArgs> most)
    {
        while (true)
        {
            var eventHandler = _toggled;

            var value1 = (EventHandler<ToggledArgs>)Delegate.Remove(eventHandler, most);

            var value2 = System.Threading.Interlocked.CompareExchange(ref _toggled, value1, eventHandler);

            if (value2 == eventHandler)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Callers get a node only for a selected row that is also checked; an unchecked selection
    /// yields null just like having no selection.
    /// </summary>
    public FieldNode GetSelectedNode()
    {
        _tree.Selection.GetSelected(out var iter);

        // no selection
        if (iter.Equals(TreeIter.Zero))
        {
            return null;
        }

        // the node is not checked
        if (!(bool)_store.GetValue(iter, 2))
        {
            return null;
        }

        return (FieldNode)_store.GetValue(iter, 1);
    }

    private void UpdatePanel()
    {
        // The box only ever holds one child, so removing the first one clears the previous tree or
        // label before the new one is packed.
        if (this.Children.Length != 0)
        {
            this.Remove(this.Children[0]);
        }

        if (_vault.CountRootNodes() > 0)
        {
            this.PackStart(_panel, true, true, 0);
        }
        else
        {
            this.PackStart(_noResult, true, true, 0);
        }
    }

    private void InitializeTree()
    {
        _vault = new TreeNodeStore<FieldNode, DbField[]>();

        _store = _vault.GetStore();

        _tree.Model = _store;

        _tree.Selection.Changed += this.TreeSelectionChanged;

        CellRendererText rendererTextColumn = new CellRendererText { Editable = false };
        TreeViewColumn textColumn = new TreeViewColumn
        {
            Title = Translator.GetString("Caption"),
            Expand = true
        };
        textColumn.PackStart(rendererTextColumn, true);
        // Column 0 is shown as markup, so its text is parsed as Pango markup.
        textColumn.AddAttribute(rendererTextColumn, "markup", 0);

        _tree.AppendColumn(textColumn);

        CellRendererToggle rendererToggleColumn = new CellRendererToggle { Activatable = true };
        rendererToggleColumn.Toggled += delegate (object sender, ToggledArgs args)
        {
            // Inverts the stored flag rather than reading the renderer's state; SetToggle then
            // spreads the new value and raises the events.
            _store.GetIterFromString(out var iter, args.Path);
            var newValue = !(bool)_store.GetValue(iter, 2);

            this.SetToggle(args, iter, newValue);
        };

        TreeViewColumn toggleColumn = new TreeViewColumn
        {
            Title = Translator.GetString("Selected"),
            Expand = false
        };
        toggleColumn.PackStart(rendererToggleColumn, true);
        toggleColumn.AddAttribute(rendererToggleColumn, "active", 2);

        _tree.AppendColumn(toggleColumn);
    }

    private void TreeSelectionChanged(object sender, EventArgs args)
    {
        _selectionChanged?.Invoke(sender, args);
    }

    private void SetToggle(ToggledArgs args, TreeIter iter, bool on)
    {
        // Descendants come first: when unchecking, SetAscendantToggle inspects the parent's
        // children, this row included, so this row must already be cleared.
        this.SetDescendantToggle(iter, on);
        this.SetAscendantToggle(iter, on);

        this.OnToggled(args);
    }

    private void OnToggled(ToggledArgs args)
    {
        // Both chains fire with the tree as sender, so selection listeners also refresh when check
        // marks change.
        _toggled?.Invoke(_tree, args);
        _selectionChanged?.Invoke(_tree, args);
    }

    private void SetDescendantToggle(TreeIter path, bool active)
    {
        // Sets this row and then recurses depth-first into each child, so the whole subtree ends
        // up with the same value.
        _store.SetValue(path, 2, active);

        if (!_store.IterChildren(out var iter, path))
        {
            return;
        }

        do
        {
            this.SetDescendantToggle(iter, active);
        } while (_store.IterNext(ref iter));
    }

    private void SetAscendantToggle(TreeIter path, bool active)
    {
        if (!_store.IterParent(out var iter, path))
        {
            return;
        }

        // Checking always marks every ancestor up to the root. Unchecking clears a parent only
        // when none of its children is still checked, and it stops at the first parent that keeps
        // one. Example: P has checked children A and B; unchecking B leaves P checked because A
        // still is, and later unchecking A clears P and continues upward.
        if (active == false)
        {
            if (!_store.IterChildren(out var childIter, iter))
            {
                return;
            }

            do
            {
                if ((bool)_store.GetValue(childIter, 2))
                {
                    return;
                }
            } while (_store.IterNext(ref childIter));
        }

        _store.SetValue(iter, 2, active);

        this.SetAscendantToggle(iter, active);
    }

    /// <summary>
    /// Walks every root row in order and collects matches from each subtree in pre-order; an empty
    /// store yields an empty array.
    /// </summary>
    public FieldNode[] GetCheckedNodes()
    {
        if (!_store.GetIterFirst(out var iter))
        {
            return new FieldNode[0];
        }

        List<FieldNode> container = new List<FieldNode>();
        do
        {
            container.AddRange(this.GetCheckedNodes(iter));
        } while (_store.IterNext(ref iter));

        return container.ToArray();
    }

    private IEnumerable<FieldNode> GetCheckedNodes(TreeIter iter)
    {
        List<FieldNode> container = new List<FieldNode>();
        var node = (FieldNode)_store.GetValue(iter, 1);
        // A row is collected when its flag is on, or, even if unchecked, when its node has a table
        // and its settings hold no fields. Children are visited either way, so a checked child
        // under an unchecked parent is still returned.
        if ((bool)_store.GetValue(iter, 2) || node.GetTable().HasValue && node.GetSettings().Fields.Length == 0)
        {
            container.Add(node);
        }

        if (!_store.IterChildren(out var childIter, iter))
        {
            return container.ToArray();
        }

        do
        {
            container.AddRange(this.GetCheckedNodes(childIter));
        } while (_store.IterNext(ref childIter));

        return container.ToArray();
    }

    public FieldNode GetNodeByPath(string path)
    {
        _store.GetIterFromString(out var iter, path);

        return (FieldNode)_store.GetValue(iter, 1);
    }

    public bool IsPathChecked(string path)
    {
        // An unknown path reads as unchecked instead of failing.
        if (_store.GetIterFromString(out var iter, path) == false)
        {
            return false;
        }

        return (bool)_store.GetValue(iter, 2);
    }

    public void Populate(IEnumerable<FieldsSource> sources, IEnumerable<FieldNode> initial)
    {
        // Rebuilds from scratch: all roots are dropped, then each source's root is added and only
        // its direct children are matched against the initial nodes.
        _vault.Clear();

        foreach (var source in sources)
        {
            _vault.AddRoot(source.GetRootNode());

            foreach (var node in source.GetRootNode().Children)
            {
                foreach (var field in initial)
                {
                    // Nodes match when their settings hold the same number of fields and each
                    // position compares equal with ==; for example, fields [a,b] match [a,b] but
                    // not [b,a] or [a].
                    if (node.GetSettings().Fields.Length != field.GetSettings().Fields.Length)
                    {
                        continue;
                    }

                    var match = true;
                    for (int i = 0; i < node.GetSettings().Fields.Length && match; i++)
                    {
                        match = node.GetSettings().Fields[i] == field.GetSettings().Fields[i];
                    }

                    if (!match)
                    {
                        continue;
                    }

                    // The tree node takes the initial node's settings and is then checked together
                    // with its subtree and ancestors; the break stops at the first matching
                    // initial node.
                    node.SetSettings(field.GetSettings());

                    var index = _vault.FindPath(node);
                    // Skips nodes the vault cannot locate or whose path does not map to a row.
                    if (index == null
                        || _store.GetIter(out var iter, index) == false)
                    {
                        continue;
                    }

                    this.SetDescendantToggle(iter, true);
                    this.SetAscendantToggle(iter, true);

                    break;
                }
            }
        }

        // The panel is switched only after all roots are in, so a populated vault shows the tree.
        this.UpdatePanel();
    }

    public void OnSourcesChanged(List<FieldsSource> initial, ListChangedEventArgs args)
    {
        string path;
        ToggledArgs toggled;
        var index = 0;
        var vaultIndex = 0;
        // index is the position in _sources. vaultIndex is the position the source has, or should
        // have, among the root rows, because roots keep the order of _sources limited to selected
        // ones. Example: with _sources [A,B,C], selection [A,C] and roots [A], A stays at 0, B is
        // skipped and C is inserted at root 1.
        foreach (var source in _sources)
        {
            if (initial.Contains(source))
            {
                if (!this.UpdateContains(source))
                {
                    _vault.InsertNode(source.GetRootNode(), vaultIndex);

                    // Only the source whose position equals the event's NewIndex on an add has its
                    // subtree unchecked and is reported; other missing sources are inserted
                    // without an event.
                    if (args.ListChangedType == ListChangedType.ItemAdded && args.NewIndex == index)
                    {
                        path = vaultIndex.ToString();

                        _store.GetIterFromString(out var iter, path);

                        this.SetDescendantToggle(iter, false);

                        toggled = new ToggledArgs { Args = new object[] { path } };
                        this.OnToggled(toggled);
                    }
                }

                vaultIndex++;
            }
            else if (this.UpdateContains(source))
            {
                // vaultIndex is not advanced after a removal because the next root now takes this
                // slot.
                _vault.RemoveAt(vaultIndex);

                if (args.ListChangedType == ListChangedType.ItemDeleted && args.NewIndex == index)
                {
                    path = vaultIndex.ToString();

                    // The reported path is the removed row's former root position, which no longer
                    // resolves in the store.
                    toggled = new ToggledArgs { Args = new object[] { path } };
                    this.OnToggled(toggled);
                }
            }

            index++;
        }

        this.UpdatePanel();
    }

    private bool UpdateContains(FieldsSource source)
    {
        // Linear scan comparing each root with == against the source's root node.
        for (var i = 0; i < _vault.CountRootNodes(); i++)
        {
            if (source.GetRootNode() == _vault[i])
            {
                return true;
            }
        }

        return false;
    }

    public bool SelectNode(FieldNode field)
    {
        if (_store.GetIterFirst(out var iter) == false)
        {
            return false;
        }

        var path = this.DescendantSelect(iter, field);

        if (path == null)
        {
            return false;
        }

        // Selection, expansion and scrolling run when the main loop is idle. The callback returns
        // false so it runs only once, and SelectNode returns true before it has run.
        GLib.Idle.Add(() =>
        {
            _tree.Selection.UnselectAll();

            _tree.ExpandToPath(path);

            _tree.Selection.SelectPath(path);

            // Row align 1 places the row at the bottom edge of the view and column align 0 at its
            // left edge.
            _tree.ScrollToCell(path, null, true, 1, 0);

            return false;
        });

        return true;
    }

    public bool SetNodeChecked(FieldNode field, bool active)
    {
        if (_store.GetIterFirst(out var iter) == false)
        {
            return false;
        }

        var path = this.DescendantSelect(iter, field);

        if (path == null)
        {
            return false;
        }

        _store.GetIter(out var foundIter, path);

        _store.SetValue(foundIter, 2, active);

        var toggled = new ToggledArgs { Args = new object[] { path.ToString() } };
        // SetToggle spreads the value to descendants and ancestors and raises both handler chains
        // with the row's path string as argument.
        this.SetToggle(toggled, foundIter, active);

        return true;
    }

    private TreePath DescendantSelect(TreeIter iter, FieldNode field)
    {
        // Pre-order search over this row, its subtree and then its later siblings; it returns the
        // path of the first row whose node is == the target, or null.
        do
        {
            var node = (FieldNode)_store.GetValue(iter, 1);
            if (node == field)
            {
                return _store.GetPath(iter);
            }

            if (_store.IterChildren(out var childIter, iter))
            {
                var path = this.DescendantSelect(childIter, field);
                if (path != null)
                {
                    return path;
                }
            }
        } while (_store.IterNext(ref iter));

        return null;
    }
    #endregion
}
