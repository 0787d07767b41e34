using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using MonoDevelop.Components.Docking;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Xunit;

namespace Warehouse.Tests
{
    public class WidgetsTests
    {
        public class Row
        {
            public string Name { get; set; }
            public string Code { get; set; }
        }

        static WidgetsTests ()
        {
            Application.Init ();
        }

        private static ListView MakeListView (int rows, out List<Row> model)
        {
            model = new List<Row> ();
            for (int i = 0; i < rows; i++)
                model.Add (new Row { Name = "name" + i, Code = "code" + i });
            var listView = new ListView { CellsFucusable = true };
            listView.ColumnController.Add (new Column ("Name", new CellText ("Name") { IsEditable = true }, 1));
            listView.ColumnController.Add (new Column ("Hidden", new CellText ("Code"), 1) { Visible = false });
            listView.ColumnController.Add (new Column ("Code", new CellText ("Code"), 1));
            listView.Model = model;
            return listView;
        }

        [Fact]
        public void ListViewFocusMovesOverVisibleColumnsAndStopsAtTheEdges ()
        {
            ListView listView = MakeListView (3, out _);
            listView.FocusRow (0);
            Assert.Equal (new CellPosition (0, 0), listView.FocusedCell);

            Assert.True (listView.MoveFocus (Gdk.Key.Right));
            Assert.Equal (2, listView.FocusedCell.Column);
            Assert.False (listView.MoveFocus (Gdk.Key.Right));
            Assert.True (listView.MoveFocus (Gdk.Key.End));
            Assert.Equal (new CellPosition (2, 2), listView.FocusedCell);
            Assert.False (listView.MoveFocus (Gdk.Key.Down));
            Assert.Equal (new [] { 2 }, listView.Selection);

            listView.CellsFucusable = false;
            Assert.False (listView.MoveFocus (Gdk.Key.Left));
            Assert.True (listView.MoveFocus (Gdk.Key.Home));
            Assert.Equal (0, listView.FocusedRow);
        }

        [Fact]
        public void ListViewEditsOnlyEditableCellsAndHandlersDecideTheValue ()
        {
            ListView listView = MakeListView (2, out List<Row> model);
            Assert.False (listView.BeginCellEdit (new CellEventArgs (2, 0)));
            Assert.False (listView.BeginCellEdit (new CellEventArgs (0, 5)));
            listView.DisableEdit = true;
            Assert.False (listView.BeginCellEdit (new CellEventArgs (0, 0)));
            listView.DisableEdit = false;

            Assert.True (listView.BeginCellEdit (new CellEventArgs (0, 1)));
            Assert.Equal (new CellPosition (0, 1), listView.EditedCell);
            Assert.Equal ("name1", listView.EditedCellValue);

            bool accept = false;
            listView.ColumnController [0].CellEditEnd += (s, e) => {
                e.Result = accept;
                if (accept)
                    model [e.Cell.Row].Name = ((string) e.NewValue).ToUpper ();
            };
            Assert.False (listView.EndCellEdit ("changed"));
            Assert.True (listView.EditedCell.IsValid);
            accept = true;
            Assert.True (listView.EndCellEdit ("changed"));
            Assert.Equal ("CHANGED", model [1].Name);
            Assert.False (listView.EditedCell.IsValid);
        }

        [Fact]
        public void ListViewInWindowEditsTheModelThroughItsEntry ()
        {
            ListView listView = MakeListView (3, out List<Row> model);
            var window = new Window ("list") { listView };
            window.SetDefaultSize (300, 200);
            window.ShowAll ();
            while (Application.EventsPending ())
                Application.RunIteration (false);

            Assert.True (listView.BeginCellEdit (new CellEventArgs (0, 2)));
            var cell = (CellText) listView.ColumnController [0].ListCell;
            cell.Entry.Text = "typed";
            listView.QueueDraw ();
            while (Application.EventsPending ())
                Application.RunIteration (false);
            Assert.True (cell.Entry.Visible);
            Assert.True (listView.EndCellEdit (listView.EditedCellValue));
            Assert.Equal ("typed", model [2].Name);
            Assert.Null (cell.Entry);
            Assert.Equal (CellPosition.Empty, listView.CellAt (10, 1));
            Assert.Equal (CellPosition.Empty, listView.CellAt (10, 199));

            // the pointer moving over a cell names the cell
            CellPosition moved = CellPosition.Empty;
            listView.CellMotionNotifyEvent += (o, args) => moved = args.Cell;
            int y = Enumerable.Range (0, 200).First (i => listView.CellAt (10, i).Row == 1);
            Gdk.Event motion = Gdk.EventHelper.New (Gdk.EventType.MotionNotify);
            // GdkEventMotion: x and y follow type, window, send_event and time
            System.Runtime.InteropServices.Marshal.WriteInt64 (motion.Handle, 2 * System.IntPtr.Size + 8, System.BitConverter.DoubleToInt64Bits (10));
            System.Runtime.InteropServices.Marshal.WriteInt64 (motion.Handle, 2 * System.IntPtr.Size + 16, System.BitConverter.DoubleToInt64Bits (y));
            System.Runtime.InteropServices.Marshal.WriteIntPtr (motion.Handle, System.IntPtr.Size, listView.GdkWindow.Handle);
            listView.ProcessEvent (motion);
            Assert.Equal (new CellPosition (0, 1), moved);
            window.Destroy ();
        }

        [Fact]
        public void ComboBoxLoadedWithMembersGivesBackTheValueOfTheActiveItem ()
        {
            var combo = new ComboBox ();
            var items = new [] { new KeyValuePair<int, string> (5, "five"), new KeyValuePair<int, string> (7, "seven") };
            ComponentHelper.LoadComboBox (combo, items, "Key", "Value", 7);
            Assert.Equal (1, combo.Active);
            Assert.Equal (7, ComponentHelper.GetComboValue (combo));
            combo.Active = 0;
            Assert.Equal (5, ComponentHelper.GetComboValue (combo));
            combo.SetSelection (7);
            Assert.Equal ("seven", combo.GetSelectedText ());
            Assert.Equal (7, combo.GetSelectedValue<int> ());
            combo.SetSelection (9);
            Assert.Equal (-1, combo.Active);
        }

        private static DockFrame MakeDockFrame (out DockItem centre, out DockItem left, out DockItem tab)
        {
            var frame = new DockFrame ();
            centre = frame.AddItem ("Designer");
            centre.Expand = true;
            centre.Content = new Label ("centre");
            left = frame.AddItem ("Structure");
            left.Content = new Label ("left");
            left.DefaultLocation = "Designer/Left";
            left.DefaultWidth = 80;
            tab = frame.AddItem ("Palette");
            tab.Content = new Label ("tab");
            tab.DefaultLocation = "Structure/Center";
            return frame;
        }

        [Fact]
        public void DockFramePlacesItemsAndKeepsNamedLayoutsInAFile ()
        {
            DockFrame frame = MakeDockFrame (out DockItem centre, out DockItem left, out DockItem tab);
            var window = new Window ("dock") { frame };
            window.SetDefaultSize (400, 300);
            window.ShowAll ();
            while (Application.EventsPending ())
                Application.RunIteration (false);

            var paned = (HPaned) frame.Children.Single ();
            var tabs = (Notebook) paned.Child1;
            Assert.Equal (2, tabs.NPages);
            Assert.Equal ("left", ((Label) ((Box) tabs.GetNthPage (0)).Children.Last ()).Text);
            Assert.Equal ("centre", ((Label) ((Box) paned.Child2).Children.Last ()).Text);

            frame.CreateLayout ("Normal", false);
            frame.CurrentLayout = "Normal";
            int changes = 0;
            tab.VisibleChanged += (s, e) => changes++;
            tab.Visible = false;
            Assert.Equal (1, changes);
            Assert.IsType<VBox> (((HPaned) frame.Children.Single ()).Child1);

            string file = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName (), "dock.xml");
            frame.SaveWorkstationLayouts (file);
            window.Destroy ();

