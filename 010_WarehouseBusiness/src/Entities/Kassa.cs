/*
 * Represents one kassa record whose properties map to DataField columns through DbColumn
 * attributes. Saving, deletion checks, deletion and lookups are all delegated to
 * BusinessDomain.DataAccessProvider. POSterm.SpIdProekt loads kassas by id and reads their Proekts
 * bytes to build a comma-separated list.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	public class Kassa
	{
		#region Переменные и свойства

		private int id = -1;
		[DbColumn(DataField.KassaId)]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		private string code = String.Empty;
		[DbColumn(DataField.KassaCode, 255 )]
		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		private string name = String.Empty;
		[DbColumn(DataField.KassaName, 255 )]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private int idregistr = -1;
		[DbColumn(DataField.KassaIdregistr)]
		public int IdRegistr
		{
			get { return idregistr; }
			set { idregistr = value; }
		}

		private int idsklad = -1;
		[DbColumn(DataField.KassaIdsklad)]
		public int IdSklad
		{
			get { return idsklad; }
			set { idsklad = value; }
		}

		private int summa = 0;
		[DbColumn(DataField.KassaSumma)]
		public int Summa
		{
			get { return summa; }
			set { summa = value; }
		}

		private byte fiscal = 0;
		[DbColumn(DataField.KassaFiscal)]
		public byte Fiscal
		{
			get { return fiscal; }
			set { fiscal = value; }
		}
		/// <summary>
		/// Defaults to 20 zero bytes. POSterm.SpIdProekt reads this array only up to its first zero
		/// byte, so values after a zero are not listed there, and an array with no zero is read in
		/// full.
		/// </summary>
		private byte[] proekts = new byte[20];
		[DbColumn(DataField.KassaProekts)]
		public byte[]  Proekts
		{
			get { return proekts; }
			set { proekts = value; }
		}
		
		#endregion

		#region Значения по умолчанию

		public static int DefaultKassaId { get { return 1; } }

		#endregion

		/// <summary>
		/// Сохраняет изменения в базе данных
		/// </summary>
		/// <returns>Возвращает измененную форму</returns>
		public Kassa CommitChanges()
		{
			// Hands this instance to AddUpdateKassa and returns it, so the result can be chained.
			BusinessDomain.DataAccessProvider.AddUpdateKassa(this);

			return this;
		}

		/// <summary>
		/// Проверяет объект на наличие зависимых от него данных
		/// </summary>
		/// <param name="KassaId">Идентификатор удаляемого объекта</param>
		/// <returns></returns>
		public static DeletePermission RequestDelete(int KassaId)
		{
			// Delete does not consult this check, so callers must ask for it first if they need
			// it.
			return BusinessDomain.DataAccessProvider.CanDeleteKassa(KassaId);
		}

		/// <summary>
		/// Удаляет объект из базы данных
		/// </summary>
		/// <param name="KassaId">Идентификатов удаляемого объекта</param>
		public static void Delete(int KassaId)
		{
			BusinessDomain.DataAccessProvider.DeleteKassa(KassaId);
		}

		public static LazyListModel<Kassa> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllKassa<Kassa>();
		}

		public static Kassa GetById(int KassaId)
		{
			// POSterm.SpIdProekt calls this for both of its kassa ids and skips a kassa when the
			// result is null.
			return BusinessDomain.DataAccessProvider.GetKassaById<Kassa>(KassaId);
		}

		public static Kassa GetByCode(string KassaCode)
		{
			return BusinessDomain.DataAccessProvider.GetKassaByCode<Kassa>(KassaCode);
		}

		public static Kassa GetByName(string KassaName)
		{
			return BusinessDomain.DataAccessProvider.GetKassaByName<Kassa>(KassaName);
		}
	}
}
