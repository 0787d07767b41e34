/*
 * Carries one hotel reservation as read from or written to JSON, with each property mapped by a
 * Newtonsoft.Json attribute to a snake_case field name such as guest_first_name.
 */
using Newtonsoft.Json;

internal sealed class HotelReservation
{
	private long id;
	private string number;
	private bool acceptCharges;
	private string guestFirstName;
	private string guestLastName;
	private string roomNumber;

	[JsonProperty( "id" )]
	public long Id { get => id; set => id = value; }

	[JsonProperty( "number" )]
	public string Number { get => number; set => number = value; }

	/// <summary>
	/// The JSON name, not the property name, must match the incoming field; changing it stops the
	/// value from being filled.
	/// </summary>
	[JsonProperty( "accept_charges" )]
	public bool AcceptCharges { get => acceptCharges; set => acceptCharges = value; }

	[JsonProperty( "guest_first_name" )]
	public string GuestFirstName { get => guestFirstName; set => guestFirstName = value; }

	[JsonProperty( "guest_last_name" )]
	public string GuestLastName { get => guestLastName; set => guestLastName = value; }

	[JsonProperty( "room_number" )]
	public string RoomNumber { get => roomNumber; set => roomNumber = value; }
}
