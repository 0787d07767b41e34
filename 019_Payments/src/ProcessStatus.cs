/// <summary>
/// Processing outcome; zero is Finished, so an unset status reads as finished.
/// </summary>
internal enum ProcessStatus
{
	Finished = 0,
	ExpectAnotherMessage = 1,
	Error = 2,
	Timeout = 3,
	Aborted = 4
}
