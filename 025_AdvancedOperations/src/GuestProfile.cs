/*
 * Holds a guest's id, first and last name, room number, customer and reservation reference;
 * Json.NET maps each property to a JSON field with the same name.
 */
using Newtonsoft.Json;
using System;

internal sealed class GuestProfile
{
    [JsonProperty("Id")]
    public Guid Id { get; set; }

    [JsonProperty("FirstName")]
    public string FirstName { get; set; }

    [JsonProperty("LastName")]
    public string LastName { get; set; }

    [JsonProperty("RoomNumber")]
    public string RoomNumber { get; set; }

    [JsonProperty("Customer")]
    public GuestCustomer Customer { get; set; }

    [JsonProperty("Reservation")]
    public DocumentReference Reservation { get; set; }
}
