/// <summary>
/// Device command holding a two-digit number, parsed from the ASCII digits at data positions 2 and
/// 3. It is sent as '3' followed by both digits, so 42 becomes "342".
/// </summary>
sealed class TwoDigitField : DeviceCommand
{
	private int value;

	public TwoDigitField(byte[] data)
	{
		SetValue((data[2] - '0') * 10);
		SetValue(GetValue() + (data[3] - '0'));
	}

	public int GetValue()
	{
		return value;
	}

	public void SetValue(int value)
	{
		this.value = value;
	}

	protected override byte[] GetPayloadBytes()
	{
		return new byte[]
		{
			(byte)'3',
			(byte)(GetValue() / 10 % 10 + '0'),
			(byte)(GetValue() % 10 + '0')
		};
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.GetLocalizedString(1533573259), GetValue());
	}
}
