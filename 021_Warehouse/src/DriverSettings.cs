/*
 * Reads a driver settings XML reply into five text slots. Parse looks for result/properties and
 * copies known child element values into the matching setters. The getters then return them, with
 * null for any slot whose element was absent.
 */
using Warehouse.Data;
using System.Xml.Linq;
using Warehouse.Hardware.Drivers;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

sealed class DriverSettings
{
    private string firstLine;
    private string secondLine;
    private string thirdLine;
    private string fourthLine;
    private string fifthLine;

    public string GetFirstLine()
    {
        return firstLine;
    }

    public void SetFirstLine(string value)
    {
        firstLine = value;
    }

    public string GetSecondLine()
    {
        return secondLine;
    }

    public void SetSecondLine(string value)
    {
        secondLine = value;
    }

    public string GetThirdLine()
    {
        return thirdLine;
    }

    public void SetThirdLine(string value)
    {
        thirdLine = value;
    }

    public string GetFourthLine()
    {
        return fourthLine;
    }

    public void SetFourthLine(string value)
    {
        fourthLine = value;
    }

    public string GetFifthLine()
    {
        return fifthLine;
    }

    public void SetFifthLine(string value)
    {
        fifthLine = value;
    }

    public static DriverSettings Parse(string xml)
    {
        // Returns null when the root is not "result" or has no "properties" child. Malformed XML
        // makes XDocument.Parse throw instead.
        var propElement = XDocument.Parse(xml).Element("result")?.Element("properties");
        if (propElement == null) return null;

        var data = new DriverSettings();
        foreach (var element in propElement.Elements())
        {
            // Element names are matched by local name. Unknown names are skipped, and if a name
            // repeats, the last value wins. For example, a "branch" element with value "7" fills
            // the second line.
            switch (element.Name.LocalName)
            {
                case "fiscal":
                    data.SetFirstLine(element.Value);
                    break;
                case "branch":
                    data.SetSecondLine(element.Value);
                    break;
                case "total_cash":
                    data.SetThirdLine(element.Value);
                    break;
                case "total_card":
                    data.SetFourthLine(element.Value);
                    break;
                case "total_sale_hrn":
                    data.SetFifthLine(element.Value);
                    break;
            }
        }
        return data;
    }
}
