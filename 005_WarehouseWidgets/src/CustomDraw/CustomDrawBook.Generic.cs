/*
 * Keeps an ordered set of pages, each with a tab button and an optional frozen-panel description,
 * and shows one page at a time inside a custom-drawn container. The lists aPages, aFrozenPages and
 * aTabButtons are index-aligned: AddPage appends to all three and RemovePage(int) removes the same
 * index from each. Tab presses go through aTabPressed to CurrentPage, whose setter hides the old
 * page, syncs toggle states and, with AutoRemovePages, asks trailing pages to close. Layout is
 * deferred: setters queue a recalculation that OnDraw runs before painting frozen panels, the
 * current page and the visible tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw.Themes;
using Rectangle = Warehouse.Business.Geometry.RectangleD;

#pragma warning disable 1591

namespace Warehouse.Widgets.CustomDraw
{
	public class CustomDrawBook<T> : CustomDrawableContainer where T : CustomDrawBookPage
	{
		/// <summary>
		/// Backs AllowPageUnselect; when true, pressing the selected tab clears the selection
		/// instead of keeping it.
		/// </summary>
		private bool aRecursionToggleProtection;
		private bool aRecursionCurrentPageProtection;
		/// <summary>
		/// While set, aTabPressed returns at once, so presses raised while tabs are being toggled
		/// from code are ignored.
		/// </summary>
		private bool aRecursionRefreshTabsProtection;
		private T aCurrentPage;

		/// <summary>
		/// Index i here, in aFrozenPages and in aTabButtons always refers to the same page.
		/// </summary>
		private readonly List<T> aPages = new List<T>();
		/// <summary>
		/// An entry is null when its page has no frozen panel.
		/// </summary>
		private readonly List<CustomDrawFrozenPageDescription<T>> aFrozenPages = new List<CustomDrawFrozenPageDescription<T>>();

		private bool aShowTabs = true;
		private bool aAutoHideTabs;
		private bool aAutoRemovePages;
		private bool aRecursionRemovePageProtection;
		private PositionType aTabsPosition = PositionType.Top;
		private ButtonTheme aTheme = ButtonTheme.Default;

		private int aTabButtonMaxWidth = 100;

		private readonly List<CustomDrawButton> aTabButtons = new List<CustomDrawButton>();

		/// <summary>
		/// Both rectangles are recomputed from Allocation by RecalculateWindowSizes.
		/// </summary>
		private Rectangle bTabBarPosition;
		private Rectangle bRemainingSpacePosition;

		public CustomDrawBook(object parent, bool enableContentScroll = false) : base(parent, null, null)
		{
		}

		public bool AllowPageUnselect
		{
			get { return aRecursionToggleProtection; }
			set { aRecursionToggleProtection = value; }
		}
		public T CurrentPage
		{
			get { return aCurrentPage; }
			set
			{
				// Reselecting the same page, or a nested call made while this setter runs, does
				// nothing.
				if (value == aCurrentPage || aRecursionCurrentPageProtection) return;
				try
				{
					aRecursionCurrentPageProtection = true;
					if (aCurrentPage != null)
						aCurrentPage.Visible = false;
					// The previous value is saved and restored, because the setter is also reached
					// from aTabPressed, which has already set the flag and clears it itself.
					bool xOldRecursion = aRecursionRefreshTabsProtection;
					aRecursionRefreshTabsProtection = true;
					// The tab is found through index alignment, so the new page must already be in
					// aPages; for any other page IndexOf gives -1 and the list indexer throws.
					CustomDrawToggleButton selectedTab = value != null ? aTabButtons[aPages.IndexOf(value)] as CustomDrawToggleButton : null;
					foreach (CustomDrawToggleButton tabButton in aTabButtons.OfType<CustomDrawToggleButton>())
						if (tabButton != selectedTab)
							tabButton.Active = false;
					// Pages after the new one close from the last backwards and stop at the first
					// that refuses; with pages 0 to 3 and page 1 selected, page 3 is asked first,
					// then page 2.
					if (aAutoRemovePages && value != null)
					{
						int pageIndex = aPages.IndexOf(value);
						while (pageIndex < aPages.Count - 1)
						{
							T xTmp = aPages[aPages.Count - 1];
							if (!xTmp.RequestPageClose()) break;
							RemovePage(xTmp);
						}
					}
					aRecursionRefreshTabsProtection = xOldRecursion;
					aCurrentPage = value;
					if (aCurrentPage != null)
						aCurrentPage.Visible = true;
					CurrentPageChanged?.Invoke(this, EventArgs.Empty);
					// Clearing the selection still raises CurrentPageChanged but skips the redraw,
					// tab activation and OnPageShown.
					if (value == null) return;
					QueueDrawIdle();
					// The chosen tab is activated only after all others were cleared and trailing
					// pages removed.
					if (selectedTab != null)
						selectedTab.Active = true;
					value.OnPageShown();
				}
				finally
				{
					aRecursionCurrentPageProtection = false;
				}
			}
		}

		public CustomDrawFrozenPageDescription<T> CurrentFrozenPage
		{
			get
			{
				// The frozen entry of the current page is returned by index and may itself be
				// null.
				if (aCurrentPage == null) return null;
				int index = CurrentPageIndex;
				return aFrozenPages[index];
			}
		}

		public List<CustomDrawFrozenPageDescription<T>> VisibleFrozenPages
		{
			get
			{
				int index = CurrentPageIndex;
				// Collects the frozen panels of every page up to and including the current one.
				// With no current page the index is -1, so Take(0) gives an empty list.
				return aFrozenPages.Take(index + 1).Where(a => a != null).ToList();
			}
		}

		public int CurrentPageIndex
		{
			get { return aPages.IndexOf(aCurrentPage); }
			// A negative index clears the selection; an index at or past the page count throws
			// from the list indexer.
			set => CurrentPage = value >= 0 ? aPages[value] : null;
		}

		public event EventHandler CurrentPageChanged;

		public int PagesCount => aPages.Count;

		public bool ShowTabs
		{
			get { return aShowTabs; }
			set
			{
				if (aShowTabs == value) return;
				aShowTabs = value;
				QueueRecalculateWindowSizes();
				QueueDrawIdle();
				// The page is notified of the view change only when a current page exists.
				if (!(aCurrentPage is CustomDrawBookPage xPage)) return;
				xPage.OnViewModeChanged();
			}
		}

		public bool AutoHideTabs
		{
			get { return aAutoHideTabs; }
			set { aAutoHideTabs = value; }
		}

		public bool AutoRemovePages
		{
			get { return aAutoRemovePages; }
			set { aAutoRemovePages = value; }
		}

		public PositionType TabsPosition
		{
			get { return aTabsPosition; }
			set
			{
				if (aTabsPosition == value) return;
				aTabsPosition = value;
				QueueRecalculateWindowSizes();
				QueueDrawIdle();
			}
		}

		public virtual ButtonTheme Theme
		{
			get => aTheme;
			set
			{
				if (aTheme == null)
					throw new ArgumentNullException(nameof(Theme));
				aTheme = value;
			}
		}

		public int TabButtonMaxWidth
		{
			get { return aTabButtonMaxWidth; }
			set { aTabButtonMaxWidth = value; }
		}

		public T AddPage(T page, bool setAsCurrent = false, CustomDrawFrozenPageDescription<T> frozenPage = null)
		{
			// A button already set on the page is reused; either way it gets the book's theme.
			CustomDrawButton xButton = GetOrCreateButton(page);
			xButton.Pressed += aTabPressed;
			aPages.Add(page);
			aFrozenPages.Add(frozenPage);
			aTabButtons.Add(xButton);
			// The page becomes current before its OnPageAdded runs.
			if (setAsCurrent)
				CurrentPage = page;
			page.OnPageAdded();
			// With auto-hide, tabs appear as soon as a second page is added.
			if (aAutoHideTabs && aPages.Count > 1)
				ShowTabs = true;
			QueueRecalculateWindowSizes();
			QueueDrawIdle();
			return page;
		}

		private void aTabPressed(object sender, EventArgs args)
		{
			if (aRecursionRefreshTabsProtection) return;
			try
			{
				aRecursionRefreshTabsProtection = true;
				int pageIndex;
				int pressedButtonIndex = -1;
				// The button is matched by reference; if none matches, pressedButtonIndex stays
				// -1.
				for (pageIndex = 0; pageIndex < aTabButtons.Count; pageIndex++)
					if (aTabButtons[pageIndex] == sender)
					{
						pressedButtonIndex = pageIndex;
						break;
					}
				// In auto-remove mode a press closes every page after the pressed one, then
				// selects whatever page is now last; with pages 0 to 3 and tab 1 pressed, if page
				// 3 refuses to close nothing closes and page 3 is selected.
				if (aAutoRemovePages && !aRecursionRemovePageProtection)
				{
					while (pressedButtonIndex < aPages.Count - 1)
					{
						T xTmp = aPages[aPages.Count - 1];
						if (!xTmp.RequestPageClose()) break;
						RemovePage(xTmp);
					}
					CurrentPageIndex = aPages.Count > 0 ? aPages.Count - 1 : -1;
					return;
				}
				CustomDrawToggleButton xToggle = sender as CustomDrawToggleButton;
				// For a toggle tab, being inactive after the press means it was switched off;
				// other buttons unselect when their page is already current.
				if (AllowPageUnselect && (xToggle != null ? !xToggle.Active : CurrentPageIndex == pressedButtonIndex))
				{
					CurrentPageIndex = -1;
					return;
				}
				CurrentPageIndex = pressedButtonIndex;
			}
			finally
			{
				aRecursionRefreshTabsProtection = false;
			}
		}

		/// <summary>
		/// Remove all pages after the one whose frozen page is the specified page.
		/// </summary>
		/// <param name="page">Frozen page, after which all pages are removed</param>
		public void RemoveAllAfterFrozenPage(T page)
		{
			T xEarlierPage = page;
			// The index is found by the page named in the frozen description, not by the page
			// itself.
			int pageIndex = aFrozenPages.IndexOf(a => a?.Page == xEarlierPage);
			if (pageIndex < 0) return;
			while (pageIndex < aPages.Count - 1)
			{
				T xTmp = aPages[aPages.Count - 1];
				if (!xTmp.RequestPageClose()) break;
				RemovePage(xTmp);
			}
		}

		public void RemovePage(int pageNumber)
		{
			// A nested call made while a removal is running returns without removing anything.
			if (aRecursionRemovePageProtection) return;
			try
			{
				aRecursionRemovePageProtection = true;
				T xNewCurrentPage = default(T);
				// When the current page is removed, the next page takes over, or the previous one
				// if it was last. If it was the only page, the selection is cleared.
				if (aCurrentPage == aPages[pageNumber])
				{
					if (aPages.Count > pageNumber + 1)
						xNewCurrentPage = aPages[pageNumber + 1];
					else if (pageNumber > 0)
						xNewCurrentPage = aPages[pageNumber - 1];
					else
						CurrentPage = null;
				}
				// The page, its frozen description and its button are disposed and removed at the
				// same index so the three lists stay aligned.
				aPages[pageNumber].Dispose();
				aPages.RemoveAt(pageNumber);
				aFrozenPages[pageNumber]?.Dispose();
				aFrozenPages.RemoveAt(pageNumber);
				aTabButtons[pageNumber].Dispose();
				aTabButtons.RemoveAt(pageNumber);
				if (aAutoHideTabs && aPages.Count <= 1)
					ShowTabs = false;
				// The new current page is set only after removal, so the tab lookup in the
				// CurrentPage setter sees the shifted indexes.
				if (xNewCurrentPage == null) return;
				CurrentPage = xNewCurrentPage;
				QueueDrawIdle();
			}
			finally
			{
				aRecursionRemovePageProtection = false;
			}
		}

		public void RemovePage(object page)
		{
			// Pages are compared by reference.
			for (int i = 0; i < aPages.Count; i++)
				if (aPages[i] == page)
					RemovePage(i);
		}

		/// <summary>
		/// Replaces the frozen description of the current page only; without a current page nothing
		/// changes.
		/// </summary>
		public void SetFrozenPage(CustomDrawFrozenPageDescription<T> frozenPage = null)
		{
			int index = CurrentPageIndex;
			if (index < 0) return;
			aFrozenPages[index] = frozenPage;
			QueueRecalculateWindowSizes();
			QueueDrawIdle();
		}

		public T FindPageByTitle(string pageTitle)
		{
			foreach (T xPage in aPages)
				if (xPage.PageTitle == pageTitle)
					return xPage;
			return null;
		}

		public T this[int index] => aPages[index];

		public List<CustomDrawButton> Tabs => aTabButtons;

		private CustomDrawButton GetOrCreateButton(T page)
		{
			if (page.TabButton == null)
				page.TabButton = new CustomDrawToggleButton(this, page.PageTitle);
			page.TabButton.Theme = aTheme;
			return page.TabButton;
		}

		/// <summary>
		/// Carves the allocation into a tab strip, a 10 pixel gap and the content area, then lays
		/// tabs along the strip and pages inside the content area.
		/// </summary>
		protected override void RecalculateWindowSizes(CustomDrawContext context)
		{
			recalculateWindowSizesRequested = false;
			if (Allocation.IsEmpty) return;
			bRemainingSpacePosition = Allocation;
			// Only visible buttons receive new slots.
			var xTabAllocationsAll = aTabButtons.Where(a => a.Visible).ToList();
			if (aShowTabs)
				switch (aTabsPosition)
				{
					case PositionType.Left:
						// Side tab bars are 80 pixels wide; top and bottom bars are 50 pixels
						// high.
						bTabBarPosition = bRemainingSpacePosition.CutFromLeft(80);
						bRemainingSpacePosition.CutFromLeft(10);
						break;
					case PositionType.Right:
						bTabBarPosition = bRemainingSpacePosition.CutFromRight(80);
						bRemainingSpacePosition.CutFromRight(10);
						break;
					case PositionType.Top:
						bTabBarPosition = bRemainingSpacePosition.CutFromTop(50);
						bRemainingSpacePosition.CutFromTop(10);
						break;
					case PositionType.Bottom:
						bTabBarPosition = bRemainingSpacePosition.CutFromBottom(50);
						bRemainingSpacePosition.CutFromBottom(10);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			else
				bTabBarPosition = Rectangle.Empty;
			if (bTabBarPosition.IsEmpty)
				foreach (CustomDrawButton tabButton in aTabButtons)
					tabButton.Allocation = Rectangle.Empty;
			else
				switch (aTabsPosition)
				{
					case PositionType.Left:
					case PositionType.Right:
						Rectangle[] xVertSplit = bTabBarPosition.SplitVertically(xTabAllocationsAll.Count, 10,
							a => Math.Max(50, xTabAllocationsAll[a].GetMinimalSize(context).Height), a => 50);
						for (int i = 0; i < xTabAllocationsAll.Count; i++)
						{
							// A button with no slot left in the split result gets an empty
							// allocation and is not drawn.
							xTabAllocationsAll[i].Allocation = i < xVertSplit.Length ? xVertSplit[i] : Rectangle.Empty;
							xTabAllocationsAll[i].Corners = aTabsPosition == PositionType.Left ? CairoCorners.BottomLeft | CairoCorners.TopLeft : CairoCorners.TopRight | CairoCorners.BottomRight;
						}
						break;
					case PositionType.Top:
					case PositionType.Bottom:
						Rectangle[] xHorizSplit = bTabBarPosition.SplitHorizontally(xTabAllocationsAll.Count, 10,
							a => Math.Max(80, xTabAllocationsAll[a].GetMinimalSize(context).Width), a => aTabButtonMaxWidth);
						for (int i = 0; i < xTabAllocationsAll.Count; i++)
						{
							xTabAllocationsAll[i].Allocation = i < xHorizSplit.Length ? xHorizSplit[i] : Rectangle.Empty;
							xTabAllocationsAll[i].Corners = aTabsPosition == PositionType.Top ? CairoCorners.TopLeft | CairoCorners.TopRight : CairoCorners.BottomLeft | CairoCorners.BottomRight;
						}
						break;
				}
			// Frozen panels are cut from the same shrinking rectangle, so each one narrows the
			// space left for later pages.
			for (int i = 0; i < aPages.Count; i++)
			{
				CustomDrawFrozenPageDescription<T> xDesc = aFrozenPages[i];
				if (xDesc == null || xDesc.Position == WidgetPosition.Content)
					aPages[i].Allocation = bRemainingSpacePosition;
				else
				{
					// The panel gets its weight's share of the space minus a 5 pixel gap; for
					// width 405 and weights 1 and 3 the panel takes 100, the gap 5 and the page
					// 300.
					int xWeightSum = xDesc.FrozenWeight + xDesc.UnfrozenWeight;
					switch (xDesc.Position)
					{
						case WidgetPosition.Left:
							xDesc.Page.Allocation = bRemainingSpacePosition.CutFromLeft((bRemainingSpacePosition.Width - 5) * xDesc.FrozenWeight / xWeightSum);
							bRemainingSpacePosition.CutFromLeft(5);
							break;
						case WidgetPosition.Right:
							xDesc.Page.Allocation = bRemainingSpacePosition.CutFromRight((bRemainingSpacePosition.Width - 5) * xDesc.FrozenWeight / xWeightSum);
							bRemainingSpacePosition.CutFromRight(5);
							break;
						case WidgetPosition.Top:
							xDesc.Page.Allocation = bRemainingSpacePosition.CutFromTop((bRemainingSpacePosition.Height - 5) * xDesc.FrozenWeight / xWeightSum);
							bRemainingSpacePosition.CutFromTop(5);
							break;
						case WidgetPosition.Bottom:
							xDesc.Page.Allocation = bRemainingSpacePosition.CutFromBottom((bRemainingSpacePosition.Height - 5) * xDesc.FrozenWeight / xWeightSum);
							bRemainingSpacePosition.CutFromBottom(5);
							break;
					}

					aPages[i].Allocation = bRemainingSpacePosition;
				}
			}
		}

		public override void OnDraw(CustomDrawContext context)
		{
			if (!Visible) return;
			if (recalculateWindowSizesRequested)
				RecalculateWindowSizes(context);
			// Frozen panels of pages up to the current one are drawn first, then the current page,
			// then the tabs above them.
			for (int i = 0; i <= CurrentPageIndex; i++)
			{
				CustomDrawFrozenPageDescription<T> xDesc = aFrozenPages[i];
				if (xDesc != null && xDesc.Position != WidgetPosition.Content)
					xDesc.Page.OnDraw(context);
			}
			aCurrentPage?.OnDraw(context);
			foreach (CustomDrawButton xButton in aTabButtons)
				if (!xButton.Allocation.IsEmpty)
					xButton.OnDraw(context);
		}

		public override void Dispose()
		{
			base.Dispose();
			// Removing from the last index down keeps the remaining indexes valid during the loop.
			for (int i = aPages.Count - 1; i >= 0; i--)
				RemovePage(i);
		}
	}
}
