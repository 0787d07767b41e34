using Warehouse.Data;

/// <summary>
/// Sends the command with no settings and shows no values.
/// </summary>
internal sealed class NoArgCommandA : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="NoArgCommandA"/> class.
	/// </summary>
	public NoArgCommandA()
		: base(DeviceCommands.DoubleHourService)
	{
	}
}
