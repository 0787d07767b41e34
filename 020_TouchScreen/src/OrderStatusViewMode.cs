/// <summary>Which order statuses a kitchen display profile shows: the kitchen's, the expo's or its own choice.</summary>
internal enum OrderStatusViewMode
{
	Kitchen,
	Expo,
	Custom
}
