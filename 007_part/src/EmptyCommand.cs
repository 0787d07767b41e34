/// <summary>
/// Panel for command value 89 that adds no settings.
/// </summary>
internal sealed class EmptyCommand : DeviceCommandTable
{
	public EmptyCommand() : base((Warehouse.Data.DeviceCommands)89)
	{
	}
}
