/*
 * Keeps an ordered per-user list of pinned menu-item names in one CustomConfig record as
 * comma-separated UTF-8 text, and rebuilds a GTK box of shortcut buttons from that list. Static
 * methods read, edit and save the list, and every save raises the static Changed event. Each bar
 * instance subscribes to that event and redraws, but only after its own first successful Refresh.
 * A right click on a shortcut opens a popover that moves or removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The toolbar area with the user's most used actions: shortcuts
	/// that can be rearranged, and optionally the button that opens the
	/// command palette. A preference per user.
	/// </summary>
	public class FavoritesBar
	{
		/// <summary>
		/// Returned by GetNames only when there is no record or its Data is null.
		/// </summary>
		private static readonly string[] defaultNames = {
			"mnuOperSales", "mnuOperDeliveries", "mnuEditGoods", "mnuEditPartners", "mnuRepSale",
		};
		private const string ConfigCategory="favoritesbar";
		private const string ConfigProfile="names";
		/// <summary>
		/// Longer toolbar texts are cut with an ellipsis at the end.
		/// </summary>
		private const int MaxLabelChars=16;

		private readonly Box host;
		private readonly MenuItemCollectionBase menu;
		private readonly Action openPalette;

		private bool withSearch;
		private bool loaded;

		public static event EventHandler Changed;

		public FavoritesBar(Box host, MenuItemCollectionBase menu, Action openPalette, bool withSearch=true)
		{
			this.host=host;
			this.menu=menu;
			this.openPalette=openPalette;
			this.withSearch=withSearch;

			// Changed is static, so a save made through any bar or static call redraws every bar
			// that has loaded.
			Changed+=delegate{ this.RefreshIfLoaded(); };
			BusinessDomain.AppConfiguration.PropertyChanged+=delegate(object sender, System.ComponentModel.PropertyChangedEventArgs args)
			{
				// This tests the constructor argument, not the field, so it uses the value given
				// at construction even if WithSearch changes later. Only bars built without search
				// react, because those bars draw their icons with Ribbon.CreateIcon.
				if(!withSearch && args.PropertyName=="UseClasicIntefaceTheme")
					this.RefreshIfLoaded();
			};
		}

		/// <summary>Put or take the button that opens the command palette.</summary>
		public bool WithSearch
		{
			get { return withSearch; }
			set
			{
				// Setting the same value again skips the redraw.
				if(withSearch==value)
					return;
				withSearch=value;
				this.RefreshIfLoaded();
			}
		}

		static long UserId
		{
			get { return BusinessDomain.LoggedUser.Id; }
		}

		static CustomConfig GetConfig()
		{
			// Looks up the record by category, profile, empty key and subkey, and the logged user;
			// it returns null when none matches.
			return CustomConfig.Get(ConfigCategory, ConfigProfile, String.Empty, String.Empty, UserId, false).FirstOrDefault();
		}

		/// <summary>The keys of the pinned actions, in the order of the bar.</summary>
		public static List<string> GetNames()
		{
			CustomConfig config=GetConfig();
			if(config==null || config.Data==null)
				return defaultNames.ToList();
			// For example, "mnuOperSales,,mnuRepSale" gives two names, because empty entries are
			// dropped.
			return Encoding.UTF8.GetString(config.Data).Split(new[]{','}, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		static void SaveNames(List<string> names)
		{
			CustomConfig config=GetConfig();
			if(config==null)
			{
				// The new record gets the same category, profile, key, subkey and user that
				// GetConfig searches for, so the next read finds it.
				config=new CustomConfig();
				config.Id=-1;
				config.Category=ConfigCategory;
				config.Profile=ConfigProfile;
				config.Key=String.Empty;
				config.SubKey=String.Empty;
				config.Format="text";
				config.UserId=UserId;
			}
			config.Data=Encoding.UTF8.GetBytes(String.Join(",", names));
			config.CommitChanges();
			Changed?.Invoke(null, EventArgs.Empty);
		}

		public static bool IsPinned(MenuItemBase item)
		{
			return item!=null && GetNames().Contains(item.Name);
		}

		public static void Pin(MenuItemBase item)
		{
			List<string> names=GetNames();
			// A null item or an empty name is ignored, and a name that is already present is not
			// added, so each name appears once.
			if(String.IsNullOrEmpty(item?.Name) || names.Contains(item.Name))
				return;
			names.Add(item.Name);
			SaveNames(names);
		}

		public static void Unpin(MenuItemBase item)
		{
			List<string> names=GetNames();
			// Remove returns false for a name that is not in the list; then nothing is saved and
			// Changed is not raised.
			if(item==null || !names.Remove(item.Name))
				return;
			SaveNames(names);
		}

		/// <summary>Pin or unpin it. It reports the new state.</summary>
		public static bool TogglePin(MenuItemBase item)
		{
			if(IsPinned(item))
			{
				Unpin(item);
				return false;
			}
			Pin(item);
			return true;
		}

		static void Move(MenuItemBase item, int delta)
		{
			List<string> names=GetNames();
			int index=names.IndexOf(item.Name);
			// With [A,B,C], moving B by +1 gives index 1 and target 2, and removing then inserting
			// yields [A,C,B]. Unknown names or targets outside the list do nothing.
			int target=index + delta;
			if(index < 0 || target < 0 || target >= names.Count)
				return;

			names.RemoveAt(index);
			names.Insert(target, item.Name);
			SaveNames(names);
		}

		/// <summary>An action a single button can run: real, visible and without a submenu.</summary>
		public static bool IsAvailable(MenuItemBase item)
		{
			// Walks upward two Parent links at a time; if any level reached is hidden, the action
			// is unavailable.
			for(MenuItemBase actual=item; actual!=null; actual=actual.Parent?.Parent)
				if(!actual.Visible)
					return false;
			// A null item skips the loop and ends here with false.
			return item!=null && !item.IsSeparator && item.SubItems.Count==0 && item.HasActivatedHandler;
		}

		public static void Activate(MenuItemBase item)
		{
			// Check items have their Active state flipped before Activate runs.
			if(item.IsCheckItem)
				item.Active=!item.Active;
			item.Activate();
		}

		/// <summary>Redraw the bar for the logged user.</summary>
		public void Refresh()
		{
			//No database or no saved user yet.
			if(BusinessDomain.DataAccessProvider==null || BusinessDomain.LoggedUser?.IsSaved!=true)
				return;
			// Set only after the guard passes, so Changed or WithSearch before a successful
			// Refresh leaves the bar untouched.
			loaded=true;

			Widget child;
			while((child=host.FirstChild)!=null)
				host.Remove(child);

			List<string> names=GetNames();
			foreach(string name in names)
			{
				MenuItemBase item=menu.FindMenuItem(name, true);
				// Names that no longer resolve, or that resolve to unavailable items, are skipped
				// but stay saved.
				if(!FavoritesBar.IsAvailable(item))
					continue;

				host.Append(CreateButton(item, names));
			}

			// The hint depends on the saved count, so a list whose entries are all unavailable
			// shows neither buttons nor the hint.
			if(names.Count==0)
			{
				Label hint=new Label(
					withSearch
						?Translator.GetString("Pin actions here from the search")
						:Translator.GetString("Pin actions here from the search or with a right click on the ribbon")
				);
				hint.AddCssClass("axis-muted");
				hint.MarginStart=8;
				host.Append(hint);
			}

			if(!withSearch)
				return;

			// The expanding spacer pushes the search button to the far end of the box.
			Box spacer=new Box(Orientation.Horizontal, 0);
			spacer.Hexpand=true;
			host.Append(spacer);
			host.Append(FavoritesBar.CreateSearchButton(menu, openPalette));
		}

		public void RefreshIfLoaded()
		{
			if(loaded)
				this.Refresh();
		}

		/// <summary>
		/// Gets the list from this Refresh so the popover can tell the item's position.
		/// </summary>
		Button CreateButton(MenuItemBase item, List<string> names)
		{
			Box child=new Box(Orientation.Horizontal, 6);
			//Without the button of the command palette the bar
			//uses the icons of the ribbon.
			if(withSearch)
			{
				Image image=item.GetImage(20);
				if(image!=null)
					child.Append(image);
			}
			else
				child.Append(Ribbon.CreateIcon(item, 18));

			string label=item.GetToolbarText(true);
			child.Append(new Label(label){MaxWidthChars=MaxLabelChars, Ellipsize=EllipsizeMode.End});

			Button button=new Button();
			button.Child=child;
			// Enabled only when the item's own flag and its global flag are both set.
			button.Sensitive=item.Enabled && item.GloballyEnabled;
			button.TooltipText=label + "\n" + Translator.GetString("Right click to move or remove");
			button.Clicked+=delegate{ FavoritesBar.Activate(item); };

			GestureClick right=new GestureClick();
			// Button 3 is the secondary mouse button.
			right.Button=3;
			right.Pressed+=delegate{ this.ShowItemMenu(button, item, names); };
			button.AddController(right);
			return button;
		}

		void ShowItemMenu(Button button, MenuItemBase item, List<string> names)
		{
			Popover popover=new Popover();
			Box box=new Box(Orientation.Vertical, 2);
			box.MarginTop=4;
			box.MarginBottom=4;
			box.MarginStart=4;
			box.MarginEnd=4;
			popover.Child=box;
			popover.HasArrow=false;

			//Action the user picks: hide the menu first, its callback
			//redraws the bar.
			Action<string, bool, Action> add=delegate(string text, bool enabled, Action action){
				Button option=new Button();
				option.Label=text;
				option.HasFrame=false;
				option.Sensitive=enabled;
				option.Clicked+=delegate{ popover.Popdown(); action(); };
				box.Append(option);
			};

			// With three names, index 0 disables Move left and index 2 disables Move right. Move
			// rereads the saved list instead of using this snapshot.
			int index=names.IndexOf(item.Name);
			add(Translator.GetString("Move left"), index > 0, delegate{ FavoritesBar.Move(item, -1); });
			add(Translator.GetString("Move right"), index >= 0 && index < names.Count - 1, delegate{ FavoritesBar.Move(item, 1); });
			box.Append(new Separator(Orientation.Horizontal));
			add(Translator.GetString("Remove from the bar"), true, delegate{ FavoritesBar.Unpin(item); });

			//The popover is added as a child of the button; it is
			//detached again when it closes.
			popover.Parent=button;
			popover.Closed+=delegate{ popover.Unparent(); };
			popover.Popup();
		}

		public static Button CreateSearchButton(MenuItemCollectionBase menu, Action openPalette)
		{
			Box box=new Box(Orientation.Horizontal, 8);
			box.Append(new Image{IconName="system-search-symbolic"});
			box.Append(new Label(Translator.GetString("Search Actions")){Xalign=0, WidthChars=18});

			//Which keys open it depends on the interface.
			string shortcut=CommandPalette.GetShortcutLabel(menu.FindMenuItem("mnuViewCommandPalette", true));
			if(!String.IsNullOrEmpty(shortcut))
				box.Append(new Label(shortcut));

			Button button=new Button();
			button.Child=box;
			button.AddCssClass("axis-toolbar-search");
			button.Clicked+=delegate{ openPalette(); };
			return button;
		}
	}
}
