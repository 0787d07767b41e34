/*
 * Holds one cart line as Newtonsoft.Json maps it, each property bound to the JSON key named in its
 * attribute; quantity, price and total are doubles.
 */
using Newtonsoft.Json;

internal sealed class CartItem
{
	[JsonProperty("itemId")]
	public string ItemId { get; set; }

	[JsonProperty("name")]
	public string ItemName { get; set; }

	[JsonProperty("brand")]
	public string Brand { get; set; }

	[JsonProperty("category")]
	public string Category { get; set; }

	[JsonProperty("quantity")]
	public double Quantity { get; set; }

	[JsonProperty("price")]
	public double Price { get; set; }

	[JsonProperty("priceTotal")]
	public double PriceTotal { get; set; }
}
