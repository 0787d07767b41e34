/*
 * WorkBook startup page titled Advanced operations, showing a local HTML page and tied to the
 * CreditNotePage type.
 */
using System;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
sealed class WorkBookStartupPage5: StartupPage {
	public WorkBookStartupPage5(): base(Translator.GetString("Advanced operations"), "Warehouse.AdvancedOperations.Glades.Misc.AdvancedOperations.html") { }
	
	protected override Type InstanceType {
		get { return typeof(CreditNotePage); }
	}
}
