/*
 * Content block holding a list of GuestInfo, serialized to JSON under the "rooms" key.
 */
using System.Collections.Generic;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Presentation;

internal sealed class RoomList : ContentBlock
{
	private List<GuestInfo> rooms;

	public RoomList()
	{
	}

	[JsonProperty("rooms")]
	public List<GuestInfo> Rooms
	{
		get { return rooms; }
		set { rooms = value; }
	}
}
