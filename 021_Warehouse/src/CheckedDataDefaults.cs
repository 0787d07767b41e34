/*
 * Fills the inherited CheckData with a single entry, "CodUnic" mapped to the integer 16.
 */
using System.Collections.Generic;
using Warehouse.Data;

// ReSharper disable once CheckNamespace
internal sealed class CheckedDataDefaults : CheckDataDriverBase
{
	public CheckedDataDefaults()
	{
		CheckData = new Dictionary<string, object>
		{
			{ "CodUnic", 16 },
		};
	}
}
