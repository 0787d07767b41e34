/*
 * Parses and builds one field of a device message: a type byte followed by payload bytes. The
 * parsing constructor scans a shared buffer from an index the caller holds, so successive calls
 * read successive fields. ToBytes emits the type and payload with no separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

sealed class FramedMessage
{
	private const byte Separator = 0x1C;
	private const byte Etx = 0x03;

	private readonly FieldKey requestType;
	private readonly List<byte> serviceData = new List<byte>();

	public FramedMessage(FieldKey serviceType)
	{
		requestType = serviceType;
	}

	/// <summary>
	/// Skips bytes up to the first separator, takes the next byte as the type, then collects
	/// payload until the next separator or ETX, or until the buffer ends.
	/// </summary>
	public FramedMessage(List<byte> buffer, ref int index)
	{
		bool tagFound = false;
		bool serviceTypeFound = false;
		while (index < buffer.Count)
		{
			byte b = buffer[index++];
			if (!tagFound)
			{
				if (b == Separator)
					tagFound = true;
			}
			else
			{
				if (b == Separator)
				{
					// Steps back so that the next field's parse starts at this separator.
					index -= 1;
					return;
				}

				if (b == Etx)
					return;

				if (serviceTypeFound)
				{
					serviceData.Add(b);
				}
				else
				{
					requestType = (FieldKey)b;
					serviceTypeFound = true;
				}
			}
		}
	}

	public FieldKey GetMessageCode()
	{
		return requestType;
	}

	public List<byte> GetPayload()
	{
		return serviceData;
	}

	public FramedMessage SetPayloadText(string val)
	{
		serviceData.Clear();
		serviceData.AddRange(System.Text.Encoding.ASCII.GetBytes(val));
		return this;
	}

	public string GetPayloadText()
	{
		return System.Text.Encoding.ASCII.GetString(serviceData.ToArray());
	}

	public IEnumerable<byte> ToBytes()
	{
		var list = new List<byte> { (byte)requestType };
		list.AddRange(serviceData);
		return list;
	}

	public override string ToString()
	{
		string serviceDataStr = GetPayloadText();
		// A payload containing control characters is shown as hex instead of text.
		return string.Format(ResourceStrings.GetLocalizedString(1533560169),
							requestType,
							serviceDataStr.Any(char.IsControl) ? ResourceStrings.GetLocalizedString(1533560184) + BitConverter.ToString(serviceData.ToArray()) : serviceDataStr);
	}
}
