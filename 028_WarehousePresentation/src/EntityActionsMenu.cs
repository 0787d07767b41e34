using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The menu of the actions a page, dialog or visualizer offers on the entities selected in it:
	/// the add-ins at /Warehouse/Presentation/EntityMenuAction, in the order of their priority,
	/// each shown while it is available for the selection.
	/// </summary>
	public class EntityActionsMenu
	{
		private const string ActionsPath = "/Warehouse/Presentation/EntityMenuAction";

		private readonly string sourceInfo;
		private List<SourceItemId> selection = new List<SourceItemId> ();

		public Menu MainMenu { get; } = new Menu ();

		/// <summary>Raised after an action ran, with what it did.</summary>
		public event EventHandler<EntityActionEventArgs> ActionExecuted;

		/// <summary>Raised when the actions shown change.</summary>
		public event EventHandler Changed;

		/// <param name="context">Where the menu is shown.</param>
		/// <param name="sourceInfo">Names the place to the actions (which track it).</param>
		public EntityActionsMenu (EntityActionsMenuContext context, string sourceInfo)
		{
			this.sourceInfo = sourceInfo;
			// An action that fails to give its label or picture is logged and left out, as the host does with an add-in's failure.
			foreach (IEntityMenuAction action in CustomActions) {
				ImageMenuItem item;
				try {
					item = new ImageMenuItem (action.MenuLabel) { Image = action.GetMenuImage (), Data = { ["action"] = action } };
				} catch (Exception ex) {
					Business.ErrorHandling.LogException (ex);
					continue;
				}
				item.Activated += (sender, args) => Execute (action);
				MainMenu.Append (item);
			}
			Refresh ();
		}

		/// <summary>The actions registered, in the order of their priority.</summary>
		public static IEnumerable<IEntityMenuAction> CustomActions =>
			PresentationDomain.GetAddins<IEntityMenuAction> (ActionsPath).OrderBy (a => a.Priority);

		/// <summary>Shows the actions available for the entities now selected.</summary>
		public void SetSelection (IEnumerable<SourceItemId> selected)
		{
			selection = selected.ToList ();
			Refresh ();
		}

		private void Refresh ()
		{
			foreach (MenuItem item in MainMenu.Children.OfType<MenuItem> ())
				item.Visible = selection.Count > 0 && ((IEntityMenuAction) item.Data ["action"]).AvailableForSelection (selection);
			Changed?.Invoke (this, EventArgs.Empty);
		}

		private void Execute (IEntityMenuAction action)
		{
			EntityMenuActionResult result;
			try {
				result = action.Execute (selection, sourceInfo);
			} catch (Exception ex) {
				// an action that fails is logged, and the page that offered it goes on
				Business.ErrorHandling.LogException (ex);
				return;
			}
			ActionExecuted?.Invoke (this, new EntityActionEventArgs (action, result));
		}
	}
}
