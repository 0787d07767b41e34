using System;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Gtk;
using Object = System.Object;

namespace Warehouse.Widgets
{
    /// <summary>
    /// Notebook wrapper whose tabs are shown only while more than one page exists, and which can
    /// close later pages when the user moves back.
    /// </summary>
    public class EntityBook<T> : EventBox where T : EntityBookPage
    {
        private readonly Notebook notebook; //this holds the pages
        
        private EventHandler currentPageChanged;

        private bool insideAddPage; //if true in RemovePage (remove call from the event should be avoided as gtk complain about recurence)
        
        // internal properties
        private bool manageAutoHideTabs = true;
        private bool manageAutoRemPages = true;
        private int lastPageNumber = -1;

        
        /// <summary>
        /// Initialize a new instance of the EntityBook class
        /// </summary>
        public EntityBook()
        {
            notebook = new Notebook();
            notebook.Scrollable = true;
            notebook.TabPos = PositionType.Bottom;
            notebook.ShowTabs = false;
            
            Add(notebook);
            notebook.Show();

            notebook.SwitchPage += delegate(object o, SwitchPageArgs args)
                                       {
                                           // Moving to an earlier page closes the pages after it
                                           // from the last one backwards; if a page refuses to
                                           // close, the book returns to the last page and stops.
                                           if (manageAutoRemPages && (!insideAddPage))
                                               while (args.PageNum < notebook.NPages - 1)
                                                   if (!((T)notebook.GetNthPage(notebook.NPages - 1)).RequestPageClose())
                                                   {
                                                       notebook.CurrentPage = notebook.NPages - 1;
                                                       break;
                                                   }
                                           // lastPageNumber stops the change event from firing
                                           // again when the switch ends on the same page.
                                           if (currentPageChanged != null && lastPageNumber != notebook.CurrentPage)
                                               currentPageChanged(this, EventArgs.Empty);
                                           lastPageNumber = notebook.CurrentPage;
                                       };
        }

        /// <summary>
        /// Get the current page
        /// </summary>
        public T CurrentPage
        {
            get { return (T) notebook.CurrentPageWidget; }
            set
            {
                for (int i = 0; i < notebook.NPages; i++)
                    {
                        Widget w = notebook.GetNthPage(i);
                        // Reference comparison, so only the same page instance is selected.
                        if ((object)w == value)
                        {
                            notebook.CurrentPage = i;
                            ((EntityBookPage)w).OnPageShown();    
                            break;
                        }
                    }
            }
        }
        
        /// <summary>
        /// Event fired when the current page is changed
        /// </summary>
        public event EventHandler CurrentPageChanged
        {
            add { currentPageChanged += value; }
            remove { currentPageChanged -= value; }
        }

        /// <summary>
        /// Return the number of hold pages
        /// </summary>
        public int PagesCount
        {
            get { return notebook.NPages; }
        }

        /// <summary>
        /// Set/Get if the tabs should be shown
        /// </summary>
        public bool ShowTabs
        {
            get { return notebook.ShowTabs; }
            set 
            { 
                if (notebook.ShowTabs != value)
                {
                    notebook.ShowTabs = value;
                    EntityBookPage page = (EntityBookPage) CurrentPage;
                    if (page != null)
                        page.OnViewModeChanged();
                }
            }
        }

        /// <summary>
        /// Set/Get if it should automatically show/hide the tabs based on the number of pages
        /// </summary>
        public bool AutoHideTabs
        {
            get { return manageAutoHideTabs; }
            set { manageAutoHideTabs = value; }
        }

        /// <summary>
        /// Set/Get if it should automatically remove pages when user try to change the page
        /// </summary>
        public bool AutoRemovePages
        {
            get { return manageAutoRemPages; }
            set { manageAutoRemPages = value; }
        }

        /// <summary>
        /// Add a new page to the book
        /// </summary>
        /// <param name="page">Page to add</param>
        /// <param name="setAsCurrent">If true, set the page as the current one</param>
        public void AddPage(T page, bool setAsCurrent)
        {
            Widget widgetLabel = BuildTabWidget(page);
            widgetLabel.Show();

            notebook.AppendPage(page, widgetLabel);
            page.Show();
            if (setAsCurrent)
                CurrentPage = page;
            
            // Called after the page may have been made current, so the page can already see itself
            // as shown.
            page.OnPageAdded();            

            // show tab sheets if required
            if (manageAutoHideTabs && notebook.NPages > 1)
                ShowTabs = true;
        }

        /// <summary>
        /// Removes the page with the given page number.
        /// </summary>
        /// <param name="pageNumber">The page number of the page to remove from the list of pages. The first page has number 0, the second page number 1, etc.</param>
        public void RemovePage(int pageNumber)
        {
            // Guards against a second removal started by the page switch that the first removal
            // triggers.
            if (insideAddPage)
                return;
            try
            {
                insideAddPage = true;
                // With two pages, this removal leaves one, so the tabs are hidden first.
                if (manageAutoHideTabs && notebook.NPages == 2)
                {
                    ShowTabs = false;
                    //HACK: for some reason, the tab area keep some space when it should have none
                    notebook.Unmap();
                    notebook.Map();
                }
                notebook.RemovePage(pageNumber);                
            }            
            finally
            {
                insideAddPage = false;
            }                       
        }

        /// <summary>
        /// Removes the page from the EntityBook.
        /// </summary>
        /// <param name="page">The page to remove from the EntityBook.</param>
        public void RemovePage(Object page)
        {
            // Pages are found by hash code, so two pages with equal hash codes would match the
            // first one.
            int pageNumber = GetPageIndexByHash(page.GetHashCode());
            if (pageNumber >= 0)
                RemovePage(pageNumber);
        }

        /// <summary>
        /// Find a page by the title of the tab label
        /// </summary>
        public T FindPageByTitle(string pageTitle)
        {
            for (int i = 0; i < notebook.NPages; ++i)
            {
                T p = (T)notebook.GetNthPage(i);
                if (p.PageTitle == pageTitle)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Return the page at the given index
        /// </summary>
        public T GetPageAt(int index)
        {
            return (T)notebook.GetNthPage(index);
        }

        /// <summary>
        /// Return the page number from the hash code
        /// </summary>
        public int GetPageIndexByHash(int hashCode)
        {
            for (int i = 0; i < notebook.NPages; ++i)
                if (notebook.GetNthPage(i).GetHashCode() == hashCode)
                    return i;
            return -1;
        }
        
        #region private methods

        /// <summary>
        /// Build the tab label to represent the page
        /// </summary>
        private Widget BuildTabWidget(T page)
        {
            //********************************
            //Hbox
            //********************************
            HBox hbox = new HBox();
            hbox.Spacing = 0;

            // separator
            if (notebook.NPages > 0)
            {
                Image separator = FormHelper.LoadImage("NotebookDiv");
                hbox.PackStart(separator, false, true, 2);
                separator.Show();
            }

            // Add a spacer between the separtor and image should be at lest 35 size to 
            // fit with standard size for the tab widget. (no size request on this spacer)
            Label spacer = new Label();
            spacer.WidthRequest = 0;
            // Height 35 keeps each tab at the standard height whatever the label size.
            spacer.HeightRequest = 35;
            hbox.PackStart(spacer, false, true, 0);
            spacer.Show();

            // label
            Label label = new Label();
            label.Markup = new PangoStyle() { Bold = true, Size = PangoStyle.TextSize.Big, Text = page.PageTitle };
            hbox.PackStart(label, false, true, 2);
            label.Show();

            // ************************
            // Return 
            // ************************
            return hbox;
        }
        #endregion
    }
}
