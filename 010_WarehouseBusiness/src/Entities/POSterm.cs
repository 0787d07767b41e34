/*
 * Describes one POS terminal record, with columns mapped by DbColumn and the usual save, delete
 * and lookup calls delegated to BusinessDomain.DataAccessProvider. SpIdProekt loads the Kassa
 * records named by IdFkassa and IdnFkassa. It joins the leading nonzero bytes of their Proekts
 * arrays into one comma-separated string, using Conmbstr for each array.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary> Список всех POS-терминалов
	/// </summary>
	public class POSterm
	{
		#region Переменные и свойства


		private int id = -1;
		[DbColumn(DataField.POStermId)]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		private string idpos = String.Empty;
		[DbColumn(DataField.POStermCode, 255 )]
		public string IdPOS
		{
			get { return idpos; }
			set { idpos = value; }
		}

		private string name = String.Empty;
		[DbColumn(DataField.POStermName, 255 )]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private int idfkassa = -1;
		[DbColumn(DataField.POStermIdfKassa)]
		public int IdFkassa
		{
			get { return idfkassa; }
			set { idfkassa = value; }
		}

		private int idnfkassa = -1;
		[DbColumn(DataField.POStermIdnFkassa)]
		public int IdnFkassa
		{
			get { return idnfkassa; }
			set { idnfkassa = value; }
		}

		/// <summary>
		/// Defaults to 400 zero bytes; no method in this class reads or writes it.
		/// </summary>
		private byte[] tabreviz = new byte[400];
		[DbColumn( DataField.POStermtabreviz )]
		public byte[] TabReviz 
		{
			get { return tabreviz; }
			set { tabreviz = value; }
		}

		#endregion

		#region Значения по умолчанию

		public static int DefaultPOStermId { get { return 1; } }

		#endregion
		/// <summary>
		/// Builds the list from the kassa at idfkassa first, then from the one at idnfkassa. An id
		/// that is not positive, or a lookup that returns null, adds nothing. For example, Proekts
		/// {3,7,0,...} and {5,0,...} give "3,7," plus "5,", and the result is trimmed to "3,7,5".
		/// Duplicates are kept, so two arrays both starting with 3 yield "3,3".
		/// </summary>
		public string SpIdProekt()
		{
			string s="";
			if (idfkassa > 0)
			{
				Kassa k=Kassa.GetById(idfkassa);
				if(k!=null)
				{
					byte[] maspr=k.Proekts;
					s = Conmbstr(maspr);
				}
			}
			if (idnfkassa > 0)
			{
				Kassa k = Kassa.GetById(idnfkassa);
				if (k != null)
				{
					byte[] maspr = k.Proekts;
					s += Conmbstr(maspr);
				}
			}

			// When neither kassa contributes, s is empty and is returned as is, since cutting one
			// character from an empty string would throw.
			if (s.Length == 0)
				return s;

			// Each value from Conmbstr ends with a comma, so the last character here is always a
			// trailing comma and is dropped.
			return s.Substring(0, s.Length - 1);
		}
		/// <summary>
		/// Appends each byte's decimal text followed by a comma, stopping at the first zero.
		/// {12,0,4} gives "12,", and an array that starts with 0 gives an empty string.
		/// </summary>
		private string Conmbstr(byte []maspr)
		{
			string st="";
			for (int i=0;i<maspr.Length;i++)
			{
				if(maspr[i]==0)break;
				st=st+maspr[i].ToString()+",";
			}
			return st;
		}
		/// <summary>
		/// Сохраняет изменения в базе данных
		/// </summary>
		/// <returns>Возвращает измененную форму</returns>
		public POSterm CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdatePOSterm(this);

			return this;
		}

		/// <summary>
		/// Проверяет объект на наличие зависимых от него данных
		/// </summary>
		/// <param name="POStermId">Идентификатор удаляемого объекта</param>
		/// <returns></returns>
		public static DeletePermission RequestDelete(int POStermId)
		{
			return BusinessDomain.DataAccessProvider.CanDeletePOSterm(POStermId);
		}

		/// <summary>
		/// Удаляет объект из базы данных
		/// </summary>
		/// <param name="POStermId">Идентификатов удаляемого объекта</param>
		public static void Delete(int POStermId)
		{
			BusinessDomain.DataAccessProvider.DeletePOSterm(POStermId);
		}

		public static LazyListModel<POSterm> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllPOSterm<POSterm>();
		}

		public static POSterm GetById(int POStermId)
		{
			return BusinessDomain.DataAccessProvider.GetPOStermById<POSterm>(POStermId);
		}

		public static POSterm GetByCode(string POStermCode)
		{
			return BusinessDomain.DataAccessProvider.GetPOStermByCode<POSterm>(POStermCode);
		}

		public static POSterm GetByName(string POStermName)
		{
			return BusinessDomain.DataAccessProvider.GetPOStermByName<POSterm>(POStermName);
		}
	}
}
