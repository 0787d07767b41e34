/// <summary>
/// Which order statuses a kitchen display shows: the kitchen's, the expediter's (expo) or a
/// choice of its own.
/// </summary>
internal enum OrderStatusViewMode
{
	Kitchen,
	Expo,
	Custom
}
