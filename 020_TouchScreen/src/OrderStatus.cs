/// <summary>
/// Numbers four order states, from Waiting at 0 to Served at 3.
/// </summary>
internal enum OrderStatus
{
	Waiting = 0,
	Preparing = 1,
	ReadyToServe = 2,
	Served = 3
}
