/*
 * Holds one job position row, including its approved slots and requirements, mapped to columns
 * through DbColumn attributes. Saving, listing, delete checks and deletion are passed to
 * BusinessDomain.DataAccessProvider.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Hr
{
	// Cargos ocupacionales de la empresa: nombre del cargo dentro de la institución.
	public class Position
	{
		#region privates
		/// <summary>
		/// Starts at -1, so an instance built in code reports Id -1 until it is assigned or filled
		/// from the database.
		/// </summary>
		private long id = -1;
		#endregion

		#region properties

		[DbColumn(DataField.PositionId)]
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


		[DbColumn(DataField.PositionCode, 50)]
		public string Code { get; set; } = string.Empty;


		[DbColumn(DataField.PositionName, 255)]
		public string Name { get; set; } = string.Empty;


		[DbColumn(DataField.PositionIsActive)]
		public bool IsActive { get; set; } = true;


		[DbColumn(DataField.PositionApprovedSlots)]
		public int ApprovedSlots { get; set; }


		[DbColumn(DataField.PositionRequirements, 1000)]
		public string? Requirements { get; set; }


		[DbColumn(DataField.PositionOccupationalCategory)]
		public int OccupationalCategory { get; set; }

		#endregion

		#region methods

		/// <summary>
		/// Hands this instance to the data provider and returns the same instance, so the call can
		/// be chained after setting properties.
		/// </summary>
		public Position CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdateHrPosition(this);
			return this;
		}

		public static LazyListModel<Position> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllHrPositions<Position>();
		}


		public static DeletePermission RequestDelete(long id)
		{
			return BusinessDomain.DataAccessProvider.CanDeleteHrPosition(id);
		}


		/// <summary>
		/// Runs no check of its own; RequestDelete is a separate call that returns the provider's
		/// verdict.
		/// </summary>
		public static void Delete(long id)
		{
			BusinessDomain.DataAccessProvider.DeleteHrPosition(id);
		}

		#endregion
	}
}
