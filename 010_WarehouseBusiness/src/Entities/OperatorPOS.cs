/*
 * Holds one operator record, mapped to DataField columns by DbColumn: a name, a password string
 * and a byte array of rights. It also carries a shared static list of right names. Saving, delete
 * checks, deletion and lookups by id or by name are delegated to
 * BusinessDomain.DataAccessProvider. Unlike the other entities, this class offers no lookup by
 * code.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary> Перечень операторов
	/// </summary>
	public class OperatorPOS
	{
		#region Переменные и свойства

		private int id = -1;
		[DbColumn(DataField.OperPosId)]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		private string name = String.Empty;
		[DbColumn(DataField.OperPosName, 255 )]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string password = String.Empty;
		[DbColumn(DataField.OperPosPassword, 255 )]
		public string Passw
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Defaults to 47 zero bytes, the same count as the names in lrights. The two are sized
		/// separately, so adding a name to lrights does not grow this array.
		/// </summary>
		private byte[] rights = new byte[47];
		[DbColumn(DataField.OperPosRights)]
		public byte[] Rights
		{
			get { return rights; }
			set { rights = value; }
		}
		
		/// <summary>
		/// Lrights exposes these 47 names in exactly the order written here. Any code that pairs a
		/// name with a position in Rights depends on that order, so inserting a name in the middle
		/// shifts every later one.
		/// </summary>
		private static string[] lrights={"ApplicationEnter",
										 "ApplicationQuit",
										 "Admin",
										 "AdminSettings",
										 "AdminService",
										 "AdminCheck",
										 "AdminLog",
										 "AdminReports",
										 "Discount",
										 "DeleteGood",
										 "DiscountCheck",
										 "DiscountGood",
										 "DiscountSearchClient",
										 "DiscountManualSelectClient",
										 "OpenBusinessDay",
										 "CloseBusinessDay",
										 "ShowCheckInfo",
										 "ShowClientInfo",
										 "FreePrice",
										 "Functions",
										 "PayCheck",
										 "CancelPayCheck",
										 "DeletePayCheck",
										 "CashMovings",
										 "ClearDiscount",
										 "UpdateFirmware",
										 "RestoreFirmware",
										 "OverSyncDb",
										 "CancelLink",
										 "ReturnCheck",
										 "CustomReturnCheck",
										 "PayCheckWithAbsentGoods",
										 "FakeFrPayCheck",
										 "IncomingOrder",
										 "RequestRest",
										 "ChangeMenu",
										 "LoadAllOrders",
										 "UserCheck",
										 "UnlockOrder",
										 "CloseOrder",
										 "ChangeServiceUser",
										 "MoveOrder",
										 "SplitOrder",
										 "ChangeService",
										 "AllowAllGroups",
										 "DeleteGoodFromPrintedOrder",
										 "PrintReorder"};

		/// <summary>
		/// Returns the shared static array itself rather than a copy, so changing one of its
		/// elements changes it for every later caller.
		/// </summary>
		public static string[] Lrights { get { return lrights; } }

		private int deleted = 0;
		[DbColumn(DataField.OperPosDeleted)]
		public int Deleted
		{
			get { return deleted; }
			set { deleted = value; }
		}

		private int nomrev;
		[DbColumn(DataField.OperPosNomrev)]
		public int Nomrev
		{
			get { return nomrev; }
			set { nomrev = value; }
		}

		#endregion

		#region Значения по умолчанию

		/// <summary>
		/// Always returns 1; nothing in this class uses it.
		/// </summary>
		public static int DefaultOperPosId { get { return 1; } }

		#endregion

		/// <summary>
		/// Сохраняет изменения в базе данных
		/// </summary>
		/// <returns>Возвращает измененную форму</returns>
		public OperatorPOS CommitChanges()
		{
			// Passes this instance to AddUpdateOperPos and returns the same object.
			BusinessDomain.DataAccessProvider.AddUpdateOperPos(this);

			return this;
		}

		/// <summary>
		/// Проверяет объект на наличие зависимых от него данных
		/// </summary>
		/// <param name="OperPosId">Идентификатор удаляемого объекта</param>
		/// <returns></returns>
		public static DeletePermission RequestDelete(int OperPosId)
		{
			// Delete does not call this check, so it must be requested separately before deleting.
			return BusinessDomain.DataAccessProvider.CanDeleteOperPos(OperPosId);
		}

		/// <summary>
		/// Удаляет объект из базы данных
		/// </summary>
		/// <param name="OperPosId">Идентификатов удаляемого объекта</param>
		public static void Delete(int OperPosId)
		{
			BusinessDomain.DataAccessProvider.DeleteOperPos(OperPosId);
		}

		public static LazyListModel<OperatorPOS> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllOperPos<OperatorPOS>();
		}

		public static OperatorPOS GetById(int OperPosId)
		{
			return BusinessDomain.DataAccessProvider.GetOperPosById<OperatorPOS>(OperPosId);
		}

		public static OperatorPOS GetByName(string OperPosName)
		{
			return BusinessDomain.DataAccessProvider.GetOperPosByName<OperatorPOS>(OperPosName);
		}
	}
}
