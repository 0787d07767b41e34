using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The price rules chooser: lists the rules that hold every condition of the filter rule
	/// (GetModelFilter), and adds, renames and deletes them. A derived dialog adds its own filter
	/// widgets to tblFilter before btnClear and the conditions they pick to GetModelFilter and
	/// GetNewPriceRule.
	/// </summary>
	public abstract class ChooseEditPriceRule : ChooseEdit<PriceRule>
	{
		/// <summary>The rule whose conditions the listed rules hold; null lists them all.</summary>
		protected PriceRule filter;
		protected Button btnClear;
		/// <summary>Raised while a derived dialog clears the filter text itself.</summary>
		protected bool changingFilter;
		readonly OperationType [] operations;
		readonly OperationType [] excludedOperations;

		/// <param name="operations">The operation types whose rules are listed; null: any.</param>
		/// <param name="excludedOperations">The operation types whose rules are not listed.</param>
		protected ChooseEditPriceRule (OperationType [] operations, OperationType [] excludedOperations, PriceRule filter, bool pickMode)
		{
			this.operations = operations;
			this.excludedOperations = excludedOperations ?? new OperationType [0];
			this.filter = filter;
			this.pickMode = pickMode;
			Initialize ();
		}

		public override string [] SelectedEntitiesText => SelectedItems.Select (r => r.Name).ToArray ();

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			btnClear = new Button { Name = "btnClear" };
			btnClear.Add (new Label ());
			btnClear.Clicked += btnClear_Clicked;
			tblFilter.Attach (btnClear, 3, 4, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			btnClear.ShowAll ();
			InitializeFormStrings ();
			InitializeGrid ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChooseEdit.Title = Translator.GetString ("Price rules");
			btnClear.SetChildLabelText (Translator.GetString ("Clear"));
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();
			grid.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Name"), "Name", 0.6, "Name") { MinWidth = 100 },
				new Column (Translator.GetString ("Priority"), "Priority", 0.1, "Priority") { MinWidth = 50 }
			};
			btnGroups.Visible = false;
			btnImport.Visible = false;
			btnExport.Visible = false;
			btnGroups.Active = false;
			btnGroups_Toggled (null, null);
		}

		/// <summary>The rule whose conditions the listed rules must hold.</summary>
		protected virtual PriceRule GetModelFilter ()
		{
			return filter;
		}

		/// <summary>A new rule with copies of the filter's conditions and actions, and its operations.</summary>
		protected virtual PriceRule GetNewPriceRule ()
		{
			var rule = new PriceRule ();
			if (filter == null)
				return rule;
			rule.Conditions.AddRange (filter.Conditions.Select (c => new PriceRuleCondition (c.Type, c.Values, c.IsException)));
			rule.Actions.AddRange (filter.Actions.Select (a => new PriceRuleAction (a.Type, a.Values)));
			rule.Operations.AddRange (filter.Operations);
			return rule;
		}

		protected virtual void btnClear_Clicked (object o, EventArgs args)
		{
			txtFilter.Text = string.Empty;
		}

		protected override void GetAllEntities (string text)
		{
			PriceRule modelFilter = GetModelFilter ();
			entities = new BindingListModel<PriceRule> (PriceRule.GetAll ().Where (r =>
				(operations == null || r.Operations.Any (operations.Contains)) &&
				!r.Operations.Any (excludedOperations.Contains) &&
				(modelFilter == null || modelFilter.Conditions.All (c => r.Conditions.Any (rc => rc.Type == c.Type && rc.Value1 == c.Value1)))).ToList ());
			entities.FilterProperties.Add ("Name");
		}

		protected override void btnNew_Clicked (object o, EventArgs args)
		{
			PriceRule rule = GetNewPriceRule ();
			if (AskName (rule))
				OnEntitiesChanged ();
		}

		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
			PriceRule rule = SelectedEntity;
			if (rule != null && AskName (rule))
				OnEntitiesChanged ();
		}

		bool AskName (PriceRule rule)
		{
			using (MessageEntry dialog = new MessageEntry (Translator.GetString ("Price rule"), null, Translator.GetString ("Name:"))) {
				dialog.Text = rule.Name;
				if (dialog.Run () != ResponseType.Ok || string.IsNullOrWhiteSpace (dialog.Text))
					return false;
				rule.Name = dialog.Text;
			}
			rule.CommitChanges ();
			selectedId = rule.Id;
			return true;
		}

		protected override bool DeleteEntity (PriceRule entity, Dictionary<DeletePermission, bool> answers)
		{
			PriceRule.Delete (entity.Id);
			return true;
		}

		protected override bool AskDeleteSingleEntity (PriceRule entity)
		{
			return Message.ShowDialog (Translator.GetString ("Delete price rule"), null,
				string.Format (Translator.GetString ("Do you want to delete price rule \"{0}\"?"), entity.Name), "Delete.png", MessageButtons.YesNo) == ResponseType.Yes;
		}

		protected override bool AskDeleteMultipleEntities (int count)
		{
			return Message.ShowDialog (Translator.GetString ("Delete price rules"), null,
				string.Format (Translator.GetString ("Do you want to delete the selected {0} price rules?"), count), "Delete.png", MessageButtons.YesNo) == ResponseType.Yes;
		}
	}
}
