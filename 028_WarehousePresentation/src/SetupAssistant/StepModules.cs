using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;
using Translator=Warehouse.Business.Translator;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// Switches off what the business does not use (First Start). Enabling happens later, in
	/// File > Modules.
	/// </summary>
	[Extension("/Warehouse/Presentation/SetupAssistant/Step")]
	public class StepModules: StepBase
	{
		private ModuleSwitchList moduleList;
		private HashSet<string> preselected;

		public override string Title { get { return Translator.GetString("Modules"); } }
		public override int Ordinal { get { return 15; } }
		public override AssistType Group { get { return AssistType.ApplicationSetup; } }

		protected override void CreateBody()
		{
			this.CreateBody(Translator.GetString("Which modules will this business use?"));

			var lblInfo = new WrapLabel{ Markup = new PangoStyle{ Text = Translator.GetString("Turn off what this business does not use: its menus, screens and settings disappear. They can be turned on later in File > Modules. If the database already has its modules chosen by another workstation, those are kept.") } };
			lblInfo.Show();
			this.vboBody.PackStartClassic(lblInfo, false, true, 4);

			this.moduleList = new ModuleSwitchList(AddinModules.GetModules());
			// Until a preset (the purpose step, if run) is chosen, the appliance defaults
			this.preselected = this.preselected ?? AddinModules.GetDefaultDisabled();
			this.moduleList.Disabled = this.preselected;
			// Every toggle is recorded as pending at once, so leaving the step by any route keeps
			// the choice.
			this.moduleList.Changed += delegate { AddinModules.SetPending(this.moduleList.Disabled); };
			this.moduleList.Widget.ShowAll();
			this.vboBody.PackStartClassic(this.moduleList.Widget, true, true, 4);
		}

		/// <summary>
		/// Applies a preset: a purpose that names its modules turns off, on top of the defaults,
		/// the point-of-sale modules it does not name; any other purpose gets the defaults.
		/// </summary>
		public void Preselect(PurposeBase purpose)
		{
			string[] keep = purpose?.Modules;
			// Before the body exists there is no list widget, so the module catalogue is read
			// directly.
			var modules = this.moduleList != null ? this.moduleList.Modules.ToList() : AddinModules.GetModules();
			// Only point-of-sale modules the purpose leaves unnamed are added; the defaults stay
			// off either way, and Expand works over the full module list.
			this.preselected = keep != null
				? AddinModules.Expand(modules.Where(module => module.IsPointOfSale && !keep.Contains(module.Id)).Select(module => module.Id).Concat(AddinModules.GetDefaultDisabled()), modules)
				: AddinModules.GetDefaultDisabled();
			// Whatever the chosen mode promotes stays on, dependencies included
			foreach(var id in keep ?? new string[0])
				this.KeepWithDependencies(id, modules);

			if(this.moduleList != null) this.moduleList.Disabled = this.preselected;

			AddinModules.SetPending(this.preselected);
		}

		private void KeepWithDependencies(string id, System.Collections.Generic.List<AddinModules.Module> modules)
		{
			// Recursion follows dependencies with no visited set, so a dependency cycle would not
			// end.
			this.preselected.Remove(id);
			var module = modules.FirstOrDefault(m => m.Id == id);
			if(module != null)
				foreach(var dependency in module.Dependencies)
					this.KeepWithDependencies(dependency, modules);
		}

		public override bool Complete(Assistant assistant)
		{
			if(this.moduleList != null) AddinModules.SetPending(this.moduleList.Disabled);
			return base.Complete(assistant);
		}
	}
}
