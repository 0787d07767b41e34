/*
 * Edits one document's XML form template in a page that shows a tree of template elements, a
 * property grid for the selected element and a print preview built from the same
 * FormTemplateModel. Each tree row stores an index into treeElements, and treeIters maps elements
 * back to rows, so both collections are refilled together whenever the structure changes.
 * Structural edits (add, duplicate, remove, move, drag and drop, paste, undo and redo) go through
 * the model and then AfterStructureChange, which remembers the selection by path, rebuilds the
 * tree and preview, and reselects. Attribute edits only update the row text and schedule a delayed
 * preview rebuild. Saving writes the template into a customized set folder and repoints the
 * document at it; "Use" makes that folder the configured templates folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gdk;
using GLib;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Warehouse.Data;

namespace Warehouse.Presentation.Designer
{
	/// <summary>
	/// Visual designer for the documents' XML templates: a preview of the template next to a tree of the template
	/// elements and a property grid
	/// </summary>
	public class WbpDocumentDesigner : WbpBase
	{
		/// <summary>
		/// Content placed in the drag; the drop handler accepts a drop only when the received value
		/// equals this string.
		/// </summary>
		private const string DragTarget = "valtatro-template-node";

		/// <summary>
		/// Static, so one copied element is shared by every designer page in the process; it holds
		/// a detached copy and stays null until the first copy or cut.
		/// </summary>
		private static XElement clipboard;

		private readonly DocumentBase document;
		private readonly FormTemplateModel model;
		private readonly FieldCatalog catalog;

		private readonly PrintPreview preview;
		private readonly TreeView tree;
		private readonly TreeStore store;
		/// <summary>
		/// Indexed by the integer stored in column 1 of each store row; RefreshTree refills it
		/// together with treeIters, which maps each element back to its row.
		/// </summary>
		private readonly List<XElement> treeElements = new List<XElement>();
		private readonly Dictionary<XElement, TreeIter> treeIters = new Dictionary<XElement, TreeIter>();
		private readonly DesignerProperties properties;

		private readonly ComboBoxText cboAdd;
		private readonly Button btnAdd;
		private readonly Button btnDuplicate;
		private readonly Button btnRemove;
		private readonly Button btnUp;
		private readonly Button btnDown;
		private readonly Button btnUndo;
		private readonly Button btnRedo;
		private readonly Button btnSave;
		private readonly Button btnUse;
		private readonly Button btnCut;
		private readonly Button btnCopy;
		private readonly Button btnPaste;
		private readonly ComboBoxText cboZoom;
		private readonly Label lblStatus;

		/// <summary>
		/// Element selected in the tree, or null; it drives the property grid, the preview overlay
		/// and which buttons are enabled.
		/// </summary>
		private XElement selected;
		/// <summary>
		/// Set when a drag is prepared and cleared when it ends; ResolveDrop refuses every drop
		/// while it is null.
		/// </summary>
		private XElement dragged;
		/// <summary>
		/// True while RefreshTree clears and refills the store, so the selection changes this fires
		/// do not reset selected or clear the property grid.
		/// </summary>
		private bool updatingTree;
		/// <summary>
		/// GLib source id of the pending delayed preview rebuild, or 0 when none is pending.
		/// </summary>
		private uint rebuildTimer;

		public WbpDocumentDesigner(DocumentBase document)
		{
			this.document = document;
			// Loads the template root for the document from its BaseFolder; the second result is
			// discarded.
			var root = ComponentHelper.GetFormXmlRoot(document, out _, document.BaseFolder, false);
			model = new FormTemplateModel(root);
			catalog = FieldCatalog.For(document);

			var window = new Box(Orientation.Vertical, 4);

			// The page toolbar
			var toolbar = new Box(Orientation.Horizontal, 4) { MarginStart = 6, MarginEnd = 6, MarginTop = 6 };

			btnSave = ToolButton("Save.png", Translator.GetString("Save"), (o, e) => SaveTemplate());
			var btnSaveAs = ToolButton("Export.png", Translator.GetString("Save as..."), (o, e) => SaveTemplateAs());
			btnUse = ToolButton("Apply.png", Translator.GetString("Use"), (o, e) => UseTemplates());
			btnUse.TooltipText = Translator.GetString("Use these templates for the documents (Settings > Document templates)");

			btnUndo = IconButton("edit-undo-symbolic", Translator.GetString("Undo") + " (" + KeyShortcuts.ControlModifierString + "+Z)", (o, e) => Undo());
			btnRedo = IconButton("edit-redo-symbolic", Translator.GetString("Redo") + " (" + KeyShortcuts.ControlModifierString + "+Y)", (o, e) => Redo());

			cboAdd = new ComboBoxText();
			btnAdd = ToolButton("Add.png", Translator.GetString("Add"), (o, e) => AddElement());
			btnDuplicate = ToolButton("Copy.png", Translator.GetString("Duplicate"), (o, e) => DuplicateElement());
			btnRemove = ToolButton("Delete.png", Translator.GetString("Remove"), (o, e) => RemoveElement());
			btnUp = IconButton("go-up-symbolic", Translator.GetString("Up"), (o, e) => MoveElement(-1));
			btnDown = IconButton("go-down-symbolic", Translator.GetString("Down"), (o, e) => MoveElement(1));

			btnCut = IconButton("edit-cut-symbolic", Translator.GetString("Cut") + " (" + KeyShortcuts.ControlModifierString + "+X)", (o, e) => CutElement());
			btnCopy = IconButton("edit-copy-symbolic", Translator.GetString("Copy") + " (" + KeyShortcuts.ControlModifierString + "+C)", (o, e) => CopyElement());
			btnPaste = IconButton("edit-paste-symbolic", Translator.GetString("Paste") + " (" + KeyShortcuts.ControlModifierString + "+V)", (o, e) => PasteElement());

			cboZoom = new ComboBoxText { TooltipText = Translator.GetString("Zoom") };
			// The first entry means automatic zoom; CboZoom_Changed parses the percent entries.
			foreach (var z in new[] { Translator.GetString("Auto"), "200%", "150%", "100%", "75%", "50%" })
				cboZoom.AppendText(z);
			cboZoom.Active = 0;
			cboZoom.Changed += CboZoom_Changed;

			var btnClose = ToolButton("Cancel.png", Translator.GetString("Close"), (o, e) => RequestClose());

			foreach (var widget in new Widget[] { btnSave, btnSaveAs, btnUse, new Separator(Orientation.Vertical), btnUndo, btnRedo, new Separator(Orientation.Vertical),
				cboAdd, btnAdd, btnDuplicate, btnRemove, btnUp, btnDown, new Separator(Orientation.Vertical),
				btnCut, btnCopy, btnPaste, new Separator(Orientation.Vertical), cboZoom })
				toolbar.Append(widget);

			lblStatus = new Label { Xalign = 0f, Hexpand = true, Ellipsize = Pango.EllipsizeMode.Middle, MarginStart = 12 };
			toolbar.Append(lblStatus);

			toolbar.Append(btnClose);
			window.Append(toolbar);

			// The template structure
			store = new TreeStore(typeof(string), typeof(int));
			// Column 0 holds the escaped markup of the element description, column 1 the index
			// into treeElements; a search column of -1 turns off typeahead search.
			tree = new TreeView(store) { HeadersVisible = true, SearchColumn = -1, Name = "treeTemplate" };
			var textRenderer = new CellRendererText();
			var column = new TreeViewColumn { Title = Translator.GetString("Template"), Expand = true };
			column.PackStart(textRenderer, true);
			column.AddAttribute(textRenderer, "markup", 0);
			tree.AppendColumn(column);
			tree.Selection.Changed += Tree_SelectionChanged;

			InstallTreeDragAndDrop();

			var treeScroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Automatic, VscrollbarPolicy = PolicyType.Automatic, Child = tree };
			treeScroll.SetSizeRequest(240, -1);

			// The WYSIWYG preview
			preview = new PrintPreview();
			// The preview's print document is created once here; later rebuilds only replace its
			// FormToPrint.
			var form = model.Build(document);
			preview.Document = new GtkFormPrintDocument(form);
			preview.Portrait = !form.Landscape;
			CssHelper.SetBackgroundCss(preview, StateType.Normal, new Gdk.Color(220, 220, 220));
			CssHelper.SetForegroundCss(preview, StateType.Normal, new Gdk.Color(255, 255, 255));
			preview.PagePressed += Preview_PagePressed;
			// The preview calls this per page to get the rectangles it highlights for the
			// selection.
			preview.OverlayRectangles = OverlayFor;

			properties = new DesignerProperties();
			properties.AttributeChanged += Properties_AttributeChanged;
			var propsScroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Never, VscrollbarPolicy = PolicyType.Automatic, Child = properties };
			propsScroll.SetSizeRequest(320, -1);

			var rightPane = new Paned(Orientation.Horizontal) { StartChild = preview, EndChild = propsScroll, ResizeStartChild = true, ResizeEndChild = false, ShrinkEndChild = false };
			var contentPane = new Paned(Orientation.Horizontal) { StartChild = treeScroll, EndChild = rightPane, ResizeStartChild = false, ResizeEndChild = true, ShrinkStartChild = false, Position = 260 };
			contentPane.Vexpand = true;
			window.Append(contentPane);

			OuterKeyPressed += Designer_KeyPressEvent;

			Add(window);
			window.ShowAll();
		}

		public override string PageTitle
		{
			get { return string.Format(Translator.GetString("Design: {0}"), document.Name); }
		}

		protected override string PageDescription
		{
			get { return "Document Designer"; }
		}

		protected override bool PersistGridsState
		{
			get { return false; }
		}

		/// <summary>
		/// Initializes the preview, fills the tree and selects the root; the tree must be filled
		/// before SelectElement, which looks rows up in treeIters.
		/// </summary>
		public override void OnPageAdded()
		{
			base.OnPageAdded();
			preview.Initialize();
			RefreshTree();
			SelectElement(model.Root);
			UpdateButtons();
			ShowFolder();
		}

		/// <summary>
		/// A clean model closes at once; No closes without saving; Cancel, or Yes with a failed
		/// save, keeps the page open.
		/// </summary>
		protected override void OnPageCloseRequested(object sender, Component.WorkBook.WorkBookPageCloseArgs args)
		{
			if (!model.IsDirty)
				return;

			var result = Presentation.Dialogs.Message.ShowDialog(Translator.GetString("Document designer"), string.Empty, Translator.GetString("Do you want to save the changes to the template?"), "Question.png", MessageButtons.YesNoCancel);
			if (result == ResponseType.No)
				return;

			if (result != ResponseType.Yes || !SaveTemplate())
				args.Canceled = true;
		}

		/// <summary>
		/// Removes a pending rebuild so its timer cannot fire Rebuild after the page is closed.
		/// </summary>
		protected override void OnPageClose()
		{
			if (rebuildTimer != 0)
			{
				Source.Remove(rebuildTimer);
				rebuildTimer = 0;
			}
			base.OnPageClose();
		}

		/// <summary>
		/// Walks up from the focused widget so that typing and Delete inside a text field of the
		/// property grid keep their usual meaning.
		/// </summary>
		private void Designer_KeyPressEvent(object o, KeyPressEventArgs args)
		{
			// Do not intercept the edition keys when a text box of the property grid has the focus
			for (var w = (Base.Root as Gtk.Window)?.Focus; w != null; w = w.Parent)
				if (w is Entry || w is TextView || w is SpinButton || w is TextWidget)
					return;

			// Ctrl+Shift+Z redoes like Ctrl+Y; Delete needs no modifier. Any handled key sets
			// RetVal so the event goes no further.
			var control = (args.Event.State & KeyShortcuts.ControlModifier) != 0;
			var shift = (args.Event.State & Gdk.ModifierType.ShiftMask) != 0;
			var handled = true;

			switch (args.Event.Key)
			{
				case Key.z:
				case Key.Z:
					if (!control) { handled = false; break; }
					if (shift) Redo(); else Undo();
					break;
				case Key.y:
				case Key.Y:
					if (!control) { handled = false; break; }
					Redo();
					break;
				case Key.s:
				case Key.S:
					if (!control) { handled = false; break; }
					SaveTemplate();
					break;
				case Key.c:
				case Key.C:
					if (!control) { handled = false; break; }
					CopyElement();
					break;
				case Key.x:
				case Key.X:
					if (!control) { handled = false; break; }
					CutElement();
					break;
				case Key.v:
				case Key.V:
					if (!control) { handled = false; break; }
					PasteElement();
					break;
				case Key.d:
				case Key.D:
					if (!control) { handled = false; break; }
					DuplicateElement();
					break;
				case Key.Delete:
				case Key.KP_Delete:
					RemoveElement();
					break;
				default:
					handled = false;
					break;
			}

			if (handled)
				args.RetVal = true;
		}

		#region Tree

		/// <summary>
		/// Rebuilds every row from the model root and expands all rows.
		/// </summary>
		private void RefreshTree()
		{
			updatingTree = true;
			try
			{
				store.Clear();
				treeElements.Clear();
				treeIters.Clear();
				AddNode(model.Root, null);
				tree.ExpandAll();
			}
			finally
			{
				updatingTree = false;
			}
		}

		/// <summary>
		/// Adds the element and its tree children depth first, so indexes follow document order:
		/// the root gets 0, its first child 1, that child's first child 2.
		/// </summary>
		private void AddNode(XElement e, TreeIter? parent)
		{
			var index = treeElements.Count;
			treeElements.Add(e);

			var iter = parent.HasValue
				? store.AppendValues(parent.Value, GLib.Markup.EscapeText(FormTemplateModel.Describe(e)), index)
				: store.AppendValues(GLib.Markup.EscapeText(FormTemplateModel.Describe(e)), index);
			treeIters[e] = iter;

			foreach (var child in FormTemplateModel.TreeChildren(e))
				AddNode(child, iter);
		}

		/// <summary>
		/// Returns null when the path has no row or its stored index is outside treeElements.
		/// </summary>
		private XElement ElementAt(TreePath path)
		{
			if (path == null || !store.GetIter(out var iter, path))
				return null;

			var index = (int)store.GetValue(iter, 1);
			return index >= 0 && index < treeElements.Count ? treeElements[index] : null;
		}

		/// <summary>
		/// Maps the selected row back to its element and shows it in the property grid together
		/// with the source table of its enclosing Table, if any.
		/// </summary>
		private void Tree_SelectionChanged(object sender, EventArgs e)
		{
			if (updatingTree)
				return;

			if (!tree.Selection.GetSelected(out var iter))
			{
				selected = null;
				properties.Clear();
			}
			else
			{
				var index = (int)store.GetValue(iter, 1);
				selected = index >= 0 && index < treeElements.Count ? treeElements[index] : null;
				if (selected != null)
					properties.Show(selected, catalog, TableSourceFor(selected));
			}

			preview.RedrawOverlay();
			UpdateButtons();
		}

		/// <summary>
		/// Selecting the row raises Tree_SelectionChanged, which updates selected; an element
		/// without a row is ignored.
		/// </summary>
		private void SelectElement(XElement e)
		{
			if (e == null || !treeIters.TryGetValue(e, out var iter))
				return;

			var path = store.GetPath(iter);
			tree.ExpandToPath(path);
			tree.Selection.SelectPath(path);
			tree.ScrollToCell(path, null, false, 0f, 0f);
		}

		/// <summary>
		/// Looks at the element itself and then its ancestors for the nearest Table and returns its
		/// sourceTable attribute, or null when there is no table or no such attribute.
		/// </summary>
		private static string TableSourceFor(XElement e)
		{
			var table = e.AncestorsAndSelf().FirstOrDefault(a => FormTemplateModel.IsKind(a, "Table"));
			return table == null ? null : (string)table.Attribute("sourceTable");
		}

		#endregion

		#region Buttons state

		/// <summary>
		/// Element operations are disabled when nothing or only the root is selected. The add list
		/// holds the kinds allowed inside the selection first, then the parent's allowed kinds not
		/// yet listed; if the selection allows Text and its parent allows Text and Table, the list
		/// is Text, Table, and AddElement adds Text as a child but inserts Table after the
		/// selection.
		/// </summary>
		private void UpdateButtons()
		{
			var isRoot = selected == null || selected == model.Root;

			btnUndo.Sensitive = model.CanUndo;
			btnRedo.Sensitive = model.CanRedo;
			btnSave.Sensitive = model.IsDirty;
			btnRemove.Sensitive = btnDuplicate.Sensitive = btnCut.Sensitive = btnCopy.Sensitive = !isRoot;
			btnUp.Sensitive = btnDown.Sensitive = !isRoot;
			// Enabled only when the copied element fits into or after the selection; Ctrl+V still
			// reaches PasteElement with an empty internal clipboard and then reads the system
			// clipboard.
			btnPaste.Sensitive = selected != null && clipboard != null
				&& (FormTemplateModel.CanPlace(clipboard, selected, FormTemplateModel.Placement.Into) || FormTemplateModel.CanPlace(clipboard, selected, FormTemplateModel.Placement.After));

			// The kinds that can be added into the selection or next to it
			cboAdd.RemoveAll();
			var names = new List<string>();
			if (selected != null)
			{
				names.AddRange(FormTemplateModel.AllowedChildren(selected));
				var parent = FormTemplateModel.TreeParent(selected);
				if (parent != null)
					foreach (var extra in FormTemplateModel.AllowedChildren(parent))
						if (!names.Contains(extra))
							names.Add(extra);
			}
			foreach (var name in names)
				cboAdd.AppendText(name);
			// -1 leaves no active entry when nothing can be added.
			cboAdd.Active = names.Count > 0 ? 0 : -1;
			btnAdd.Sensitive = cboAdd.Sensitive = names.Count > 0;
		}

		#endregion

		#region Drag and drop

		/// <summary>
		/// Tree rows can be moved by dragging: the drag carries DragTarget, motion highlights the
		/// computed drop row, and a successful drop moves the element in the model.
		/// </summary>
		private void InstallTreeDragAndDrop()
		{
			var source = new DragSource { Actions = DragAction.Move };
			source.Prepare += (o, args) =>
			{
				// The root and an empty selection cannot be dragged; returning null content
				// cancels the drag.
				dragged = selected != null && selected != model.Root ? selected : null;
				args.RetVal = dragged != null ? new ContentProvider(new GLib.Value(DragTarget)) : null;
			};
			source.DragEnd += (o, args) => dragged = null;
			tree.AddController(source);

			var target = new DropTarget(GLib.GType.String, DragAction.Move);
			target.Motion += (o, args) =>
			{
				var ok = ResolveDrop((int)args.X, (int)args.Y, out var path, out var pos, out _, out _);
				if (ok)
					tree.SetDragDestRow(path, pos);
				// Returning no action during motion tells GTK this position does not accept the
				// drop.
				args.RetVal = ok ? DragAction.Move : default(DragAction);
			};
			target.Dropped += (o, args) =>
			{
				// The move runs only when the payload matches, the drop position resolves and the
				// model accepts the move; the moved element is then reselected.
				var ok = args.Value.Val is DragTarget
					&& ResolveDrop((int)args.X, (int)args.Y, out _, out _, out var element, out var placement)
					&& model.MoveTo(dragged, element, placement);

				if (ok)
					AfterStructureChange(dragged);
				args.RetVal = ok;
			};
			tree.AddController(target);
		}

		/// <summary>
		/// Converts a pointer position into a target element and placement. An "into" position
		/// becomes Into when the model allows it and otherwise falls back to Before or After, and
		/// pos is adjusted to match so the highlighted row shows what will happen. The last
		/// CanPlace call also checks plain Before and After drops.
		/// </summary>
		private bool ResolveDrop(int x, int y, out TreePath path, out TreeViewDropPosition pos, out XElement element, out FormTemplateModel.Placement placement)
		{
			element = null;
			placement = FormTemplateModel.Placement.After;

			if (dragged == null || !tree.GetDestRowAtPos(x, y, out path, out pos))
			{
				path = null;
				pos = TreeViewDropPosition.After;
				return false;
			}

			element = ElementAt(path);
			if (element == null)
				return false;

			switch (pos)
			{
				case TreeViewDropPosition.Before:
					placement = FormTemplateModel.Placement.Before;
					break;
				case TreeViewDropPosition.After:
					placement = FormTemplateModel.Placement.After;
					break;
				case TreeViewDropPosition.IntoOrBefore:
					placement = FormTemplateModel.CanPlace(dragged, element, FormTemplateModel.Placement.Into)
						? FormTemplateModel.Placement.Into : FormTemplateModel.Placement.Before;
					pos = placement == FormTemplateModel.Placement.Into ? TreeViewDropPosition.IntoOrBefore : TreeViewDropPosition.Before;
					break;
				default:
					placement = FormTemplateModel.CanPlace(dragged, element, FormTemplateModel.Placement.Into)
						? FormTemplateModel.Placement.Into : FormTemplateModel.Placement.After;
					pos = placement == FormTemplateModel.Placement.Into ? TreeViewDropPosition.IntoOrAfter : TreeViewDropPosition.After;
					break;
			}

			return FormTemplateModel.CanPlace(dragged, element, placement);
		}

		#endregion

		#region Element operations

		/// <summary>
		/// The coalesce flag is handed to the model as is. Only the row text is refreshed, not the
		/// whole tree, so the selection and the property grid stay; when the edited element has no
		/// row, the selected row is refreshed instead. The preview is rebuilt after a short delay.
		/// </summary>
		private void Properties_AttributeChanged(XElement e, string attribute, string value, bool coalesce)
		{
			model.SetAttribute(e, attribute, value, coalesce);

			// Keep the tree description in sync
			var changed = treeIters.ContainsKey(e) ? e : selected;
			if (changed != null && treeIters.TryGetValue(changed, out var iter))
				store.SetValue(iter, 0, GLib.Markup.EscapeText(FormTemplateModel.Describe(changed)));

			ScheduleRebuild();
			UpdateButtons();
		}

		private void AddElement()
		{
			var name = cboAdd.ActiveText;
			if (selected == null || string.IsNullOrEmpty(name))
				return;

			// Adds a child when the kind is allowed inside the selection, otherwise inserts a
			// sibling after it, matching the order of the add list.
			var added = FormTemplateModel.AllowedChildren(selected).Contains(name) ? model.AddChild(selected, name) : model.InsertAfter(selected, name);
			AfterStructureChange(added);
		}

		private void DuplicateElement()
		{
			if (selected == null || selected == model.Root)
				return;

			AfterStructureChange(model.Duplicate(selected));
		}

		private void RemoveElement()
		{
			if (selected == null || selected == model.Root)
				return;

			// The parent is taken before removal so the selection moves to it afterwards.
			var parent = FormTemplateModel.TreeParent(selected);
			model.Remove(selected);
			AfterStructureChange(parent);
		}

		/// <summary>
		/// delta is -1 for up and 1 for down; when the model refuses the move nothing is refreshed.
		/// </summary>
		private void MoveElement(int delta)
		{
			if (selected == null || !model.Move(selected, delta))
				return;

			AfterStructureChange(selected);
		}

		private void Undo()
		{
			if (!model.CanUndo)
				return;

			model.Undo();
			// Passing null keeps the current selection's path, which is resolved again against the
			// restored template.
			AfterStructureChange(null);
		}

		private void Redo()
		{
			if (!model.CanRedo)
				return;

			model.Redo();
			AfterStructureChange(null);
		}

		private void CopyElement()
		{
			if (selected == null || selected == model.Root)
				return;

			// A deep copy, so later edits of the template do not change the clipboard; its XML
			// text also goes to the system clipboard for other programs.
			clipboard = new XElement(selected);
			Base.Clipboard.SetContent(new ContentProvider(new GLib.Value(clipboard.ToString())));
			UpdateButtons();
		}

		private void CutElement()
		{
			if (selected == null || selected == model.Root)
				return;

			// The copy must come first, because RemoveElement moves the selection to the parent.
			CopyElement();
			RemoveElement();
		}

		private void PasteElement()
		{
			if (selected == null)
				return;

			if (clipboard != null)
			{
				var pasted = model.Paste(clipboard, selected);
				if (pasted != null)
					AfterStructureChange(pasted);
				return;
			}

			// Without an internal copy, XML text is read from the system clipboard asynchronously;
			// the selection is checked again because it may change meanwhile, and parse or paste
			// errors are shown in the status label.
			Base.Clipboard.ReadTextAsync(null, (o, res, data) =>
			{
				try
				{
					var text = Base.Clipboard.ReadTextFinish(res);
					if (string.IsNullOrWhiteSpace(text) || selected == null)
						return;

					var element = XElement.Parse(text);
					var pasted = model.Paste(element, selected);
					if (pasted != null)
						AfterStructureChange(pasted);
				}
				catch (Exception e)
				{
					lblStatus.Text = e.Message;
				}
			});
		}

		/// <summary>
		/// The target is remembered as a path before the tree is refilled and resolved again in the
		/// changed model, falling back to the root when it no longer resolves.
		/// </summary>
		private void AfterStructureChange(XElement select)
		{
			var selectPath = select != null ? FormTemplateModel.Path(select) : (selected != null ? FormTemplateModel.Path(selected) : string.Empty);
			RefreshTree();
			Rebuild();
			SelectElement(model.Resolve(selectPath) ?? model.Root);
			UpdateButtons();
		}

		#endregion

		#region Preview

		/// <summary>
		/// Each call cancels the pending timer, so a series of edits less than 300 ms apart leads
		/// to one rebuild 300 ms after the last edit. The callback clears the id before rebuilding
		/// and returns false so GLib removes the source.
		/// </summary>
		private void ScheduleRebuild()
		{
			if (rebuildTimer != 0)
				Source.Remove(rebuildTimer);

			rebuildTimer = Timeout.Add(300, () =>
			{
				rebuildTimer = 0;
				Rebuild();
				return false;
			});
		}

		/// <summary>
		/// Build errors are logged and shown in the status label instead of being thrown; the
		/// overlay is redrawn in every case.
		/// </summary>
		private void Rebuild()
		{
			try
			{
				var doc = model.Build(document);
				preview.Document.FormToPrint = doc;
				preview.Portrait = !doc.Landscape;
				preview.PrintDocument(true);
				if (model.IsDirty)
					lblStatus.Text = Translator.GetString("Modified");
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, ErrorSeverity.Error);
				lblStatus.Text = ex.Message;
			}
			preview.RedrawOverlay();
		}

		private void Preview_PagePressed(object sender, PreviewPagePressedArgs args)
		{
			// Maps the clicked page point to a drawn object and then to its template element; page
			// columns are taken as at least 1.
			var drawn = model.HitTest(args.Page, args.Point, Math.Max(1, preview.Document.PageColumns));
			var element = drawn != null ? model.ElementOf(drawn) : null;
			if (element != null)
				SelectElement(element);
		}

		/// <summary>
		/// Elements of the page header or footer are highlighted on every page, other elements only
		/// on the first page they are drawn on; null means no overlay.
		/// </summary>
		private IEnumerable<RectangleD> OverlayFor(int page)
		{
			if (selected == null || preview.Document == null)
				return null;

			var everyPage = FormTemplateModel.IsInPageHeaderOrFooter(selected);
			var columns = Math.Max(1, preview.Document.PageColumns);

			return model.DrawnObjects(selected)
				.Where(d => everyPage || d.Distribution.GetFirstPage(columns) == page)
				.Select(d => new RectangleD(d.DrawLocation, d.ActualSize))
				.ToList();
		}

		/// <summary>
		/// "150%" gives a zoom of 1.5; "Auto", or any text that is not a number with %, turns on
		/// automatic zoom.
		/// </summary>
		private void CboZoom_Changed(object sender, EventArgs e)
		{
			var text = cboZoom.ActiveText ?? string.Empty;
			if (text.EndsWith("%") && int.TryParse(text.TrimEnd('%'), out var z))
				preview.Zoom = z / 100d;
			else
				preview.AutoZoom = true;
		}

		#endregion

		#region Templates

		/// <summary>
		/// Folder under the user data where the customized sets of templates are stored (one folder per set)
		/// </summary>
		private static string CustomRoot
		{
			get { return StoragePaths.CustomDocumentsFolder; }
		}

		private static bool IsCustomFolder(string folder)
		{
			// A case-insensitive prefix test against the custom templates folder.
			return !string.IsNullOrEmpty(folder) && folder.StartsWith(CustomRoot, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A customized set is saved in place, any other set is saved into a customized copy
		/// </summary>
		private string TargetFolder()
		{
			// A source of ".../Classic" gives CustomRoot/Custom_Classic, and built-in templates
			// with no folder give Custom_Default.
			var source = document.BaseFolder ?? string.Empty;
			if (IsCustomFolder(source))
				return source;

			// The customization is saved in a folder named after the source set
			var setName = string.IsNullOrEmpty(source) ? "Default" : Path.GetFileName(source.TrimEnd(Path.DirectorySeparatorChar));
			return Path.Combine(CustomRoot, "Custom_" + setName);
		}

		/// <summary>
		/// "Use" is enabled only for a customized set that is not already the configured templates
		/// folder.
		/// </summary>
		private void ShowFolder()
		{
			var folder = document.BaseFolder;
			var inUse = string.Equals(folder, BusinessDomain.AppConfiguration.DocumentTemplatesFolder, StringComparison.OrdinalIgnoreCase);
			lblStatus.Text = string.IsNullOrEmpty(folder) ? Translator.GetString("Built-in templates") : Path.GetFileName(folder) + (inUse ? " (" + Translator.GetString("in use") + ")" : string.Empty);
			btnUse.Sensitive = IsCustomFolder(folder) && !inUse;
		}

		private bool SaveTemplate()
		{
			return SaveTemplateTo(TargetFolder(), false);
		}

		private void SaveTemplateAs()
		{
			using (var entry = new Dialogs.MessageEntry(Translator.GetString("Save as..."), "Save.png", Translator.GetString("Name of the new set of templates (it will appear in Settings > Document templates):"), string.Empty))
			{
				var source = document.BaseFolder ?? string.Empty;
				// Offers the current customized set name with its "Custom_" prefix removed.
				entry.Text = IsCustomFolder(source) ? Path.GetFileName(source).Substring("Custom_".Length) : string.Empty;

				if (entry.Run() != ResponseType.Ok)
					return;

				// Characters invalid in a file name are removed, so "My/Set" becomes "MySet"; an
				// empty result saves nothing.
				var name = new string(entry.Text.Trim().Where(c => Path.GetInvalidFileNameChars().All(invalid => invalid != c)).ToArray());
				if (name.Length == 0)
					return;

				SaveTemplateTo(Path.Combine(CustomRoot, "Custom_" + name), true);
			}
		}

		/// <param name="copyWholeSet">When saving into another folder the pictures of the source set are always copied;
		/// the other documents of the set only when this is set</param>
		private bool SaveTemplateTo(string folder, bool copyWholeSet)
		{
			// Copies pictures, and with copyWholeSet the other XML templates, from the source set
			// into the new folder without overwriting files already there, then writes this
			// template as FormName.xml.
			try
			{
				Directory.CreateDirectory(folder);

				var source = document.BaseFolder ?? string.Empty;
				if (!string.IsNullOrEmpty(source) && Directory.Exists(source) && !string.Equals(source, folder, StringComparison.OrdinalIgnoreCase))
				{
					var pictures = FormHelper.GetAllSupportedPictureExtensions();
					foreach (var file in Directory.GetFiles(source))
					{
						var extension = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
						if (pictures.Contains(extension) || (copyWholeSet && extension == "xml"))
						{
							var target = Path.Combine(folder, Path.GetFileName(file));
							if (!File.Exists(target))
								File.Copy(file, target);
						}
					}
				}

				var file_ = Path.Combine(folder, Path.ChangeExtension(document.FormName, "xml"));
				// A copy of the root is written, so the model's live root is not attached to the
				// saved XDocument.
				new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement(model.Root)).Save(file_);
				model.MarkSaved();

				// Repointing the document makes later saves go to the same folder, since
				// TargetFolder reads BaseFolder.
				document.BaseFolder = folder;
				document.TemplateFile = file_;

				BusinessDomain.AppConfiguration.PreviewDocumentTemplatesFolder = folder;
				UpdateButtons();
				ShowFolder();
				lblStatus.Text = string.Format(Translator.GetString("Saved to {0}"), file_);
				return true;
			}
			catch (Exception e)
			{
				ErrorHandling.LogException(e, ErrorSeverity.Error);
				Presentation.Dialogs.MessageError.ShowDialog(e.Message, ErrorSeverity.Error, e, MessageButtons.OK);
				return false;
			}
		}

		/// <summary>
		/// Unsaved changes are saved first and the command stops if saving fails; only customized
		/// sets can become the configured templates folder.
		/// </summary>
		private void UseTemplates()
		{
			if (model.IsDirty && !SaveTemplate())
				return;

			var folder = document.BaseFolder;
			if (!IsCustomFolder(folder))
				return;

			BusinessDomain.AppConfiguration.DocumentTemplatesFolder = folder;
			BusinessDomain.AppConfiguration.Save(true);
			ShowFolder();
		}

		#endregion

		#region Widgets helpers

		/// <summary>
		/// Builds a button with a 20 px image from the application's pictures and a text label,
		/// used for the main toolbar commands.
		/// </summary>
		private static Button ToolButton(string icon, string text, EventHandler onClick)
		{
			var box = new Box(Orientation.Horizontal, 4);
			box.Append(FormHelper.LoadImage(icon, 20, 20));
			box.Append(new Label { Text = text });
			var button = new Button { Child = box, TooltipText = text };
			button.Clicked += onClick;
			return button;
		}

		/// <summary>
		/// Builds an image-only button from a named theme icon; the icon name also becomes the
		/// widget name.
		/// </summary>
		private static Button IconButton(string iconName, string tooltip, EventHandler onClick)
		{
			var button = new Button { Child = new Image { IconName = iconName, PixelSize = 20 }, TooltipText = tooltip, Name = iconName };
			button.Clicked += onClick;
			return button;
		}

		#endregion
	}
}
