/*
 * Workbook startup entry whose instance type is OperationEditPage, labelled by a translated
 * resolved string and given a second resolved string.
 */
using System;
using Warehouse.Business;
using Warehouse.Presentation;
[Mono.Addins.Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class ListStartupPage : StartupPage
{
	public ListStartupPage()
		: base(Translator.GetString(StringResolver.ResolveString(-1290979297)), StringResolver.ResolveString(-1291024628))
	{
	}

	protected override Type InstanceType
	{
		get { return typeof(OperationEditPage); }
	}
}
