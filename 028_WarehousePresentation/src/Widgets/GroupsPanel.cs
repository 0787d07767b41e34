using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A list of groups, each with a check box that enables it (the booking sheet's location types
	/// filter). The store holds the name, whether the group is enabled and the group itself.
	/// </summary>
	public class GroupsPanel<T> : ScrolledWindow where T : GroupBase
	{
		public GroupsPanel (bool checkable)
		{
			Store = new ListStore (typeof (string), typeof (bool), typeof (object));
			GroupsTree = new TreeView (Store) { Name = "treeGroups" };
			if (checkable) {
				var toggle = new CellRendererToggle { Activatable = true };
				toggle.Toggled += (o, args) => {
					if (Store.GetIterFromString (out TreeIter iter, args.Path))
						Store.SetValue (iter, 1, !(bool) Store.GetValue (iter, 1));
					RowToggled?.Invoke (this, args);
				};
				GroupsTree.AppendColumn (string.Empty, toggle, "active", 1);
			}
			GroupsTree.AppendColumn (string.Empty, new CellRendererText (), "text", 0);
			Add (GroupsTree);
			GroupsTree.Show ();
		}

		public ListStore Store { get; }

		public TreeView GroupsTree { get; }

		/// <summary>Whether the deleted groups are left out of the list.</summary>
		public bool HideDeletedGroup { get; set; }

		public GroupType GroupType { get; set; }

		/// <summary>A group's check box was clicked; the store holds its new state.</summary>
		public event ToggledHandler RowToggled;

		public void LoadGroups (IEnumerable<T> groups)
		{
			Store.Clear ();
			foreach (T group in groups)
				Store.AppendValues (group.Name, false, group);
		}

		public void EnableGroupById (long id, bool enabled)
		{
			Store.Foreach ((model, path, iter) => {
				if (((T) model.GetValue (iter, 2)).Id == id)
					model.SetValue (iter, 1, enabled);
				return false;
			});
		}

		public void SetEnabledGroupIds (long [] ids)
		{
			Store.Foreach ((model, path, iter) => {
				model.SetValue (iter, 1, ids.Contains (((T) model.GetValue (iter, 2)).Id));
				return false;
			});
		}

		public long [] GetEnabledGroupIds ()
		{
			var ids = new List<long> ();
			Store.Foreach ((model, path, iter) => {
				if ((bool) model.GetValue (iter, 1))
					ids.Add (((T) model.GetValue (iter, 2)).Id);
				return false;
			});
			return ids.ToArray ();
		}
	}
}
