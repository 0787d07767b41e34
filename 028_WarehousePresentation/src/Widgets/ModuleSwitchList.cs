/*
 * Builds a scrollable GTK list of modules, one row each with a name, a details line and an on/off
 * switch, with a bold heading wherever the group differs from the previous module's group. Reading
 * Disabled gives the ids whose switches are off. Setting Disabled expands the set through
 * AddinModules.Expand and applies it to every switch. A user toggle runs OnToggled, which either
 * switches on the module's dependencies or, after confirmation, switches off the modules the
 * expansion adds, then syncs the other switches and raises Changed.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Module = Warehouse.Business.AddinModules.Module;

namespace Warehouse.Presentation.Widgets
{
	public class ModuleSwitchList
	{
		private readonly List<Module> modules;
		private readonly Dictionary<string, Switch> switches = new Dictionary<string, Switch>();
		private readonly Box list;
		/// <summary>
		/// True only while SetActive changes a switch, so the notification handler ignores changes
		/// made by code.
		/// </summary>
		private bool updating;
		
		public ModuleSwitchList(List<Module> modules)
		{
			this.modules = modules;
			list = new Box(Orientation.Vertical, 2) { MarginEnd = 8 };
			var group = (string) null;
			foreach (var module in modules)
			{
				// Groups are compared only with the previous module, so a group split across the
				// list gets a heading for each run.
				if (module.Group != group) {
					group = module.Group;
					list.Append(new Label
					{
						Xalign = 0,
						MarginTop = group == modules[0].Group ? 0 : 12,
						Markup = (string) new PangoStyle { Bold = true, Text = group }
					});
				}
				list.Append(CreateRow(module));
			}
			Widget = new ScrolledWindow
			{
				Child = list,
				Vexpand = true,
				HscrollbarPolicy = PolicyType.Never
			};
		}
		
		private Box CreateRow(Module module)
		{
			var row = new Box(Orientation.Horizontal, 12)
			{
				MarginTop = 4,
				MarginBottom = 4,
				MarginStart = 8
			};
			var texts = new Box(Orientation.Vertical, 1)
			{
				Hexpand = true,
				Valign = Align.Center
			};
			texts.Append(new Label(module.Name) { Xalign = 0 });
			
			var details = new List<string>();
			if (!string.IsNullOrWhiteSpace(module.Description))
				details.Add(module.Description);
			if (module.Required)
				details.Add(Translator.GetString("Always active: other modules or the application need it"));
			else {
				// Lists dependencies that are known and not required; unknown ids and required
				// modules are left out.
				var needed = module.Dependencies
					.Select(id => modules.FirstOrDefault(m => m.Id == id))
					.Where(m => m != null && !m.Required)
					.Select(m => m.Name)
					.ToList();
				if (needed.Count > 0)
					details.Add(string.Format(Translator.GetString("Needs: {0}"), string.Join(", ", needed)));
			}
			if (details.Count > 0) {
				var sub = new Label(string.Join(" · ", details)) { Xalign = 0, Wrap = true };
				sub.AddCssClass("axis-muted");
				texts.Append(sub);
			}
			row.Append(texts);
			
			// Every switch starts on; the real state comes later through the Disabled setter.
			var sw = new Switch
			{
				Name = module.Id,
				Valign = Align.Center,
				Sensitive = !module.Required,
				Active = true
			};
			// The handler fires on every change of active, including ones made by SetActive, which
			// the updating flag filters out.
			sw.AddNotification("active", (o, args) => {
				if (!updating)
					OnToggled(module, sw.Active);
			});
			switches[module.Id] = sw;
			row.Append(sw);
			
			return row;
		}
		
		public bool Sensitive {
			set { foreach (var module in modules)
				switches[module.Id].Sensitive = value && !module.Required; }
		}
		
		public HashSet<string> Disabled {
			// A new set is built on each read, so OnToggled can change its copy freely.
			get { return new HashSet<string>(switches.Where(p => !p.Value.Active).Select(p => p.Key)); }
			set {
				// Null is treated as an empty set before expanding.
				var off = AddinModules.Expand(value ?? new HashSet<string>(), modules);
				foreach (var module in modules)
					SetActive(module.Id, !off.Contains(module.Id));
			}
		}
		
		private void SetActive(string id, bool active)
		{
			Switch sw;
			// An unknown id or an unchanged state does nothing, so no notification is raised.
			if (!switches.TryGetValue(id, out sw) || sw.Active == active)
				return;
			updating = true;
			try {
				sw.Active = active;
			} finally {
				updating = false;
			}
		}
		
		private void OnToggled(Module module, bool active)
		{
			var disabled = Disabled;
			if (active) {
				// turning on also brings on what it needs
				var stack = new Stack<string>(module.Dependencies);
				while (stack.Count > 0) {
					var id = stack.Pop();
					if (!disabled.Remove(id))
						continue;
					var dependency = modules.FirstOrDefault(m => m.Id == id);
					if (dependency != null)
						foreach (var child in dependency.Dependencies)
							stack.Push(child);
				}
			} else {
				// turning off also turns off everything that needs it
				var expanded = AddinModules.Expand(disabled, modules);
				// Only modules newly added by the expansion count; modules already off are not
				// listed in the question.
				var affected = modules.Where(m => expanded.Contains(m.Id) && !disabled.Contains(m.Id))
					.Select(m => m.Name).ToList();
				if (affected.Count > 0 && Message.ShowDialog(Translator.GetString("Modules"), null,
					string.Format(Translator.GetString("{0} is needed by: {1}. They will be turned off too. Continue?"),
					              module.Name, string.Join(", ", affected)),
					"Question.png", MessageButtons.YesNo) != ResponseType.Yes) {
					// SetActive sets updating, so this revert does not re-enter OnToggled, yet
					// Changed is still raised.
					SetActive(module.Id, true); // revert
					Changed?.Invoke(this, System.EventArgs.Empty);
					return;
				}
				disabled = expanded;
			}
			// The toggled module's own switch already holds the user's choice, so only the others
			// are synced.
			foreach (var other in modules.Where(m => m.Id != module.Id))
				SetActive(other.Id, !disabled.Contains(other.Id));
			Changed?.Invoke(this, System.EventArgs.Empty);
		}
		
		public event System.EventHandler Changed;
		public IList<Module> Modules { get { return modules; } }
		public Widget Widget { get; private set; }
	}
}
