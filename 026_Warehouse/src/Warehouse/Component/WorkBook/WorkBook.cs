using System;
using System.Collections.Generic;
using Gtk;

namespace Warehouse.Component.WorkBook
{
	/// <summary>
	/// The main window's page host: a notebook whose tabs carry the page title and a close button.
	/// While no page is open it shows <see cref="NoPagesWidget"/> instead.
	/// </summary>
	public class WorkBook : VBox
	{
		readonly Notebook notebook = new Notebook { Scrollable = true };
		readonly List<WorkBookPage> pages = new List<WorkBookPage> ();
		Widget noPagesWidget;
		WorkBookPage currentPage;

		public event EventHandler<PageAddedArgs> PageAdded;
		public event EventHandler<CurrentPageChangedArgs> CurrentPageChanged;

		public WorkBook ()
		{
			notebook.SwitchPage += (o, args) => OnSwitchPage ((int) args.PageNum);
			PackStart (notebook, true, true, 0);
		}

		public int PagesCount => pages.Count;

		public WorkBookPage GetPageAt (int index)
		{
			return pages [index];
		}

		public WorkBookPage CurrentPage
		{
			get { return currentPage; }
			set
			{
				int index = pages.IndexOf (value);
				if (index >= 0)
					notebook.CurrentPage = notebook.PageNum (value);
			}
		}

		/// <summary>
		/// Shown in place of the tabs while no page is open.
		/// </summary>
		public Widget NoPagesWidget
		{
			get { return noPagesWidget; }
			set
			{
				if (noPagesWidget != null)
					Remove (noPagesWidget);
				noPagesWidget = value;
				if (noPagesWidget != null)
					PackStart (noPagesWidget, true, true, 0);
				UpdateVisibility ();
			}
		}

		/// <summary>
		/// Adds <paramref name="page"/> with a tab of its own. The page may refuse in OnPageAdding by
		/// throwing <see cref="WorkPageAddException"/>, which reaches the caller.
		/// </summary>
		public void AddPage (WorkBookPage page, bool select = true)
		{
			page.OnPageAdding ();
			page.WorkBook = this;
			pages.Add (page);
			page.Show ();
			notebook.AppendPage (page, CreateTab (page));
			notebook.SetTabReorderable (page, true);
			UpdateVisibility ();
			page.OnPageAdded ();
			PageAdded?.Invoke (this, new PageAddedArgs (page));
			if (select || pages.Count == 1)
				CurrentPage = page;
		}

		/// <summary>
		/// Takes a page out of the book without asking it; pages close through RequestClose.
		/// </summary>
		public void RemovePage (WorkBookPage page)
		{
			if (!pages.Remove (page))
				return;
			page.WorkBook = null;
			if (currentPage == page)
				currentPage = null;
			notebook.Remove (page);
			if (pages.Count == 0)
				OnSwitchPage (-1);
			UpdateVisibility ();
		}

		Widget CreateTab (WorkBookPage page)
		{
			var close = new Button (new Image (Stock.Close, IconSize.Menu)) { Relief = ReliefStyle.None, FocusOnClick = false, Name = "btnClosePage" };
			close.Clicked += (o, e) => page.RequestClose ();
			var tab = new HBox (false, 4);
			tab.PackStart (new Label (page.PageTitle), true, true, 0);
			tab.PackStart (close, false, false, 0);
			tab.ShowAll ();
			return tab;
		}

		void OnSwitchPage (int pageNum)
		{
			WorkBookPage page = pageNum >= 0 ? notebook.GetNthPage (pageNum) as WorkBookPage : null;
			if (page == currentPage)
				return;
			WorkBookPage previous = currentPage;
			currentPage = page;
			previous?.OnSwitchAwayFromThisPage ();
			if (page != null) {
				page.OnSwitchToThisPage ();
				page.OnPageShown ();
			}
			CurrentPageChanged?.Invoke (this, new CurrentPageChangedArgs (page, previous));
		}

		void UpdateVisibility ()
		{
			notebook.Visible = pages.Count > 0 || noPagesWidget == null;
			if (noPagesWidget != null)
				noPagesWidget.Visible = pages.Count == 0;
		}
	}
}
