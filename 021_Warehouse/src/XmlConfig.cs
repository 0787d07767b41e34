/*
 * Parses an XML response into a holder for up to five string values, which are read back through
 * paired getters and setters. Parse goes down two fixed element levels from the root and returns
 * null if either level is missing. It then copies the text of recognised child elements into the
 * matching slots.
 */
using System.Xml.Linq;

internal sealed class XmlConfig
{
	private string firstValue;
	private string secondValue;
	private string thirdValue;
	private string fourthValue;
	private string fifthValue;

	public string GetFirstValue()
	{
		return firstValue;
	}

	public void SetFirstValue(string value)
	{
		firstValue = value;
	}

	public string GetSecondValue()
	{
		return secondValue;
	}

	public void SetSecondValue(string value)
	{
		secondValue = value;
	}

	public string GetThirdValue()
	{
		return thirdValue;
	}

	public void SetThirdValue(string value)
	{
		thirdValue = value;
	}

	public string GetFourthValue()
	{
		return fourthValue;
	}

	public void SetFourthValue(string value)
	{
		fourthValue = value;
	}

	public string GetFifthValue()
	{
		return fifthValue;
	}

	public void SetFifthValue(string value)
	{
		fifthValue = value;
	}

	public static XmlConfig Parse(string xml)
	{
		// The ?. makes a missing outer element yield null instead of throwing, but malformed XML
		// still throws from XDocument.Parse.
		var response = XDocument.Parse(xml).Element(StringDecoder.GetString(442642861))?.Element(StringDecoder.GetString(442643201));
		if (response == null)
			return null;

		var rs = new XmlConfig();
		// Unknown child names are ignored, a repeated name keeps the last element's value, and
		// slots with no matching element stay null.
		foreach (var e in response.Elements())
		{
			string name = e.Name.LocalName;
			if (name == StringDecoder.GetString(442643254))
				rs.SetFirstValue(e.Value);
			else if (name == StringDecoder.GetString(442643259))
				rs.SetSecondValue(e.Value);
			else if (name == StringDecoder.GetString(442643246))
				rs.SetThirdValue(e.Value);
			else if (name == StringDecoder.GetString(442643009))
				rs.SetFourthValue(e.Value);
			else if (name == StringDecoder.GetString(442643063))
				rs.SetFifthValue(e.Value);
		}
		return rs;
	}
}