            DockFrame loaded = MakeDockFrame (out _, out _, out DockItem loadedTab);
            loaded.LoadWorkstationLayouts (file);
            Assert.True (loaded.HasLayout ("Normal"));
            loaded.CurrentLayout = "Normal";
            Assert.False (loadedTab.Visible);
            loaded.DeleteLayout ("Normal");
            Assert.False (loaded.HasLayout ("Normal"));
        }
        class Page : Warehouse.Component.WorkBook.WorkBookPage
        {
            public bool KeepOpen;
            public readonly List<string> Calls = new List<string> ();
            public override string PageTitle => "page";
            public override void OnPageAdding () { if (KeepOpen && Calls.Count > 0) throw new WorkPageAddException ("no"); Calls.Add ("adding"); }
            public override void OnSwitchToThisPage () { Calls.Add ("to"); }
            public override void OnSwitchAwayFromThisPage () { Calls.Add ("away"); }
            protected override void OnPageCloseRequested (object sender, Warehouse.Component.WorkBook.WorkBookPageCloseArgs args) { args.Canceled = KeepOpen; }
            protected override void OnPageClose () { Calls.Add ("close"); }
        }

        [Fact]
        public void WorkBookSwitchesPagesAndClosesOnlyWhatThePageAllows ()
        {
            var book = new Warehouse.Component.WorkBook.WorkBook { NoPagesWidget = new Label ("none") };
            var window = new Window ("book") { book };
            window.ShowAll ();
            Page first = new Page (), second = new Page { KeepOpen = true };
            var changes = new List<Warehouse.Component.WorkBook.WorkBookPage> ();
            book.CurrentPageChanged += (s, e) => changes.Add (e.PreviousPage);
            book.AddPage (first);
            Assert.False (book.NoPagesWidget.Visible);
            book.AddPage (second);
            Assert.Same (second, book.CurrentPage);
            Assert.Equal (new [] { "adding", "to", "away" }, first.Calls);
            Assert.Equal (new [] { null, first }, changes);
            Assert.Throws<WorkPageAddException> (() => book.AddPage (second));

            Assert.False (second.RequestClose ());
            Assert.Equal (2, book.PagesCount);
            book.CurrentPage = first;
            Assert.True (first.RequestClose ());
            Assert.Equal (new [] { "adding", "to", "away", "to", "close" }, first.Calls);
            Assert.Same (second, book.GetPageAt (0));
            Assert.Same (second, book.CurrentPage);
            second.KeepOpen = false;
            second.RequestClose ();
            Assert.Equal (0, book.PagesCount);
            Assert.True (book.NoPagesWidget.Visible);
            window.Destroy ();
        }
        [Fact]
        public void ListViewCellTextComesFromLookupsAndRequestsAndStyleFromTheCellFirst ()
        {
            var lookup = new CellTextLookup<string> ("Code") { Lookup = new Dictionary<string, string> { { "x", "ex" } } };
            var name = new CellText ("Name");
            name.ObjectToStringRequest += (s, e) => e.Text = e.Cell.Row + ":" + e.Text;
            var listView = new ListView ();
            listView.ColumnController.Add (new Column ("Name", name, 1));
            listView.ColumnController.Add (new Column ("Code", lookup, 1));
            listView.Model = new List<Row> { new Row { Name = "a", Code = "x" }, new Row { Name = "b", Code = "y" } };
            Assert.Equal ("ex", lookup.ObjectToString (new CellPosition (1, 0), "x"));
            Assert.Equal ("y", lookup.ObjectToString (new CellPosition (1, 1), "y"));
            Assert.Equal ("1:b", name.ObjectToString (new CellPosition (0, 1), "b"));
            var date = new CellTextDate ("Name");
            var day = new DateTime (2024, 3, 5);
            Assert.Equal (string.Empty, date.ObjectToString (CellPosition.Empty, DateTime.MinValue));
            Assert.Equal (day, date.ParseObject (date.ObjectToString (CellPosition.Empty, day)));
            Assert.Equal (DateTime.MinValue, date.ParseObject ("no date"));
            var number = new CellTextDocumentNumber ("Name");
            Assert.Equal ("0000000012", number.ObjectToString (CellPosition.Empty, 12L));
            Assert.Equal (12L, number.ParseObject ("0000000012"));

            listView.CellStyleProvider = (s, e) => e.Style = new PangoStyle { Bold = ((Row) e.RowObject).Name == "b" };
            lookup.CellStyleProvider = (s, e) => e.Style = new PangoStyle { Italic = true };
            Assert.True (listView.QueryCellStyle (StateType.Normal, new CellPosition (0, 1)).Bold);
            Assert.False (listView.QueryCellStyle (StateType.Normal, new CellPosition (0, 0)).Bold);
            Assert.True (listView.QueryCellStyle (StateType.Normal, new CellPosition (1, 1)).Italic);
        }

