/*
 * A request whose CheckData holds one entry, the ReceiptRequest key, set to 15 instead of 1.
 */
using System.Collections.Generic;

sealed class ReportRequest : CheckDataDriverBase
{
	public ReportRequest()
	{
		CheckData = new Dictionary<string, object>()
		{
			{ StringDecoder.GetString(442634758), 15 }
		};
	}
}
