/*
 * JSON model for writing card data to one sector: the card data technology, the sector number, the
 * list of block numbers and the text result of the write, each mapped to a camel-case JSON name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

#pragma warning disable 1591

internal sealed class CardSectorWrite
{
	private string cardDataTech;
	private List<int> blocks;
	private int sector;
	private string writeResult;
	public CardSectorWrite()
	{
	}
	[JsonProperty("cardDataTech")]
	public string CardDataTech
	{
		get
		{
			return cardDataTech;
		}
		set
		{
			cardDataTech = value;
		}
	}
	/// <summary>
	/// Holds block numbers as plain integers; the list is stored by reference, so later changes to
	/// the caller's list show up here.
	/// </summary>
	[JsonProperty("blocks")]
	public List<int> Blocks
	{
		get
		{
			return blocks;
		}
		set
		{
			blocks = value;
		}
	}
	[JsonProperty("sector")]
	public int Sector
	{
		get
		{
			return sector;
		}
		set
		{
			sector = value;
		}
	}
	[JsonProperty("writeResult")]
	public string WriteResult
	{
		get
		{
			return writeResult;
		}
		set
		{
			writeResult = value;
		}
	}
}
