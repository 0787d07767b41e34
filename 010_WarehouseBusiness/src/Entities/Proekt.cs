/*
 * Represents one proekt record with Id, Code and Name mapped to DataField columns by DbColumn. It
 * delegates saving, the delete check, deletion and lookups by id, code or name to
 * BusinessDomain.DataAccessProvider.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	public class Proekt
	{
		#region Переменные и свойства

		/// <summary>
		/// Starts at -1, so a new instance has a negative Id until one is assigned; Code and Name
		/// start as empty strings rather than null.
		/// </summary>
		private int id = -1;
		[DbColumn(DataField.ProektId)]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		private string code = String.Empty;
		[DbColumn(DataField.ProektCode, 255 )]
		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		private string name = String.Empty;
		[DbColumn(DataField.ProektName, 255 )]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		#endregion

		#region Значения по умолчанию

		public static int DefaultProektId { get { return 1; } }

		#endregion

		/// <summary>
		/// Сохраняет изменения в базе данных
		/// </summary>
		/// <returns>Возвращает измененную форму</returns>
		public Proekt CommitChanges()
		{
			// Passes this instance to AddUpdateProekt and returns the same object for chaining.
			BusinessDomain.DataAccessProvider.AddUpdateProekt(this);

			return this;
		}

		/// <summary>
		/// Проверяет объект на наличие зависимых от него данных
		/// </summary>
		/// <param name="ProektId">Идентификатор удаляемого объекта</param>
		/// <returns></returns>
		public static DeletePermission RequestDelete(int ProektId)
		{
			// Delete does not call this, so the dependency check has to be requested separately
			// before deleting.
			return BusinessDomain.DataAccessProvider.CanDeleteProekt(ProektId);
		}

		/// <summary>
		/// Удаляет объект из базы данных
		/// </summary>
		/// <param name="ProektId">Идентификатов удаляемого объекта</param>
		public static void Delete(int ProektId)
		{
			BusinessDomain.DataAccessProvider.DeleteProekt(ProektId);
		}

		public static LazyListModel<Proekt> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllProekt<Proekt>();
		}

		public static Proekt GetById(int ProektId)
		{
			return BusinessDomain.DataAccessProvider.GetProektById<Proekt>(ProektId);
		}

		public static Proekt GetByCode(string ProektCode)
		{
			return BusinessDomain.DataAccessProvider.GetProektByCode<Proekt>(ProektCode);
		}

		public static Proekt GetByName(string ProektName)
		{
			return BusinessDomain.DataAccessProvider.GetProektByName<Proekt>(ProektName);
		}
	}
}
