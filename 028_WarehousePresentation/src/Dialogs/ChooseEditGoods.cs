using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Widgets;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The items in a grid, all of them or those of the group chosen beside it, added and edited
	/// with the item editor (EditNewGoods); a deleted item is marked deleted, as operations may
	/// still name it.
	/// </summary>
	public class ChooseEditGoods : ChooseEdit<Item, ItemsGroup>
	{
		/// <summary>Where a location to show the items of would be chosen; no such chooser is held here, so it stays hidden.</summary>
		protected Button btnLocation;
		protected ItemsGroupsEditPanel groupsPanel;
		/// <summary>The entity actions (/Warehouse/Presentation/EntityMenuAction) offered on the selected items by a right click, made at the first one.</summary>
		EntityActionsMenu actionsMenu;

		public override string[] SelectedEntitiesText
		{
			get { return SelectedItems.Select (item => item.Name).ToArray (); }
		}

		public ChooseEditGoods () : this (false, string.Empty)
		{
		}

		public ChooseEditGoods (bool pickMode, string filter) : base (filter)
		{
			this.pickMode = pickMode;
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			dlgChooseEdit.Icon = FormHelper.LoadImage ("Icons.Goods16.png").Pixbuf;
			Image image = FormHelper.LoadImage ("Icons.Goods32.png");
			algDialogIcon.Add (image);
			image.Show ();

			newAllowed = BusinessDomain.RestrictionTree.HasAccess ("mnuEditGoodsbtnNew");
			editAllowed = BusinessDomain.RestrictionTree.HasAccess ("mnuEditGoodsbtnEdit");
			deleteAllowed = BusinessDomain.RestrictionTree.HasAccess ("mnuEditGoodsbtnDelete");
			btnImport.Visible = btnExport.Visible = false;

			btnLocation = new Button { Name = "btnLocation", NoShowAll = true };
			btnLocation.Add (new Label ());
			((Box) btnNew.Parent).PackStart (btnLocation, false, false, 0);

			groupsPanel = new ItemsGroupsEditPanel (true) { WidthRequest = 180 };
			groupsPanel.GroupSelected += (sender, e) => ReinitializeGrid (false, groupsPanel.GetSelectedGroupId ());
			algGridGroups.Add (groupsPanel);
			groupsPanel.Show ();
			dlgChooseEdit.SetDefaultSize (700, 440);
			grid.CellButtonPressEvent += grid_CellButtonPressEvent;

			InitializeFormStrings ();
			InitializeGrid ();
		}

		/// <summary>A right click keeps a selection that holds the row (else selects the row) and pops up the actions available for the selected items.</summary>
		void grid_CellButtonPressEvent (object sender, CellButtonPressEventArgs args)
		{
			if (args.EventButton.Button != 3)
				return;
			args.RetVal = true;
			if (!grid.Selection.Contains (args.Cell.Row)) {
				grid.Selection.Clear ();
				grid.Selection.Select (args.Cell.Row);
				grid.FocusRow (args.Cell.Row);
			}
			actionsMenu = actionsMenu ?? new EntityActionsMenu (EntityActionsMenuContext.Dialog, "ChooseEditGoods");
			actionsMenu.SetSelection (SelectedItems.Select (item => new SourceItemId (DbTable.Item) { [(DbField) DataField.ItemId] = item.Id }));
			if (actionsMenu.MainMenu.Children.Any (item => item.Visible))
				actionsMenu.MainMenu.Popup ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChooseEdit.Title = Translator.GetString ("Items");
			btnLocation.SetChildLabelText (Translator.GetString ("Location"));
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();
			grid.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Code"), "Code", 0.15, "Code") { MinWidth = 70 },
				new Column (Translator.GetString ("Name"), "Name", 0.5, "Name") { MinWidth = 110 },
				new Column (Translator.GetString ("Measure"), "MUnit", 0.1, "MUnit") { MinWidth = 50 },
				new Column (Translator.GetString ("Retail price"), new CellTextCurrency ("RetailPrice", PriceType.Sale), 0.15, "RetailPrice") { MinWidth = 70 }
			};
			btnGroups.Active = false;
			btnGroups_Toggled (null, null);
		}

		/// <summary>The items of the chosen group, or all of them while the groups are hidden; the "Deleted" entry lists the deleted ones.</summary>
		protected override void GetAllEntities ()
		{
			int? groupId = algGridGroups.Visible ? selectedGroupId ?? groupsPanel.GetSelectedGroupId () : (int?) null;
			entities = groupId == ItemsGroupsEditPanel.DeletedGroupId ?
				new BindingListModel<Item> (Item.GetAllByCena (null, true).Where (item => item.Deleted)) :
				Item.GetAllByCena (groupId, false);
			entities.FilterProperties.Add ("Code");
			entities.FilterProperties.Add ("Name");
		}

		protected override void btnNew_Clicked (object o, EventArgs args)
		{
			selectedId = null;
			int? groupId = algGridGroups.Visible && selectedGroupId != ItemsGroupsEditPanel.DeletedGroupId ? selectedGroupId : null;
			using (EditNewGoods dialog = new EditNewGoods (null, groupId)) {
				if (dialog.Run () != ResponseType.Ok)
					return;
				selectedId = dialog.GetGoods ().CommitChanges ().Id;
			}
			OnEntitiesChanged (selectedGroupId);
		}

		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
			int index = grid.FocusedRow;
			if (index < 0 || index >= entities.Count)
				return;
			// The list holds only what it shows, so the editor gets the whole stored item.
			Item item = Item.GetById (entities [index].Id);
			if (item == null)
				return;
			selectedId = item.Id;
			using (EditNewGoods dialog = new EditNewGoods (item)) {
				if (dialog.Run () != ResponseType.Ok)
					return;
				dialog.GetGoods ().CommitChanges ();
			}
			OnEntitiesChanged (selectedGroupId);
		}

		protected override bool DeleteEntity (Item entity)
		{
			Item item = Item.GetById (entity.Id);
			if (item == null)
				return false;
			item.Deleted = true;
			item.CommitChanges ();
			return true;
		}

		protected override bool AskDeleteSingleEntity (Item entity)
		{
			using (MessageOkCancel message = new MessageOkCancel (Translator.GetString ("Delete item"), "Icons.Goods16.png",
				string.Format (Translator.GetString ("Do you want to delete item \"{0}\"?"), entity.Name), "Icons.Delete32.png"))
				return message.Run () == ResponseType.Ok;
		}

		protected override bool AskDeleteMultipleEntities (int count)
		{
			using (MessageOkCancel message = new MessageOkCancel (Translator.GetString ("Delete items"), "Icons.Goods16.png",
				string.Format (Translator.GetString ("Do you want to delete the selected {0} items?"), count), "Icons.Delete32.png"))
				return message.Run () == ResponseType.Ok;
		}
	}
}
