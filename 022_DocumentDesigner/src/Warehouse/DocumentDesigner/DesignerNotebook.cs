/*
 * Hosts a document designer: a three-page notebook (Design, Preview, XML) sits in a dock frame
 * beside a dockable property grid, a palette and a document-structure tree. The tree store mirrors
 * the form's header, body and footer hierarchy. Each inserted container row subscribes to its
 * Children list, and a dictionary maps that list back to its row, so later list changes add or
 * remove rows. Selection flows both ways: picking a tree row sets the design surface's selected
 * element, and a change of the surface's SelectedDocElement selects the matching row, shows it in
 * the property grid and moves the floating grid near it. The dock layout is built when the widget
 * gets a parent, loaded from DockLayoutFile on realize and saved in OnPageClose, and dock
 * visibility is stashed while a page other than Design is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Gdk;
using Gtk;
using MonoDevelop.Components.Docking;
using DragDropEventArgs = Gtk.DragDropArgs;
using FormatException = System.FormatException;
using Window = Gtk.Window;

namespace Warehouse.DocumentDesigner
{
	public class DesignerNotebook : EventBox
	{
		/// <summary>
		/// Identifies the three dock items whose visibility callers can query, set and observe
		/// through DockableWindowVisibilityChanged.
		/// </summary>
		public enum DockableWindow
		{
			DocumentStructure,
			Palette,
			PropertyGrid
		}

		/// <summary>
		/// Event payload naming which dockable window changed and the visibility reported for it.
		/// While a page other than Design is current, that is the stored state rather than the live
		/// one.
		/// </summary>
		public class DockableWindowVisibilityEventArgs : EventArgs
		{
			private readonly DockableWindow _dockableWindow;
			private readonly bool _visibility;

			public DockableWindowVisibilityEventArgs(DockableWindow dockableWindow, bool visibility)
			{
				_dockableWindow = dockableWindow;
				_visibility = visibility;
			}

			public DockableWindow DockableWindow => _dockableWindow;
			public bool Visibility => _visibility;
		}

		/// <summary>
		/// Raised from each dock item's VisibleChanged handler; those handlers are detached in
		/// OnPageClose.
		/// </summary>
		public event EventHandler<DockableWindowVisibilityEventArgs> DockableWindowVisibilityChanged;

		/// <summary>
		/// The design surface. Its Document.FormToPrint supplies the header, body and footer shown
		/// in the tree, and its SelectedDocElement is kept in step with the tree selection.
		/// </summary>
		private readonly DesignerPrintPreview Document;

		private readonly DrawableObjectPage _propertyGridWindow;
		private readonly PaletteWidget _paletteWindow;
		private readonly TextView _xmlBufferTextView;
		private readonly ScrolledWindow _documentStructureScrolledWindow;
		private readonly TreeView _documentStructureTreeView;
		private readonly TreeStore _documentStructureTreeStore;
		/// <summary>
		/// Maps each container's Children list to the tree row that holds the container, so the
		/// ListChanged handler knows where to insert or remove child rows. Filled by
		/// DocumentStructureTreeStoreRowInserted; entries are dropped by
		/// RemoveDocumentStructureItem.
		/// </summary>
		private readonly Dictionary<IList<FormObject>, TreeIter> _documentStructureTreeStoreEventSources;

		private DockFrame _designerDockFrame;
		private DockItem _propertyGridDockItem, _documentStructureDockItem, _paletteDockItem;
		/// <summary>
		/// Set by Dispose; OnParentSet checks it so a disposed widget does not build a new dock
		/// layout.
		/// </summary>
		private bool _disposed;

		private readonly CustomEntityBook _notebook;
		public CustomEntityBook Notebook => _notebook;

		/// <summary>
		/// Dock item visibility keyed by DockItem.Id. SaveDockingVisibility writes it, and so does
		/// SetDockableWindowVisibility when a non-design page is current. RestoreDockingVisibility
		/// and the VisibleChanged handlers read it back.
		/// </summary>
		private readonly Dictionary<string, bool> _dockItemsVisibilityStates;
		/// <summary>
		/// True once the user edits the XML buffer; RegenerateXmlBuffer and ClearXmlEditedFlag
		/// reset it.
		/// </summary>
		private bool _isXmlEdited;
		/// <summary>
		/// Guards the buffer's Changed handler so that text written by RegenerateXmlBuffer is not
		/// counted as a user edit.
		/// </summary>
		private bool _xmlBufferBeingSetProgrammatically;

		public DesignerNotebook(DesignerPrintPreview designSurface)
		{
			_propertyGridWindow = new DrawableObjectPage();
			_paletteWindow = new PaletteWidget();
			_documentStructureTreeStoreEventSources = new Dictionary<IList<FormObject>, TreeIter>();
			_dockItemsVisibilityStates = new Dictionary<string, bool>();

			Document = designSurface;
			// Selection changes on the surface drive the tree selection and the property grid for
			// the life of this widget.
			designSurface.PropertyChanged += SelectedDocumentElementHasChanged;

			_notebook = new CustomEntityBook()
			{
				TabsPosition = PositionType.Right
			};

			// Page order matters: index 0 is Design, 1 Preview and 2 XML.
			// SetDockableWindowVisibility and the visibility handlers treat index 0 as the page
			// where dock items are really shown.
			_notebook.AddPage(new EntityBookPage { TabButton = GeneratePageButton(Translator.GetString("Design")) }, true);
			_notebook.AddPage(new EntityBookPage { TabButton = GeneratePageButton(Translator.GetString("Preview")) }, false);
			_notebook.AddPage(new EntityBookPage { TabButton = GeneratePageButton("XML") }, false);

			_notebook[0].ModifyBg(StateType.Normal, new Gdk.Color(220, 220, 220));
			_notebook[1].ModifyBg(StateType.Normal, new Gdk.Color(220, 220, 220));

			_xmlBufferTextView = new TextView
			{
				Editable = true,
				WrapMode = WrapMode.None
			};
			_xmlBufferTextView.ModifyFont(Pango.FontDescription.FromString("Courier New 10"));
			// Any change of the buffer text marks the XML as edited, unless RegenerateXmlBuffer is
			// the one writing it.
			_xmlBufferTextView.Buffer.Changed += (o, e) =>
			{
				if (_xmlBufferBeingSetProgrammatically) return;
				_isXmlEdited = true;
			};

			var xmlScroller = new ScrolledWindow
			{
				HscrollbarPolicy = PolicyType.Automatic,
				VscrollbarPolicy = PolicyType.Automatic,
				ShadowType = ShadowType.In
			};
			xmlScroller.Add(_xmlBufferTextView);
			xmlScroller.ShowAll();

			_notebook[2].Add(xmlScroller);
			_documentStructureTreeView = new TreeView
			{
				HeadersVisible = false,
				EnableSearch = false
			};

			// Column 0 holds the display name and column 1 the form object itself. The second
			// column is hidden and is used only to find rows by object reference.
			_documentStructureTreeView.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
			_documentStructureTreeView.AppendColumn(string.Empty, new CellRendererText(), "text", 1).Visible = false;
			_documentStructureTreeView.Selection.Changed += SelectedDocumentElementChanged;
			_documentStructureTreeView.DragMotion += DocumentStructureTreeViewDragMotion;
			_documentStructureTreeView.DragDrop += DocumentStructureTreeViewDragDrop;

			_documentStructureScrolledWindow = new ScrolledWindow
			{
				HscrollbarPolicy = PolicyType.Automatic,
				VscrollbarPolicy = PolicyType.Automatic,
				CanFocus = true
			};
			_documentStructureScrolledWindow.Add(_documentStructureTreeView);
			_documentStructureScrolledWindow.ShowAll();

			// The row-inserted handler is attached before LoadDocumentStructure, so every
			// container row added during the initial load also subscribes its Children list to
			// change notifications.
			_documentStructureTreeStore = new TreeStore(typeof(string), typeof(object));
			_documentStructureTreeStore.RowInserted += DocumentStructureTreeStoreRowInserted;
			LoadDocumentStructure();

			_documentStructureTreeView.Model = _documentStructureTreeStore;

			// The XML page is shown only when the license consumer reports a Valid status; a null
			// consumer compares as not Valid and leaves the page hidden.
			_notebook[2].Visible = DocumentDesignerBusinessLicenseConsumer.GetInstance()?.Status == LicenseConsumerStatus.Valid;

			// Rows drag out as "STRING" within the application and accept "CONTENT" drops within
			// the widget, both as moves. The actual insert happens in
			// DocumentStructureTreeViewDragDrop.
			var dragTarget = new TargetEntry("STRING", TargetFlags.App, 0);
			var dragTargets = new[] { dragTarget };
			var dropTarget = new TargetEntry("CONTENT", TargetFlags.Widget, 0);

			_documentStructureTreeView.EnableModelDragSource(ModifierType.Button1Mask | ModifierType.Button3Mask, dragTargets, DragAction.Move);
			_documentStructureTreeView.EnableModelDragDest(new[] { dropTarget }, DragAction.Move);
			// A failed drag, or a double-click on a palette object, clears any drop placeholders
			// the surface has drawn.
			_documentStructureTreeView.DragFailed += delegate
			{
				Document.ClearPlaceholders();
			};
			_paletteWindow.AddPaletteObjectDoubleClicked(delegate
			{
				Document.ClearPlaceholders();
			});
		}

		/// <summary>
		/// Defaults to the user backup path from the config provider; dock layouts are loaded from
		/// and saved to this file.
		/// </summary>
		public string DockLayoutFile { get; set; } = DocumentDesignerConfigFileBackupPathsProvider.GetUserBackupPath();

		/// <summary>
		/// Rebuilds the tree from scratch: header at root position 0, body at 1 and footer at 2. A
		/// null or non-selectable header or footer is skipped by AppendToDocumentStructure, so
		/// fewer than three root rows may result.
		/// </summary>
		public void LoadDocumentStructure()
		{
			_documentStructureTreeStore.Clear();

			// Header
			AppendToDocumentStructure(TreeIter.Zero, 0, Document.Document.FormToPrint.PageHeader, 0);

			// Body
			AppendToDocumentStructure(TreeIter.Zero, 1, Document.Document.FormToPrint, 0);

			// Footer
			AppendToDocumentStructure(TreeIter.Zero, 2, Document.Document.FormToPrint.PageFooter, 0);
		}

		/// <summary>
		/// Returns a button with tab text
		/// </summary>
		/// <param name="text">Button title</param>
		private static Button GeneratePageButton(string text)
		{
			var label = new Label(text);
			// An alignment with full scale and 3-pixel padding on each side gives the label a
			// small margin inside the tab button.
			var tabContainer = new Alignment(1.0f, 1.0f, 1.0f, 1.0f)
			{
				TopPadding = 3,
				BottomPadding = 3,
				LeftPadding = 3,
				RightPadding = 3
			};
			tabContainer.Add(label);
			var button = new Button(tabContainer);
			button.ShowAll();
			return button;
		}

		/// <summary>
		/// The dock frame is built the first time the widget is parented. Later reparenting, or a
		/// parent set after Dispose, leaves the layout untouched.
		/// </summary>
		protected override void OnParentSet(Widget previousParent)
		{
			base.OnParentSet(previousParent);
			if (_disposed || _designerDockFrame != null) return;
			GenerateDockLayout();
		}

		/// <summary>
		/// The layout is loaded once the widget is realized, after OnParentSet has created the dock
		/// frame and the items that LoadDockLayout works on.
		/// </summary>
		protected override void OnRealized()
		{
			base.OnRealized();
			LoadDockLayout(true);
		}

		/// <summary>
		/// Hides every movable dock item, leaving the locked Designer item, and remembers each
		/// one's visibility by id for while another page is shown; RestoreDockingVisibility
		/// reverses this. It needs the dock frame built by GenerateDockLayout.
		/// </summary>
		public void SaveDockingVisibility()
		{
			foreach (var item in _designerDockFrame.GetItems().Where(e => e.Behavior != DockItemBehavior.Locked))
			{
				_dockItemsVisibilityStates[item.Id] = item.Visible;
				item.Visible = false;
			}
		}

		/// <summary>
		/// Items with no stored state keep their current visibility.
		/// </summary>
		public void RestoreDockingVisibility()
		{
			foreach (var item in _designerDockFrame.GetItems().Where(e => e.Behavior != DockItemBehavior.Locked))
			{
				bool state;
				if (_dockItemsVisibilityStates.TryGetValue(item.Id, out state))
					item.Visible = state;
			}
		}

		/// <summary>
		/// Reports the live Visible flag of the dock item, whichever page is current.
		/// </summary>
		public bool GetDockableWindowVisibility(DockableWindow dockableWindow)
		{
			switch (dockableWindow)
			{
			case DockableWindow.DocumentStructure:
				return _documentStructureDockItem.Visible;
			case DockableWindow.Palette:
				return _paletteDockItem.Visible;
			case DockableWindow.PropertyGrid:
				return _propertyGridDockItem.Visible;
			default:
				throw new ArgumentOutOfRangeException(nameof(dockableWindow));
			}
		}

		/// <summary>
		/// On the Design page (index 0) the dock item is shown or hidden at once. On any other page
		/// only the stored state is updated, so RestoreDockingVisibility applies it later.
		/// </summary>
		public void SetDockableWindowVisibility(DockableWindow dockableWindow, bool visibility)
		{
			DockItem dockItem;
			switch (dockableWindow)
			{
			case DockableWindow.DocumentStructure:
				dockItem = _documentStructureDockItem;
				break;
			case DockableWindow.Palette:
				dockItem = _paletteDockItem;
				break;
			case DockableWindow.PropertyGrid:
				dockItem = _propertyGridDockItem;
				break;
			default:
				throw new ArgumentException("dockableWindow");
			}

			if (_notebook.CurrentPageIndex == 0)
				dockItem.Visible = visibility;
			else _dockItemsVisibilityStates[dockItem.Id] = visibility;
		}

		/// <summary>
		/// Generates dock layout
		/// </summary>
		private void GenerateDockLayout()
		{
			// Creates four dock items with fixed ids: Properties; the locked, expanding Designer
			// item that holds the notebook; DocumentStructure at 250 wide; and Palette. Palette's
			// default location "DocumentStructure/Center" places it together with the structure
			// tree. These ids are the keys used by the saved layout and by the visibility
			// dictionary.
			_designerDockFrame = new DockFrame();
			// The property grid is filled from the surface's current SelectedDocElement before any
			// dock item exists.
			SetSelectedObjectInPropertyGridWindow();
			_propertyGridDockItem = _designerDockFrame.AddItem("Properties");
			_propertyGridDockItem.Label = Translator.GetString("Properties");
			_propertyGridDockItem.Content = _propertyGridWindow.AlignmentProperty;
			_propertyGridDockItem.VisibleChanged += OnPropertyGridDockItemVisibleChanged;

			var centralDockItem = _designerDockFrame.AddItem("Designer");
			centralDockItem.Label = Translator.GetString("Designer");
			centralDockItem.Expand = true;
			centralDockItem.Behavior = DockItemBehavior.Locked;
			centralDockItem.Content = _notebook;

			_documentStructureDockItem = _designerDockFrame.AddItem("DocumentStructure");
			_documentStructureDockItem.Label = Translator.GetString("Document Structure");
			_documentStructureDockItem.Content = _documentStructureScrolledWindow;
			_documentStructureDockItem.DefaultWidth = 250;
			_documentStructureDockItem.VisibleChanged += OnDocumentStructureDockItemVisibleChanged;

			_paletteDockItem = _designerDockFrame.AddItem("Palette");
			_paletteDockItem.Label = Translator.GetString("Palette");
			_paletteDockItem.Content = _paletteWindow;
			_paletteDockItem.DefaultLocation = string.Format("{0}/Center", _documentStructureDockItem.Id);
			_paletteDockItem.VisibleChanged += OnPaletteDockItemVisibleChanged;

			// An EventBox holds a single child, so any existing one is removed before the dock
			// frame is added.
			if (Child != null) Remove(Child);
			Add(_designerDockFrame);
			_designerDockFrame.Show();
			// The first expose after the layout is built schedules positioning of the floating
			// property grid; the handler unsubscribes itself, so it runs once per subscription.
			ExposeEvent += ThisOnExposeEvent;
		}

		private void ThisOnExposeEvent(object o, ExposeEventArgs args)
		{
			ExposeEvent -= ThisOnExposeEvent;
			// Polls every 100 ms through OnTimeoutFloatingItem until the surface reports it is
			// drawn, because positioning needs element coordinates.
			GLib.Timeout.Add(100, OnTimeoutFloatingItem);
		}

		/// <summary>
		/// Loads dock layout
		/// </summary>
		/// <param name="connectEvents">Connects events</param>
		private void LoadDockLayout(bool connectEvents)
		{
			// Loads the saved layouts and then forces the "Floating" layout, creating it if
			// absent. If the structure tree or the palette ends up hidden, ResetDockLayout deletes
			// and resaves the layout and runs this method again.
			_designerDockFrame.LoadWorkstationLayouts(DockLayoutFile);
			// The property grid is hidden before the layout switch. If it is still hidden
			// afterwards, it is shown as a floating window and placed once the document is drawn.
			_propertyGridDockItem.Visible = false;

			if (!_designerDockFrame.HasLayout("Floating"))
				_designerDockFrame.CreateLayout("Floating", false);

			_designerDockFrame.CurrentLayout = "Floating";

			if (!_documentStructureDockItem.Visible || !_paletteDockItem.Visible)
			{
				ResetDockLayout();
				return;
			}

			if (!_propertyGridDockItem.Visible)
			{
				_propertyGridDockItem.Visible = true;
				_propertyGridDockItem.Status = DockItemStatus.Floating;
				GLib.Timeout.Add(100, OnTimeoutRestoreVisibility);
			}
		}

		/// <summary>
		/// Deletes the current layout and saves the file so the deletion persists. It then reloads,
		/// which recreates "Floating", and re-arms the expose handler so the floating grid is
		/// repositioned.
		/// </summary>
		public void ResetDockLayout()
		{
			_designerDockFrame.DeleteLayout(_designerDockFrame.CurrentLayout);
			_designerDockFrame.SaveWorkstationLayouts(DockLayoutFile);
			LoadDockLayout(false);
			ExposeEvent += ThisOnExposeEvent;
		}

		/// <summary>
		/// Handles the DocumentStructure dock item visibility change
		/// </summary>
		private void OnDocumentStructureDockItemVisibleChanged(object sender, EventArgs e)
		{
			// While a non-design page is current, items are hidden by SaveDockingVisibility, so
			// the stored state is reported instead of the live one. The dictionary indexer throws
			// KeyNotFoundException if no state has been stored for this id.
			var state = _notebook.CurrentPageIndex == 0 ? _documentStructureDockItem.Visible : _dockItemsVisibilityStates[_documentStructureDockItem.Id];
			OnDockableWindowVisibilityChanged(new DockableWindowVisibilityEventArgs(DockableWindow.DocumentStructure, state));
		}

		/// <summary>
		/// Handles the PropertyGrid dock item visibility change
		/// </summary>
		private void OnPropertyGridDockItemVisibleChanged(object sender, EventArgs e)
		{
			// Follows the same rule as the document structure handler, for the property grid.
			var state = _notebook.CurrentPageIndex == 0 ? _propertyGridDockItem.Visible : _dockItemsVisibilityStates[_propertyGridDockItem.Id];
			OnDockableWindowVisibilityChanged(new DockableWindowVisibilityEventArgs(DockableWindow.PropertyGrid, state));
		}

		/// <summary>
		/// Handles the Palette dock item visibility change
		/// </summary>
		private void OnPaletteDockItemVisibleChanged(object sender, EventArgs e)
		{
			// Follows the same rule again, for the palette.
			var state = _notebook.CurrentPageIndex == 0 ? _paletteDockItem.Visible : _dockItemsVisibilityStates[_paletteDockItem.Id];
			OnDockableWindowVisibilityChanged(new DockableWindowVisibilityEventArgs(DockableWindow.Palette, state));
		}

		/// <summary>
		/// Invokes the DockableWindowVisibilityChanged event
		/// </summary>
		private void OnDockableWindowVisibilityChanged(DockableWindowVisibilityEventArgs e)
		{
			DockableWindowVisibilityChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Restores the visibility stashed for non-design pages before saving, so the layout file
		/// records the user's choices. It then sets every item to auto-hide and detaches the three
		/// visibility handlers.
		/// </summary>
		public void OnPageClose()
		{
			RestoreDockingVisibility();
			_designerDockFrame.SaveWorkstationLayouts(DockLayoutFile);
			foreach (var item in _designerDockFrame.GetItems())
				item.Status = DockItemStatus.AutoHide;
			_documentStructureDockItem.VisibleChanged -= OnDocumentStructureDockItemVisibleChanged;
			_propertyGridDockItem.VisibleChanged -= OnPropertyGridDockItemVisibleChanged;
			_paletteDockItem.VisibleChanged -= OnPaletteDockItemVisibleChanged;
		}

		/// <summary>
		/// Appends element to document structure tree
		/// </summary>
		/// <param name="parent">Parent iterator</param>
		/// <param name="position">Element position</param>
		/// <param name="objectToAppend">New object</param>
		/// <param name="level">Element level</param>
		private void AppendToDocumentStructure(TreeIter parent, int position, FormDrawableObject objectToAppend, int level)
		{
			// Null or non-selectable objects are left out of the tree together with their whole
			// subtree.
			if (objectToAppend == null || !objectToAppend.Selectable)
				return;

			// Root objects (level 0) are inserted at the given root position. Deeper objects are
			// appended after the parent's existing children, so the position argument only takes
			// effect at the root.
			var iter = level == 0 ? _documentStructureTreeStore.InsertWithValues(position, GetDocumentStructureText(objectToAppend), objectToAppend) : _documentStructureTreeStore.InsertWithValues(parent, _documentStructureTreeStore.IterNChildren(parent), GetDocumentStructureText(objectToAppend), objectToAppend);

			var container = objectToAppend as FormDrawableContainer;
			if (container == null) return;

			var isHeader = level == 0;

			// Children are appended in the order of the Children list, recursing with level + 1.
			foreach (var child in container.Children.OfType<FormDrawableObject>())
				AppendToDocumentStructure(iter, isHeader ? _documentStructureTreeStore.IterNChildren() : _documentStructureTreeStore.IterNChildren(parent), child, (level + 1));
		}

		/// <summary>
		/// Returns the string to be displayed in the document structure tree
		/// </summary>
		/// <param name="formObject">The form object</param>
		private static string GetDocumentStructureText(FormDrawableObject formObject)
		{
			// The tree text is the object's IDocumentPage name. Any object that does not implement
			// IDocumentPage throws InvalidCastException, which propagates out of tree building and
			// refreshes.
			var page = formObject as IDocumentPage;
			if (!(formObject is IDocumentPage))
				throw new InvalidCastException($"Cannot create an ObjectDesigner from a {formObject.GetType().Name} ({formObject}).");

			return page.Name;
		}

		/// <summary>
		/// Shows the selected document element in the property grid window.
		/// </summary>
		private void SetSelectedObjectInPropertyGridWindow()
		{
			// DesignerDataChanged is detached while ShowEditor swaps in the editor for the current
			// selection, and reattached afterwards.
			_propertyGridWindow.RemovePropertyChanged(DesignerDataChanged);
			var view = ((IDocumentPage)Document.SelectedDocElement).View();
			_propertyGridWindow.ShowEditor(view, Document.SelectedDocElement);
			_propertyGridWindow.AddPropertyChanged(DesignerDataChanged);
		}

		/// <summary>
		/// Handles property changes made in the property grid window
		/// </summary>
		private void DesignerDataChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any property edit marks the document dirty and renames the tree row whose column-1
			// value is the edited object. The match is by reference, and the walk stops at the
			// first match.
			var currentObj = sender;

			// Update dirty status
			Document.Dirty = true;

			// Update document structure window
			_documentStructureTreeStore.Foreach((tm, path, iter) =>
			{
				if (_documentStructureTreeStore.GetValue(iter, 1) != currentObj) return false;

				_documentStructureTreeStore.SetValue(iter, 0, GetDocumentStructureText((FormDrawableObject)currentObj));
				return true;
			});

			// Only Name and alignment changes rebuild the header and footer rows. Every root row
			// except the body is removed, and the header and footer are then appended at root
			// positions 0 and 2. Example: from header, body, footer, the body is left alone at 0,
			// the header goes in at 0 and pushes the body to 1, and the footer lands at 2.
			if (!(new[] { "Name", "HorizontalAlignment", "VerticalAlignment" }).Contains(e.PropertyName)) return;

			// Walking from the last root row to the first keeps the remaining indices valid while
			// rows are removed.
			for (var iter = _documentStructureTreeStore.IterNChildren() - 1; iter >= 0; iter--)
			{
				TreeIter rowIter;
				_documentStructureTreeStore.IterNthChild(out rowIter, iter);

				if (_documentStructureTreeStore.GetValue(rowIter, 1) == Document.Document.FormToPrint) continue;

				_documentStructureTreeStore.Remove(ref rowIter);
			}

			// Header
			AppendToDocumentStructure(TreeIter.Zero, 0, Document.Document.FormToPrint.PageHeader, 0);

			// Footer
			AppendToDocumentStructure(TreeIter.Zero, 2, Document.Document.FormToPrint.PageFooter, 0);
		}

		/// <summary>
		/// Handles the selected document element changed event
		/// </summary>
		private void SelectedDocumentElementHasChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reacts only to SelectedDocElement changes. The tree is searched for the row holding
			// the new selection, its ancestors are expanded and the row is selected. That
			// selection fires SelectedDocumentElementChanged, which writes the same element back
			// to the surface.
			if (e.PropertyName != "SelectedDocElement") return;
			_documentStructureTreeView.Model.Foreach((model, path, iter) =>
			{
				if (model.GetValue(iter, 1) != Document.SelectedDocElement) return false;
				// A copy of the row's path is moved up one level, so the view expands down to the
				// row's parent.
				var parentPath = new TreePath(path.Indices);
				parentPath.Up();
				_documentStructureTreeView.ExpandToPath(parentPath);
				_documentStructureTreeView.Selection.SelectPath(path);
				return true;
			});

			// With no selection, the property grid keeps its previous editor and is not moved.
			if (Document.SelectedDocElement == null)
				return;

			SetSelectedObjectInPropertyGridWindow();

			UpdateObjectPositionToPropertyGridWindowLocation();
		}

		/// <summary>
		/// Updates the float position within the main window to not obscure the selected object (if possible)
		/// </summary>
		private void UpdateObjectPositionToPropertyGridWindowLocation()
		{
			// Update float position
			if (!_propertyGridDockItem.Visible || _propertyGridDockItem.Status != DockItemStatus.Floating || Document.SelectedDocElement == null) return;

			int left;
			int top;

			// The element's centre in surface coordinates is its start plus half its zoomed size.
			// For example, start (100, 40) with size 80×20 at zoom 1.5 gives a centre of (160,
			// 55).
			var elementStart = Document.GetStart(Document.SelectedDocElement);
			var centerPoint = new PointD((float)(elementStart.X + Document.SelectedDocElement.ActualSize.Width * Document.Zoom / 2d), (float)(elementStart.Y + Document.SelectedDocElement.ActualSize.Height * Document.Zoom / 2d));
			// The screen origin of the surface window is added to surface coordinates to get
			// screen positions; a negative left is clamped to 0.
			Document.GdkWindow.GetOrigin(out left, out top);
			left = Math.Max(0, left);
			// peak, the gap kept between the element and the window, is the larger of the two
			// excess values. It is at least 50, and at most 125 while the centre lies inside the
			// form.
			var peak = Math.Max(GetPropertyGridWindowHorizontalExcess(centerPoint), GetPropertyGridWindowVerticalExcess(centerPoint));
			var containerObjectLocation = Document.GetStart(Document.Document.FormToPrint);
			var mainWindowWidth = Warehouse.Presentation.PresentationDomain.MainForm.Window.GdkWindow.FrameExtents.Width;
			// 20 pixels are taken off the main window height used for vertical limits.
			var mainWindowHeight = Warehouse.Presentation.PresentationDomain.MainForm.Window.GdkWindow.FrameExtents.Height - 20;
			var propertyGridWindowWidth = _propertyGridDockItem.FloatingWindow.GdkWindow.FrameExtents.Width;
			var propertyGridWindowHeight = _propertyGridDockItem.FloatingWindow.GdkWindow.FrameExtents.Height;
			// An element in the left half of the form gets the window on its left, and one in the
			// right half gets it on its right. Likewise, an element in the upper half gets it
			// above.
			var placeToTheLeft = centerPoint.X <= containerObjectLocation.X + (Document.Document.FormToPrint.ActualSize.Width * Document.Zoom / 2d);
			var placeAbove = centerPoint.Y <= containerObjectLocation.Y + (Document.Document.FormToPrint.ActualSize.Height * Document.Zoom / 2d);
			var horizontalPosition = GetFloatHorizontalPosition(centerPoint, left, peak, propertyGridWindowWidth, mainWindowWidth, placeToTheLeft);
			var verticalPosition = GetFloatVerticalPosition(centerPoint, top, peak, propertyGridWindowHeight, mainWindowHeight, placeAbove);

			var newX = (int)horizontalPosition;
			var newY = (int)verticalPosition;

			// A horizontal position pinned at the screen's left edge or the main window's right
			// edge is first tried shifted vertically by peak away from the element. If that leaves
			// the main window, the computed row is kept and the window goes 2×peak to the right of
			// the element's centre (left-edge case) or to its left, clamped into the main window.
			if (horizontalPosition <= 0 || horizontalPosition >= left + mainWindowWidth - propertyGridWindowWidth)
			{
				newY = (int)verticalPosition + ((placeAbove ? -1 : 1) * (int)peak);

				if (newY < top || newY > top + mainWindowHeight - propertyGridWindowHeight)
				{
					newY = (int)verticalPosition;
					newX = (int)(Math.Max(0, left + centerPoint.X) + (horizontalPosition <= 0 ? peak * 2 : -peak * 2 - propertyGridWindowWidth));
					newX = Math.Min(newX, left + mainWindowWidth - propertyGridWindowWidth);
					newX = Math.Max(newX, 0);
				}
			}

			// A vertical position at the top or past the bottom limit is replaced by one 2×peak
			// below the element's centre (when at or above top) or above it, clamped between 0 and
			// the main window's bottom.
			if (verticalPosition <= 0 || verticalPosition >= top + mainWindowHeight - propertyGridWindowHeight)
			{
				newY = (int)(Math.Max(0, top + centerPoint.Y) + (verticalPosition <= top ? peak * 2 : -peak * 2 - propertyGridWindowHeight));
				newY = Math.Min(newY, top + mainWindowHeight - propertyGridWindowHeight);
				newY = Math.Max(newY, 0);
			}
			// Only the position is given; width and height are passed as -1.
			_propertyGridDockItem.SetFloatMode(new Gdk.Rectangle(newX, newY, -1, -1));
		}

		/// <summary>
		/// Returns the area where the property grid window cannot be placed because is occupied by the selected object (horizontal)
		/// </summary>
		/// <param name="point">Point</param>
		private double GetPropertyGridWindowHorizontalExcess(PointD point)
		{
			// The value grows as the point nears the form's horizontal centre: 125 at the centre,
			// with a floor of 50. Example: zoomed width 400 and a point 100 from the left give d =
			// 100, so 250 × (200 − 100) / 400 = 62.5.
			var containerObjectLocation = Document.GetStart(Document.Document.FormToPrint);
			var containerWidth = Document.Document.FormToPrint.ActualSize.Width * Document.Zoom;

			point.X -= containerObjectLocation.X;
			point.Y -= containerObjectLocation.Y;

			var middlePointDistance = Math.Abs(point.X - (containerWidth / 2));

			return Math.Max((250 * ((containerWidth / 2) - middlePointDistance)) / containerWidth, 50);
		}

		/// <summary>
		/// Returns the area where the property grid window cannot be placed because is occupied by the selected object (vertical)
		/// </summary>
		/// <param name="point">Point</param>
		private double GetPropertyGridWindowVerticalExcess(PointD point)
		{
			// The vertical counterpart. For example, zoomed height 600 and a point 150 from the
			// top give 250 × (300 − 150) / 600 = 62.5; near the top or bottom edge the floor of 50
			// applies.
			var containerObjectLocation = Document.GetStart(Document.Document.FormToPrint);
			var containerHeight = Document.Document.FormToPrint.ActualSize.Height * Document.Zoom;

			point.X -= containerObjectLocation.X;
			point.Y -= containerObjectLocation.Y;

			var middlePointDistance = Math.Abs(point.Y - (containerHeight / 2));

			return Math.Max((250 * ((containerHeight / 2) - middlePointDistance)) / containerHeight, 50);
		}

		/// <summary>
		/// Returns the horizontal position for window floating placement (avoiding screen horizontal boundaries)
		/// </summary>
		/// <param name="point">Point</param>
		/// <param name="left">Left coordinate</param>
		/// <param name="padding">Padding</param>
		/// <param name="propertyGridWindowWidth">Width of window</param>
		/// <param name="mainWindowWidth">Width of MainWindow</param>
		/// <param name="placeToTheLeft">Object is placed to the left</param>
		private double GetFloatHorizontalPosition(PointD point, int left, double padding, int propertyGridWindowWidth, int mainWindowWidth, bool placeToTheLeft)
		{
			// Places the window's left edge padding pixels to the left of the point, minus the
			// window width, or padding pixels to its right, in screen coordinates. A negative
			// result returns 0, and a window running past the main window's right edge is pulled
			// back to meet it. Example: left 0, point.X 300, padding 60 and width 200, placed to
			// the left, give 300 − 60 − 200 = 40.
			double horizontalPosition;

			if (placeToTheLeft)
				horizontalPosition = Math.Max(0, (left + point.X)) - padding - propertyGridWindowWidth;
			else
				horizontalPosition = Math.Max(0, (left + point.X)) + padding;

			if (horizontalPosition < 0)
				return 0;
			if (horizontalPosition + propertyGridWindowWidth > left + mainWindowWidth)
				horizontalPosition = left + mainWindowWidth - propertyGridWindowWidth;

			return horizontalPosition;
		}

		/// <summary>
		/// Returns the vertical position for window floating placement (avoiding screen verticals boundaries)
		/// </summary>
		/// <param name="point">Point</param>
		/// <param name="top">Top coordinate</param>
		/// <param name="padding">Padding</param>
		/// <param name="propertyGridWindowHeight">Height of window</param>
		/// <param name="mainWindowHeight">Height of MainWindow</param>
		/// <param name="placeAbove">Object is placed above</param>
		private double GetFloatVerticalPosition(PointD point, int top, double padding, int propertyGridWindowHeight, int mainWindowHeight, bool placeAbove)
		{
			// Works like GetFloatHorizontalPosition, with top, height and placement above or
			// below.
			double verticalPosition;

			if (placeAbove)
				verticalPosition = Math.Max(0, (top + point.Y)) - padding - propertyGridWindowHeight;
			else
				verticalPosition = Math.Max(0, (top + point.Y)) + padding;

			if (verticalPosition < 0)
				return 0;
			if (verticalPosition + propertyGridWindowHeight > top + mainWindowHeight)
				verticalPosition = top + mainWindowHeight - propertyGridWindowHeight;

			return verticalPosition;
		}

		/// <summary>
		/// Every inserted row that holds a container registers the container's Children list in the
		/// dictionary and subscribes to its changes. Removing the handler before adding it keeps a
		/// single subscription when the container is inserted again.
		/// </summary>
		private void DocumentStructureTreeStoreRowInserted(object o, RowInsertedArgs args)
		{
			var container = _documentStructureTreeStore.GetValue(args.Iter, 1) as FormDrawableContainer;
			if (container == null) return;
			_documentStructureTreeStoreEventSources[container.Children] = args.Iter;
			container.Children.ListChanged -= DocumentStructureTreeStoreListChanged;
			container.Children.ListChanged += DocumentStructureTreeStoreListChanged;
		}

		/// <summary>
		/// Keeps the tree in step with a container's Children. Reset removes all child rows, last
		/// first, and re-adds every item; ItemAdded inserts at NewIndex; ItemDeleted removes the
		/// row at OldIndex; other change types do nothing. A list missing from the dictionary makes
		/// the lookup throw KeyNotFoundException.
		/// </summary>
		private void DocumentStructureTreeStoreListChanged(object o, ListChangedEventArgs args)
		{
			var list = (BindList<FormObject>)o;
			var iter = _documentStructureTreeStoreEventSources[list];
			switch (args.ListChangedType)
			{
			case ListChangedType.Reset:
				for (var i = _documentStructureTreeStore.IterNChildren(iter) - 1; i >= 0; i--)
					RemoveDocumentStructureItem(i, iter);
				for (var i = 0; i < list.Count; i++)
					AppendDocumentStructureItem(list, i, iter);
				break;

			case ListChangedType.ItemAdded:
				AppendDocumentStructureItem(list, args.NewIndex, iter);
				break;

			case ListChangedType.ItemDeleted:
				RemoveDocumentStructureItem(args.OldIndex, iter);
				break;
			}
		}

		/// <summary>
		/// The row goes in at tree index i, the item's list index. Items that are not selectable
		/// drawable objects get no row, and neither do their children. The insert raises
		/// RowInserted, which registers any new container, and children are added through recursive
		/// calls.
		/// </summary>
		private void AppendDocumentStructureItem(IList<FormObject> list, int i, TreeIter iter)
		{
			var child = list[i] as FormDrawableObject;
			if (child == null || !child.Selectable)
				return;

			var newIter = _documentStructureTreeStore.InsertWithValues(iter, i, GetDocumentStructureText(child), child);
			var container = child as FormDrawableContainer;
			if (container == null)
				return;

			for (var k = 0; k < container.Children.Count; k++)
				AppendDocumentStructureItem(container.Children, k, newIter);
		}

		/// <summary>
		/// Removes the i-th child row under iter together with its subtree. A container first has
		/// its list unregistered and its handler detached, so later list events are not routed
		/// here, and its own child rows are removed last first. An index past the end yields an
		/// invalid iter and nothing is removed.
		/// </summary>
		private void RemoveDocumentStructureItem(int i, TreeIter iter)
		{
			TreeIter child;
			_documentStructureTreeStore.IterNthChild(out child, iter, i);

			if (!_documentStructureTreeStore.IterIsValid(child))
				return;

			var container = _documentStructureTreeStore.GetValue(child, 1) as FormDrawableContainer;
			if (container?.Children != null)
			{
				_documentStructureTreeStoreEventSources.Remove(container.Children);
				container.Children.ListChanged -= DocumentStructureTreeStoreListChanged;
				for (var childIndex = container.Children.Count - 1; childIndex >= 0; childIndex--)
					RemoveDocumentStructureItem(childIndex, child);
			}

			_documentStructureTreeStore.Remove(ref child);
		}

		/// <summary>
		/// Handles the selection change in the tree view and sets it as the designer's selection
		/// </summary>
		private void SelectedDocumentElementChanged(object sender, EventArgs args)
		{
			// Nothing happens when the selection becomes empty.
			if (!_documentStructureTreeView.Selection.GetSelected(out var iter)) return;

			Document.SelectedDocElement = (FormDrawableObject)_documentStructureTreeView.Model.GetValue(iter, 1);

			// Scrolling is deferred to an idle callback, after pending tree updates, and is
			// skipped if the row's iter is no longer valid; returning false runs it once. The row
			// is scrolled to the bottom (row align 1.0) when the visible range is known and the
			// row lies above its start, or when the row lies past the end path.
			GLib.IdleHandler handler = () =>
			{
				if (!_documentStructureTreeStore.IterIsValid(iter))
					return false;

				var path = _documentStructureTreeStore.GetPath(iter);
				TreePath start;
				TreePath end;

				if ((_documentStructureTreeView.GetVisibleRange(out start, out end)
					&& path.Compare(start) < 0)
					|| path.Compare(end) > 0)
					_documentStructureTreeView.ScrollToCell(path, null, true, 1.0f, 0);

				return false;
			};

			GLib.Idle.Add(handler);
		}

		/// <summary>
		/// Highlights the row under the pointer while dragging over the document structure tree view.
		/// </summary>
		private void DocumentStructureTreeViewDragMotion(object o, DragMotionArgs args)
		{
			TreePath path;
			TreeViewDropPosition pos;

			// Outside any row the drop is refused by returning false. Over a row, that row is
			// highlighted at the computed drop position and the source's suggested action is
			// accepted.
			if (!_documentStructureTreeView.GetDestRowAtPos(args.X, args.Y, out path, out pos))
			{
				args.RetVal = false;
				return;
			}

			_documentStructureTreeView.SetDragDestRow(path, pos);
			Gdk.Drag.Status(args.Context, args.Context.SuggestedAction, args.Time);
			args.RetVal = true;
		}

		/// <summary>
		/// Adds or moves the dragged object to the position dropped on in the document structure tree view.
		/// </summary>
		private void DocumentStructureTreeViewDragDrop(object o, DragDropEventArgs args)
		{
			var treeStore = _documentStructureTreeView.Model;

			FormDrawableObject dropObject;
			TreeViewDropPosition pos;
			TreePath path;

			_documentStructureTreeView.GetDestRowAtPos(args.X, args.Y, out path, out pos);
			TreeIter iter;
			treeStore.GetIter(out iter, path); // fetching the row under the pointer

			// position stays 0 for a drop into a container, so the dropped object becomes its
			// first child. Before and After drops take the target's ParentPosition or the index
			// after it.
			var position = 0;
			var parent = GetParentForDropObject((FormDrawableObject)treeStore.GetValue(iter, 1), pos, ref position);

			if (parent == null)
			{
				Gtk.Drag.Finish(args.Context, false, false, args.Time);
				return;
			}

			var selectedIter = default(TreeIter);

			// Are we creating an object?
			var createNewObject = (Type)Gtk.Drag.GetSourceWidget(args.Context).Data[typeof(FormDrawableObject)];
			if (createNewObject == null)
			{
				// If we're moving (i.e. not creating a new) object,
				// check what is selected in the tree view
				if (!_documentStructureTreeView.Selection.GetSelected(out selectedIter))
				{
					Gtk.Drag.Finish(args.Context, false, false, args.Time);
					return;
				}
			}

			// Get the object being moved or create the one being added.
			if (createNewObject == null)
				dropObject = (FormDrawableObject)treeStore.GetValue(selectedIter, 1);
			else
				dropObject = (FormDrawableObject)Activator.CreateInstance(createNewObject);

			// The object may pick a different allowed parent. The drop fails when none is allowed,
			// when the target lies inside the dragged object (which would make it its own
			// ancestor), or when a moved object has no parent.
			parent = dropObject.GetAllowedParent(parent);
			if (parent == null || parent.IsDescendantOf(dropObject) || (createNewObject == null && dropObject.Parent == null))
			{
				Gtk.Drag.Finish(args.Context, false, false, args.Time);
				return;
			}

			// New objects get default sizes suited to the parent's layout before they are added.
			if (createNewObject != null)
				CatchParentOnCreateNewItem(parent, dropObject);

			Document.AddChild(parent, position, dropObject);

			// Is moving object, and deleting old object
			Gtk.Drag.Finish(args.Context, true, !(dropObject is TableCell), args.Time);
		}

		/// <summary>
		/// Maps a drop position to a parent container and index. Example: dropping After a node at
		/// ParentPosition 2 gives its parent and index 3; dropping IntoOrBefore on a container
		/// gives that container and leaves position unchanged. A non-container target with an Into
		/// position falls back to its own parent, and any other position value returns the target
		/// as a container.
		/// </summary>
		private static FormDrawableContainer GetParentForDropObject(FormDrawableObject node, TreeViewDropPosition pos, ref int position)
		{
			FormDrawableContainer parent = node as FormDrawableContainer;

			switch (pos)
			{
			case TreeViewDropPosition.Before:
				parent = (FormDrawableContainer)node.Parent;
				position = node.ParentPosition;
				break;

			case TreeViewDropPosition.IntoOrBefore:
				if (parent == null)
				{
					parent = (FormDrawableContainer)node.Parent;
					position = node.ParentPosition;
				}
				break;

			case TreeViewDropPosition.After:
				parent = (FormDrawableContainer)node.Parent;
				position = node.ParentPosition + 1;
				break;

			case TreeViewDropPosition.IntoOrAfter:
				if (parent == null)
				{
					parent = (FormDrawableContainer)node.Parent;
					position = node.ParentPosition + 1;
				}
				break;
			}

			return parent;
		}

		/// <summary>
		/// Sizes the new item: full width and 50 high in top-to-bottom layouts, 50 wide and full
		/// height in left-to-right ones, and full width and height in free layouts. Other
		/// distributions leave the style as it is.
		/// </summary>
		private static void CatchParentOnCreateNewItem(FormDrawableContainer parent, FormDrawableObject newItem)
		{
			switch (parent.ChildDistribution)
			{
			case ObjectStyle.ChildDistribution.TopToBottom:
				newItem.Style.RelativeWidth = 100;
				newItem.Style.Height = 50;
				break;

			case ObjectStyle.ChildDistribution.LeftToRight:
				newItem.Style.Width = 50;
				newItem.Style.RelativeHeight = 100;
				break;

			case ObjectStyle.ChildDistribution.Free:
				newItem.Style.RelativeHeight = newItem.Style.RelativeWidth = 100;
				break;
			}
		}

		public bool IsXmlEdited => _isXmlEdited;
		public string XmlBufferText => _xmlBufferTextView.Buffer.Text;

		/// <summary>
		/// Sets the text buffer with the document xml;
		/// </summary>
		public void RegenerateXmlBuffer()
		{
			// The form is serialized and compared with the buffer; identical text only clears the
			// edited flag and leaves the buffer untouched. Otherwise the guard flag is raised
			// around the write so the Changed handler does not mark the text as edited, and
			// finally resets it even if setting the text throws.
			var xmlRepresentation = Document.Document.FormToPrint.GetXmlElement().ToString();
			if ((_xmlBufferTextView.Buffer.Text == xmlRepresentation))
			{
				_isXmlEdited = false;
				return;
			}

			_xmlBufferBeingSetProgrammatically = true;
			try
			{
				_xmlBufferTextView.Buffer.Text = xmlRepresentation;
			}
			finally
			{
				_xmlBufferBeingSetProgrammatically = false;
			}
			_isXmlEdited = false;
		}

		public void ClearXmlEditedFlag() => _isXmlEdited = false;

		/// <summary>
		/// Repeated calls reach base.Dispose only once.
		/// </summary>
		public override void Dispose()
		{
			if (_disposed) return;

			_disposed = true;

			base.Dispose();
		}

		/// <summary>
		/// Updates the object position to property grid window location
		/// </summary>
		private bool OnTimeoutFloatingItem()
		{
			if (!Document.IsDocumentDrawn) return true;

			UpdateObjectPositionToPropertyGridWindowLocation();

			return false;
		}

		/// <summary>
		/// Places the shown property grid window once the document is drawn
		/// </summary>
		private bool OnTimeoutRestoreVisibility()
		{
			if (!Document.IsDocumentDrawn) return true;

			UpdateObjectPositionToPropertyGridWindowLocation();

			return false;
		}
	}
}
