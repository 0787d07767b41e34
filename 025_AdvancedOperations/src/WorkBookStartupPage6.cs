/*
 * Adds an "Open working days" entry with its icon to the work book startup pages; opening it
 * creates a PageFourteen.
 */
using System;
using Mono.Addins;
using Warehouse.Presentation;
using Warehouse.Business;

[Extension ("/Warehouse/Presentation/WorkBook")]
internal sealed class WorkBookStartupPage6: StartupPage
{
	public WorkBookStartupPage6 ()
		: base(Translator.GetString("Open working days"), "FormIcons.opened-days-16.png")
	{
	}
	
	protected override Type InstanceType {
		get {
			return typeof(PageFourteen);
		}
	}

}
