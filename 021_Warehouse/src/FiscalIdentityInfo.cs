/*
 * Holds a fiscal identifier that Json.NET serializes under the key fiscalId, together with a
 * check-data dictionary that the constructor fills with one entry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class FiscalIdentityInfo: CheckDataDriverBase
{
	private String fiscalId;
	public FiscalIdentityInfo( )
	{
		this.CheckData = new Dictionary<String, Object>(){ { "MPHYBAAAACYAAAAyG3gGYbPrAQMAAAAAAAAAAAAAAAAAAAAAAAA=", 11 } };
	}

	[JsonProperty( "fiscalId" )]
	public String FiscalId { get { return this.fiscalId; } set { this.fiscalId = value; } }
}
