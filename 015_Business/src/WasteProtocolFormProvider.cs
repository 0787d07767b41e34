/*
 * Registers a form template extension whose sample document is a WasteProtocol and whose layout
 * root is read from the WasteProtocol template XML resource in this assembly through
 * BusinessHelper.LoadXML.
 */
using System.Xml.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class WasteProtocolFormProvider : CustomFormProvider
{
	public WasteProtocolFormProvider()
	{
	}

	protected override DocumentBase CreateSampleDocument()
	{
		return new WasteProtocol();
	}

	public override XElement GetFormRoot()
	{
		return BusinessHelper.LoadXML(typeof(WasteProtocolFormProvider).Assembly,
			"Forms.Templates.WasteProtocol.xml").Root;
	}
}
