/*
 * Shows a Gtk table of the group's non-deleted locations, with each row naming the replica that
 * manages the location. Reload reads the location-to-replica map from the client sync adapter and
 * rebuilds syncData.Locations from all locations sorted by name. Any location held by a replica
 * outside the group, other than the web interface replica, is moved to the local replica. It then
 * rebuilds the rows. A row becomes a button that opens LocationEditDialog only when reassignment
 * is allowed, and updatingList stops row rebuilding while that dialog is open.
 */
#pragma warning disable S3385, S4275

using System;
using System.Linq;
using System.Collections.Generic;


using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;

internal sealed class LocationReplicaTable : Gtk.Table
{
	private GroupDescription syncData;
	
	private bool updatingList;
	
	public LocationReplicaTable(GroupDescription groupDescription) : base(1, 3, false)
	{
		Reload(groupDescription);
	}
	
	public void Reload(GroupDescription groupDescription)
	{
		// A null argument keeps the group stored earlier, so Reload(null) refreshes the current
		// group.
		if (groupDescription != null)
		{
			syncData = groupDescription;
		}
		
		var syncAdapter = ClientSessionHelper.GetClientAdapter(null);
        var localReplicaId = syncAdapter?.GetReplicaId(false);
		// Management data is read only when the local replica is a member of the group; otherwise
		// the method returns and leaves Locations and the rows as they were.
		var isReachable = syncAdapter != null && syncData.Replicas.Any(x => x.Id == localReplicaId);
		Dictionary<long, string> managedLocations = null;
		if(isReachable)
		     try
             {
				 managedLocations = syncAdapter.GetAllLocationsManagement().ToDictionary(x => x.Key, x => x.Value);
             }
			 catch (Exception ex)
             {
				 // A failed fetch is logged and handled like an unreachable adapter, so the
				 // existing rows stay unchanged.
				 ErrorHandling.LogException(ex);
                 isReachable = false;
             }
		if (!isReachable)
		{
			return;
		}
		
		syncData.Locations = Location.GetAll(null, null, true)
			.OrderBy(x => x.Name)
			.Select(x => new LocationDescription()
				{Id = x.Id, Name = x.Name, IsDeleted = x.Deleted}).ToArray();
		
		foreach (var location in syncData.Locations)
		{
			// A location that is missing from the map, is mapped to null, or has an id that does
			// not parse as a Guid keeps its default ManagedByReplicaId.
			if (managedLocations.TryGetValue(location.Id, out var replicaIdString) && replicaIdString != null)
			{
				if (Guid.TryParse(replicaIdString, out var replicaId))
				{
					location.ManagedByReplicaId = replicaId;

					// The adapter and the description are both updated, so the row drawn next
					// shows the local replica as the manager.
					if (replicaId != ReplicaDescription.SeldaNexReplicaId &&
					    syncData.Replicas.FirstOrDefault(x => x.Id == replicaId) == null && localReplicaId.HasValue)
					{
						syncAdapter.SetManagingReplicaForLocation(location.Id, localReplicaId.Value);
						location.ManagedByReplicaId = localReplicaId;
					}
				}
			}
		}
		
		UpdateLocations();
	}
	
	private void UpdateLocations()
	{
		if (updatingList)
		{
			return;
		}
		
		// Each button's Clicked handler is removed before the button is destroyed, so the old rows
		// hold no link to BtnChange.
		for (var i = this.Children.Length - 1; i >= 0; i--)
		{
			var child = this.Children[i];
			if (child is Gtk.Button btn)
			{
				btn.Clicked -= BtnChange;
			}
			this.Remove(child);
			child.Destroy();
		}
		// After the reset, AddLocation attaches each row at the current NRows, so the first
		// location lands at row 1 and the table grows by one row per location.
		this.NRows = 1;
		
		foreach (var locationDescription in syncData.Locations.Where(x => !x.IsDeleted))
		{
			AddLocation(locationDescription);
		}
	}
	
	private void AddLocation(LocationDescription location)
	{
		if (location == null)
		{
			return;
		}
		
		var contentWidget = LocationItem(location);
		var rowIndex = this.NRows;
		// Reassignment needs at least two replicas and an access level at or below Manager in
		// GroupAccessLevel ordering.
		var canChange = syncData.Replicas.Length > 1 && syncData.Access <= GroupAccessLevel.Manager;
		if (!canChange)
		{
			contentWidget.ShowAll();
			//Attach the pinned widget
			this.Attach(
				contentWidget,
				0,
				1,
				rowIndex,
				rowIndex + 1,
				Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill,
				Gtk.AttachOptions.Fill,
				0,
				6);
			return;
		}
		
		var changeBtn = new Gtk.Button(contentWidget)
			{
				Relief = Gtk.ReliefStyle.None
			};
		// The location is stored on the button, and BtnChange reads it back under the same key to
		// open the editor.
		changeBtn.Data[StringResources.GetString(-1678082174)] = location;
		changeBtn.Clicked += BtnChange;
		changeBtn.ShowAll();
		this.Attach(
			changeBtn,
			0,
			1,
			rowIndex,
			rowIndex + 1,
			Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill,
			Gtk.AttachOptions.Fill,
			0,
			1);
	}
	
	private Gtk.Widget LocationItem(LocationDescription location)
	{
		var replica =
			syncData.Replicas.FirstOrDefault(x => x.Id == location.ManagedByReplicaId);
		// The name comes from the matching group replica if there is one, then from the web
		// interface label for the cloud replica id, and is "Unknown" otherwise.
		var replicaName =
			replica != null ? replica.Name :
			(location.ManagedByReplicaId == ReplicaDescription.SeldaNexReplicaId
				? "WarehouseCloud web interface"
				: "Unknown");
		
		var locationLbl = new Gtk.Label()
			{
				Xalign = 0,
				Markup = (string) new Warehouse.Component.PangoStyle {Text = location.Name, Bold = true},
				Ellipsize = Pango.EllipsizeMode.End
			};
		
		
		var replicaLbl = new Gtk.Label()
			{
				Markup = String.Format(
					StringResources.GetString(-1678114162),
					Translator.GetString(StringResources.GetString(-1678072334)),
					new Warehouse.Component.PangoStyle {Text = replicaName, Bold = true}.ToString())
			};
		
		var hbox = new Gtk.HBox();
		hbox.PackStart(locationLbl, true, true, 0);
		hbox.PackEnd(replicaLbl, false, true, 0);
		
		return hbox;
	}
	
	private void BtnChange(object sender, EventArgs e)
	{
		if (!(sender is Gtk.Button btn))
		{
			return;
		}
		
		try
		{
			// While this flag is set, UpdateLocations returns at once; the finally block clears it
			// on every path, including the early return on cancel.
			updatingList = true;
			using (var popUp = new LocationEditDialog((LocationDescription) btn.Data[StringResources.GetString(-1678082174)],
				syncData))
			{
				var dialogResult = popUp.Run();
				if (dialogResult != Gtk.ResponseType.Ok)
				{
					return;
				}
			}
		}
		finally
		{
			updatingList = false;
		}
		
		// The rows are rebuilt only when the dialog returns Ok, because a cancel returns before
		// this line.
		UpdateLocations();
	}
}
