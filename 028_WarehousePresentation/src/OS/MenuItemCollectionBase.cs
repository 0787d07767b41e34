using System.Collections.ObjectModel;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.OS
{
	/// <summary>
	/// The items of a menu (or of the main menu bar). Changes are shown at once in the Gtk menu
	/// of the owner.
	/// </summary>
	public class MenuItemCollectionBase : Collection<MenuItemBase>
	{
		readonly MenuItemBase owner;
		readonly MenuShell shell;

		internal MenuItemCollectionBase (MenuItemBase owner)
		{
			this.owner = owner;
		}

		internal MenuItemCollectionBase (MenuShell shell)
		{
			this.shell = shell;
		}

		MenuShell Shell
		{
			get
			{
				if (shell != null)
					return shell;
				if (owner == null || !owner.HasItem || Count == 0)
					return null;
				if (owner.Item.Submenu == null)
					owner.Item.Submenu = new Menu ();
				return (MenuShell) owner.Item.Submenu;
			}
		}

		/// <summary>Makes the Gtk items of the sub-items once the owner's item exists.</summary>
		internal void Attach ()
		{
			MenuShell menu = Shell;
			if (menu == null)
				return;
			foreach (MenuItemBase item in this)
				if (item.Item.Parent == null)
					menu.Insert (item.Item, IndexOf (item));
		}

		protected override void InsertItem (int index, MenuItemBase item)
		{
			base.InsertItem (index, item);
			MenuShell menu = Shell;
			if (menu != null)
				menu.Insert (item.Item, index);
		}

		protected override void RemoveItem (int index)
		{
			MenuItemBase item = this [index];
			base.RemoveItem (index);
			if (item.HasItem && item.Item.Parent != null)
				((Container) item.Item.Parent).Remove (item.Item);
		}

		protected override void ClearItems ()
		{
			while (Count > 0)
				RemoveItem (Count - 1);
		}

		protected override void SetItem (int index, MenuItemBase item)
		{
			RemoveItem (index);
			InsertItem (index, item);
		}

		public MenuItemBase Add (MenuItemBase item, bool flag)
		{
			Add (item);
			return item;
		}

		public MenuItemBase FindMenuItem (string name, bool recursive)
		{
			foreach (MenuItemBase item in this) {
				if (item.Name == name)
					return item;
				if (!recursive)
					continue;
				MenuItemBase found = item.SubItems.FindMenuItem (name, true);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Puts <paramref name="item"/> after the item called <paramref name="name"/>, in whichever
		/// menu holds it; with no such item it goes at the end of this menu.
		/// </summary>
		public MenuItemBase InsertAfter (string name, MenuItemBase item, bool flag = true)
		{
			return InsertBeside (name, item, 1);
		}

		public MenuItemBase InsertBefore (string name, MenuItemBase item, bool flag = true)
		{
			return InsertBeside (name, item, 0);
		}

		/// <summary>
		/// Puts the item next to the one named <paramref name="name"/> (at the end without one); an
		/// add-in's item gets a restriction node of its name, so that the add-in can restrict it.
		/// </summary>
		MenuItemBase InsertBeside (string name, MenuItemBase item, int offset)
		{
			MenuItemCollectionBase holder = FindHolder (name);
			if (holder == null)
				Add (item);
			else
				holder.Insert (holder.IndexOf (holder.FindMenuItem (name, false)) + offset, item);
			if (item.IsSeparator || BusinessDomain.RestrictionTree.FindNode (item.Name) != null)
				return item;
			// Beside an item with no node (a separator) the node goes in its menu's node, before
			// the node of the next item that has one.
			RestrictionNode menu = holder?.owner == null || BusinessDomain.RestrictionTree.FindNode (name) != null ? null : BusinessDomain.RestrictionTree.FindNode (holder.owner.Name);
			if (menu == null)
				BusinessDomain.RestrictionTree.InsertAfter (name, new RestrictionNode (item.Name, null));
			else {
				int next = holder.Skip (holder.IndexOf (item) + 1).Select (i => menu.Children.FindIndex (n => n.Name == i.Name)).Where (i => i >= 0).DefaultIfEmpty (menu.Children.Count).First ();
				menu.Children.Insert (next, new RestrictionNode (item.Name, null));
			}
			return item;
		}

		MenuItemCollectionBase FindHolder (string name)
		{
			if (FindMenuItem (name, false) != null)
				return this;
			foreach (MenuItemBase item in this) {
				MenuItemCollectionBase holder = item.SubItems.FindHolder (name);
				if (holder != null)
					return holder;
			}
			return null;
		}

		internal void RefreshText ()
		{
			foreach (MenuItemBase item in this)
				item.RefreshText ();
		}
	}
}
