/*
 * Holds one department row, mapped to database columns through DbColumn attributes, and passes
 * saving, listing, delete checks and deletion to BusinessDomain.DataAccessProvider.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Hr
{
	// Departamentos de la empresa: agrupación funcional (Talento, Finanzas...), no la
	// ubicación física.
	public class Department
	{
		#region privates
		/// <summary>
		/// Starts at -1, so an instance built in code reports Id -1 until it is assigned or filled
		/// from the database.
		/// </summary>
		private long id = -1;
		#endregion

		#region properties

		[DbColumn(DataField.DepartmentId)]
		public long Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}


		[DbColumn(DataField.DepartmentCode, 50)]
		public string Code { get; set; } = string.Empty;


		[DbColumn(DataField.DepartmentName, 255)]
		public string Name { get; set; } = string.Empty;


		[DbColumn(DataField.DepartmentIsActive)]
		public bool IsActive { get; set; } = true;

		#endregion

		#region methods

		/// <summary>
		/// Hands this instance to the data provider and returns the same instance, so the call can
		/// be chained after setting properties.
		/// </summary>
		public Department CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdateHrDepartment(this);
			return this;
		}

		public static LazyListModel<Department> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllHrDepartments<Department>();
		}


		public static DeletePermission RequestDelete(long id)
		{
			return BusinessDomain.DataAccessProvider.CanDeleteHrDepartment(id);
		}


		/// <summary>
		/// Runs no check of its own; RequestDelete is a separate call that returns the provider's
		/// verdict for the id.
		/// </summary>
		public static void Delete(long id)
		{
			BusinessDomain.DataAccessProvider.DeleteHrDepartment(id);
		}

		#endregion
	}
}