        [Fact]
        public void BarCodeGeneratorDrawsValidDataAndRefusesTheRest ()
        {
            var settings = new BarCodeSettings { Type = BarCodeType.Ean13, Data = "5901234123457" };
            var generator = new BarCodeGenerator (settings);
            Assert.Equal (95, generator.LinearModules (out bool [] guards, out _).Length);
            Assert.True (guards [0] && guards [47] && !guards [10]);
            using (var surface = new Cairo.ImageSurface (Cairo.Format.Argb32, 1, 1))
            using (var context = new Cairo.Context (surface))
            using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context)) {
                BarCodeImage image = generator.GenerateImage (layout);
                Assert.True (image.Width >= 95 && image.Height > 0);
            }

            settings.Data = "59012341234AB";
            Assert.False (generator.TestRender (out string error));
            Assert.NotNull (error);
            Assert.Throws<FormatException> (() => generator.GenerateImage (null));
        }

        [Fact]
        public void AvailableLocalesAreTheCultureFoldersHoldingThePackage ()
        {
            string folder = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
            foreach (string [] file in new [] { new [] { "de", "pkg" }, new [] { "bg_BG", "pkg" }, new [] { "fr", "other" }, new [] { "qq-nothing", "pkg" } }) {
                Directory.CreateDirectory (Path.Combine (folder, file [0], "LC_MESSAGES"));
                File.WriteAllText (Path.Combine (folder, file [0], "LC_MESSAGES", file [1] + ".mo"), string.Empty);
            }
            Assert.Equal (new [] { "bg-BG", "de" }, ComponentHelper.GetAvailableLocales ("pkg", folder).Select (c => c.Name));
            Assert.Empty (ComponentHelper.GetAvailableLocales ("pkg", Path.Combine (folder, "none")));
        }

        [Fact]
        public void TouchFriendlyGrowsEachWidgetOnceAndSkipsDisabledOnes ()
        {
            var label = new Label ("text");
            var kept = new Label ("kept");
            var settings = new VBox { kept };
            var button = new Button ("ok");
            var box = new VBox { label, settings, button };
            var window = new Window ("touch") { box };
            window.ShowAll ();
            ComponentHelper.DisableTouchFriendly (settings);
            int size = label.Style.FontDescription.Size;

            ComponentHelper.MakeTouchFriendly (box);
            ComponentHelper.MakeTouchFriendly (box);
            while (Application.EventsPending ())
                Application.RunIteration (false);
            Assert.Equal ((int) (size * 1.3), label.Style.FontDescription.Size);
            Assert.True (button.HeightRequest >= 40);
            Assert.False (ComponentHelper.GetIsTouchFriendly (kept));
            Assert.Equal (size, kept.Style.FontDescription.Size);
            window.Destroy ();
        }

        internal static Gdk.EventKey MakeKey (Gdk.Key key)
        {
            Gdk.Event evnt = Gdk.EventHelper.New (Gdk.EventType.KeyPress);
            // GdkEventKey: state and keyval follow type, window, send_event and time.
            System.Runtime.InteropServices.Marshal.WriteInt32 (evnt.Handle, 2 * System.IntPtr.Size + 12, (int) key);
            return new Gdk.EventKey (evnt.Handle);
        }

        [Fact]
        public void GridNavigatorMovesTheEditOverEditableCellsAndKeepsRefusedValues ()
        {
            var model = new List<Row> { new Row { Name = "a", Code = "x" }, new Row { Name = "b", Code = "y" } };
            var listView = new ListView { CellsFucusable = true };
            listView.ColumnController.Add (new Column ("Name", new CellText ("Name") { IsEditable = true }, 1));
            listView.ColumnController.Add (new Column ("Hidden", new CellText ("Code") { IsEditable = true }, 1) { Visible = false });
            listView.ColumnController.Add (new Column ("Fixed", new CellText ("Code"), 1));
            listView.ColumnController.Add (new Column ("Code", new CellText ("Code") { IsEditable = true }, 1));
            listView.Model = model;
            var nav = new GridNavigator (listView, (row, column) => listView.BeginCellEdit (new CellEventArgs (column, row)),
                rowCreator: () => { model.Add (new Row ()); return true; });

            Assert.True (nav.EditNext (0, 0, Gdk.Key.Return));
            Assert.Equal (new CellPosition (3, 0), listView.EditedCell);
            Assert.True (nav.EditNext (3, 0, Gdk.Key.Return));
            Assert.Equal (new CellPosition (0, 1), listView.EditedCell);
            nav.CanCreateNewRow = () => false;
            Assert.False (nav.EditNext (3, 1, Gdk.Key.Return));
            Assert.Equal (2, model.Count);
            nav.CanCreateNewRow = null;
            Assert.True (nav.EditNext (3, 1, Gdk.Key.Return));
            Assert.Equal (new CellPosition (0, 2), listView.EditedCell);
            Assert.True (nav.EditPrev (0, 2, Gdk.Key.Left));
            Assert.Equal (new CellPosition (3, 1), listView.EditedCell);
            Assert.False (nav.EditPrev (0, 0, Gdk.Key.Left));

            listView.ColumnController [0].EditNext += (row, key) => row == 0;
            Assert.True (nav.EditNext (0, 0, Gdk.Key.Return));
            Assert.Equal (new CellPosition (3, 1), listView.EditedCell);

            var cell = (CellText) listView.ColumnController [3].ListCell;
            cell.Entry.Text = "bad";
            var stored = new List<string> ();
            Func<CellPosition, string, bool> evaluate = (position, text) => { stored.Add (text); return text != "bad"; };
            var args = new CellKeyPressEventArgs (listView.EditedCell, MakeKey (Gdk.Key.Return), cell.Entry);
            nav.ColumnKeyPress (args, evaluate);
            Assert.Equal (new CellPosition (3, 1), listView.EditedCell);
            Assert.NotNull (args.RetVal);
            cell.Entry.Text = "bad";
            string chosen = null;
            nav.ColumnKeyPress (new CellKeyPressEventArgs (listView.EditedCell, MakeKey (Gdk.Key.Tab), cell.Entry), evaluate, (text, useCell) => chosen = text);
            Assert.Equal ("bad", chosen);
            cell.Entry.Text = "good";
            nav.ColumnKeyPress (new CellKeyPressEventArgs (listView.EditedCell, MakeKey (Gdk.Key.Tab), cell.Entry), evaluate);
            Assert.Equal (new CellPosition (0, 2), listView.EditedCell);
            Assert.Equal (new [] { "bad", "bad", "good" }, stored);
        }

        [Fact]
        public void EntryAutoCompleteLoadsItsModelOnceWhenTypedInAndNamesThePickedEntity ()
        {
            int requests = 0;
            var entry = new Entry ();
            var autoComplete = new EntryAutoComplete<string> ("names") {
                Entry = entry,
                OnModelRequested = () => { requests++; return new [] { "Apple", "Pear", "Grape" }; }
            };
            Assert.Equal (0, requests);

            entry.Text = "ap";
            entry.Text = "ape";
            Assert.Equal (1, requests);
            TreeModel model = entry.Completion.Model;
            Assert.Equal (3, model.IterNChildren ());
            model.IterNthChild (out TreeIter iter, 2);
            Assert.Equal ("Grape", model.GetValue (iter, 0));

            // picking a suggestion puts it in the entry and names its entity
            string picked = null;
            autoComplete.Selected += (o, args) => picked = args.SelectedEntity;
            g_signal_emit_by_name (entry.Completion.Handle, "match-selected", model.Handle, ref iter, out bool _);
            Assert.Equal ("Grape", picked);
            Assert.Equal ("Grape", entry.Text);
        }

        [System.Runtime.InteropServices.DllImport ("libgobject-2.0.so.0")]
        private static extern void g_signal_emit_by_name (System.IntPtr instance, string signal, System.IntPtr model, ref TreeIter iter, out bool handled);

        private class ColorProbeCell : Cell
        {
            public Cairo.Color? Drawn;
            public ColorProbeCell () : base ("Name") { }
            public override void Render (CellContext context, StateType state, CellPosition position) => Drawn = context.Theme.Colors.GetWidgetColor (GtkColorClass.Text, StateType.Normal);
        }

        [Fact]
        public void ListViewCellsDrawInTheColoursOfTheListViewsStyle ()
        {
            ListView listView = MakeListView (1, out List<Row> _);
            var probe = new ColorProbeCell ();
            listView.ColumnController.Add (new Column ("Probe", probe, 1));
            listView.ModifyText (StateType.Normal, new Gdk.Color (255, 0, 0));
            var window = new Window ("theme") { listView };
            window.SetDefaultSize (300, 100);
            window.ShowAll ();
            listView.GdkWindow.ProcessUpdates (true);
            while (Application.EventsPending ())
                Application.RunIteration (false);
            Assert.Equal (1, probe.Drawn.Value.R);
            Assert.Equal (0, probe.Drawn.Value.G);
            window.Destroy ();
        }

        public class SampleReceipt : Warehouse.Business.Documenting.DocumentBase
        {
            public override string Name => "Receipt";
            public override string FileName => "Receipt.xml";
            public override string FormName => "TestReceiptForm";
            public override object Clone () => MemberwiseClone ();

            [Warehouse.Business.Documents.FormMemberMapping ("title", Warehouse.Business.Documents.FormMemberType.Constant)]
            public static string Title => "RECEIPT";

            [Warehouse.Business.Documents.FormMemberMapping ("partner")]
            [Warehouse.Business.Documents.FormMemberMapping ("partnerCopy")]
            public string Partner { get; set; }

            [Warehouse.Business.Documents.FormMemberMapping ("lines", Warehouse.Business.Documents.FormMemberType.Table)]
            public List<SampleLine> Lines { get; } = new List<SampleLine> ();
        }

        public class SampleLine
        {
            [Warehouse.Business.Documents.FormMemberMapping ("item")]
            public string Item { get; set; }
        }

        class SampleReceiptForm : Warehouse.Business.Documents.CustomFormProvider
        {
            protected override Warehouse.Business.Documenting.DocumentBase CreateSampleDocument () => new SampleReceipt ();

            public override System.Xml.Linq.XElement GetFormRoot () => System.Xml.Linq.XElement.Parse (
                "<Form formName='TestReceiptForm'><TextBox sourceField='title'/><TextBox sourceField='partnerCopy'/><Table sourceTable='lines'/></Form>");
        }

        [Fact]
        public void LoadForm_BindsTheDocumentsMappedMembersIntoTheFormOfItsProvider ()
        {
            ComponentHelper.AddonForms ["TestReceiptForm"] = new SampleReceiptForm ();
            var receipt = new SampleReceipt { Partner = "ACME" };
            receipt.Lines.Add (new SampleLine { Item = "Tea" });
            var form = ComponentHelper.LoadForm (receipt);

            var boxes = form.Children.OfType<Warehouse.Component.Documenting.TextBox> ().ToList ();
            Assert.Equal ("TestReceiptForm", form.FormName);
            Assert.Equal ("RECEIPT", boxes [0].BindableFields [boxes [0].SourceField]);
            Assert.Equal ("ACME", boxes [1].BindableFields [boxes [1].SourceField]);

            // the table: a header row naming the rows' mapped field, then a row for each line, a cell a column
            var table = form.Children.OfType<Warehouse.Component.Documenting.Table> ().Single ();
            var cells = table.Children.Cast<Warehouse.Component.Documenting.HBox> ()
                .Select (row => (Warehouse.Component.Documenting.TextBox) ((Warehouse.Component.Documenting.TableCell) row.Children.Single ()).Children.Single ()).ToList ();
            Assert.Equal ("item", cells [0].Text);
            Assert.Equal ("Tea", cells [1].BindableFields [cells [1].SourceField]);
        }

        [Fact]
        public void DebounceHelper_RunsOnceAfterTheLastSignalOfABurst_AndStopDropsIt ()
        {
            int runs = 0;
            using (var debounce = new Warehouse.Business.DebounceHelper (() => System.Threading.Interlocked.Increment (ref runs), 100)) {
                for (int i = 0; i < 5; i++) {
                    debounce.Signal ();
                    System.Threading.Thread.Sleep (30);
                }
                Assert.Equal (0, runs);
                System.Threading.Thread.Sleep (300);
                Assert.Equal (1, runs);
                Assert.False (debounce.IsRunning);

                debounce.Signal ();
                debounce.Stop ();
                debounce.ExecuteIfDebouncing ();
                System.Threading.Thread.Sleep (200);
                Assert.Equal (1, runs);
            }
        }

        private static void RunPending ()
        {
            while (Application.EventsPending ())
                Application.RunIteration (false);
        }

        /// <summary>Presses and releases the pointer on the middle of a drawable of a custom-drawn layout.</summary>
        private static void Click (Widget layout, Warehouse.Business.Geometry.RectangleD at)
        {
            foreach (Gdk.EventType type in new [] { Gdk.EventType.ButtonPress, Gdk.EventType.ButtonRelease }) {
                Gdk.Event evnt = Gdk.EventHelper.New (type);
                // GdkEventButton: window follows type, x and y follow send_event and time, button follows axes and state
                System.Runtime.InteropServices.Marshal.WriteInt64 (evnt.Handle, 2 * System.IntPtr.Size + 8, System.BitConverter.DoubleToInt64Bits (at.X + at.Width / 2));
                System.Runtime.InteropServices.Marshal.WriteInt64 (evnt.Handle, 2 * System.IntPtr.Size + 16, System.BitConverter.DoubleToInt64Bits (at.Y + at.Height / 2));
                System.Runtime.InteropServices.Marshal.WriteInt32 (evnt.Handle, 3 * System.IntPtr.Size + 28, 1);
                System.Runtime.InteropServices.Marshal.WriteIntPtr (evnt.Handle, System.IntPtr.Size, layout.GdkWindow.Handle);
                layout.ProcessEvent (evnt);
            }
            RunPending ();
        }

        private static Window ShowLayout (Widget layout)
        {
            var window = new Window ("layout") { layout };
            window.SetDefaultSize (400, 500);
            window.ShowAll ();
            RunPending ();
            return window;
        }

        [Fact]
        public void PinpadTypesPressedDigitsIntoItsEntry_BackDropsOne_ClearEmptiesThenCancels ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var entry = new Warehouse.Widgets.CustomDraw.TextEntry (layout) { OpenVirtualKeyboardOnClick = false };
            var pinpad = new Warehouse.Widgets.CustomDraw.Pinpad (layout, "OK", "Cancel") { Entry = entry };
            int ok = 0, cancel = 0;
            pinpad.PositivePressed += (s, e) => ok++;
            pinpad.NegativePressed += (s, e) => cancel++;
            Window window = ShowLayout (layout);
            var buttons = pinpad.Drawables.OfType<Warehouse.Widgets.CustomDraw.CustomDrawButton> ().ToList ();
            Warehouse.Business.Geometry.RectangleD Key (string text) => buttons.Single (b => b.Text == text).Allocation;

            foreach (string digit in new [] { "1", "9", "0", "5" })
                Click (layout, Key (digit));
            Assert.Equal ("1905", entry.Text);
            // the key without text on the right of 0 takes the last digit back, the one on its left clears
            Click (layout, buttons.Single (b => b.Text == null && b.Allocation.X > Key ("0").X).Allocation);
            Assert.Equal ("190", entry.Text);
            Click (layout, Key ("OK"));
            Assert.Equal (1, ok);
            var clear = buttons.Single (b => b.Text == null && b.Allocation.X < Key ("0").X).Allocation;
            Click (layout, clear);
            Assert.Equal (string.Empty, entry.Text);
            Assert.Equal (0, cancel);
            Click (layout, clear);
            Assert.Equal (1, cancel);
            window.Destroy ();
        }

        [Fact]
        public void PanelMoveRepeatsTheDirectionOfAHeldArrow_AndStopsOnRelease ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var panel = new Warehouse.Widgets.CustomDraw.CustomDrawPanelMove (layout, true, true);
            int right = 0, left = 0;
            panel.Right += (s, e) => right++;
            panel.Left += (s, e) => left++;
            Window window = ShowLayout (layout);
            Warehouse.Business.Geometry.RectangleD arrow = panel.Drawables [1].Allocation;

            Send (layout, Gdk.EventType.ButtonPress, arrow.X + arrow.Width / 2, arrow.Y + arrow.Height / 2);
            Assert.Equal (1, right);
            for (int i = 0; i < 32; i++) {
                System.Threading.Thread.Sleep (25);
                RunPending ();
            }
            Send (layout, Gdk.EventType.ButtonRelease, arrow.X + arrow.Width / 2, arrow.Y + arrow.Height / 2);
            int held = right;
            Assert.True (held > 2, held.ToString ());
            for (int i = 0; i < 8; i++) {
                System.Threading.Thread.Sleep (25);
                RunPending ();
            }
            Assert.Equal (held, right);
            Assert.Equal (0, left);
            window.Destroy ();
        }

        private static void Wait (int milliseconds)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds (milliseconds); DateTime.Now < end; System.Threading.Thread.Sleep (20))
                RunPending ();
        }

        [Fact]
        public void PinpadCancelsItselfWhenLeftIdle_AndEveryKeyRestartsTheCountdown ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var entry = new Warehouse.Widgets.CustomDraw.TextEntry (layout) { OpenVirtualKeyboardOnClick = false };
            var pinpad = new Warehouse.Widgets.CustomDraw.Pinpad (layout, "OK", "Cancel", 2) { Entry = entry };
            int cancel = 0;
            pinpad.NegativePressed += (s, e) => cancel++;
            Window window = ShowLayout (layout);
            pinpad.RestartAutoClose ();

            Wait (1300);
            Assert.Equal ("Cancel (1)", pinpad.NegativeButton.Text);
            Click (layout, pinpad.Drawables.OfType<Warehouse.Widgets.CustomDraw.CustomDrawButton> ().Single (b => b.Text == "7").Allocation);
            Assert.Equal ("Cancel", pinpad.NegativeButton.Text);
            Wait (1300);
            Assert.Equal (0, cancel);
            Wait (1500);
            Assert.Equal (1, cancel);
            window.Destroy ();
        }

        [Fact]
        public void PinpadWithCloseDisabledHiddenAndShownAgainKeepsCancelHiddenAndNeverCancelsItself ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var pinpad = new Warehouse.Widgets.CustomDraw.Pinpad (layout, "OK", "Cancel", 1) { CloseDisabled = true };
            int cancel = 0;
            pinpad.NegativePressed += (s, e) => cancel++;
            Window window = ShowLayout (layout);

            pinpad.Visible = false;
            pinpad.Visible = true;
            Wait (1600);
            Assert.False (pinpad.NegativeButton.Visible);
            Assert.Equal (0, cancel);
            window.Destroy ();
        }

        [Fact]
        public void ToggleButtonFlipsOnEachClick_AndWithoutAllowToggleOnlyReportsTheClick ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var toggle = new Warehouse.Widgets.CustomDraw.CustomDrawToggleButton (layout, "Bold");
            var states = new List<bool> ();
            toggle.Toggled += (s, e) => states.Add (toggle.Active);
            Window window = ShowLayout (layout);

            Click (layout, toggle.Allocation);
            Click (layout, toggle.Allocation);
            Assert.Equal (new [] { true, false }, states);
            toggle.AllowToggle = false;
            Click (layout, toggle.Allocation);
            Assert.Equal (new [] { true, false, true }, states);
            Assert.False (toggle.Active);
            window.Destroy ();
        }

        [Fact]
        public void RoundedErrorIsDismissedByATapOnceDrawn_AndHidesItselfAfterItsDelay ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var error = new Warehouse.Widgets.CustomDraw.RoundedError (layout, 1) { Text = "Unknown card" };
            Window window = ShowLayout (layout);
            error.Visible = true;
            RunPending ();
            Click (layout, error.Allocation);
            Assert.False (error.Visible);

            error.Visible = true;
            RunPending ();
            Assert.True (error.Visible);
            Wait (1400);
            Assert.False (error.Visible);
            window.Destroy ();
        }

        private class OrderLayout : Warehouse.Widgets.CustomDraw.LayoutBase
        {
            public readonly Warehouse.Widgets.CustomDraw.OrderListView List;

            public OrderLayout () : base (false)
            {
                List = new Warehouse.Widgets.CustomDraw.OrderListView (this, 12);
            }

            protected override void OnDraw (Warehouse.Widgets.CustomDraw.CustomDrawContext context)
            {
                List.Allocation = Allocation.GetRectangleD ();
                List.OnDraw (context);
            }
        }

        [Fact]
        public void OrderListViewShowsAnAddedLineFocused_AndATapActivatesTheTappedRow ()
        {
            Warehouse.Business.BusinessDomain.AppConfiguration ??= new Warehouse.Business.ConfigurationProvider ();
            Warehouse.Business.Operations.OperationDetail Line (string name, double price) => new Warehouse.Business.Operations.OperationDetail {
                Item = new Warehouse.Business.Entities.Item { Name = name, MUnit = "pcs" }, ItemName = name, ItemId = 1, Quantity = 2, PriceOut = price
            };
            var layout = new OrderLayout ();
            var tea = Line ("Tea", 1.5);
            var lines = new List<Warehouse.Business.Operations.OperationDetail> { tea };
            layout.List.LoadSale (lines, tea, null);
            Window window = ShowLayout (layout);

            var cake = Line ("Cake", 4);
            lines.Add (cake);
            layout.List.LoadSale (lines, cake, null);
            RunPending ();
            Assert.Equal (2, layout.List.Items.Count);
            Assert.Equal (1, layout.List.FocusedRow);
            Assert.Same (cake, layout.List.FocusedItem.Detail);

            int activated = 0;
            layout.List.RowActivated += (s, e) => activated++;
            Click (layout, layout.List.Items [0].Allocation);
            Assert.Equal (1, activated);
            Assert.Same (tea, layout.List.FocusedItem.Detail);
            window.Destroy ();
        }

        [Fact]
        public void OrderListViewTappedBeforeAnySaleIsLoadedActivatesWithNoFocusedItem ()
        {
            var layout = new OrderLayout ();
            int activated = 0;
            layout.List.RowActivated += (s, e) => activated++;
            Window window = ShowLayout (layout);

            Click (layout, layout.List.Allocation);
            Assert.Equal (1, activated);
            Assert.Null (layout.List.FocusedItem);
            window.Destroy ();
        }

        private class NumbersLayout : Warehouse.Widgets.CustomDraw.LayoutBase
        {
            public readonly Warehouse.Widgets.CustomDraw.OrderGridView Grid;

            public NumbersLayout () : base (false)
            {
                Grid = new Warehouse.Widgets.CustomDraw.OrderGridView (this, 12);
            }

            protected override void OnDraw (Warehouse.Widgets.CustomDraw.CustomDrawContext context)
            {
                Grid.Allocation = Allocation.GetRectangleD ();
                Grid.OnDraw (context);
            }
        }

        [Fact]
        public void OrderGridViewShowsTheOrderNumbers_AndATapActivatesTheTappedOne ()
        {
            var layout = new NumbersLayout ();
            layout.Grid.LoadNumbers (new long [] { 101, 102, 103 });
            Window window = ShowLayout (layout);
            Assert.Equal (new long [] { 101, 102, 103 }, layout.Grid.Items.Select (i => i.OrderNumber));

            int activated = 0;
            layout.Grid.RowActivated += (s, e) => activated++;
            Click (layout, layout.Grid.Items [1].Allocation);
            Assert.Equal (1, activated);
            Assert.Equal (102, layout.Grid.FocusedItem.OrderNumber);
            window.Destroy ();
        }

        [Fact]
        public void OrderGridViewWithHeightSnapFillsTheViewWithRowsThatDoNotOverlap_AndATapActivatesTheTappedOne ()
        {
            var layout = new NumbersLayout ();
            layout.Grid.ItemHeightSnap = true;
            layout.Grid.LoadNumbers (Enumerable.Range (1, 12).Select (n => (long) n));
            Window window = ShowLayout (layout);
            var first = layout.Grid.Items [0].Allocation;
            var last = layout.Grid.Items [11].Allocation;
            Assert.True (last.Y > first.Y);
            Assert.True (layout.Grid.Items.All (i => i.Allocation.Y == first.Y || i.Allocation.Y >= first.Y + first.Height));
            Assert.Equal (layout.Grid.Allocation.Y + layout.Grid.Allocation.Height - 4, last.Y + last.Height, 6);

            Click (layout, last);
            Assert.Equal (12, layout.Grid.FocusedItem.OrderNumber);
            window.Destroy ();
        }

        public class PriceRow
        {
            public string Name { get; set; }
            public double Price { get; set; }
        }

        [Fact]
        public void DataGridWritesAnEditedCellBackIntoItsSourceRow ()
        {
            var table = new System.Data.DataTable ();
            table.Columns.Add ("Name", typeof (string));
            table.Columns.Add ("Price", typeof (double));
            table.Rows.Add ("pear", 1234.5);
            table.Rows.Add ("fig", 2.0);
            var grid = new DataGrid { DataSource = table };
            grid.DataBind (new DataGridColumn [] { new DataGridColumnText ("Name", "Fruit"), new DataGridColumnFloat ("Price", "Price") { FreezeFractionLength = true } });
            var window = new Window ("grid") { grid };
            window.ShowAll ();
            RunPending ();

            grid.SetCursor (1, 1, true);
            RunPending ();
            var treeView = (TreeView) ((ScrolledWindow) grid.Children [0]).Child;
            var editor = (Entry) treeView.Children [0];
            Assert.Equal ("2", editor.Text);
            editor.Text = "7.25";
            editor.Activate ();
            RunPending ();
            Assert.Equal (7.25, table.Rows [1] ["Price"]);
            Assert.Equal (7.25.ToString ("N2"), grid.ToDataTable ().Rows [1] [1]);
            window.Destroy ();
        }

        [Fact]
        public void DataGridColumnsFormatForViewAndEdit_AndTreatUnreadableValuesAsZeroOrEqual ()
        {
            var price = new DataGridColumnFloat (0, "Price") { FreezeFractionLength = true };
            Assert.Equal (1234.5.ToString ("N2"), price.CellToString (1234.5));
            Assert.Equal ("0", price.CellToString ("abc"));
            Assert.Equal (0, price.CellToObject (string.Empty));
            Assert.Equal (-1, price.Compare ("2", "10"));
            Assert.Equal (0, price.Compare ("x", "10"));
            var text = new DataGridColumnText (0, "Name");
            Assert.True (text.Compare ("apple", "pear") < 0);

            var date = new DataGridColumnDate (0, "Date") { ViewModeFormat = "dd.MM.yyyy", EditModeFormat = "yyyy-MM-dd" };
            Assert.Equal ("03.02.2026", date.CellToString (new DateTime (2026, 2, 3)));
            Assert.Equal ("??/??/????", date.CellToString ("no date"));
            Assert.Equal (new DateTime (2026, 2, 3), date.CellToObject ("2026-02-03"));
            Assert.Equal (1, date.Compare ("03.02.2026", "02.02.2026"));
            Assert.Equal (0, date.Compare ("not a date", "02.02.2026"));
        }

        [Fact]
        public void EntityBaseKeepsItsColourInItsXml_MarksOnlyARealChangeDirty_AndItsCloneIsEqualUntilChanged ()
        {
            var settings = new TileSettings { Color = new Warehouse.Business.ColorSetting (1, 2, 3) };
            var stored = TileSettings.FromXml (settings.ToXml ());
            Assert.False (stored.IsDirty);
            stored.Color = new Warehouse.Business.ColorSetting (1, 2, 3);
            stored.X = null;
            Assert.False (stored.IsDirty);
            stored.Color = new Warehouse.Business.ColorSetting (1, 2, 4);
            Assert.True (stored.IsDirty);

            var copy = (TileSettings) stored.Clone ();
            Assert.True (stored.Equals (stored, copy));
            copy.Color = null;
            Assert.False (stored.Equals (stored, copy));
            Assert.Equal (4, stored.Color.Value.Blue);
        }

        [Fact]
        public void DataGridMovesItsCursorOverColumnsAndRows_AndMapsSortedRowsToTheSource ()
        {
            var rows = new System.ComponentModel.BindingList<PriceRow> {
                new PriceRow { Name = "pear", Price = 1234.5 }, new PriceRow { Name = "apple", Price = 2 }, new PriceRow { Name = "fig", Price = 0.25 }
            };
            var grid = new DataGrid { DataSource = rows };
            grid.DataBind (new DataGridColumn [] {
                new DataGridColumnText ("Name", "Fruit"), new DataGridColumnFloat ("Price", "Price") { FreezeFractionLength = true }
            });
            var window = new Window ("grid") { grid };
            window.ShowAll ();
            RunPending ();

            Assert.Equal (1, grid.Columns [1].SourceColumn);
            grid.SetCursor (2, 1, false);
            grid.GetCursor (out int row, out int column);
            Assert.Equal ((2, 1), (row, column));
            grid.SetCursor (1, "Name", false);
            grid.GetCursor (out row, out column);
            Assert.Equal ((1, 0), (row, column));
            grid.SelectedRow = 9;
            Assert.Equal (2, grid.SelectedRow);

            grid.SortColumn = 0;
            RunPending ();
            Assert.Equal (new object [] { "apple", "fig", "pear" }, grid.ToDataTable ().Rows.Cast<System.Data.DataRow> ().Select (r => r [0]));
            Assert.Equal (1234.5.ToString ("N2"), grid.ToDataTable ().Rows [2] [1]);
            grid.SelectedRow = 0;
            Assert.Equal (1, grid.SelectedSourceRow);
            Assert.Equal ("apple", grid.GetSourceRow (0) [0]);

            // a change in the source reaches the shown text
            rows [1].Name = "apricot";
            rows.ResetItem (1);
            Assert.Equal ("apricot", grid.ToDataTable ().Rows [0] [0]);
            window.Destroy ();
        }

        [Fact]
        public void DataGridFollowsDeletionsAndNullValuesOfItsList_ExportsEachColumnsOwnSource_AndRebindsOneColumnSet ()
        {
            var rows = new System.ComponentModel.BindingList<PriceRow> { new PriceRow { Name = "pear", Price = 1 }, new PriceRow { Name = "fig", Price = 2 } };
            var grid = new DataGrid { DataSource = rows };
            grid.DataBind (new DataGridColumn [] { new DataGridColumnFloat ("Price", "Price") });
            rows [0].Name = null;
            rows.ResetItem (0);
            rows.RemoveAt (0);
            Assert.Equal (1, grid.SourceRowsCount);
            Assert.Equal ("2", grid.ToDataTable ().Rows [0] [0]);

            grid.DataBind ();
            grid.Rebind ();
            Assert.Equal (2, ((TreeView) ((ScrolledWindow) grid.Children [0]).Child).Columns.Length);
        }

        [Fact]
        public void DataGridDateColumnOpensItsEditorOnTheDateInTheEditFormat ()
        {
            var table = new System.Data.DataTable ();
            table.Columns.Add ("Date", typeof (DateTime));
            table.Rows.Add (new DateTime (2026, 2, 3));
            var grid = new DataGrid { DataSource = table };
            grid.DataBind (new DataGridColumn [] { new DataGridColumnDate ("Date", "Date") { ViewModeFormat = "dd.MM.yyyy", EditModeFormat = "yyyy-MM-dd" } });
            var window = new Window ("grid") { grid };
            window.ShowAll ();
            RunPending ();

            grid.SetCursor (0, 0, true);
            RunPending ();
            Assert.Equal ("2026-02-03", ((Entry) ((TreeView) ((ScrolledWindow) grid.Children [0]).Child).Children [0]).Text);
            window.Destroy ();
        }

        [Fact]
        public void CairoContextWrapperReleasesItsContextAndSurfaceReferencesWhenDisposedByUsing ()
        {
            using (var surface = new Cairo.ImageSurface (Cairo.Format.Argb32, 4, 4)) {
                using (new CairoContextWrapper (new Cairo.Context (surface))) { }
                Assert.Equal (1u, surface.ReferenceCount);
            }
        }
    
        [Fact]
        public void ImageViewerShowsTheImageWithItsDescription_AndCloseAnswersClose ()
        {
            byte [] png = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 20, 10).SaveToBuffer ("png");
            using (var viewer = new Warehouse.Widgets.Dialogs.ImageViewer (png, "a photo")) {
                Dialog dialog = viewer.DialogControl;
                Assert.Equal ("Image viewer", dialog.Title);
                var all = new List<Widget> ();
                void Walk (Widget w) { all.Add (w); if (w is Container c) foreach (Widget child in c.Children) Walk (child); }
                Walk (dialog);
                Assert.False (all.OfType<Warehouse.Widgets.ImageButtonWidget> ().Single ().Sensitive);
                Assert.Contains (all.OfType<WrapLabel> (), l => l.Text == "a photo");

                ResponseType response = ResponseType.None;
                dialog.Response += (o, args) => response = args.ResponseId;
                all.OfType<Button> ().Single (b => b.Name == "btnClose").Click ();
                Assert.Equal (ResponseType.Close, response);
            }
        }

        public class TileSettings : Warehouse.Widgets.EntityBase<TileSettings>
        {
        }

        private class Tile : Warehouse.Widgets.CustomDraw.CustomDrawButtonEntity<TileSettings>
        {
            public Tile (Warehouse.Widgets.CustomDraw.CustomDrawableContainer parent, int width) : base (parent, new TileSettings { Width = width })
            {
            }

            public override void SetEntityImage (Image img)
            {
            }

            public override void SetActionImage (Image img)
            {
            }
        }

        private class TileButton : Warehouse.Widgets.ButtonEntity<TileSettings>
        {
            public TileButton () : base (new TileSettings ())
            {
            }

            public override void SetEntityImage (Image img)
            {
            }

            public override void SetActionImage (Image img)
            {
            }
        }

        private static void Send (Widget widget, Gdk.EventType type, double x, double y)
        {
            Gdk.Event evnt = Gdk.EventHelper.New (type);
            // button and motion events alike: window follows type, x and y follow send_event and time
            System.Runtime.InteropServices.Marshal.WriteIntPtr (evnt.Handle, System.IntPtr.Size, widget.GdkWindow.Handle);
            System.Runtime.InteropServices.Marshal.WriteInt64 (evnt.Handle, 2 * System.IntPtr.Size + 8, System.BitConverter.DoubleToInt64Bits (x));
            System.Runtime.InteropServices.Marshal.WriteInt64 (evnt.Handle, 2 * System.IntPtr.Size + 16, System.BitConverter.DoubleToInt64Bits (y));
            widget.ProcessEvent (evnt);
            RunPending ();
        }

        [Fact]
        public void GridLayoutMovesAButtonDraggedToAnotherCell_AndATapInMoveModeStillClicksIt ()
        {
            var grid = new Warehouse.Widgets.GridLayout<TileButton, TileSettings> (new TileSettings (), 2, 3);
            var tile = new TileButton ();
            grid.AddEntity (tile, 0, 0);
            int clicks = 0;
            tile.Clicked += (s, e) => clicks++;
            Window window = ShowLayout (grid);
            grid.SetEntityDragMode (Warehouse.Widgets.DragMode.Move);

            // pressed in the tile, dragged over the cell of column 2, row 1 and released there
            Send (tile, Gdk.EventType.ButtonPress, 5, 5);
            Gdk.Rectangle target = ((Widget) grid.GetEntityAt (2, 1)).Allocation;
            Send (grid, Gdk.EventType.MotionNotify, target.X + 5 - tile.Allocation.X, target.Y + 5 - tile.Allocation.Y);
            Send (tile, Gdk.EventType.ButtonRelease, 40, 40);
            Assert.Same (tile, grid.GetEntityAt (2, 1));
            Assert.IsType<Warehouse.Widgets.BlankEntity<TileSettings>> (grid.GetEntityAt (0, 0));
            Assert.True (grid.IsDirty);
            Assert.Equal (0, clicks);

            Send (tile, Gdk.EventType.ButtonPress, 5, 5);
            Send (tile, Gdk.EventType.ButtonRelease, 5, 5);
            // an activated button shows itself pressed for a moment before it clicks
            for (int i = 0; i < 40 && clicks == 0; i++) {
                System.Threading.Thread.Sleep (25);
                RunPending ();
            }
            Assert.Equal (1, clicks);
            window.Destroy ();
        }

        [Fact]
        public void CustomDrawGridLayoutKeepsEveryCellCoveredWhileAButtonIsAddedMovedResizedAndRemoved ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var grid = new Warehouse.Widgets.CustomDraw.CustomDrawGridLayout<Tile, TileSettings> (layout, Warehouse.Widgets.CustomDraw.Themes.ButtonTheme.Default, new TileSettings (), 2, 3);
            Assert.Equal (6, grid.GetPositionsCount (true, false));

            var tile = new Tile (grid, 2);
            grid.AddEntity (tile, 0, 0);
            Assert.Same (tile, grid.GetEntityAt (1, 0));
            Assert.Equal ((4, 1), (grid.GetPositionsCount (true, false), grid.GetPositionsCount (false, true)));

            Assert.True (grid.MoveEntity (tile, 1, 1));
            Assert.Equal ((1, 1), (tile.ButtonSettings.X, tile.ButtonSettings.Y));
            Assert.Same (tile, grid.GetEntityAt (2, 1));
            Assert.IsType<Warehouse.Widgets.CustomDraw.CustomDrawBlankEntity<TileSettings>> (grid.GetEntityAt (0, 0));
            Assert.Equal (5, grid.Entities.Count);
            Assert.True (grid.IsDirty);

            Assert.True (grid.ResizeEntity (tile, 1, 1));
            Assert.Equal (5, grid.GetPositionsCount (true, false));
            grid.RemoveEntity (tile);
            Assert.Equal ((6, 0), (grid.GetPositionsCount (true, false), grid.GetPositionsCount (false, true)));
            Assert.True (Enumerable.Range (0, 6).All (i => grid.GetEntityAt (i % 3, i / 3) != null));
        }

        [Fact]
        public void CustomDrawBookSwitchesPagesByTheirTabs_AndWithAutoRemoveATabClosesThePagesAfterIt ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var book = new Warehouse.Widgets.CustomDraw.CustomDrawBook (layout) { ShowTabs = true };
            foreach (string title in new [] { "One", "Two", "Three" })
                book.AddPage (new Warehouse.Widgets.CustomDraw.CustomDrawBookPage (book, title), title == "One");
            int changes = 0;
            book.CurrentPageChanged += (s, e) => changes++;
            Window window = ShowLayout (layout);

            Click (layout, book.Tabs [1].Allocation);
            Assert.Equal (1, book.CurrentPageIndex);
            Assert.Equal ("Two", book.CurrentPage.PageTitle);
            Assert.Equal (1, changes);

            book.AutoRemovePages = true;
            Click (layout, book.Tabs [2].Allocation);
            Click (layout, book.Tabs [0].Allocation);
            Assert.Equal (1, book.PagesCount);
            Assert.Equal ("One", book.CurrentPage.PageTitle);
            window.Destroy ();
        }

        [Fact]
        public void CustomDrawBookRemovingItsOnlyPageLeavesNoCurrentPage ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var book = new Warehouse.Widgets.CustomDraw.CustomDrawBook (layout);
            book.AddPage (new Warehouse.Widgets.CustomDraw.CustomDrawBookPage (book, "One"), true);
            Window window = ShowLayout (layout);

            book.RemovePage (0);
            Assert.Null (book.CurrentPage);
            Assert.Null (book.CurrentFrozenPage);
            RunPending ();
            window.Destroy ();
        }

        [Fact]
        public void TextEntryTypesCharacterKeysButNotShortcuts_BackSpaceDropsOne_AndEscapeClears ()
        {
            var entry = new Warehouse.Widgets.CustomDraw.TextEntry (new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false));
            void Type (Gdk.Key key, Gdk.ModifierType state = 0)
            {
                Gdk.EventKey evnt = MakeKey (key);
                // GdkEventKey: state comes before keyval
                System.Runtime.InteropServices.Marshal.WriteInt32 (evnt.Handle, 2 * System.IntPtr.Size + 8, (int) state);
                entry.OnKeyPressEvent (entry, new KeyPressEventArgs { Args = new object [] { evnt } });
            }

            foreach (Gdk.Key key in new [] { Gdk.Key.a, Gdk.Key.Key_1, Gdk.Key.Left, Gdk.Key.b })
                Type (key);
            Type (Gdk.Key.c, KeyShortcuts.ControlModifier);
            Assert.Equal ("a1b", entry.Text);
            Type (Gdk.Key.BackSpace);
            Assert.Equal ("a1", entry.Text);
            Type (Gdk.Key.Escape);
            Assert.Equal (string.Empty, entry.Text);
        }

        [Fact]
        public void TextEntryAutoCompleteFiltersAsTheEntryIsTyped_AndReturnPicksTheSelectedSuggestion ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var entry = new Warehouse.Widgets.CustomDraw.TextEntry (layout) { OpenVirtualKeyboardOnClick = false };
            var model = new Warehouse.Data.Model.BindingListModel<string> (new [] { "banana", "apple", "grape" });
            var popup = new Warehouse.Widgets.CustomDraw.TextEntryAutoComplete<string> { Entry = entry, OnModelRequested = () => model };
            Window window = ShowLayout (layout);
            void Press (Gdk.Key key) => entry.OnKeyPressEvent (entry, new KeyPressEventArgs { Args = new object [] { MakeKey (key) } });

            Press (Gdk.Key.a);
            Press (Gdk.Key.p);
            Assert.Equal ("ap", entry.Text);
            // the filter runs once typing pauses; then a tap on the entry opens the suggestions
            for (int i = 0; i < 40 && model.Count != 2; i++) {
                System.Threading.Thread.Sleep (25);
                RunPending ();
            }
            System.Threading.Thread.Sleep (400);
            RunPending ();
            Assert.Equal (new [] { "apple", "grape" }, model);
            Click (layout, entry.Allocation);
            Assert.True (popup.Visible);

            Press (Gdk.Key.Down);
            Press (Gdk.Key.Down);
            Press (Gdk.Key.Return);
            Assert.Equal ("grape", entry.Text);
            Assert.False (popup.Visible);
            popup.Destroy ();
            window.Destroy ();
        }

        [Fact]
        public void TextEntryAutoCompleteFiltersOnAPoolThread_ButRedrawsItsSuggestionsOnlyFromTheGtkLoop ()
        {
            var layout = new Warehouse.Widgets.CustomDraw.EmptyLayout (null, false);
            var entry = new Warehouse.Widgets.CustomDraw.TextEntry (layout) { OpenVirtualKeyboardOnClick = false };
            var model = new Warehouse.Data.Model.BindingListModel<string> (new [] { "banana", "apple", "grape" });
            var popup = new Warehouse.Widgets.CustomDraw.TextEntryAutoComplete<string> { Entry = entry, OnModelRequested = () => model };
            Window window = ShowLayout (layout);
            void Press (Gdk.Key key) => entry.OnKeyPressEvent (entry, new KeyPressEventArgs { Args = new object [] { MakeKey (key) } });
            void WaitForTheFilter (int count)
            {
                for (int i = 0; i < 40 && model.Count != count; i++)
                    System.Threading.Thread.Sleep (25);
                System.Threading.Thread.Sleep (100);
                Assert.Equal (count, model.Count);
            }

            Press (Gdk.Key.a);
            Press (Gdk.Key.p);
            WaitForTheFilter (2);
            RunPending ();
            Click (layout, entry.Allocation);
            Assert.True (popup.Visible);
            Assert.Null (popup.GdkWindow.UpdateArea);

            // the filter's pool thread leaves the shown popup to be redrawn by the Gtk loop; Gtk is not thread-safe
            Press (Gdk.Key.p);
            WaitForTheFilter (1);
            Assert.Null (popup.GdkWindow.UpdateArea);
            RunPending ();
            Assert.True (popup.Visible);
            popup.Destroy ();
            window.Destroy ();
        }
}
}

