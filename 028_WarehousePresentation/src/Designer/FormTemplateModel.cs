/*
 * Holds an editable copy of a form template's XML and applies each designer edit to it, taking a
 * text snapshot first so that undo and redo can restore whole trees by reparsing. Static helpers
 * classify elements by local name, caption them for a tree view and work out which drops the
 * runtime schema allows. CanPlace gates MoveTo and Paste, and Place then inserts through
 * InsertInto. Build passes Root to the form creator, and Pair walks the XML and the resulting Form
 * side by side to fill a forward map and a reverse map. ElementOf, DrawnObjects and HitTest use
 * those maps to connect drawn objects with elements. Because Undo and Redo replace Root, the maps
 * refer to the old tree until Build runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Documenting;
using Warehouse.Component.Documenting;



namespace Warehouse.Presentation.Designer
{
		// The model the designer edits. It owns the XElement of the template, builds a
		// FormObject tree through FormObjectCreator and keeps a map between the two.
		// Every change goes through a single write discipline with undo and redo.
		public class FormTemplateModel
		{
			/// <summary>
			/// Into hands the element to InsertInto as a child. Before and After insert it as a raw
			/// XML sibling of the target, so a drop next to a Column stays inside that column's
			/// Columns wrapper.
			/// </summary>
			public enum Placement
			{
				Into,
				Before,
				After
			}

			// Kinds of content that containers accept.
			public static readonly string[] ContentKinds = new [] {
				"TextBox", "HBox", "VBox", "Table", "Picture", "HLine", "VLine", "BoxItem", "Rectangle", "Barcode"
			};

			/// <summary>
			/// A lowercased copy of ContentKinds, so IsContent matches "hbox" and "HBox" alike.
			/// </summary>
			static readonly HashSet<string> contentNames =
				new HashSet<string> (ContentKinds.Select (k => k.ToLowerInvariant ()));

			// Elements that accept content.
			static readonly string[] containerNames = new [] {
				"section", "vbox", "hbox", "boxitem", "rectangle", "cell", "template", "header", "footer"
			};

			// Repeated edits under the same key coalesce into one undo entry.
			string coalesceKey;
			/// <summary>
			/// Both stacks hold serialized trees rather than element references, because restoring
			/// one parses a brand new Root.
			/// </summary>
			readonly Stack<string> undo = new Stack<string> ();
			readonly Stack<string> redo = new Stack<string> ();

			// Tree element <-> object the form creator built from it. Rebuilt by Pair()
			// after every Build().
			readonly Dictionary<XElement, object> paired = new Dictionary<XElement, object> ();
			/// <summary>
			/// Several form objects can point to one element, because generated table cells map
			/// onto their template elements. Template lists are registered in paired only, since
			/// they are not FormObjects.
			/// </summary>
			readonly Dictionary<FormObject, XElement> reverse = new Dictionary<FormObject, XElement> ();

			public FormTemplateModel (XElement root)
			{
				// Deep copy, so edits never reach the element the caller passed in.
				Root = new XElement (root);
			}

			public XElement Root { get; private set; }

			// Replaced wholesale by Build.
			public Form Form { get; private set; }

			/// <summary>
			/// Set by every snapshot, undo and redo, and cleared only by MarkSaved.
			/// </summary>
			public bool IsDirty { get; private set; }

			public bool CanUndo
			{
				get
				{
					return undo.Count > 0;
				}
			}

			public bool CanRedo
			{
				get
				{
					return redo.Count > 0;
				}
			}

			#region kind and capabilities

			// Kinds are the element names themselves.
			public static string Kind (XElement e)
			{
				return e.Name.LocalName;
			}

			public static bool IsKind (XElement e, string kind)
			{
				// Case-insensitive, whereas Kind returns the name exactly as written.
				return string.Equals (e.Name.LocalName, kind, StringComparison.OrdinalIgnoreCase);
			}

			public static bool IsContent (XElement e)
			{
				return contentNames.Contains (e.Name.LocalName.ToLowerInvariant ());
			}

			public static bool IsContainer (XElement e)
			{
				return containerNames.Contains (e.Name.LocalName.ToLowerInvariant ());
			}

			// The Columns and Rows wrappers carry no style of their own.
			public static bool HasStyle (XElement e)
			{
				return !IsKind (e, "Columns") && !IsKind (e, "Rows");
			}

			// Columns are kept in a Columns element and rows in a Rows element,
			// but the tree a user sees should look like they really nest.
			public static IEnumerable<XElement> TreeChildren (XElement e)
			{
				// For example, a Table whose Rows wrapper holds two Row elements yields those two
				// rows directly, and the wrapper itself is never yielded.
				foreach (var c in e.Elements ()) {
					if (IsKind (c, "Columns") || IsKind (c, "Rows"))
						foreach (var d in c.Elements ())
							yield return d;
					else
						yield return c;
				}
			}

			public static XElement TreeParent (XElement e)
			{
				var p = e.Parent;
				// The inverse of TreeChildren: a Row inside Rows inside Table reports the Table as
				// its parent.
				if (p != null && (IsKind (p, "Columns") || IsKind (p, "Rows")))
					p = p.Parent;
				return p;
			}

			// A caption for the tree: the kind and its most telling attribute.
			public static string Describe (XElement e)
			{
				var kind = Kind (e);
				string detail;
				switch (kind.ToLowerInvariant ()) {
				case "textbox":
					// Prefers the bound field and falls back to the literal text in quotes, so
					// text="Total" is captioned as TextBox  "Total".
					detail = (string) e.Attribute ("sourceField")
						?? (e.Attribute ("text") != null ? "\"" + e.Attribute ("text").Value + "\"" : null);
					break;
				case "table":
					detail = (string) e.Attribute ("sourceTable");
					break;
				case "section":
					detail = (string) e.Attribute ("type");
					break;
				case "picture":
					detail = (string) e.Attribute ("fileName") ?? (string) e.Attribute ("resource");
					break;
				case "barcode":
					detail = (string) e.Attribute ("sourceField");
					break;
				case "column":
					detail = (string) e.Attribute ("sourceField") ?? (string) e.Attribute ("text");
					break;
				default:
					detail = null;
					break;
				}
				return string.IsNullOrEmpty (detail) ? kind : kind + "  " + detail;
			}

			// The strict runtime schemas, so that invalid drops cannot even be offered.
			public static string[] AllowedChildren (XElement e)
			{
				switch (Kind (e).ToLowerInvariant ()) {
				case "form":
					return new [] { "Section" };
				case "table":
					// A table without sourceTable is static and made of rows; once sourceTable is
					// set it takes columns instead.
					return string.IsNullOrEmpty ((string) e.Attribute ("sourceTable"))
						? new [] { "Row" }
						: new [] { "Column" };
				case "row":
					return new [] { "Cell" };
				case "column":
					// Offers only the parts the column still lacks. A column that already has
					// Template and Header is offered just Footer.
					return new [] { "Template", "Header", "Footer" }.Where (t => e.Element (t) == null).ToArray ();
				default:
					// Every container accepts all content kinds. Any other element, such as a
					// TextBox, accepts nothing.
					return IsContainer (e) ? ContentKinds : new string[0];
				}
			}

			#endregion

			#region construction

			// Fresh XElements, complete enough that the drawer can show
			// the new object straight away.
			public static XElement CreateElement (string kind, XElement parent)
			{
				// This switch is case-sensitive, unlike the kind checks above. Unrecognised kinds
				// get a bare element with that name.
				switch (kind) {
				case "TextBox":
					return new XElement ("TextBox", new XAttribute ("text", "Text"));
				case "HBox":
				case "VBox":
					return new XElement (kind, new XAttribute ("style", "width:100%"));
				case "Table":
					// With no sourceTable, a new table is static and starts with one row of one
					// cell, which matches the Row branch of AllowedChildren.
					return new XElement ("Table", new object[] {
						new XAttribute ("style", "width:100%"),
						new XElement ("Rows",
							new XElement ("Row", new XElement ("Cell", new XElement ("TextBox", new XAttribute ("text", "Cell")))))
					});
				case "Picture":
					return new XElement ("Picture", new object[] {
						new XAttribute ("fileName", "Logo.png"),
						new XAttribute ("style", "width:100;height:50")
					});
				case "HLine":
					return new XElement ("HLine", new XAttribute ("style", "width:100%"));
				case "VLine":
					return new XElement ("VLine", new XAttribute ("style", "height:100%"));
				case "BoxItem":
					return new XElement ("BoxItem", new XAttribute ("style", "width:10;height:10"));
				case "Rectangle":
					return new XElement ("Rectangle", new XAttribute ("style", "width:100%;border:1"));
				case "Barcode":
					return new XElement ("Barcode", new object[] {
						new XAttribute ("sourceField", "receiptNumber"),
						new XAttribute ("style", "width:150;height:50")
					});
				case "Section":
					return new XElement ("Section", new XAttribute ("style", "vpadding:5"));
				case "Column":
					// A new column has Template and Header but no Footer, so AllowedChildren will
					// offer only Footer for it.
					return new XElement ("Column", new object[] {
						new XElement ("Template", new object[] {
							new XAttribute ("style", "padding:2"),
							new XElement ("TextBox", new XAttribute ("sourceField", "GoodsName"))
						}),
						new XElement ("Header", new object[] {
							new XAttribute ("style", "padding:2"),
							new XElement ("TextBox", new XAttribute ("text", "Header"))
						})
					});
				case "Row":
					// Sizes the new row to the widest existing row in the parent's Rows wrapper.
					// Rows of 3 and 2 cells give 3 cells; a null parent or a table with no rows
					// gives 1.
					int columns = parent == null ? 1
						: new [] { parent.Element ("Rows") }.Where (r => r != null)
						.SelectMany (r => r.Elements ("Row"))
						.Select (r => r.Elements ("Cell").Count ()).DefaultIfEmpty (1).Max ();
					var row = new XElement ("Row");
					for (int i = 0; i < columns; i++) {
						row.Add (new XElement ("Cell", new XElement ("TextBox", new XAttribute ("text", "Cell"))));
					}
					return row;
				case "Cell":
					return new XElement ("Cell", new XElement ("TextBox", new XAttribute ("text", "Cell")));
				case "Header":
				case "Footer":
				case "Template":
					return new XElement (kind, new object[] {
						new XAttribute ("style", "padding:2"),
						new XElement ("TextBox", new XAttribute ("text", kind))
					});
				default:
					return new XElement (kind);
				}
			}

			#endregion

			#region single write discipline

			/// <summary>
			/// Called before each mutation, so the top of undo is always the state just before it.
			/// A non-null key equal to the previous one returns at once, so a run of edits shares
			/// one entry, and any null-keyed snapshot ends the run. A new edit also clears redo.
			/// </summary>
			void Snapshot (string key = null)
			{
				if (key != null && key == coalesceKey)
					return;
				undo.Push (Root.ToString ());
				redo.Clear ();
				coalesceKey = key;
				IsDirty = true;
			}

			// An empty value removes the attribute. Rapid edits of one attribute coalesce.
			public void SetAttribute (XElement e, string name, string value, bool coalesce = false)
			{
				// An unchanged value returns before any snapshot, so it adds no undo entry. A
				// missing attribute reads as null here.
				if ((string) e.Attribute (name) == value)
					return;
				// The key is the element path plus the attribute name, for example "1/0@style".
				// Repeated typing into one field therefore merges into a single entry, while a
				// different attribute or element starts a new one.
				Snapshot (coalesce ? Path (e) + "@" + name : null);
				if (string.IsNullOrEmpty (value))
					e.Attribute (name)?.Remove ();
				else
					e.SetAttributeValue (name, value);
			}

			// Whether placing e into target is offered at all, mirroring the runtime schemas.
			public static bool CanPlace (XElement e, XElement target, Placement placement)
			{
				// Rejects dropping an element onto itself or into one of its own descendants,
				// which would create a cycle.
				if (e == null || target == null || ReferenceEquals (e, target) || target.Ancestors ().Contains (e))
					return false;
				// Before and After test the tree parent, so for a Column the schema consulted is
				// the Table's, not the Columns wrapper's.
				var parent = placement == Placement.Into ? target : TreeParent (target);
				if (parent == null)
					return false;
				var kind = Kind (e);
				if (AllowedChildren (parent).Contains (kind))
					return true;
				// The parts of a column may still be reordered within their own column.
				return e.Parent != null && TreeParent (e) == parent && IsKind (parent, "Column");
			}

			public void Place (XElement e, XElement target, Placement placement)
			{
				// Place makes no schema check of its own. MoveTo and Paste check CanPlace first,
				// while AddChild, InsertAfter and Duplicate call Place directly.
				Snapshot ();
				// Removing the element first means this same instance is moved, because LINQ to
				// XML copies an element that still has a parent when it is added elsewhere. It
				// also drops a wrapper left empty.
				if (e.Parent != null)
					Detach (e);
				switch (placement) {
				case Placement.Into:
					InsertInto (target, e);
					break;
				case Placement.Before:
					target.AddBeforeSelf (e);
					break;
				default:
					target.AddAfterSelf (e);
					break;
				}
			}

			// Columns under a Columns wrapper, rows under Rows, sections before the page
			// footer, everything else at the end.
			static void InsertInto (XElement parent, XElement child)
			{
				// The switch is case-sensitive, so only the exact names Column, Row and Section
				// get special placement.
				switch (Kind (child)) {
				case "Column":
					GetOrCreateWrapper (parent, "Columns").Add (child);
					return;
				case "Row":
					GetOrCreateWrapper (parent, "Rows").Add (child);
					return;
				case "Section":
					// Looks for a PageFooter among all direct children, so a new section lands
					// before it and the page footer stays last.
					var footer = parent.Elements ().FirstOrDefault (s => string.Equals ((string) s.Attribute ("type"), "PageFooter", StringComparison.OrdinalIgnoreCase));
					if (footer != null)
						footer.AddBeforeSelf (child);
					else
						parent.Add (child);
					return;
				default:
					parent.Add (child);
					return;
				}
			}

			static XElement GetOrCreateWrapper (XElement parent, string name)
			{
				// Reuses an existing wrapper, so all columns of a table share one Columns element.
				var wrapper = parent.Element (name);
				if (wrapper == null) {
					wrapper = new XElement (name);
					parent.Add (wrapper);
				}
				return wrapper;
			}

			static void Detach (XElement e)
			{
				var parent = e.Parent;
				e.Remove ();
				// An emptied rows/columns wrapper is noise, drop it.
				if (parent != null && (IsKind (parent, "Columns") || IsKind (parent, "Rows")) && !parent.HasElements)
					parent.Remove ();
			}

			// Adds a new object inside parent.
			public XElement AddChild (XElement parent, string kind)
			{
				// Passing the parent lets a new Row match the width of the rows already there.
				var fresh = CreateElement (kind, parent);
				Place (fresh, parent, Placement.Into);
				return fresh;
			}

			public XElement InsertAfter (XElement sibling, string kind)
			{
				var fresh = CreateElement (kind, TreeParent (sibling));
				Place (fresh, sibling, Placement.After);
				return fresh;
			}

			public XElement Duplicate (XElement e)
			{
				// The root has no siblings, so it cannot be placed after itself.
				if (ReferenceEquals (e, Root))
					return null;
				// Deep copy, placed immediately after the original.
				var copy = new XElement (e);
				Place (copy, e, Placement.After);
				return copy;
			}

			// Pastes a clipboard copy into the selection, or right after it when it will
			// not be accepted where it is. Returns the copy, or null when nothing fits.
			public XElement Paste (XElement clip, XElement selected)
			{
				if (clip == null || selected == null)
					return null;
				// Copying keeps the clipboard element detached, so it can be pasted again.
				var copy = new XElement (clip);
				// Into is tried first. A TextBox pasted onto a VBox goes inside it; pasted onto
				// another TextBox, Into fails and After succeeds if the parent accepts TextBox.
				if (CanPlace (copy, selected, Placement.Into)) {
					Place (copy, selected, Placement.Into);
					return copy;
				}
				if (CanPlace (copy, selected, Placement.After)) {
					Place (copy, selected, Placement.After);
					return copy;
				}
				return null;
			}

			public void Remove (XElement e)
			{
				if (ReferenceEquals (e, Root))
					return;
				Snapshot ();
				Detach (e);
			}

			public bool Move (XElement e, int delta)
			{
				if (e.Parent == null)
					return false;
				// The list is taken before any removal, so positions refer to the original order.
				// With siblings A,B,C, moving A by +1 gives B,A,C, and moving C by -2 inserts it
				// before A, giving C,A,B.
				var siblings = e.Parent.Elements ().ToList ();
				// Moving works among raw XML siblings, so a Column moves only within its Columns
				// wrapper. A delta of zero leaves the element in place, at the cost of an undo
				// entry.
				int position = siblings.IndexOf (e) + delta;
				// Out-of-range moves return false before any snapshot, so they leave no undo
				// entry.
				if (position < 0 || position >= siblings.Count)
					return false;
				Snapshot ();
				if (delta == 0)
					return true;
				e.Remove ();
				if (delta < 0)
					siblings [position].AddBeforeSelf (e);
				else
					siblings [position].AddAfterSelf (e);
				return true;
			}

			// Drag and drop: accepted only where CanPlace allows it.
			public bool MoveTo (XElement e, XElement target, Placement placement)
			{
				if (!CanPlace (e, target, placement))
					return false;
				Place (e, target, placement);
				return true;
			}

			public void Undo ()
			{
				if (undo.Count == 0)
					return;
				// The current tree goes onto redo and the previous text is parsed into a new Root.
				// Elements held from the old tree, including the paired maps, no longer belong to
				// Root; Path and Resolve bridge the gap.
				redo.Push (Root.ToString ());
				Root = XElement.Parse (undo.Pop ());
				// Resets the key so the next coalescing edit opens a fresh entry instead of
				// merging into the restored state.
				coalesceKey = null;
				IsDirty = true;
			}

			public void Redo ()
			{
				if (redo.Count == 0)
					return;
				undo.Push (Root.ToString ());
				Root = XElement.Parse (redo.Pop ());
				coalesceKey = null;
				IsDirty = true;
			}

			public void MarkSaved ()
			{
				IsDirty = false;
			}

			#endregion

			#region tree <-> Form mapping

			// Per-level ordinals from the root down ('1/0/2'). Survives a Root replacement,
			// which reference-based maps would not.
			public static string Path (XElement e)
			{
				// Counts element siblings before each node. The root adds no segment, so its path
				// is empty, which Resolve maps back to Root. Wrappers count as levels, so a
				// Column's path includes the index of its Columns element.
				var segments = new List<string> ();
				for (var n = e; n != null && n.Parent != null; n = n.Parent)
					segments.Insert (0, n.ElementsBeforeSelf ().Count ().ToString ());
				return string.Join ("/", segments);
			}

			public XElement Resolve (string path)
			{
				var e = Root;
				if (string.IsNullOrEmpty (path))
					return e;
				foreach (var segment in path.Split ('/')) {
					int index;
					// A non-numeric segment or a missing index returns null, for example a path
					// recorded before its element was removed.
					if (!int.TryParse (segment, out index))
						return null;
					e = e.Elements ().ElementAtOrDefault (index);
					if (e == null)
						return null;
				}
				return e;
			}

			public Form Build (DocumentBase document)
			{
				// Replaces Form and immediately rebuilds both maps against the current Root.
				Form = DocumentHelper.FormObjectCreator.CreateForm (Root, document);
				Pair ();
				return Form;
			}

			void Pair ()
			{
				paired.Clear ();
				reverse.Clear ();
				// If the creator returns no form, the maps stay empty and every lookup finds
				// nothing.
				if (Form == null)
					return;
				PairForm (Root, Form);
			}

			void Register (XElement e, object o)
			{
				// A later registration overwrites an earlier one. Only FormObject values are
				// entered in reverse.
				paired [e] = o;
				var f = o as FormObject;
				if (f != null)
					reverse [f] = e;
			}

			void PairForm (XElement e, Form form)
			{
				Register (e, form);
				int index = 0;
				// Page header and footer sections pair with their dedicated properties. Every
				// other section takes the next entry of Form.Children in document order, and
				// sections beyond the end pair with nothing. Targets that are not containers are
				// skipped.
				foreach (var section in e.Elements ().Where (c => IsKind (c, "Section"))) {
					var type = (string) section.Attribute ("type") ?? string.Empty;
					FormObject target;
					if (string.Equals (type, "PageHeader", StringComparison.OrdinalIgnoreCase))
						target = form.PageHeader;
					else if (string.Equals (type, "PageFooter", StringComparison.OrdinalIgnoreCase))
						target = form.PageFooter;
					else
						target = index < form.Children.Count ? form.Children [index++] : null;
					if (target is FormDrawableContainer)
						PairContainer (section, (FormDrawableContainer) target);
				}
			}

			void PairContainer (XElement e, FormDrawableContainer container)
			{
				Register (e, container);
				var table = container as Table;
				if (table != null) {
					PairTable (e, table);
					return;
				}
				// A cell with a text attribute gets a first child that does not appear in the XML.
				int index = IsKind (e, "Cell") && e.Attribute ("text") != null ? 1 : 0;
				// Only content elements advance the index, so other children do not shift the
				// pairing.
				PairChildren (e.Elements ().Where (IsContent), container.Children, ref index);
			}

			void PairChildren (IEnumerable<XElement> elements, IList<FormObject> objects, ref int index)
			{
				foreach (var element in elements) {
					// Pairing stops at the first missing object. The index is shared by reference,
					// so the caller sees how many objects were consumed.
					if (index >= objects.Count)
						return;
					var next = objects [index++];
					var nextContainer = next as FormDrawableContainer;
					if (nextContainer != null)
						PairContainer (element, nextContainer);
					else
						Register (element, next);
				}
			}

			void PairTable (XElement e, Table table)
			{
				// In a static table, rows and cells pair by position. An object that is not a
				// TableRow is skipped but still uses up its index.
				if (string.IsNullOrEmpty ((string) e.Attribute ("sourceTable"))) {
					var rows = e.Element ("Rows")?.Elements ("Row").ToList () ?? new List<XElement> ();
					for (int i = 0; i < rows.Count && i < table.Rows.Count; i++) {
						var row = table.Rows [i] as TableRow;
						if (row == null)
							continue;
						Register (rows [i], row);
						var cells = rows [i].Elements ("Cell").ToList ();
						for (int j = 0; j < cells.Count && j < row.Children.Count; j++) {
							var cell = row.Children [j] as TableCell;
							if (cell != null)
								PairContainer (cells [j], cell);
						}
					}
					return;
				}
				// In a data table, Column elements pair with table.Columns by index. Each part's
				// element is registered against the matching template list.
				var columns = e.Element ("Columns")?.Elements ("Column").ToList () ?? new List<XElement> ();
				for (int i = 0; i < columns.Count && i < table.Columns.Count; i++) {
					var column = table.Columns [i];
					Register (columns [i], column);
					PairTemplate (columns [i].Element ("Template"), column.ItemTemplate);
					PairTemplate (columns [i].Element ("Header"), column.HeaderTemplate);
					PairTemplate (columns [i].Element ("Footer"), column.FooterTemplate);
					// A column's header, footer and row cells are generated from its templates,
					// so they map back onto the template elements.
					MapGeneratedCells (table.Header, i, columns [i].Element ("Header") ?? columns [i]);
					MapGeneratedCells (table.Footer, i, columns [i].Element ("Footer") ?? columns [i]);
					foreach (var row in table.Children.OfType<TableRow> ())
						MapGeneratedCells (row, i, columns [i].Element ("Template") ?? columns [i]);
				}
			}

			void PairTemplate (XElement template, IList<FormObject> objects)
			{
				if (template == null)
					return;
				// The registered value is the list itself. GeneratedCells later finds this element
				// again by comparing references.
				Register (template, objects);
				int index = 0;
				PairChildren (template.Elements ().Where (IsContent), objects, ref index);
			}

			void MapGeneratedCells (TableRow row, int column, XElement template)
			{
				if (row == null || column >= row.Children.Count || !(row.Children [column] is TableCell))
					return;
				var cell = (TableCell) row.Children [column];
				// Writes reverse only, so DrawnObjects reaches these cells through the column and
				// template entries in paired instead.
				reverse [cell] = template;
				var children = template.Elements ().Where (IsContent).ToList ();
				for (int i = 0; i < children.Count && i < cell.Children.Count; i++) {
					// Generated content has no XML of its own, so each generated object and all of
					// its descendants map to the template child it came from.
					reverse [cell.Children [i]] = children [i];
					var child = cell.Children [i] as FormDrawableContainer;
					if (child != null)
						foreach (var d in Descendants (child))
							reverse [d] = children [i];
				}
			}

			/// <summary>
			/// Depth-first, with each parent yielded before its children.
			/// </summary>
			static IEnumerable<FormObject> Descendants (FormDrawableContainer container)
			{
				foreach (var child in container.Children) {
					yield return child;
					var nested = child as FormDrawableContainer;
					if (nested != null)
						foreach (var d in Descendants (nested))
							yield return d;
				}
			}

			// From a drawable (or anything generated out of a template, possibly
			// nested inside another generated object) back to the XML element it came from.
			public XElement ElementOf (FormObject o)
			{
				// Walks up the parents, so an object with no entry resolves to its nearest mapped
				// ancestor.
				for (var f = o; f != null; f = f.Parent) {
					XElement e;
					if (reverse.TryGetValue (f, out e))
						return e;
				}
				return null;
			}

			// The drawables a given element produced. A column has no drawable of its own,
			// so its cells in the header, every row and the footer belong to it instead.
			public IEnumerable<FormDrawableObject> DrawnObjects (XElement e)
			{
				object o;
				// Elements that were never paired, such as those created after the last Build,
				// yield nothing.
				if (!paired.TryGetValue (e, out o))
					yield break;
				var drawable = o as FormDrawableObject;
				if (drawable != null) {
					yield return drawable;
					yield break;
				}
				var column = o as TableColumn;
				if (column != null) {
					foreach (var cell in GeneratedCells (column, null))
						yield return cell;
					yield break;
				}
				// A template list yields only the cells of its own part, for example just the
				// header cell for Header.
				var template = o as IList<FormObject>;
				if (template != null)
					foreach (var cell in GeneratedCells (template))
						yield return cell;
			}

			// The cells of a column; part is "Header", "Template", "Footer" or null for all.
			IEnumerable<TableCell> GeneratedCells (TableColumn column, string part)
			{
				var table = column.Parent as Table;
				if (table == null)
					yield break;
				int index = table.Columns.IndexOf (column);
				if (index < 0)
					yield break;
				// With a null part this yields the header cell, then the cell at this index in
				// every data row, then the footer cell.
				if (part == null || part == "Header") {
					if (table.Header != null && index < table.Header.Children.Count) {
						var cell = table.Header.Children [index] as TableCell;
						if (cell != null)
							yield return cell;
					}
				}
				if (part == null || part == "Template") {
					foreach (var row in table.Children.OfType<TableRow> ()) {
						if (index >= row.Children.Count)
							continue;
						var cell = row.Children [index] as TableCell;
						if (cell != null)
							yield return cell;
					}
				}
				if (part == null || part == "Footer") {
					if (table.Footer != null && index < table.Footer.Children.Count) {
						var cell = table.Footer.Children [index] as TableCell;
						if (cell != null)
							yield return cell;
					}
				}
			}

			IEnumerable<TableCell> GeneratedCells (IList<FormObject> template)
			{
				// A linear scan finds the element registered with this list. That element's parent
				// is the Column, whose paired value is the TableColumn, and the element's kind
				// selects the part.
				var owner = paired.FirstOrDefault (p => ReferenceEquals (p.Value, template)).Key;
				if (owner == null || owner.Parent == null)
					yield break;
				object o;
				if (!paired.TryGetValue (owner.Parent, out o))
					yield break;
				var column = o as TableColumn;
				if (column == null)
					yield break;
				foreach (var cell in GeneratedCells (column, Kind (owner)))
					yield return cell;
			}

			// Whether an element sits inside a page header or page footer section.
			public static bool IsInPageHeaderOrFooter (XElement e)
			{
				// Starts at e itself and stops at the nearest Section, so only the innermost
				// section decides.
				for (var n = e; n != null; n = n.Parent) {
					if (IsKind (n, "Section")) {
						var type = (string) n.Attribute ("type") ?? string.Empty;
						return string.Equals (type, "PageHeader", StringComparison.OrdinalIgnoreCase)
							|| string.Equals (type, "PageFooter", StringComparison.OrdinalIgnoreCase);
					}
				}
				return false;
			}

			public FormObject HitTest (int page, Cairo.PointD point, int pageColumns)
			{
				if (Form == null)
					return null;
				FormObject best = null;
				// Later hits overwrite best, so the last match in visiting order wins. Children
				// are visited after their parent, so the most deeply nested hit is returned.
				void Visit (FormObject o, bool everyPage)
				{
					var d = o as FormDrawableObject;
					// Page header and footer objects match on any page. Body objects are tested
					// only against the first page their distribution reports.
					if (d != null && (everyPage || d.Distribution.GetFirstPage (pageColumns) == page)) {
						var bounds = new RectangleD (d.DrawLocation, d.ActualSize);
						if (bounds.Contains (point))
							best = o;
					}
					var table = o as Table;
					// A table visits its header, rows and footer itself and then returns, so the
					// container branch does not visit its children a second time.
					if (table != null) {
						if (table.Header != null)
							Visit (table.Header, everyPage);
						foreach (var child in table.Children)
							Visit (child, everyPage);
						if (table.Footer != null)
							Visit (table.Footer, everyPage);
						return;
					}
					var container = o as FormDrawableContainer;
					if (container != null)
						foreach (var child in container.Children)
							Visit (child, everyPage);
				}
				// The page header and footer repeat on every page.
				if (Form.PageHeader != null)
					Visit (Form.PageHeader, true);
				if (Form.PageFooter != null)
					Visit (Form.PageFooter, true);
				foreach (var child in Form.Children)
					Visit (child, false);
				return best;
			}

			public static ObjectStyle DefaultStyleFor (XElement e)
			{
				var creator = DocumentHelper.FormObjectCreator;
				switch (Kind (e).ToLowerInvariant ()) {
				case "form":
					// Each case builds a throwaway object only to read its DefaultStyle. Kinds
					// without a case, Rectangle among them, get a new ObjectStyle.
					return creator.CreateForm (new object ()).DefaultStyle;
				case "section":
					return creator.CreateSection ().DefaultStyle;
				case "vbox":
					return creator.CreateVBox ().DefaultStyle;
				case "hbox":
					return creator.CreateHBox ().DefaultStyle;
				case "table":
					return creator.CreateTable ().DefaultStyle;
				case "row":
					return creator.CreateRow ().DefaultStyle;
				case "cell":
					return creator.CreateCell ().DefaultStyle;
				case "boxitem":
					return creator.CreateBox ().DefaultStyle;
				case "textbox":
					return creator.CreateTextBox ().DefaultStyle;
				case "picture":
					return creator.CreatePicture ().DefaultStyle;
				case "barcode":
					return creator.CreateLinearBarcode ().DefaultStyle;
				case "hline":
					return creator.CreateHLine ().DefaultStyle;
				case "vline":
					return creator.CreateVLine ().DefaultStyle;
				case "column":
					return new TableColumn ().DefaultStyle;
				default:
					return new ObjectStyle ();
				}
			}

			#endregion
		}
}
