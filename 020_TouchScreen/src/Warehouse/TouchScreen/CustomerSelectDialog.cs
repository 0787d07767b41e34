/*
 * Shows a touch-sized dialog listing customer entities, each paired with its partner, so the user
 * can pick one. InitializeForm loads the Glade layout and then builds the grid. The grid keeps
 * only "CS" entities whose partner is found and whose Id is not in the excluded list, sorted by
 * Code. Each button answers with its own response type: Ok, Cancel, or Reject for the Other
 * button. After Ok, callers read the choice through GetSelectedPartner.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;
using Object = System.Object;

namespace Warehouse.TouchScreen
{
	internal sealed class CustomerSelectDialog : DialogBase, ITouchFriendlyCustomizable
	{
		/// <summary>
		/// Read by InitializeGrid during Initialize, so it must be assigned before that call; a
		/// null array would make the Contains check throw.
		/// </summary>
		private readonly Int64[] excludedPartnerIds;
		private ListView listView;
		private PangoStyle cellStyle;

		[Glade.Widget]
		private Dialog dlgChooseCustomer;
		[Glade.Widget]
		private Button btnOther;
		[Glade.Widget]
		private Button btnOK;
		[Glade.Widget]
		private Button btnCancel;
		[Glade.Widget]
		private Alignment algGrid;

		#region BaseDialog

		public CustomerSelectDialog(Int64[] Ids)
		{
			this.excludedPartnerIds = Ids;
			// Initialize leads into InitializeForm, which reads excludedPartnerIds set just above.
			this.Initialize();
		}

		public override Dialog DialogControl
		{
			get { return this.dlgChooseCustomer; }
		}

		public override String HelpFile
		{
			get { return "Help/!ChooseCustomerWindow.htm"; }
		}

		public Partner GetSelectedPartner()
		{
			// FocusedRow is negative when no row has focus, for example with an empty list, so
			// callers must handle a null result.
			if (listView.FocusedRow >= 0)
			{
				return ((OrderRow) listView.Model[listView.FocusedRow]).GetPartner();
			}
			return null;
		}

		protected override void InitializeForm()
		{
			// The Glade load binds the [Glade.Widget] fields, so it must come before any widget
			// below is used.
			ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen.dialogs.fu.glade", "dlgChooseCustomer");
			this.dlgChooseCustomer.Icon = FormHelper.LoadImage("Warehouse.TouchScreen.delivery.png").Pixbuf;

			this.btnOther.SetChildImage(FormHelper.LoadImage("Warehouse.TouchScreen.down_unknown.png"));
			this.btnOK.SetChildImage(FormHelper.LoadImage("Warehouse.TouchScreen.yes_2.png"));
			this.btnCancel.SetChildImage(FormHelper.LoadImage("Warehouse.TouchScreen.no_2.png"));

			dlgChooseCustomer.HeightRequest = 480;
			dlgChooseCustomer.WidthRequest = 640;
			base.InitializeForm();
			this.InitializeFormStrings();

			InitializeGrid();

			this.dlgChooseCustomer.Shown += OnDialogShown;
			// The Other button is hidden unless the restriction tree grants the merge form, but
			// its Clicked handler is still attached.
			btnOther.Visible = BusinessDomain.RestrictionTree.HasAccess("dialog.catalog.CustomerMergeForm");
			btnOther.Clicked += OnOtherClicked;
			btnOK.Clicked += OnOkClicked;
			btnCancel.Clicked += OnCancelClicked;
		}

		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			this.dlgChooseCustomer.Title = Translator.GetString("ChooseCustomerWindow.Caption");
			this.btnOther.SetChildLabelText(Translator.GetString("ButtonLabel.Other"));
			this.btnOK.SetChildLabelText(Translator.GetString("ButtonLabel.OK"));
			this.btnCancel.SetChildLabelText(Translator.GetString("ButtonLabel.Cancel"));
		}

		#endregion

		private void InitializeGrid()
		{
			listView = new ListView
			{
				Name = "TreeviewCustomer"
			};

			ScrolledWindow ScrolledWindow=new ScrolledWindow();
			ScrolledWindow.HscrollbarPolicy = PolicyType.Automatic;
			ScrolledWindow.VscrollbarPolicy = PolicyType.Automatic;

			ScrolledWindow.Add(listView);
			listView.Show();

			this.algGrid.Add(ScrolledWindow);
			ScrolledWindow.Show();
			var ColumnController = new Warehouse.Component.ListView.ColumnController();
			Component.ListView.Column Column;
			ColumnController.Add(Column = new Component.ListView.Column(Translator.GetString("ColumnHeader.Code"), "Code", 0.2, "Double") { MinWidth = 70, SortDirection = SortDirection.Ascending });
			ColumnController.Add(new Warehouse.Component.ListView.Column(Translator.GetString("ColumnHeader.EntityCaption"), "fullName", 0.4) { MinWidth = 120 });
			listView.ColumnController = ColumnController;
			listView.AllowSelect = true;
			listView.AllowMultipleSelect = false;
			listView.CellsFucusable = false;
			listView.RulesHint = true;
			listView.SortColumnsHint = true;
			listView.RowActivated += OnRowActivated;
			listView.RowHeightProvider = GetRowHeight;
			listView.HeaderHeightProvider = GetRowHeight;
			listView.CellStyleProvider = OnCellStyleQuery;
			listView.HeaderStyleProvider = OnCellStyleQuery;
			// One shared style object serves both cells and headers through OnCellStyleQuery.
			cellStyle = new PangoStyle { Size = PangoStyle.TextSize.Large, Bold = true };
			var Items = new List<OrderRow>();
			// A partner that cannot be found, or whose Id is excluded, is skipped. With excluded
			// ids {5}, an entity whose partner has Id 5 never appears.
			foreach (var Entity in Entity.Get(true).Where(A => A.Type == "CS"))
			{
				var Customer = EntityLookup.FindPartner(Entity.EntityId);
				if (Customer != null && !excludedPartnerIds.Contains(Customer.Id))
				{
					Items.Add(new OrderRow(Customer, Entity));
				}
			}
			var Model = new BindingListModel<OrderRow>(Items.ToArray(), true);
			// The model is sorted once here using the Code column's property and its Ascending
			// direction, so the list opens in code order.
			Model.Sort(Column.ListCell.PropertyName, Column.SortDirection);
			listView.Model = Model;
		}

		private void OnDialogShown(Object A, EventArgs B)
		{
			listView.GrabFocus();
			// Focusing and selecting row 0 is skipped when no customers remain, which leaves
			// GetSelectedPartner returning null.
			if (listView.Model.Count > 0)
			{
				listView.FocusRow(0, true);
				listView.Selection.Select(0);
			}
		}

		private void OnRowActivated(Object sender, Warehouse.Data.RowActivatedArgs e)
		{
			// Activating a row confirms it just as the OK button does.
			OnOkClicked(null, null);
		}

		private static Int32 GetRowHeight(Widget A)
		{
			// A fixed height of 45 is used for both rows and headers to suit touch input.
			return 45;
		}

		private void OnCellStyleQuery(Object sender, CellStyleQueryEventArgs e)
		{
			e.Style = cellStyle;
		}

		protected void OnOtherClicked(Object sender, EventArgs args)
		{
			this.dlgChooseCustomer.Respond(ResponseType.Reject);
		}

		protected void OnOkClicked(Object sender, EventArgs args)
		{
			this.dlgChooseCustomer.Respond(ResponseType.Ok);
		}

		protected void OnCancelClicked(Object sender, EventArgs args)
		{
			this.dlgChooseCustomer.Respond(ResponseType.Cancel);
		}

		public void MakeForTouchFriendly()
		{
			FormHelper.MakeButtonBigger(btnOther);
			FormHelper.MakeButtonBigger(btnOK);
			FormHelper.MakeButtonBigger(btnCancel);
		}
	}
}
