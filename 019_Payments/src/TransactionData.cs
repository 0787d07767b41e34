/// <summary>
/// The PIN pad's identity as its device info read reports it: serial number, product name,
/// firmware version, model and device type.
/// </summary>
internal sealed class TransactionData
{
	public string Reference;
	public string Summary;
	public string Code;
	public string Message;
	public PinpadProtocol.DeviceType Details;
}

