using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// A list of records of one kind, by code and name, to pick from (the POS cash register
	/// editor picks its company and location, the card editor the card's owner). The records are
	/// made and changed in their own editors; this list offers no new, edit or delete but where a
	/// derived list opens its editor (the partners' list opens EditNewPartner).
	/// </summary>
	public abstract class ChooseEntityPick<T> : ChooseEdit<T>
	{
		readonly string title;
		readonly Func<T, string> name;

		protected ChooseEntityPick (bool pickMode, string filter, string title, Func<T, string> name) : base (filter)
		{
			this.pickMode = pickMode;
			this.title = title;
			this.name = name;
			newAllowed = editAllowed = deleteAllowed = false;
			Initialize ();
		}

		public override string[] SelectedEntitiesText
		{
			get { return SelectedItems.Select (name).ToArray (); }
		}

		/// <summary>The records, all of them; the grid filters them by the text typed.</summary>
		protected abstract IEnumerable<T> GetAll ();

		protected override void InitializeForm ()
		{
			if (HasEditor)
				newAllowed = editAllowed = true;
			base.InitializeForm ();
			btnDelete.Visible = btnGroups.Visible = btnImport.Visible = btnExport.Visible = false;
			btnNew.Visible = btnEdit.Visible = HasEditor;
			dlgChooseEdit.SetDefaultSize (500, 400);
			InitializeFormStrings ();
			InitializeGrid ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChooseEdit.Title = title;
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();
			grid.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Code"), "Code", 0.3, "Code") { MinWidth = 70 },
				new Column (Translator.GetString ("Name"), "Name", 0.7, "Name") { MinWidth = 150 }
			};
			btnGroups_Toggled (null, null);
		}

		protected override void GetAllEntities (string filter)
		{
			entities = new BindingListModel<T> (GetAll ());
			entities.FilterProperties.Add ("Code");
			entities.FilterProperties.Add ("Name");
		}

		protected override void btnNew_Clicked (object o, EventArgs args)
		{
			Edit (default (T));
		}

		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
			if (grid.FocusedRow >= 0)
				Edit (entities [grid.FocusedRow]);
		}

		/// <summary>
		/// Makes (entity null) or edits a record in the list's own editor, which stores it: the
		/// record's id once the editor answered OK, else null. A list with no editor has none.
		/// </summary>
		protected virtual long? EditEntity (T entity)
		{
			return null;
		}

		void Edit (T entity)
		{
			long? id = EditEntity (entity);
			if (id == null)
				return;
			selectedId = id;
			OnEntitiesChanged ();
		}

		/// <summary>Whether the list makes and edits its records in an editor of its own (EditEntity), offering New and Edit.</summary>
		protected virtual bool HasEditor => false;

		protected override bool DeleteEntity (T entity, Dictionary<DeletePermission, bool> answers)
		{
			return false;
		}

		protected override bool AskDeleteSingleEntity (T entity)
		{
			return false;
		}

		protected override bool AskDeleteMultipleEntities (int count)
		{
			return false;
		}
	}

	/// <summary>The locations to pick from.</summary>
	public class ChooseEditPOS : ChooseEntityPick<Business.Entities.Location>
	{
		public ChooseEditPOS (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Locations"), location => location.Name)
		{
		}

		protected override IEnumerable<Business.Entities.Location> GetAll () => Business.Entities.Location.GetAll ();

		protected override bool HasEditor => true;

		protected override long? EditEntity (Business.Entities.Location location)
		{
			using (var dlg = new EditNewLocation (location))
				return dlg.Run () == Gtk.ResponseType.Ok ? dlg.Entity.Id : (long?) null;
		}
	}

	/// <summary>The locations to pick from, the one given selected when the list opens.</summary>
	public class ChooseEditLocation : ChooseEditPOS
	{
		public ChooseEditLocation (bool pickMode = true, long? selectedLocationId = null, string filter = null, bool multiSelect = true)
			: base (pickMode, filter ?? string.Empty)
		{
			grid.AllowMultipleSelect = multiSelect;
			selectedId = selectedLocationId;
			ReinitializeGrid (true, null);
		}
	}

	/// <summary>
	/// The groups to pick from, the enabled ones selected when the list opens; the groups picked
	/// are the ones enabled after it (all of them with AllGroupsSelected).
	/// </summary>
	public abstract class ChooseEditEnabledGroups<TGroup> : ChooseEntityPick<TGroup> where TGroup : Business.Entities.GroupBase<TGroup>, new ()
	{
		readonly long [] enabledGroupIds;

		protected ChooseEditEnabledGroups (long [] enabledGroupIds, bool pickMode, bool multiSelect)
			: base (pickMode, string.Empty, Translator.GetString ("Groups"), group => group.Name)
		{
			this.enabledGroupIds = enabledGroupIds ?? new long [0];
			grid.AllowMultipleSelect = multiSelect;
			SelectGroups (group => this.enabledGroupIds.Contains (group.Id));
		}

		/// <summary>Whether every group is enabled: setting it selects them all.</summary>
		public bool AllGroupsSelected
		{
			get { return entities != null && entities.Count > 0 && grid.Selection.Count == entities.Count; }
			set
			{
				if (value)
					SelectGroups (group => true);
			}
		}

		public long [] GetEnabledGroupIds () => SelectedItems.Select (group => group.Id).ToArray ();

		protected override IEnumerable<TGroup> GetAll () => Business.Entities.GroupBase<TGroup>.GetAll ();

		void SelectGroups (Func<TGroup, bool> enabled)
		{
			grid.Selection.Clear ();
			for (int row = 0; entities != null && row < entities.Count; row++)
				if (enabled (entities [row]))
					grid.Selection.Select (row);
		}
	}

	/// <summary>The item groups to pick from.</summary>
	public class ChooseEditItemsGroup : ChooseEditEnabledGroups<Business.Entities.ItemsGroup>
	{
		public ChooseEditItemsGroup (long [] enabledGroupIds, bool pickMode, bool multiSelect) : base (enabledGroupIds, pickMode, multiSelect)
		{
		}
	}

	/// <summary>The location groups to pick from.</summary>
	public class ChooseEditLocationsGroup : ChooseEditEnabledGroups<Business.Entities.LocationsGroup>
	{
		public ChooseEditLocationsGroup (long [] enabledGroupIds, bool pickMode, bool multiSelect) : base (enabledGroupIds, pickMode, multiSelect)
		{
		}
	}

	/// <summary>The user tags to pick from.</summary>
	public class ChooseEditUsersTag : ChooseEntityPick<Business.Entities.UsersTag>
	{
		public ChooseEditUsersTag (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Tags"), tag => tag.Name)
		{
		}

		/// <summary>The list with the tag given selected when it opens.</summary>
		public ChooseEditUsersTag (long? selectedTagId, bool pickMode) : this (pickMode, string.Empty)
		{
			selectedId = selectedTagId;
			ReinitializeGrid (true, null);
		}

		protected override IEnumerable<Business.Entities.UsersTag> GetAll () => Business.Entities.UsersTag.GetAll ();
	}

	/// <summary>The location tags to pick from.</summary>
	public class ChooseEditLocationsTag : ChooseEntityPick<Business.Entities.LocationsTag>
	{
		public ChooseEditLocationsTag (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Tags"), tag => tag.Name)
		{
		}

		/// <summary>The list with the tag given selected when it opens.</summary>
		public ChooseEditLocationsTag (long? selectedTagId, bool pickMode) : this (pickMode, string.Empty)
		{
			selectedId = selectedTagId;
			ReinitializeGrid (true, null);
		}

		/// <summary>The list where several tags are picked at once when <paramref name="multiSelect"/>; tags have no editor, so <paramref name="allowEdit"/> offers none.</summary>
		public ChooseEditLocationsTag (long? selectedTagId, bool pickMode, bool multiSelect, bool allowEdit) : this (selectedTagId, pickMode)
		{
			grid.AllowMultipleSelect = multiSelect;
		}

		/// <summary>Selects the rows of the tags given.</summary>
		public void EnableGroups (long [] ids)
		{
			grid.Selection.Clear ();
			for (int i = 0; i < entities.Count; i++)
				if (ids.Contains (entities [i].Id))
					grid.Selection.Select (i);
		}

		/// <summary>The ids of the selected tags.</summary>
		public long [] GetEnabledGroupIds () => SelectedItems.Select (tag => tag.Id).ToArray ();

		protected override IEnumerable<Business.Entities.LocationsTag> GetAll () => Business.Entities.LocationsTag.GetAll (GroupType.All);
	}

	/// <summary>The partner tags to pick from.</summary>
	public class ChooseEditPartnersTag : ChooseEntityPick<Business.Entities.PartnersTag>
	{
		public ChooseEditPartnersTag (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Tags"), tag => tag.Name)
		{
		}

		/// <summary>The list with the tag given selected when it opens.</summary>
		public ChooseEditPartnersTag (long? selectedTagId, bool pickMode) : this (pickMode, string.Empty)
		{
			selectedId = selectedTagId;
			ReinitializeGrid (true, null);
		}

		protected override IEnumerable<Business.Entities.PartnersTag> GetAll () => Business.Entities.PartnersTag.GetAll ();
	}

	/// <summary>The item tags to pick from.</summary>
	public class ChooseEditItemsTag : ChooseEntityPick<Business.Entities.ItemsTag>
	{
		public ChooseEditItemsTag (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Tags"), tag => tag.Name)
		{
		}

		protected override IEnumerable<Business.Entities.ItemsTag> GetAll () => Business.Entities.ItemsTag.GetAllFlat (GroupType.All);
	}

	/// <summary>The companies to pick from.</summary>
	public class ChooseEditCompanyRecord : ChooseEntityPick<Business.Entities.CompanyRecord>
	{
		public ChooseEditCompanyRecord (bool pickMode)
			: base (pickMode, string.Empty, Translator.GetString ("Companies"), company => company.Name)
		{
		}

		protected override IEnumerable<Business.Entities.CompanyRecord> GetAll () => Business.Entities.CompanyRecord.GetAll ();
	}

	/// <summary>The users to pick from.</summary>
	public class ChooseEditUser : ChooseEntityPick<Business.Entities.User>
	{
		/// <summary>Raised before a user in use is deleted: a handler may delete it its own way and
		/// mark it handled. This list deletes no user, so it does not raise it.</summary>
		public static event EventHandler<EntityActionEventArgs<Business.Entities.User>> DeletingInUse;

		public ChooseEditUser (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Users"), user => user.Name)
		{
		}

		/// <summary>The list with the user given selected when it opens.</summary>
		public ChooseEditUser (bool pickMode, long? selectedUserId) : this (pickMode, string.Empty)
		{
			selectedId = selectedUserId;
			ReinitializeGrid (true, null);
		}

		protected override IEnumerable<Business.Entities.User> GetAll () => Business.Entities.User.GetAll ();

		protected override bool HasEditor => true;

		protected override long? EditEntity (Business.Entities.User user)
		{
			using (var dlg = new EditNewUser (user))
				return dlg.Run () == Gtk.ResponseType.Ok ? dlg.Entity.Id : (long?) null;
		}
	}

	/// <summary>The payment types to pick from, the one given selected when the list opens.</summary>
	public class ChooseEditPaymentType : ChooseEntityPick<Business.Entities.PaymentType>
	{
		public ChooseEditPaymentType (bool pickMode, long? selectedPaymentTypeId)
			: base (pickMode, string.Empty, Translator.GetString ("Payment types"), type => type.Name)
		{
			selectedId = selectedPaymentTypeId;
			ReinitializeGrid (true, null);
		}

		protected override IEnumerable<Business.Entities.PaymentType> GetAll () => Business.Entities.PaymentType.GetAll ();
	}

	/// <summary>The partners to pick from.</summary>
	public class ChooseEditPartner : ChooseEntityPick<Business.Entities.Partner>
	{
		/// <summary>Raised before a partner in use is deleted: a handler may delete it its own way and
		/// mark it handled. This list deletes no partner, so it does not raise it.</summary>
		public static event EventHandler<EntityActionEventArgs<Business.Entities.Partner>> DeletingInUse;

		public ChooseEditPartner (bool pickMode, string filter)
			: base (pickMode, filter, Translator.GetString ("Partners"), partner => partner.Name)
		{
		}

		/// <summary>The list with the partner given selected when it opens.</summary>
		public ChooseEditPartner (bool pickMode, long? selectedPartnerId) : this (pickMode, string.Empty)
		{
			selectedId = selectedPartnerId;
			ReinitializeGrid (true, null);
		}

		protected override IEnumerable<Business.Entities.Partner> GetAll () => Business.Entities.Partner.GetAll ();

		protected override void InitializeForm ()
		{
			newAllowed = editAllowed = true;
			base.InitializeForm ();
			btnNew.Visible = btnEdit.Visible = true;
		}

		protected override void btnNew_Clicked (object o, EventArgs args)
		{
			selectedId = null;
			using (var dlg = new EditNewPartner (null, null, GroupType.All, true)) {
				if (dlg.Run () != Gtk.ResponseType.Ok)
					return;
				selectedId = dlg.GetPartner ().Id;
			}
			OnEntitiesChanged ();
		}

		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
			int index = grid.FocusedRow;
			if (index < 0)
				return;
			selectedId = entities[index].Id;
			using (var dlg = new EditNewPartner (entities[index], null, GroupType.All, true))
				if (dlg.Run () != Gtk.ResponseType.Ok)
					return;
			OnEntitiesChanged ();
		}
	}
}
