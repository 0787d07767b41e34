using Newtonsoft.Json;

/// <summary>
/// Tax line record read from JSON; each property maps to the snake_case key named in its attribute.
/// </summary>
sealed class TaxLine
{
	public TaxLine()
	{
	}

	[JsonProperty("id")]
	public long Id
	{
		get { return id; }
		set { id = value; }
	}

	[JsonProperty("text")]
	public string Text
	{
		get { return text; }
		set { text = value; }
	}


	[JsonProperty("tax_rate")]
	public double TaxRate
	{
		get { return tax_rate; }
		set { tax_rate = value; }
	}

	[JsonProperty("currency")]
	public string Currency
	{
		get { return currency; }
		set { currency = value; }
	}

	[JsonProperty("revenue_group")]
	public string RevenueGroup
	{
		get { return revenue_group; }
		set { revenue_group = value; }
	}

	[JsonProperty("revenue_category")]
	public string RevenueCategory
	{
		get { return revenue_category; }
		set { revenue_category = value; }
	}

	[JsonProperty("tax_code")]
	public string TaxCode
	{
		get { return tax_code; }
		set { tax_code = value; }
	}

	[JsonProperty("custom_fields")]
	public Dictionary<string, object> CustomFields
	{
		get { return custom_fields; }
		set { custom_fields = value; }
	}
	
	long id;
	string text;
	double tax_rate;
	string currency;
	string revenue_group;
	string revenue_category;
	string tax_code;
	Dictionary<string, object> custom_fields;
	
}
