/*
 * Holds one employee row with personal, location and employment fields, mapped to database columns
 * through DbColumn attributes. Saving, listing, lookup by id, delete checks and deletion are
 * passed to BusinessDomain.DataAccessProvider. FullName and IsEmployedOn compute their results
 * from the fields already loaded, without any database access.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Hr
{
	// Registro del trabajador: datos personales, de ubicación y de la relación laboral.
	public class Employee
	{
		#region privates
		/// <summary>
		/// Starts at -1, so an instance built in code reports Id -1 until it is assigned or filled
		/// from the database.
		/// </summary>
		private long id = -1;
		#endregion

		#region properties

		[DbColumn(DataField.EmployeeId)]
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


		[DbColumn(DataField.EmployeeCode, 50)]
		public string Code { get; set; } = string.Empty;


		[DbColumn(DataField.FirstName, 255)]
		public string FirstName { get; set; } = string.Empty;


		[DbColumn(DataField.LastName, 255)]
		public string LastName { get; set; } = string.Empty;


		[DbColumn(DataField.IdentityCard, 50)]
		public string? IdentityCard { get; set; }


		[DbColumn(DataField.EmployeeDepartmentId)]
		public long? DepartmentId { get; set; }


		[DbColumn(DataField.EmployeePositionId)]
		public long? PositionId { get; set; }


		[DbColumn(DataField.UserId)]
		public long? UserId { get; set; }


		/// <summary>
		/// HireDate and EndDate bound the span that IsEmployedOn tests, and either may be null to
		/// leave that side open.
		/// </summary>
		[DbColumn(DataField.HireDate)]
		public DateTime? HireDate { get; set; }


		[DbColumn(DataField.EmployeeEndDate)]
		public DateTime? EndDate { get; set; }


		[DbColumn(DataField.Email, 255)]
		public string? Email { get; set; }


		[DbColumn(DataField.Phone, 50)]
		public string? Phone { get; set; }


		[DbColumn(DataField.EmployeeNote, 1000)]
		public string? Note { get; set; }


		[DbColumn(DataField.EmployeeIsActive)]
		public bool IsActive { get; set; } = true;


		[DbColumn(DataField.ShiftId)]
		public long? ShiftId { get; set; }


		[DbColumn(DataField.BirthDate)]
		public DateTime? BirthDate { get; set; }


		[DbColumn(DataField.BirthPlace, 255)]
		public string? BirthPlace { get; set; }


		[DbColumn(DataField.Nationality, 100)]
		public string? Nationality { get; set; }


		[DbColumn(DataField.Gender)]
		public int Gender { get; set; }


		[DbColumn(DataField.CivilStatus)]
		public int CivilStatus { get; set; }


		[DbColumn(DataField.Address, 255)]
		public string? Address { get; set; }


		[DbColumn(DataField.Province, 100)]
		public string? Province { get; set; }


		[DbColumn(DataField.Municipality, 100)]
		public string? Municipality { get; set; }


		[DbColumn(DataField.EmployeeOccupationalCategory)]
		public int OccupationalCategory { get; set; }


		[DbColumn(DataField.WorkSchedule)]
		public int WorkSchedule { get; set; }


		[DbColumn(DataField.ReportsToId)]
		public long? ReportsToId { get; set; }


		[DbColumn(DataField.LocationId)]
		public long? LocationId { get; set; }


		[DbColumn(DataField.TerminationType)]
		public int TerminationType { get; set; }


		[DbColumn(DataField.TerminationReason, 255)]
		public string? TerminationReason { get; set; }


		[DbColumn(DataField.TerminationDocument, 100)]
		public string? TerminationDocument { get; set; }

		#endregion

		#region convenience

		public string FullName
		{
			get
			{
				// Join followed by Trim drops the stray space when one part is empty: "Ana" and ""
				// join to "Ana " and trim to "Ana", and two empty parts give an empty string.
				return string.Join(" ", new[] { FirstName, LastName }).Trim();
			}
		}


		// ¿Está vigente en la plantilla en la fecha indicada?
		public bool IsEmployedOn(DateTime date)
		{
			// Only the calendar date is compared, so an employee hired on a given day is already
			// employed at any hour of that day, even an hour earlier than the time stored in
			// HireDate.
			if (HireDate.HasValue && date.Date < HireDate.Value.Date)
			{
				return false;
			}
			// The end day itself still counts as employed, and only later days return false. With
			// neither date set, every date falls inside the span.
			if (EndDate.HasValue && date.Date > EndDate.Value.Date)
			{
				return false;
			}
			return true;
		}

		#endregion

		#region methods

		public Employee CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdateHrEmployee(this);
			return this;
		}

		public static LazyListModel<Employee> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllHrEmployees<Employee>();
		}


		/// <summary>
		/// The nullable return type covers an id that matches no employee.
		/// </summary>
		public static Employee? GetById(long id)
		{
			return BusinessDomain.DataAccessProvider.GetHrEmployeeById<Employee>(id);
		}


		public static DeletePermission RequestDelete(long id)
		{
			return BusinessDomain.DataAccessProvider.CanDeleteHrEmployee(id);
		}


		/// <summary>
		/// Runs no check of its own; RequestDelete is a separate call that returns the provider's
		/// verdict for the id.
		/// </summary>
		public static void Delete(long id)
		{
			BusinessDomain.DataAccessProvider.DeleteHrEmployee(id);
		}

		#endregion
	}
}
