using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// The tree of the items' groups, each under the group its ParentCode names, and below them
	/// the "Deleted" entry, which stands for no group (Int32.MinValue): an item put there is
	/// marked deleted.
	/// </summary>
	public class ItemsGroupsEditPanel : ScrolledWindow
	{
		public const int DeletedGroupId = int.MinValue;

		/// <summary>Raised when another group (or the "Deleted" entry) is selected.</summary>
		public event EventHandler GroupSelected;

		private readonly TreeStore store = new TreeStore (typeof (string), typeof (long));
		private readonly TreeView tree;

		/// <param name="sortTreeGroups">Whether the groups of one parent are shown by name rather than in the order they were made.</param>
		public ItemsGroupsEditPanel (bool sortTreeGroups)
		{
			ShadowType = ShadowType.In;
			SetPolicy (PolicyType.Automatic, PolicyType.Automatic);

			List<ItemsGroup> groups = ItemsGroup.GetAll ();
			if (sortTreeGroups)
				groups = groups.OrderBy (g => g.Name).ToList ();
			AddGroups (groups, TreeIter.Zero, string.Empty, new HashSet<string> ());
			store.AppendValues (Translator.GetString ("Deleted"), (long) DeletedGroupId);

			tree = new TreeView (store) { Name = "treeGroups", HeadersVisible = false };
			tree.AppendColumn (string.Empty, new CellRendererText (), "text", 0);
			tree.Selection.Changed += (sender, e) => GroupSelected?.Invoke (this, EventArgs.Empty);
			Add (tree);
			tree.Show ();

			TreeIter first;
			if (groups.Count > 0 && store.GetIterFirst (out first))
				tree.Selection.SelectIter (first);
		}

		private void AddGroups (List<ItemsGroup> groups, TreeIter parent, string parentCode, HashSet<string> added)
		{
			foreach (ItemsGroup group in groups.Where (g => (g.ParentCode ?? string.Empty) == parentCode && g.Code != parentCode)) {
				if (!added.Add (group.Code))
					continue;
				TreeIter iter = parent.Equals (TreeIter.Zero) ? store.AppendValues (group.Name, group.Id) : store.AppendValues (parent, group.Name, group.Id);
				AddGroups (groups, iter, group.Code, added);
			}
			// Groups whose parent is not there are shown at the top.
			if (parent.Equals (TreeIter.Zero))
				foreach (ItemsGroup group in groups.Where (g => !added.Contains (g.Code)).ToList ()) {
					added.Add (group.Code);
					AddGroups (groups, store.AppendValues (group.Name, group.Id), group.Code, added);
				}
		}

		/// <summary>Selects the group with the Id, opening the groups above it.</summary>
		public void SelectGroupId (long id)
		{
			SelectGroupId (tree, id);
		}

		/// <summary>Selects the row of a groups tree (name, Id) with the Id, opening the rows above it.</summary>
		internal static void SelectGroupId (TreeView tree, long id)
		{
			tree.Model.Foreach ((model, path, iter) => {
				if ((long) model.GetValue (iter, 1) != id)
					return false;
				tree.ExpandToPath (path);
				tree.Selection.SelectIter (iter);
				tree.ScrollToCell (path, null, false, 0, 0);
				return true;
			});
		}

		/// <summary>The Id of the selected group, DeletedGroupId for the "Deleted" entry; with none selected, the group new items go to (1).</summary>
		public int GetSelectedGroupId ()
		{
			TreeIter iter;
			return tree.Selection.GetSelected (out iter) ? (int) (long) store.GetValue (iter, 1) : 1;
		}
	}
}
