public sealed partial class Program
{
	/// <summary>
	/// The switch that ParseArguments has just read: the next argument is its value.
	/// </summary>
	enum ArgumentState
	{
		None,
		Application,
		Technical,
		Company,
		Config
	}
}
