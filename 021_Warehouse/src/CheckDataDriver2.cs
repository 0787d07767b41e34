/*
 * Sets the inherited CheckData to a one-entry dictionary that maps a decoded key to 13.
 */
using System.Collections.Generic;

internal sealed class CheckDataDriver2 : CheckDataDriverBase
{
	public CheckDataDriver2()
	{
		CheckData = new Dictionary<string, object>
		{
			{
				StringDecoder.GetString(442634758),
				13
			}
		};
	}
}
