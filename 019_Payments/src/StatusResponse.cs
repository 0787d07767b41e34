using System.Linq;
using System.Text;

/// <summary>
/// The EveryPay terminal's status reply (message type '2'): a two-digit status code after the
/// type, in the frame 2, '2', code, 3, checksum.
/// </summary>
internal sealed class StatusResponse : DeviceCommand
{
	private readonly StatusCode code;

	public StatusResponse(byte[] frame)
	{
		int.TryParse(Encoding.ASCII.GetString(frame.Skip(2).Take(2).ToArray()), out int value);
		code = (StatusCode)value;
	}

	public StatusCode GetCode()
	{
		return code;
	}

	protected override byte[] GetPayloadBytes()
	{
		return Encoding.ASCII.GetBytes("2" + ((int)code).ToString("00"));
	}

	public override string ToString()
	{
		return "Status " + code;
	}
}
