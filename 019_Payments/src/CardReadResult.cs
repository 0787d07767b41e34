/*
 * Holds the result of a card read or write as a Json.NET data object. Each property maps to a
 * fixed JSON key, so a C# name can change freely but each JsonProperty string must stay as it is.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class CardReadResult
{
	private string _uid;
	private List<string> _cardTechnologies;
	private bool _writeComplete;
	private List<CardSectorWrite> _dataBlocks;
	private string _resultText;

	public CardReadResult()
	{
	}

	[JsonProperty("UID")]
	public string Uid
	{
		get
		{
			return _uid;
		}
		set
		{
			_uid = value;
		}
	}

	[JsonProperty("cardTech")]
	public List<string> CardTechnologies
	{
		get
		{
			return _cardTechnologies;
		}
		set
		{
			_cardTechnologies = value;
		}
	}

	[JsonProperty("writeComplete")]
	public bool WriteComplete
	{
		get
		{
			return _writeComplete;
		}
		set
		{
			_writeComplete = value;
		}
	}

	/// <summary>
	/// Nothing here or in the constructor sets a default. If "dataBlocks" is missing from the JSON
	/// this list, like the other reference-typed properties, stays null and must be checked before
	/// iterating.
	/// </summary>
	[JsonProperty("dataBlocks")]
	public List<CardSectorWrite> DataBlocks
	{
		get
		{
			return _dataBlocks;
		}
		set
		{
			_dataBlocks = value;
		}
	}

	[JsonProperty("resultText")]
	public string ResultText
	{
		get
		{
			return _resultText;
		}
		set
		{
			_resultText = value;
		}
	}
}
