/*
 * Shows customer information in a GTK window on a chosen monitor and lets CRM activities be found
 * through search. ClientScreenWindow builds and shows its window in the constructor, and it
 * reports its monitor and a client-order view mode through overrides of its base.
 * CrmActivitySearchProvider turns matching activities into search results, and each result carries
 * a print action and a description.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using Gtk;
using Gdk;


using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.Widgets;
using Warehouse.Component;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;



sealed class ClientScreenWindow : ClientScreenManager
{
	readonly Gtk.Window window;
	readonly CustomerDisplayWidget display;
	readonly int screenNumber;

	internal ClientScreenWindow(int screen_number)
	{
		// The monitor index is kept so that GetMonitorNumber returns the same screen the window
		// was placed on.
		this.screenNumber = screen_number;
		
		window = new Gtk.Window("Client Information");
		window.IconList = new Gdk.Pixbuf[] { FormHelper.LoadImage("IxtaTra.Resources.customer_screen.ico").Pixbuf, FormHelper.LoadImage("IxtaTra.Resources.customersmall_screen.ico").Pixbuf };
		window.WindowPosition = WindowPosition.Center;
		
		
		display = new CustomerDisplayWidget();
		display.Show();
		window.Add(display);
		
		
		// The window moves 100 pixels in from the monitor's top-left corner. For example, a
		// monitor at X=1920, Y=0 puts it at (2020, 100), so it lands on that monitor before it is
		// maximized or made fullscreen.
		Gdk.Rectangle rect = Gdk.Screen.Default.GetMonitorGeometry(screen_number);
		window.Move(rect.X + 100, rect.Y + 100);
		
		if (Warehouse.Data.PlatformHelper.Platform == Warehouse.Data.PlatformTypes.MacOs)
		{
			window.Maximize();
		}
		else
		{
			window.Fullscreen();
		}

		window.Show();
	}

	protected override int GetMonitorNumber()
	{
		return screenNumber;
	}

	protected override Warehouse.AdvancedOperations.ClientScreen.ClientScreenViewMode GetViewMode()
	{
		return Warehouse.AdvancedOperations.ClientScreen.ClientScreenViewMode.ClientOrder;
	}
	
	/// <summary>
	/// The display widget is disposed first, and then the window is hidden and disposed.
	/// </summary>
	public override void Dispose()
	{
		this.display.Dispose();
		
		this.window?.Hide();
		this.window?.Dispose();
	}
	
}


sealed class CrmActivitySearchProvider : SearchProviderBase
{
	
	public CrmActivitySearchProvider()
	{
	}
	
	public override SearchResult[] Search(string term, int limit)
	{
		// An empty array is returned, with no query run, when CRM activities are disabled or the
		// term is not searchable.
		if (!CrmActivityTypeManager.EnableCrmActivities)
		{
			return Array.Empty<SearchResult>();
		}

		if (!CanDoSearchForTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		var dq = ReportProvider.CreateDataQuery(Array.Empty<Warehouse.Data.DataFilter>());
		// The row limit is applied after the term filter and sort below, so they see every
		// fetched row.
		var activities = CrmActivity.GetAll(dq);
		activities.FilterProperties.Add(new[] { "subject", "contact_name" });
		activities.SetFilter(term);
		activities.Sort("subject", Warehouse.Data.SortDirection.Descending);
		// The description is passed as a delegate, so the cache lookups run only when it is
		// invoked. A partner or user that the cache does not find yields a null name.
		return activities.Take(limit).Select(o =>
			new SearchResult(Translator.GetString("CRM Activity") + " - " + o.FormattedOperationNumber + " - " + BusinessDomain.GetFormattedDate(o.Date))
				.SetAction(Translator.GetString("Print"), () => EntityPrinter.PrintOperations(Warehouse.Data.OperationType.CrmActivity, o.Id))
				.SetDescription(() => new[]
				{
					Translator.GetString("Document Number"), o.FormattedOperationNumber,
					Translator.GetString("Date"), BusinessDomain.GetFormattedDate(o.Date),
					Translator.GetString("Partner"), Partner.Cache.GetById(o.PartnerId)?.Name,
					Translator.GetString("User"), User.Cache.GetById(o.UserId)?.Name,
				})
				).ToArray();
	}
}
