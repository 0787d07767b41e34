/*
 * Hosts a tab strip and a page area inside one GTK table, arranged by TabsPosition, and keeps
 * pages and their header buttons in two lists that share indexes. AddPage appends to both lists
 * and RemovePage removes the same index from both, so a clicked button's index identifies its
 * page. With AutoRemovePages, a header click closes the pages after the clicked one, last first,
 * until one refuses through RequestPageClose. With AutoHideTabs, the strip is shown once more than
 * one page exists and hidden when one or none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Presentation;

namespace Warehouse.Presentation.Widgets {
	
	/// <summary>
	/// Lets callers use the book without a type argument when the base page type is enough.
	/// </summary>
	public class CustomEntityBook:CustomEntityBook<EntityBookPage> {}

	public class CustomEntityBook<T> : Gtk.EventBox where T : EntityBookPage {

		private readonly Gtk.Table mainTable;
		private readonly Gtk.Table tableTabs;
		private readonly Gtk.HBox pages;

		/// <summary>
		/// pageList and buttonList must stay aligned: the button at index i is the header of the
		/// page at index i.
		/// </summary>
		private readonly List<T> pageList = new List<T>();
		private readonly List<Gtk.Button> buttonList = new List<Gtk.Button>();
		private T currentPage;
		private bool autoHideTabs;
		private bool autoRemovePages;
		private EventHandler _currentPageChanged;
		private bool showTabs = true;
		/// <summary>
		/// Set while RemovePage(int) runs, so a nested removal returns at once and header clicks
		/// take the plain selection branch.
		/// </summary>
		private bool pageRemoveSemaphore;
		private Gtk.PositionType tabsPosition = Gtk.PositionType.Top;

		public CustomEntityBook() {

			mainTable = new Gtk.Table(1, 1, false);
			base.Add(mainTable);
			tableTabs = new Gtk.Table(1, 1, false);
			pages = new Gtk.HBox();
			// Places both parts for the default Top position; no buttons exist yet to re-attach.
			UpdateTableste();
			mainTable.ShowAll();
		}

		public T CurrentPage {
			get => currentPage;
			set => currentPage = value;
		}

		public int CurrentPageIndex {
			// Returns -1 when there is no current page or it is not in the list.
			get => pageList.IndexOf(currentPage);
			// Goes through the List indexer, so an index outside 0..PagesCount-1 throws
			// ArgumentOutOfRangeException.
			set => CurrentPage = pageList[value];
		}

		public event EventHandler CurrentPageChanged {
			add => _currentPageChanged += value;
			remove => _currentPageChanged -= value;
		}

		public int PagesCount => pageList.Count;

		public bool ShowTabs {
			get => showTabs;
			set {
				if (showTabs == value) {
					return;
				}
				showTabs = value;
				tableTabs.Visible = value;
				if(CurrentPage != null)
					CurrentPage.OnViewModeChanged();
			}
		}

		public bool AutoHideTabs {
			get => autoHideTabs;
			set => autoHideTabs = value;
		}

		public bool AutoRemovePages {
			get => autoRemovePages;
			set => autoRemovePages = value;
		}

		public Gtk.PositionType TabsPosition {
			get => tabsPosition;
			set {
				if (tabsPosition == value) {
					return;
				}
				tabsPosition = value;
				UpdateTableste();
			}
		}

		/// <summary>
		/// Detaches the strip and the page area and re-attaches them: Left and Right put them side
		/// by side in columns 0 and 1, Top and Bottom stack them in rows 0 and 1. The tab strip
		/// fills only across its thin side.
		/// </summary>
		private void UpdateTableste() {
			if (tableTabs.Parent != null) {
				mainTable.Remove(tableTabs);
			}
			if (pages.Parent != null) {
				mainTable.Remove(pages);
			}
			switch (tabsPosition) {
				case Gtk.PositionType.Left:
					mainTable.Attach(tableTabs, 0, 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0, 0);
					mainTable.Attach(pages, 1, 2, 0, 1, Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0, 0);
					break;
				case Gtk.PositionType.Right:
					mainTable.Attach(pages, 0, 1, 0, 1, Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0, 0);
					mainTable.Attach(tableTabs, 1, 2, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0, 0);
					break;
				case Gtk.PositionType.Top:
					mainTable.Attach(tableTabs, 0, 1, 0, 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
					mainTable.Attach(pages, 0, 1, 1, 2, Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0, 0);
					break;
				case Gtk.PositionType.Bottom:
					mainTable.Attach(pages, 0, 1, 0, 1, Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0, 0);
					mainTable.Attach(tableTabs, 0, 1, 1, 2, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Every button is detached first so each one is re-added along the new axis by
			// UpdateTabsView.
			foreach (var button in buttonList) {
				tableTabs.Remove(button);
			}

			foreach (var button in buttonList) {
				UpdateTabsView(button);
			}
		}

		public void AddPage(T page, bool setAsCurrent = false) {
			var button = UpdateTabsHeader(page);
			button.Relief = Gtk.ReliefStyle.None;
			button.Clicked += OnButtonCurrentClicked;
			button.Show();
			// The header is built before pageList grows, so UpdateTabsHeader sees the count from
			// before this page.
			UpdateTabsView(button);
			pageList.Add(page);
			buttonList.Add(button);

			// The first page added always becomes current, even without setAsCurrent.
			if (setAsCurrent || pageList.Count == 1) {
				CurrentPage = page;
			}
			page.OnPageAdded();
			if (autoHideTabs && pageList.Count > 1) {
				ShowTabs = true;
			}
		}

		private void UpdateTabsView(Gtk.Button button) {
			switch (tabsPosition) {
				case Gtk.PositionType.Left:
				case Gtk.PositionType.Right:
					// Appends the button after the last existing row. If the table reports 3 rows,
					// the button spans rows 3 to 4.
					tableTabs.Attach(button, 0, 1, (uint)tableTabs.NRows, (uint)tableTabs.NRows + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
					break;
				default:
					tableTabs.Attach(button, (uint)tableTabs.NColumns, (uint)tableTabs.NColumns + 1, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
					break;
			}
		}

		private void OnButtonCurrentClicked(object Sender, EventArgs e) {
			
			// Stays -1 if the sender is not one of this book's buttons.
			var index = -1;
			for (var i = 0; i < buttonList.Count; i++) {
				if (ReferenceEquals(buttonList[i], Sender)) {
					index = i;
					break;
				}
			}
			
			if (autoRemovePages && !pageRemoveSemaphore) {
				// Closes from the end back toward the clicked page. Example: with 5 pages and page
				// 1 clicked, pages 4, 3 and 2 are tried in that order; if page 3 refuses, pages 0
				// to 3 remain and page 3 becomes current.
				while (index < pageList.Count - 1) {
					var page = pageList[pageList.Count - 1];
					if (!page.RequestPageClose()) {
						break;
					}
					RemovePage(page);
				}
				if (pageList.Count > 0) {
					CurrentPageIndex = pageList.Count - 1;
				} else {
					CurrentPageIndex = -1;
				}
			} else {
				CurrentPageIndex = index;
			}
		}

		public void RemovePage(int pageNumber) {

			if (pageRemoveSemaphore) {
				return;
			}

			try {
				pageRemoveSemaphore = true;
				var page = pageList[pageNumber];
				pages.Remove(page);
				pageList.RemoveAt(pageNumber);
				if (ReferenceEquals(currentPage, page)) {
					// The page that moves into the freed slot becomes current, or the new last
					// page when the last one was removed. Example: with A, B, C and C current,
					// removing index 2 gives Math.Min(2, 1) = 1, so B becomes current.
					currentPage = pageList.Count > 0 ? pageList[Math.Min(pageNumber, pageList.Count - 1)] : null;
				}
				var button = buttonList[pageNumber];
				tableTabs.Remove(button);
				buttonList.RemoveAt(pageNumber);
				if (autoHideTabs && pageList.Count <= 1) {
					ShowTabs = false;
				}
			}
			finally {
				// Cleared in finally so a throwing removal does not block later removals.
				pageRemoveSemaphore = false;
			}
		}

		/// <summary>
		/// Matches by reference, not by Equals; a page that is not in the book is ignored.
		/// </summary>
		public void RemovePage(object page) {
			for (var i = 0; i < pageList.Count; i++) {
				if (ReferenceEquals(pageList[i], page)) {
					RemovePage(i);
				}
			}
		}

		public T FindPageByTitle(string pageTitle) {
			foreach (var page in pageList) {
				// Returns the first page whose title is equal by ordinal string comparison, or
				// null when none matches.
				if (page.PageTitle == pageTitle) {
					return page;
				}
			}
			return null;
		}

		public T this[int index] => pageList[index];

		private Gtk.Button UpdateTabsHeader(T page) {
			// A header is built once per page and cached on the page, so adding the same page
			// again reuses its button.
			if (page.TabButton != null) {
				return page.TabButton;
			}
			var box = new Gtk.HBox {
				Spacing = 0
			};
			box.Show();

			// Only pages added after the first get the leading restore_16.png image.
			if (pageList.Count > 0) {
				var button = FormHelper.LoadImage("restore_16.png");
				button.Show();
				box.PackStart(button, false, true, 2);
			}
			
			// The empty label with a height of 35 sets the minimum height of the header.
			var space = new Gtk.Label {
				WidthRequest = 0, HeightRequest = 35
			};
			space.Show();
			box.PackStart(space, false, true, 0);

			var content = new Gtk.Label {
				Markup = new Component.PangoStyle {
					Bold = true,
					Size = Component.PangoStyle.TextSize.Large,
					Text = page.PageTitle
				}
			};
			content.Show();
			box.PackStart(content, false, true, 2);
			
			var tabButton = new Gtk.Button(box);
			
			page.TabButton = tabButton;
			return tabButton;
		}
	}
}
