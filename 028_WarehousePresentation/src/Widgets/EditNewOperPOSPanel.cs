/*
 * Edits one POS operator in a Glade notebook that holds name and password entries and a two-column
 * list of access rights with checkboxes. On construction the panel loads the layout and fills the
 * entries from the operator, or creates a new one. It then turns the operator's Rights bytes into
 * one checkbox row per label. Toggling a row flips its stored flag. GetOperatorPOS copies the
 * entries and all 47 flags back into the same operator object. Validate rejects an empty name or
 * one already used by another operator.
 */
using System;
using Gtk;
using Glade;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation.Widgets
{
	public class EditNewOperPOSPanel : Alignment
	{
		[Widget] Notebook nbkRoot;
		[Widget] Label lblBasicInfoTab, lblAditionalInfoTab;
		[Widget] Label lblpassw;
		[Widget] Label lblname;
		[Widget] Entry entpassw;
		[Widget] Entry entname;
		[Widget] TreeView treeview;
		
		private OperatorPOS operatorPOS;
		/// <summary>
		/// Rights bytes read from the operator, one per rights label. The empty array is replaced
		/// in InitializeEntries.
		/// </summary>
		private byte[] lbrights = new byte[0];
		Gtk.ListStore rightsListStore;
		/// <summary>
		/// Holds 47 right identifiers, as many as the display labels in loprights and the size of
		/// the array GetOperatorPOS builds.
		/// </summary>
		public static string[] lrights = new string[] {"ApplicationEnter", "ApplicationQuit",
			"Admin", "AdminSettings", "AdminService", "AdminCheck", "AdminLog", "AdminReports", "Discount", 				
			"DeleteGood", "DiscountCheck","DiscountGood", "DiscountSearchClient", "DiscountManualSelectClient",
			"OpenBusinessDay","CloseBusinessDay", "ShowCheckInfo", "ShowClientInfo", "FreePrice", "Functions", 
			"PayCheck", "CancelPayCheck", "DeletePayCheck", "CashMovings", "ClearDiscount", 
			"UpdateFirmware", "RestoreFirmware", "OverSyncDb", "CancelLink",
			"ReturnCheck", "CustomReturnCheck", "PayCheckWithAbsentGoods", "FakeFrPayCheck" , "IncomingOrder", "RequestRest",
			"ChangeMenu", "LoadAllOrders", "UserCheck", "UnlockOrder", "CloseOrder", "ChangeServiceUser",
			"MoveOrder", "SplitOrder", "ChangeService", "AllowAllGroups", "DeleteGoodFromPrintedOrder", "PrintReorder"};
		
		/// <summary>
		/// Labels shown in the rights list. The row index of each label is the index of its byte in
		/// Rights.
		/// </summary>
		private static string[] loprights = new string[] {"право на вход в приложение", "право на выход из приложения",
			"право доступа к окну 'Админ'", "право доступа к настройкам", "право доступа к окну 'Сервис'",
			"право доступа к меню 'Чек'", "право просматривать лог","право доступа к окну 'Отчеты'", "право доступа к окну 'Скидка'",						
			"право на удаление товара", "право на установление ручной скидки на чек", "право на установление ручной скидки на товар",
			"право на поиск клиента (в окне 'Скидка')", "право на выбор клиента из списка (в окне 'Скидка')",
			"право открыть смену", "право закрыть смену", "право просматривать информацию о текущем чеке",
			"право просматривать информацию о клиенте", "право ручное изменение цены", "право доступа к меню 'Функции'",
			"право на оплату чека", "право на отмену оплаты чека", "право на удаление формы оплаты (при оплате чека)",
			"право делать внесения/изъятия", "право на удаления установленной скидки",
			"право на обновление ПО", "право на восстановление ПО", "право на полную загрузку БД",
			"право на прерывание сеанса связи с сервером", "право на создание возвратного чека",
			"право на создание произвольного возвратного чека", "право на оплату чека с товарами, которых нет на складе",
			"право на оплату фискальных товаров без печати чека", "право делать приход", "право запрашивать остатки",
			"право изменить вид меню", "право работать со счетами, которые обслуживаются другими операторами",
			"право печатать счет", "право разблокировать счет", "право закрыть счет", "право назначить оффицианта",
			"право переносить счет", "право разделять счет", "право изменить обслуживание", "право видеть все группы меню",
			"право удалить товар из счета, по которому был напечатан заказ", "право напечатать повторный заказ"};
		
		/// <summary>
		/// The Alignment is centered at 0.5, 0.5 with scale 1, 1, so the notebook fills the space
		/// it is given.
		/// </summary>
		public EditNewOperPOSPanel(OperatorPOS operatorPOS) : base(0.5f, 0.5f, 1, 1)
		{
			this.operatorPOS = operatorPOS;
			InitializeForm();
		}

		private void InitializeForm()
		{
			Glade.XML gxml = FormHelper.LoadGladeXML("Widgets.EditNewOperPOSPanel.glade", "nbkRoot");			
			// Autoconnect fills the [Widget] fields by name, so it must run before any method
			// below touches them.
			gxml.Autoconnect(this);
			this.Add(nbkRoot);
			
			InitializeFormStrings();
			// Entries run before the tree, because the tree reads lbrights, which
			// InitializeEntries takes from the operator.
			InitializeEntries();
			InitializeTree();
		}
		
		private void InitializeFormStrings()
		{
			lblBasicInfoTab.SetLabelText(Translator.GetString("General information"));
			lblAditionalInfoTab.SetLabelText(Translator.GetString("Additional information"));
			lblpassw.SetLabelText(Translator.GetString("Password:"));
			lblname.SetLabelText(Translator.GetString("Name:"));
		}
		
		protected virtual void InitializeEntries()
		{
			if (operatorPOS==null)
			{
				// A new operator object is created here, so GetOperatorPOS always has an instance
				// to fill, even in a New dialog.
				operatorPOS = new OperatorPOS();
			}
			else
			{
				entpassw.Text = operatorPOS.Passw;
				entname.Text = operatorPOS.Name;
			}				
			// The tree indexes this array up to position 46, so Rights must hold at least 47
			// bytes.
			lbrights = operatorPOS.Rights;
		}
		
		private void InitializeTree()
		{
			Gtk.TreeViewColumn nameRightsColumn = new Gtk.TreeViewColumn ();
			nameRightsColumn.Title = Translator.GetString("Name rights");
			Gtk.CellRendererText nameRightsRendererText = new Gtk.CellRendererText ();
			nameRightsColumn.PackStart (nameRightsRendererText, true);
			Gtk.TreeViewColumn choiceColumn = new Gtk.TreeViewColumn ();
			choiceColumn.Title = Translator.GetString("Choice");
			Gtk.CellRendererToggle choiceCellRendererCheck = new Gtk.CellRendererToggle ();
			choiceCellRendererCheck.Activatable = true;
			choiceColumn.PackStart (choiceCellRendererCheck, true);
			
			treeview.AppendColumn (nameRightsColumn);
			treeview.AppendColumn (choiceColumn);
			nameRightsColumn.AddAttribute (nameRightsRendererText,"text",0);
			// Column 0 of the store feeds the label text and column 1 the checkbox state.
			choiceColumn.AddAttribute (choiceCellRendererCheck,"active",1);
			choiceCellRendererCheck.Toggled += CheckCellRend_Toggled; 
			
			rightsListStore = new Gtk.ListStore (typeof (string), typeof (bool));
			treeview.Model = rightsListStore;
			
			for (int i = 0; i < loprights.Length; i++)
			{
				bool b = false;
				// Any non-zero byte shows as checked. For example, Rights values 0, 2, 1 give
				// unchecked, checked, checked.
				if (lbrights[i] > 0) b = true;
				rightsListStore.AppendValues (loprights[i], b);
			}
		}
		
		private void CheckCellRend_Toggled (object o, Gtk.ToggledArgs args)
		{
			Gtk.TreeIter iter;
			// A CellRendererToggle does not change the model by itself, so the handler finds the
			// row from the event path and writes the inverted bool into column 1.
			rightsListStore.GetIterFromString (out iter, args.Path);
			bool toggle = (bool) rightsListStore.GetValue (iter, 1);
			bool change = !toggle;
			rightsListStore.SetValue (iter, 1, change);
		}

		protected override void OnShown()
		{
			base.OnShown();
			// Focus starts in the password entry when the panel appears.
			entpassw.GrabFocus();
		}
		
		public OperatorPOS GetOperatorPOS()
		{
			// Writes into the operator held by the panel, which for an edit is the instance given
			// to the constructor.
			operatorPOS.Passw = entpassw.Text;
			operatorPOS.Name = entname.Text;
			
			// A fresh array replaces the old Rights, so each right is stored as 0 or 1. The store
			// holds one row per label, 47 in all.
			byte[] lbr = new byte[47];
			Gtk.TreeIter iter;
			bool iterat = rightsListStore.GetIterFirst (out iter);
			int i = 0;
			
			while (iterat != false)
			{
				bool choise = (bool) rightsListStore.GetValue (iter, 1);
				// Rows are read in order, so row i sets byte i. With only the first and third rows
				// checked, lbr begins 1, 0, 1 and the rest stay 0.
				if (choise == true) lbr[i] = 1;
				iterat = rightsListStore.IterNext (ref iter);
				i++;
			}
			
			operatorPOS.Rights = lbr;
			
			return operatorPOS;
		}
		
		public bool Validate()
		{
			//проверка на пустое имя
			string n = entname.Text.Trim();
			if (n.Length==0)
			{
				 MessageError.ShowDialog(Translator.GetString("Operator name cannot be empty !"),
			            ErrorSeverity.Error, null);
				return false;
			}			
			OperatorPOS existedOper = OperatorPOS.GetByName(n);
			// A match with the same Id is the operator being edited, so keeping its own name
			// passes. A match with another Id fails.
			if (existedOper != null && existedOper.Id != operatorPOS.Id)
			{
				MessageError.ShowDialog(Translator.GetString("Operator with this name already exists !"),
			            ErrorSeverity.Error, null);
				entname.GrabFocus();
				return false;
			}
			return true;
		}		
	}
}
