using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// The tree of a kind of groups, each under the group its ParentCode names, the root group
	/// (GetAllGroupsRoot) at the top. Its popup menu makes a group under the selected one and
	/// deletes the selected one, as the derived panel allows.
	/// </summary>
	public abstract class GroupsEditPanel<T> : ScrolledWindow where T : GroupBase<T>, new ()
	{
		readonly TreeStore store = new TreeStore (typeof (string), typeof (long));
		readonly bool sortTreeGroups;

		public TreeView GroupsTree { get; }

		/// <param name="sortTreeGroups">Whether the groups of one parent are shown by name rather than in the order they were made.</param>
		protected GroupsEditPanel (bool sortTreeGroups)
		{
			this.sortTreeGroups = sortTreeGroups;
			ShadowType = ShadowType.In;
			SetPolicy (PolicyType.Automatic, PolicyType.Automatic);
			GroupsTree = new TreeView (store) { Name = "treeGroups", HeadersVisible = false };
			GroupsTree.AppendColumn (string.Empty, new CellRendererText (), "text", 0);
			GroupsTree.ButtonReleaseEvent += GroupsTree_ButtonReleaseEvent;
			Add (GroupsTree);
			GroupsTree.Show ();
			LoadGroups ();
		}

		protected abstract T CreateNewGroup ();

		/// <summary>All the groups of the kind.</summary>
		protected abstract T[] GetAllRootGroups ();

		protected abstract T GetAllGroupsRoot (T[] groups);

		protected abstract DeletePermission GetDeletePermission (T group);

		protected abstract void DeleteGroup (T group);

		protected virtual void OnGroupCreated ()
		{
			LoadGroups ();
		}

		protected virtual void OnGroupDeleted ()
		{
			LoadGroups ();
		}

		void LoadGroups ()
		{
			store.Clear ();
			T[] groups = GetAllRootGroups ();
			if (sortTreeGroups)
				groups = groups.OrderBy (g => g.Name).ToArray ();
			T root = GetAllGroupsRoot (groups);
			var added = new HashSet<long> ();
			if (root != null) {
				added.Add (root.Id);
				AddGroups (groups, store.AppendValues (root.Name, root.Id), root.Code, added);
			}
			// Groups whose parent is not there are shown at the top.
			foreach (T group in groups.Where (g => !added.Contains (g.Id)).ToList ())
				if (added.Add (group.Id))
					AddGroups (groups, store.AppendValues (group.Name, group.Id), group.Code, added);
			GroupsTree.ExpandAll ();
		}

		void AddGroups (T[] groups, TreeIter parent, string parentCode, HashSet<long> added)
		{
			foreach (T group in groups.Where (g => !string.IsNullOrEmpty (parentCode) && g.ParentCode == parentCode))
				if (added.Add (group.Id))
					AddGroups (groups, store.AppendValues (parent, group.Name, group.Id), group.Code, added);
		}

		/// <summary>Selects the group with the Id, opening the groups above it.</summary>
		public void SelectGroupId (long id)
		{
			ItemsGroupsEditPanel.SelectGroupId (GroupsTree, id);
		}

		/// <summary>The Id of the selected group; with none selected, the default group (1).</summary>
		public long GetSelectedGroupId ()
		{
			TreeIter iter;
			return GroupsTree.Selection.GetSelected (out iter) ? (long) store.GetValue (iter, 1) : 1;
		}

		T GetSelectedGroup ()
		{
			long id = GetSelectedGroupId ();
			return GetAllRootGroups ().FirstOrDefault (g => g.Id == id);
		}

		[GLib.ConnectBefore]
		void GroupsTree_ButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			if (args.Event.Button != 3)
				return;
			var menu = new Menu ();
			var newGroup = new MenuItem (Translator.GetString ("New group..."));
			newGroup.Activated += (sender, e) => AskNewGroup ();
			var deleteGroup = new MenuItem (Translator.GetString ("Delete group")) { Sensitive = GetSelectedGroup () != null };
			deleteGroup.Activated += (sender, e) => AskDeleteGroup ();
			menu.Append (newGroup);
			menu.Append (deleteGroup);
			menu.ShowAll ();
			menu.Popup ();
		}

		/// <summary>Asks for a name and makes a group of it under the selected group.</summary>
		public void AskNewGroup ()
		{
			string name;
			using (var dialog = new MessageEntry (Translator.GetString ("New group"), null, Translator.GetString ("Name:"))) {
				if (dialog.Run () != ResponseType.Ok)
					return;
				name = dialog.Text.Trim ();
			}
			if (name.Length == 0)
				return;
			T group = CreateNewGroup ();
			group.Name = name;
			group.Code = group.Guid;
			group.Parent = GetSelectedGroup ();
			group.CommitChanges ();
			OnGroupCreated ();
			SelectGroupId (group.Id);
		}

		/// <summary>Deletes the selected group, after a question where that is inconvenient; a forbidden deletion is refused.</summary>
		public void AskDeleteGroup ()
		{
			T group = GetSelectedGroup ();
			if (group == null)
				return;
			DeletePermission permission = GetDeletePermission (group);
			if (permission == DeletePermission.Forbidden) {
				MessageError.ShowDialog (string.Format (Translator.GetString ("The group \"{0}\" cannot be deleted."), group.Name), ErrorSeverity.Warning);
				return;
			}
			if (permission == DeletePermission.Inconvenient &&
				Message.ShowQuestionDialog (Translator.GetString ("Delete group"),
					string.Format (Translator.GetString ("The group \"{0}\" is not empty. Delete it anyway?"), group.Name)) != ResponseType.Yes)
				return;
			DeleteGroup (group);
			OnGroupDeleted ();
		}
	}
}