namespace Warehouse.Tests
{
    [Collection("ModulesDatabase")]
    public class WidgetsDatabaseTests
    {
        static WidgetsDatabaseTests ()
        {
            Application.Init ();
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void ImageCustomizationShowsTheStoredImage_DeletesARemovedOneOnlyOnSave_ThenFallsBackToDefault (string kind)
        {
            Warehouse.Data.DataProvider provider = ModulesDatabaseCollection.Connect (kind);
            if (provider == null) return;
            try {
                byte [] png = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 20, 10).SaveToBuffer ("png");
                new Warehouse.Business.Entities.CustomConfig { Category = "Kiosk", Profile = "p", Key = "Central", Format = "png", Data = png, WorkstationId = 3 }.CommitChanges ();
                using (var dialog = new Warehouse.Widgets.Dialogs.ImageCustomization ("Kiosk", "p", "Central", Warehouse.Widgets.CustomizableImageState.Custom, 3, () => null, folder => { }, true, true)) {
                    var all = new List<Widget> ();
                    void Walk (Widget w) { all.Add (w); if (w is Container c) foreach (Widget child in c.Children) Walk (child); }
                    Walk (dialog.DialogControl);
                    Widget Named (string name) => all.Single (w => w.Name == name);
                    Assert.True (((RadioButton) Named ("rbnCustom")).Active);
                    Assert.IsType<Warehouse.Widgets.ImageButtonWidget> (((Bin) Named ("algImage")).Child);
                    Assert.False (Named ("tblSlideShow").Visible);
                    Assert.Equal (3, Warehouse.Business.Entities.CustomConfig.Get ("Kiosk", "p", "Central").Single ().WorkstationId);

                    ((Button) Named ("btnRemoveCustom")).Click ();
                    Assert.IsType<Warehouse.Widgets.ImageButtonEmptyWidget> (((Bin) Named ("algImage")).Child);
                    Assert.Single (Warehouse.Business.Entities.CustomConfig.Get ("Kiosk", "p", "Central"));

                    ResponseType response = ResponseType.None;
                    dialog.DialogControl.Response += (o, args) => response = args.ResponseId;
                    ((Button) Named ("btnOK")).Click ();
                    Assert.Equal (ResponseType.Ok, response);
                    Assert.Empty (Warehouse.Business.Entities.CustomConfig.Get ("Kiosk", "p", "Central"));
                    // a custom choice left without image falls back to the default one
                    Assert.Equal (Warehouse.Widgets.CustomizableImageState.Default, dialog.ImageState);
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }
    }
}
