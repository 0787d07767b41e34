using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The devices (Edit > Devices): new, edit and delete through EditNewDevice, gated by the
	/// restrictions of mnuEditDevices; in pick mode OK answers with the chosen device. A change
	/// disconnects the device manager's devices, which connect again with the new settings when
	/// one is next used.
	/// </summary>
	public class ChooseEditDevice : ChooseEdit<Device, EmptyGroup>
	{
		public override string [] SelectedEntitiesText => SelectedItems.Select (d => d.Name).ToArray ();

		public override string KeyForKeyboardBingdings => "editDevices";

		public ChooseEditDevice () : this (false, null)
		{
		}

		public ChooseEditDevice (bool pickMode, long? selectedId)
		{
			this.pickMode = pickMode;
			this.selectedId = selectedId;
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			dlgChooseEdit.Icon = FormHelper.LoadImage ("Icons.CompanyRecord16.png").Pixbuf;
			newAllowed = BusinessDomain.RestrictionTree.HasAccess ("mnuEditDevicesbtnNew");
			editAllowed = BusinessDomain.RestrictionTree.HasAccess ("mnuEditDevicesbtnEdit");
			deleteAllowed = BusinessDomain.RestrictionTree.HasAccess ("mnuEditDevicesbtnDelete");
			btnGroups.Visible = false;
			btnImport.Visible = false;
			btnExport.Visible = false;
			dlgChooseEdit.HeightRequest = 440;
			dlgChooseEdit.WidthRequest = 610;
			InitializeFormStrings ();
			InitializeGrid ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChooseEdit.Title = Translator.GetString ("Devices");
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();
			var columnController = new ColumnController ();
			columnController.Add (new Column (Translator.GetString ("Name"), "Name", 0.3, "Name") { MinWidth = 70 });
			columnController.Add (new Column (Translator.GetString ("Model"), "Model", 0.3, "Model") { MinWidth = 70 });
			grid.ColumnController = columnController;
			btnGroups_Toggled (null, null);
		}

		protected override void GetAllEntities ()
		{
			entities = new BindingListModel<Device> (Device.GetAll ());
			entities.FilterProperties.Add ("Name");
			entities.FilterProperties.Add ("Model");
		}

		protected override void btnNew_Clicked (object o, EventArgs args)
		{
			Edit (null);
		}

		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
			if (grid.FocusedRow >= 0)
				Edit (entities [grid.FocusedRow]);
		}

		void Edit (Device device)
		{
			using (var dialog = new EditNewDevice (device)) {
				if (dialog.Run () != ResponseType.Ok)
					return;
				selectedId = dialog.GetDevice ().CommitChanges ().Id;
			}
			DevicesChanged ();
			OnEntitiesChanged ();
		}

		protected override bool DeleteEntity (Device entity)
		{
			Device.Delete (entity.Id);
			DevicesChanged ();
			return true;
		}

		/// <summary>The devices connect again with their new settings; a fiscal printer is in use while an enabled device prints the cash receipts.</summary>
		static void DevicesChanged ()
		{
			BusinessDomain.DeviceManager.DisconnectDevices ();
			BusinessDomain.AppConfiguration.FiscalPrinterEnabled = BusinessDomain.AppConfiguration.CashReceiptPrinterEnabled;
			BusinessDomain.AppConfiguration.SaveSetting (() => BusinessDomain.AppConfiguration.FiscalPrinterEnabled);
		}

		protected override bool AskDeleteSingleEntity (Device entity)
		{
			using (var message = new MessageOkCancel (Translator.GetString ("Delete device"), "Icons.CompanyRecord16.png",
				string.Format (Translator.GetString ("Do you want to delete device \"{0}\"?"), entity.Name), "Icons.Delete32.png"))
				return message.Run () == ResponseType.Ok;
		}

		protected override bool AskDeleteMultipleEntities (int count)
		{
			using (var message = new MessageOkCancel (Translator.GetString ("Delete devices"), "Icons.CompanyRecord16.png",
				string.Format (Translator.GetString ("Do you want to delete the selected {0} devices?"), count), "Icons.Delete32.png"))
				return message.Run () == ResponseType.Ok;
		}
	}
}
