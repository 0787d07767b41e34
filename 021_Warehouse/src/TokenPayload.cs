/*
 * Builds a JSON-serializable payload that nests the receipt request inside a token dictionary next
 * to fixed entries, and sets a check-data dictionary holding a single value of 1. The TokenData
 * property exposes the dictionary under the JSON name tokenData.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

sealed class TokenPayload: CheckDataDriverBase
{
	private	   Dictionary<string, object> tokenData;

	public	TokenPayload(   ReceiptRequest request) 
	{

        tokenData	  = new Dictionary<string, object>(){{ StringDecoder.GetString(442635196), new Dictionary<string, object>(){{ StringDecoder.GetString(442635181), StringDecoder.GetString(442637404) }, { StringDecoder.GetString(442660869), request }}}, { StringDecoder.GetString(442637383), StringDecoder.GetString(442637425) }, { StringDecoder.GetString(442637422), 1 }};
        CheckData	  = new Dictionary<string, object>(){{ StringDecoder.GetString(442634758), 1 }};
	}

	[JsonProperty("tokenData")]
	public Dictionary<string, object> TokenData
	{
		get
		{
			return tokenData;
		}

		set
		{
			tokenData = value;
		}
	}
}
