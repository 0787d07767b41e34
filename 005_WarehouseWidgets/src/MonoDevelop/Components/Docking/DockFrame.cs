using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gtk;

namespace MonoDevelop.Components.Docking
{
    /// <summary>
    /// Lays out its DockItems around each other in panes and tabs, as their DefaultLocation asks,
    /// and keeps named layouts of which items are shown and how (docked, floating or hidden),
    /// saved to and loaded from a file.
    /// </summary>
    public class DockFrame : VBox
    {
        private class ItemState
        {
            public bool Visible;
            public DockItemStatus Status;
        }

        private readonly List<DockItem> items = new List<DockItem> ();
        private readonly Dictionary<string, Dictionary<string, ItemState>> layouts = new Dictionary<string, Dictionary<string, ItemState>> ();
        private readonly List<Widget> containers = new List<Widget> ();
        private string currentLayout;
        private bool applying;

        public DockFrame () : base (false, 0)
        {
        }

        public DockItem AddItem (string id)
        {
            if (GetItem (id) != null)
                throw new InvalidOperationException ("An item with the id '" + id + "' already exists.");
            var item = new DockItem (this, id);
            items.Add (item);
            Relayout ();
            return item;
        }

        /// <summary>
        /// The items are arranged once the frame is realized, when their locations are set.
        /// </summary>
        protected override void OnRealized ()
        {
            base.OnRealized ();
            Relayout ();
        }

        public DockItem GetItem (string id) => items.FirstOrDefault (i => i.Id == id);

        public IEnumerable<DockItem> GetItems () => items.ToArray ();

        #region Layouts

        public string CurrentLayout
        {
            get { return currentLayout; }
            set
            {
                if (currentLayout != null && layouts.ContainsKey (currentLayout))
                    layouts [currentLayout] = Capture ();
                currentLayout = value;
                if (value != null && layouts.TryGetValue (value, out Dictionary<string, ItemState> layout))
                    Apply (layout);
            }
        }

        public bool HasLayout (string name) => layouts.ContainsKey (name);

        /// <summary>
        /// Adds a layout named <paramref name="name"/>: a copy of the items' current state, or,
        /// without <paramref name="copyCurrent"/>, every item shown and docked.
        /// </summary>
        public void CreateLayout (string name, bool copyCurrent)
        {
            layouts [name] = copyCurrent ? Capture () : items.ToDictionary (i => i.Id, i => new ItemState { Visible = true, Status = DockItemStatus.Dockable });
        }

        public void DeleteLayout (string name)
        {
            layouts.Remove (name);
            if (currentLayout == name)
                currentLayout = null;
        }

        public void SaveWorkstationLayouts (string file)
        {
            if (currentLayout != null && layouts.ContainsKey (currentLayout))
                layouts [currentLayout] = Capture ();
            var root = new XElement ("layouts",
                layouts.Select (l => new XElement ("layout", new XAttribute ("name", l.Key),
                    l.Value.Select (s => new XElement ("item", new XAttribute ("id", s.Key),
                        new XAttribute ("visible", s.Value.Visible), new XAttribute ("status", s.Value.Status))))));
            string folder = System.IO.Path.GetDirectoryName (System.IO.Path.GetFullPath (file));
            Directory.CreateDirectory (folder);
            root.Save (file);
        }

        /// <summary>
        /// Reads the layouts saved in <paramref name="file"/>; a missing file leaves the layouts
        /// as they are.
        /// </summary>
        public void LoadWorkstationLayouts (string file)
        {
            if (string.IsNullOrEmpty (file) || !File.Exists (file))
                return;
            foreach (XElement layout in XElement.Load (file).Elements ("layout"))
                layouts [(string) layout.Attribute ("name")] = layout.Elements ("item").ToDictionary (
                    e => (string) e.Attribute ("id"),
                    e => new ItemState {
                        Visible = (bool) e.Attribute ("visible"),
                        Status = (DockItemStatus) Enum.Parse (typeof (DockItemStatus), (string) e.Attribute ("status"))
                    });
            if (currentLayout != null && layouts.TryGetValue (currentLayout, out Dictionary<string, ItemState> current))
                Apply (current);
        }

        private Dictionary<string, ItemState> Capture () =>
            items.ToDictionary (i => i.Id, i => new ItemState { Visible = i.Visible, Status = i.Status });

