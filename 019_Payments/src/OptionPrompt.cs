/*
 * JSON model for a prompt that shows one text to the user and offers a list of option strings to
 * choose from.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;

#pragma warning disable 1591

internal sealed class OptionPrompt
{
	private string displayText;
	private List<string> options;
	public OptionPrompt()
	{
	}
	[JsonProperty("displayText")]
	public string DisplayText
	{
		get
		{
			return displayText;
		}
		set
		{
			displayText = value;
		}
	}
	[JsonProperty("options")]
	public List<string> Options
	{
		get
		{
			return options;
		}
		set
		{
			options = value;
		}
	}
}
