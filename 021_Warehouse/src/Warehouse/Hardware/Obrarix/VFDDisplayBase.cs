/*
 * Drives a customer display by sending raw byte sequences through the connector. All output goes
 * through SendMessage, which sends nothing when disconnected and swallows send errors, so display
 * failures never reach callers.
 */
using System;
using System.Linq;
using Warehouse.Business;

namespace Warehouse.Hardware.Obrarix
{
public abstract class VFDDisplayBase : CD5220DisplayEngine
{
	#region Constructors

	internal VFDDisplayBase()
	{
	}

	#endregion

	#region Public methods
	
	public override void Initialize()
	{
DisplayClear();
	}
	
	/// <summary>
	/// A single byte 12 (form feed) is sent.
	/// </summary>
	public override void DisplayClear()
	{
SendMessage(new byte[]
{
12
});
	}
	
	/// <summary>
	/// Hour and minute go out as raw bytes after SetTime, so 14:05 is sent as 14 and 5.
	/// </summary>
	public override void DisplayShowDateTime()
	{
DateTime now = BusinessDomain.Now;
base.SendMessage(CommandCodes.SetTime, new byte[]
{
(byte)now.Hour,
(byte)now.Minute
});
	}
	
	/// <summary>
	/// Text is cut to displayCharsPerLine, and an empty result is replaced by a fixed string. The
	/// bytes are sent after carriage return and vertical tab.
	/// </summary>
	public override void DisplayUpperText(string text)
	{
text = Data.Str.Trim(text, displayCharsPerLine, false);
if (text.Length == 0)
{
text = StringDecoder.GetString(901873804);
}
byte carriageReturn = 13;
byte verticalTab = 11;
System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
list.Add(carriageReturn);
list.Add(verticalTab);
list.AddRange(base.GetTextBytes(text));
SendMessage(list.ToArray());
	}
	
	/// <summary>
	/// This differs from DisplayUpperText only by the line feed sent after carriage return and
	/// vertical tab.
	/// </summary>
	public override void DisplayLowerText(string text)
	{
text = Data.Str.Trim(text, displayCharsPerLine, false);
if (text.Length == 0)
{
text = StringDecoder.GetString(901873804);
}
byte carriageReturn = 13;
byte verticalTab = 11;
byte lineFeed = 10;
System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
list.Add(carriageReturn);
list.Add(verticalTab);
list.Add(lineFeed);
list.AddRange(base.GetTextBytes(text));
SendMessage(list.ToArray());
	}

	#endregion

	#region Methods

	/// <summary>
	/// Returns at once when the connector is not connected. Any exception from the send is
	/// discarded.
	/// </summary>
	protected void SendMessage(params byte[] commandArgs)
	{
if (!base.Connector.IsConnected)
{
return;
}
try
{
base.Connector.SendMessage(commandArgs);
}
catch
{
}
	}

	#endregion
}
}
