using System;
using Gtk;

namespace Warehouse.Presentation.OS
{
	/// <summary>
	/// One entry of the main menu: its name (used by the add-ins to find it and by the
	/// restriction tree), its translated text and its sub-items, shown through a Gtk menu item.
	/// </summary>
	public class MenuItemBase
	{
		readonly Func<string> text;
		readonly MenuItemCollectionBase subItems;
		MenuItem item;
		string image;

		public string Name { get; private set; }

		public bool IsSeparator { get; private set; }

		/// <summary>Whether the item is a check item, shown ticked while <see cref="Active"/>.</summary>
		public bool IsCheck { get; internal set; }

		public bool Active
		{
			get { return (Item as CheckMenuItem)?.Active ?? false; }
			set
			{
				if (Item is CheckMenuItem check)
					check.Active = value;
			}
		}

		public event EventHandler Activated;

		public MenuItemCollectionBase SubItems
		{
			get { return subItems; }
		}

		public bool Visible
		{
			get { return Item.Visible; }
			set { Item.Visible = value; }
		}

		public bool Sensitive
		{
			get { return Item.Sensitive; }
			set { Item.Sensitive = value; }
		}

		internal MenuItemBase (string name, Func<string> text, bool isSeparator, MenuItemBase [] subItems)
		{
			Name = name;
			this.text = text;
			IsSeparator = isSeparator;
			this.subItems = new MenuItemCollectionBase (this);
			if (subItems != null)
				foreach (MenuItemBase subItem in subItems)
					this.subItems.Add (subItem);
		}

		/// <summary>The Gtk menu item, made when it is first shown.</summary>
		public MenuItem Item
		{
			get
			{
				if (item != null)
					return item;

				if (IsSeparator)
					item = new SeparatorMenuItem ();
				else {
					if (IsCheck)
						item = new CheckMenuItem (text == null ? Name : text ());
					else {
						ImageMenuItem imageItem = new ImageMenuItem (text == null ? Name : text ());
						if (image != null)
							imageItem.Image = FormHelper.LoadImage (image, 16, 16);
						item = imageItem;
					}
					item.Activated += (sender, e) => {
						if (Activated != null && subItems.Count == 0)
							Activated (this, e);
					};
				}
				item.Name = Name ?? string.Empty;
				item.Show ();
				subItems.Attach ();
				return item;
			}
		}

		internal bool HasItem
		{
			get { return item != null; }
		}

		public MenuItemBase SetImage (string imageName)
		{
			image = imageName;
			ImageMenuItem imageItem = item as ImageMenuItem;
			if (imageItem != null)
				imageItem.Image = FormHelper.LoadImage (imageName, 16, 16);
			return this;
		}

		public MenuItemBase SetLocalImage (string imageName)
		{
			return SetImage (imageName);
		}

		public MenuItemBase SetToolbarImage (string imageName)
		{
			return this;
		}

		public MenuItemBase SetToolbarLocalImage (string imageName)
		{
			return this;
		}

		public MenuItemBase SetBigToolbarImage (string imageName)
		{
			return this;
		}

		public MenuItemBase SetBigToolbarLocalImage (string imageName)
		{
			return this;
		}

		/// <summary>Keeps the item off the toolbar; the main window here has no toolbar.</summary>
		public MenuItemBase DisableForToolbar ()
		{
			return this;
		}

		/// <summary>
		/// Restricts the item for every user, whatever their own rights: a restricted item is hidden
		/// until the restrictions are refreshed again.
		/// </summary>
		public void SetRestrictionForAll (Warehouse.Business.Entities.UserRestrictionState state)
		{
			if (state == Warehouse.Business.Entities.UserRestrictionState.Restricted)
				Visible = false;
		}

		/// <summary>Shows the sub-items, at every depth, that the user may use and hides the others, as the main window does for the logged user.</summary>
		public void ApplyRestriction (long userId)
		{
			Warehouse.Business.Entities.User user = Warehouse.Business.Entities.User.GetById (userId);
			foreach (MenuItemBase subItem in subItems) {
				if (!subItem.IsSeparator)
					subItem.Visible = Warehouse.Business.BusinessDomain.RestrictionTree.HasAccess (subItem.Name, user);
				subItem.ApplyRestriction (userId);
			}
		}

		public MenuItemBase OnActivated (EventHandler handler)
		{
			Activated += handler;
			return this;
		}

		/// <summary>What the main window's search finds for this menu's command.</summary>
		public Warehouse.Presentation.Search.SearchProviderBase SearchProvider { get; private set; }

		public MenuItemBase SetSearchProvider (Warehouse.Presentation.Search.SearchProviderBase provider)
		{
			SearchProvider = provider;
			return this;
		}

		internal void RefreshText ()
		{
			Label label = item == null ? null : item.Child as Label;
			if (label != null && text != null)
				label.TextWithMnemonic = text ();
			foreach (MenuItemBase subItem in subItems)
				subItem.RefreshText ();
		}
	}
}
