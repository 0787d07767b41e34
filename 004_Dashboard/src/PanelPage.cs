/*
 * Holds one grid of entity panels as a notebook page, with a title and an optional area id.
 * RefreshEntities updates every EntityPanel in the grid in turn, processing pending UI events
 * after each one, and then records the business clock time. SetGridLayout disposes the current
 * first child before showing and adding the new grid.
 */
using System;
using Warehouse.Business;
using Warehouse.Widgets;
using Warehouse.Dashboard;

sealed class PanelPage : Warehouse.Presentation.Widgets.EntityBookPage
{
	private readonly int? entityAreaId;
	private GridLayout<EntityPanel, Entity> mWidget;
	private DateTime lastRefresh;

	public PanelPage (GridLayout<EntityPanel, Entity> widget, string title, int? entityAreaId = null)
	{
		this.mWidget = widget;
		this.entityAreaId = entityAreaId;
		this.PageTitle = title;
		widget.Show ();
		this.Add (widget);
	}

	public int? GetPageId ()
	{
		return entityAreaId;
	}

	public GridLayout<EntityPanel, Entity> GetGridLayout ()
	{
		return mWidget;
	}

	public void SetGridLayout(GridLayout<EntityPanel, Entity> w)
	{
		if (Children.Length > 0) {
			var current = Children [0];
			this.Remove (current);
			current.Dispose ();
		}
		this.mWidget = w;
		this.mWidget.Show ();
		this.Add (w);
	}

	public DateTime GetLastUpdated ()
	{
		return lastRefresh;
	}

	public void RefreshEntities (bool force = false, bool clear = false)
	{
		for (int i = 0; i < mWidget.Entities.Count; i++) {
			var ew = mWidget.Entities [i] as EntityPanel;
			if (ew != null) {
				ew.Update (force, clear, true);
				Warehouse.Component.ComponentHelper.ProcessUIEvents ();
			}
		}
		lastRefresh = BusinessDomain.Now;
	}
}