        private void Apply (Dictionary<string, ItemState> layout)
        {
            applying = true;
            try {
                foreach (DockItem item in items) {
                    if (!layout.TryGetValue (item.Id, out ItemState state))
                        continue;
                    item.Status = state.Status;
                    item.Visible = state.Visible;
                }
            } finally {
                applying = false;
            }
            Relayout ();
        }

        #endregion

        #region Arrangement

        internal static void Detach (Widget widget)
        {
            (widget.Parent as Container)?.Remove (widget);
        }

        /// <summary>
        /// A place in the arrangement: one item, two places side by side or stacked, or tabs.
        /// </summary>
        private class Node
        {
            public DockItem Item;
            public List<DockItem> Tabs;
            public Node First, Second, Parent;
            public bool Horizontal;
            public int Size;
            public bool SizeFirst;
        }

        /// <summary>
        /// Builds the panes again from the docked items: the first expanding item (else the first
        /// item) is the centre, and each other item is put beside the item its DefaultLocation
        /// names, or to the right of the centre.
        /// </summary>
        internal void Relayout ()
        {
            if (applying || !IsRealized)
                return;
            foreach (Widget child in Children)
                Remove (child);
            foreach (DockItem item in items)
                if (!item.IsDocked || item.Widget.Parent != null)
                    Detach (item.Widget);
            foreach (Widget container in containers) {
                foreach (Widget child in ((Container) container).Children)
                    ((Container) container).Remove (child);
                container.Destroy ();
            }
            containers.Clear ();
            foreach (DockItem item in items)
                item.UpdateFloating ();

            List<DockItem> docked = items.Where (i => i.IsDocked).ToList ();
            if (docked.Count == 0)
                return;
            DockItem centre = docked.FirstOrDefault (i => i.Expand) ?? docked [0];
            var root = new Node { Item = centre };
            var place = new Dictionary<string, Node> { [centre.Id] = root };

            foreach (DockItem item in docked.Where (i => i != centre)) {
                string [] location = (item.DefaultLocation ?? string.Empty).Split ('/');
                bool known = location.Length == 2 && place.ContainsKey (location [0]);
                Node target = known ? place [location [0]] : place [centre.Id];
                string side = known ? location [1] : "Right";
                if (side == "Center" || side == "CenterBefore") {
                    if (target.Tabs == null) {
                        target.Tabs = new List<DockItem> { target.Item };
                        target.Item = null;
                    }
                    target.Tabs.Add (item);
                    place [item.Id] = target;
                    continue;
                }
                var leaf = new Node { Item = item };
                var moved = new Node { Item = target.Item, Tabs = target.Tabs, First = target.First, Second = target.Second, Horizontal = target.Horizontal, Size = target.Size, SizeFirst = target.SizeFirst };
                foreach (string key in place.Keys.ToList ())
                    if (place [key] == target)
                        place [key] = moved;
                if (moved.First != null) {
                    moved.First.Parent = moved;
                    moved.Second.Parent = moved;
                }
                bool first = side == "Left" || side == "Top";
                target.Item = null;
                target.Tabs = null;
                target.Horizontal = side == "Left" || side == "Right";
                target.First = first ? leaf : moved;
                target.Second = first ? moved : leaf;
                target.Size = target.Horizontal ? item.DefaultWidth : item.DefaultHeight;
                target.SizeFirst = first;
                leaf.Parent = moved.Parent = target;
                place [item.Id] = leaf;
            }
            Widget widget = Build (root);
            PackStart (widget, true, true, 0);
            widget.ShowAll ();
        }

        private Widget Build (Node node)
        {
            if (node.Item != null)
                return node.Item.Widget;
            if (node.Tabs != null) {
                var book = new Notebook ();
                containers.Add (book);
                foreach (DockItem item in node.Tabs)
                    book.AppendPage (item.Widget, new Label (item.Label));
                return book;
            }
            Paned paned = node.Horizontal ? (Paned) new HPaned () : new VPaned ();
            containers.Add (paned);
            paned.Pack1 (Build (node.First), !node.SizeFirst, true);
            paned.Pack2 (Build (node.Second), node.SizeFirst, true);
            if (node.Size > 0) {
                bool placed = false;
                paned.SizeAllocated += (o, args) => {
                    if (placed)
                        return;
                    placed = true;
                    int total = node.Horizontal ? args.Allocation.Width : args.Allocation.Height;
                    paned.Position = node.SizeFirst ? node.Size : Math.Max (0, total - node.Size);
                };
            }
            return paned;
        }

        #endregion
    }
}
