/// <summary>The status of a location on the booking sheet: its summary rows are no locations and are never available.</summary>
internal enum LocationStatuses
{
	Unavailable = 4
}
