/*
 * Holds one client card record as a set of properties, each tagged with a DbColumn attribute
 * naming its DataField. Every save, delete check, deletion and lookup is forwarded to
 * BusinessDomain.DataAccessProvider. Instance methods pass the object itself to the provider and
 * return it. Static methods take an id, code or name and return whatever the provider returns. No
 * method here checks or changes field values, so any validation has to happen outside this class.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary> Данные карточки клиента
	/// </summary>
	public class InfKart
	{
		#region Переменные и свойства

		/// <summary>
		/// Starts at -1, so a freshly constructed card has a negative Id until one is set.
		/// </summary>
		private int id = -1;
		[DbColumn(DataField.InfkartId)]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		private string codkart = String.Empty;
		[DbColumn(DataField.InfkartCode, 255 )]
		public string CodKart
		{
			get { return codkart; }
			set { codkart = value; }
		}

		private string name = String.Empty;
		[DbColumn(DataField.InfkartName, 255 )]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private int idvlad = -1;
		[DbColumn(DataField.InfkartIdowner)]
		public int IdVlad
		{
			get { return idvlad; }
			set { idvlad = value; }
		}

		/// <summary>
		/// Unlike the other string fields, adh has no initializer, so PartnerName is null on a new
		/// card rather than an empty string.
		/// </summary>
		private string adh;
		[DbColumn(DataField.InfkartPartnerName)]
		public string PartnerName
		{
			get { return adh; }
			set { adh = value; }
		}

		private byte tipk = 0;
		[DbColumn(DataField.InfkartTipkart)]
		public byte Tipk
		{
			get { return tipk; }
			set { tipk = value; }
		}

		private int skid = 0;
		[DbColumn(DataField.InfkartDiscountsum)]
		public int Skid
		{
			get { return skid; }
			set { skid = value; }
		}

		private int sumpokup = 0;
		[DbColumn(DataField.InfkartSumPokup)]
		public int SumPokup
		{
			get { return sumpokup; }
			set { sumpokup = value; }
		}

		/// <summary>
		/// BusinessDomain.Today is read when each instance is constructed, so BegDate and EndDate
		/// both start equal to that day until set.
		/// </summary>
		private DateTime begdate = BusinessDomain.Today;
		[DbColumn(DataField.InfkartPeriodStart)]
		public DateTime BegDate
		{
			get { return begdate; }
			set { begdate = value; }
		}

		private DateTime enddate = BusinessDomain.Today;
		[DbColumn(DataField.InfkartPeriodEnd)]
		public DateTime EndDate
		{
			get { return enddate; }
			set { enddate = value; }
		}
		private byte active = 0;
		[DbColumn(DataField.InfkartActive)]
		public byte Active
		{
			get { return active; }
			set { active = value; }
		}

		private int bonus = 0;
		[DbColumn(DataField.InfkartBonus)]
		public int Bonus
		{
			get { return bonus; }
			set { bonus = value; }
		}

		private string koment = string.Empty;
		[DbColumn(DataField.InfkartTitle)]
		public string Koment
		{
			get { return koment; }
			set { koment = value; }
		}

		private string textincheck = string.Empty;
		[DbColumn(DataField.InfkartTextincheck)]
		public string TextInCheck
		{
			get { return textincheck; }
			set { textincheck=value; }
		}

		private int deleted = 0;
		[DbColumn(DataField.InfkartDeleted)]
		public int Deleted
		{
			get { return deleted; }
			set { deleted = value; }
		}

		private int nomrev;
		[DbColumn(DataField.InfkartNomrev)]
		public int Nomrev
		{
			get { return nomrev; }
			set { nomrev = value; }
		}

		#endregion

		#region Значения по умолчанию

		/// <summary>
		/// Returns the fixed value 1 on every call; nothing in this class assigns it to Id.
		/// </summary>
		public static int DefaultInfKartId { get { return 1; } }

		#endregion

		/// <summary>
		/// Сохраняет изменения в базе данных
		/// </summary>
		/// <returns>Возвращает измененную форму</returns>
		public InfKart CommitChanges()
		{
			// Passes this instance to AddUpdateInfKart and returns the same object, so a caller
			// can chain another call onto the result.
			BusinessDomain.DataAccessProvider.AddUpdateInfKart(this);

			return this;
		}

		/// <summary>
		/// Сохраняет изменения в базе данных
		/// </summary>
		/// <returns>Возвращает измененную форму</returns>
		public InfKart CommitUpdate()
		{
			// Same shape as CommitChanges, but it is routed to the provider's UpdateInfKart
			// instead of AddUpdateInfKart; both return this unchanged.
			BusinessDomain.DataAccessProvider.UpdateInfKart(this);

			return this;
		}

		/// <summary>
		/// Проверяет объект на наличие зависимых от него данных
		/// </summary>
		/// <param name="InfKartId">Идентификатор удаляемого объекта</param>
		/// <returns></returns>
		public static DeletePermission RequestDelete(int InfKartId)
		{
			// Only reports the provider's DeletePermission. Delete does not call this, so a caller
			// that wants the dependency check must request it before deleting.
			return BusinessDomain.DataAccessProvider.CanDeleteInfKart(InfKartId);
		}

		/// <summary>
		/// Удаляет объект из базы данных
		/// </summary>
		/// <param name="InfKartId">Идентификатов удаляемого объекта</param>
		public static void Delete(int InfKartId)
		{
			BusinessDomain.DataAccessProvider.DeleteInfKart(InfKartId);
		}

		public static LazyListModel<InfKart> GetAll()
		{
			// Returns the provider's LazyListModel typed for InfKart; this method adds no
			// filtering of its own.
			return BusinessDomain.DataAccessProvider.GetAllInfKart<InfKart>();
		}

		public static InfKart GetById(int InfKartId)
		{
			// GetById, GetByCode and GetByName each hand their argument straight to the matching
			// provider lookup, typed as InfKart, and return its result as is.
			return BusinessDomain.DataAccessProvider.GetInfKartById<InfKart>(InfKartId);
		}

		public static InfKart GetByCode(string InfKartCode)
		{
			return BusinessDomain.DataAccessProvider.GetInfKartByCode<InfKart>(InfKartCode);
		}

		public static InfKart GetByName(string InfKartName)
		{
			return BusinessDomain.DataAccessProvider.GetInfKartByName<InfKart>(InfKartName);
		}
	}
}
